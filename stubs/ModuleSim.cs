// Stand-in for the IO module (a device): answers its ASCII command set over TCP on 127.0.0.1 and
// counts the edges of the inputs set by lines "CH LEVEL" on its standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class ModuleSim
{
    public readonly int Port;
    public byte address;
    public byte tt = 0x40;
    public byte cc = 0x0A;
    public byte ff = 0x00;
    //Bit n set: channel n counts rising edges; FF bit 7 shows whether any bit is set
    public uint mask = 0;
    public readonly uint[] counters;
    public readonly List<string> commands = new List<string>();
    private readonly bool[] levels;
    private readonly TcpListener listener;

    public ModuleSim(int port, byte address, int diCh)
    {
        this.address = address;
        counters = new uint[diCh];
        levels = new bool[diCh];
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    private void Accept()
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StringBuilder cmd = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b != '\r')
                    {
                        cmd.Append((char)b);
                        continue;
                    }
                    string reply = Answer(cmd.ToString());
                    cmd.Clear();
                    if (reply != null)
                    {
                        byte[] data = Encoding.ASCII.GetBytes(reply + "\r");
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
        }
        catch (IOException)
        {
        }
    }

    //Returns the reply to one command, or null for a command to another address
    private string Answer(string cmd)
    {
        string reply = null;
        lock (this)
        {
            commands.Add(cmd);
            string aa = address.ToString("X2");
            if (cmd.Length >= 4 && cmd.StartsWith("$" + aa))
                reply = Execute(cmd[3], cmd.Substring(4), aa) ?? "?" + aa;
        }
        Console.WriteLine(cmd + " -> " + (reply ?? "(no reply)"));
        return reply;
    }

    private string Execute(char c, string arg, string aa)
    {
        uint value;
        bool hex = uint.TryParse(arg, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        if (c == 'C' && arg == "")
            return "!" + aa + tt.ToString("X2") + cc.ToString("X2") + ((ff & 0x7F) | (mask != 0 ? 0x80 : 0)).ToString("X2");
        if (c == 'W' && arg.Length == 8 && hex)
        {
            address = (byte)(value >> 24);
            tt = (byte)(value >> 16);
            cc = (byte)(value >> 8);
            ff = (byte)value;
            mask = (ff & 0x80) == 0 ? 0 : counters.Length >= 32 ? uint.MaxValue : (1u << counters.Length) - 1;
            return "!" + address.ToString("X2");
        }
        if (c == 'E' && arg == "")
            return "!" + aa + mask.ToString("X8");
        if (c == 'E' && arg.Length == 8 && hex)
        {
            mask = value;
            return "!" + aa;
        }
        if ((c == 'R' || c == 'X') && arg.Length == 2 && hex && value < counters.Length)
        {
            if (c == 'R')
                return "!" + aa + counters[value];
            counters[value] = 0;
            return "!" + aa;
        }
        return null;
    }

    //Sets input CH to LEVEL from a line "CH LEVEL"; the counter goes up on the edge its mask bit selects
    public void Input(string line)
    {
        string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        int ch = int.Parse(parts[0]);
        bool level = int.Parse(parts[1]) != 0;
        lock (this)
        {
            bool rising = ch < 32 && (mask >> ch & 1) != 0;
            if (level != levels[ch] && level == rising)
                counters[ch]++;
            levels[ch] = level;
        }
    }

    public static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: ModuleSim PORT ADDRESS DI_CHANNELS");
            return;
        }
        ModuleSim sim = new ModuleSim(int.Parse(args[0]), Convert.ToByte(args[1], 16), int.Parse(args[2]));
        Console.WriteLine("Module " + args[1] + " with " + args[2] + " DI channels on 127.0.0.1:" + sim.Port + "; type CH LEVEL to set an input");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                sim.Input(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("? " + e.Message);
            }
        }
        //Keeps answering when standard input ends
        Thread.Sleep(Timeout.Infinite);
    }
}
