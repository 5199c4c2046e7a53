using System.Net.Sockets;

namespace LANNOTRA
{
    /// <summary>
    /// Channel counts of an IO module.
    /// </summary>
    public class CModule
    {
        public int diCh = 0;
        public int aiCh = 0;
        public int aoCh = 0;
    }

    /// <summary>
    /// One IO module reached over the LAN at host:port, with its cached config bytes.
    /// </summary>
    public class CIO
    {
        public CModule module = new CModule();
        //Below 1: the module-config commands set the count edge, 1: the edge-mask commands
        public int useProtocol = 0;
        public int netAddress = 0;
        public byte TT = 0;
        public byte CC = 0;
        public byte FF = 0;

        public string host = "localhost";
        public int port = 0;
        //Opened on the first command and kept, dropped on an I/O error so the next command reconnects
        public TcpClient client = null;
    }
}
