using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Protocol;

namespace LANNOTRA
{
    /// <summary>
    /// Sends the module's ASCII commands. Every call returns 0 when done, 1 when the module
    /// refused or the reply does not parse, 2 when no reply came within 1 s or no connection.
    /// A failed call changes none of its ref arguments.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        ///  Sends "$AA" + cmd and returns in reply what follows "!AA" in the module's reply
        /// </summary>
        public static short SendCmd(CIO io, ref CmdDebug cmdDebug, string cmd, out string reply)
        {
            reply = null;
            cmdDebug.sent = "$" + io.netAddress.ToString("X2") + cmd;
            cmdDebug.received = String.Empty;
            try
            {
                if (io.client == null)
                {
                    io.client = new TcpClient();
                    io.client.ReceiveTimeout = 1000;
                    io.client.Connect(io.host, io.port);
                }
                NetworkStream stream = io.client.GetStream();
                byte[] data = Encoding.ASCII.GetBytes(cmdDebug.sent + "\r");
                stream.Write(data, 0, data.Length);

                StringBuilder received = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) != '\r')
                {
                    if (b < 0)
                        throw new SocketException((int)SocketError.ConnectionReset);
                    received.Append((char)b);
                }
                cmdDebug.received = received.ToString();
            }
            catch (Exception)
            {
                if (io.client != null)
                    io.client.Close();
                io.client = null;
                return 2;
            }

            if (!cmdDebug.received.StartsWith("!") || cmdDebug.received.Length < 3)
                return 1;
            reply = cmdDebug.received.Substring(3);
            return 0;
        }

        /// <summary>
        ///  Sends "$AA" + cmd and parses the reply after "!AA" as a number in the given style
        /// </summary>
        public static short ReadValue(CIO io, ref CmdDebug cmdDebug, string cmd, NumberStyles style, ref uint value)
        {
            string reply;
            uint parsed;
            short status = SendCmd(io, ref cmdDebug, cmd, out reply);
            if (status != 0)
                return status;
            if (!uint.TryParse(reply, style, CultureInfo.InvariantCulture, out parsed))
                return 1;
            value = parsed;
            return 0;
        }

        public static short GetModuleConfig(CIO io, ref CmdDebug cmdDebug, ref byte TT, ref byte CC, ref byte FF)
        {
            uint config = 0;
            short status = ReadValue(io, ref cmdDebug, "C", NumberStyles.AllowHexSpecifier, ref config);
            if (status == 0)
            {
                TT = (byte)(config >> 16);
                CC = (byte)(config >> 8);
                FF = (byte)config;
            }
            return status;
        }

        public static short SetModuleConfig(CIO io, ref CmdDebug cmdDebug, byte newAddress, byte TT, byte CC, byte FF)
        {
            string reply;
            return SendCmd(io, ref cmdDebug, "W" + newAddress.ToString("X2") + TT.ToString("X2") + CC.ToString("X2") + FF.ToString("X2"), out reply);
        }
    }
}

namespace Protocol
{
    /// <summary>
    /// The command sent and the reply received by one protocol call
    /// </summary>
    public class CmdDebug
    {
        public string name;
        public string sent = String.Empty;
        public string received = String.Empty;

        public CmdDebug(string name)
        {
            this.name = name;
        }
    }

    public class DIOProtocol
    {
        public static short ReadDICnt(LANNOTRA.CIO io, ref CmdDebug cmdDebug, int ch, ref uint count)
        {
            return LANNOTRA.Protocol.ReadValue(io, ref cmdDebug, "R" + ch.ToString("X2"), NumberStyles.None, ref count);
        }

        public static short ClearDICnt(LANNOTRA.CIO io, ref CmdDebug cmdDebug, int ch)
        {
            string reply;
            return LANNOTRA.Protocol.SendCmd(io, ref cmdDebug, "X" + ch.ToString("X2"), out reply);
        }

        //Bit n of the mask set: channel n counts rising edges
        public static short Get_DICnt_Edge(LANNOTRA.CIO io, ref CmdDebug cmdDebug, ref uint mask)
        {
            return LANNOTRA.Protocol.ReadValue(io, ref cmdDebug, "E", NumberStyles.AllowHexSpecifier, ref mask);
        }

        public static short Set_DICnt_Edge(LANNOTRA.CIO io, ref CmdDebug cmdDebug, uint mask)
        {
            string reply;
            return LANNOTRA.Protocol.SendCmd(io, ref cmdDebug, "E" + mask.ToString("X8"), out reply);
        }
    }
}
