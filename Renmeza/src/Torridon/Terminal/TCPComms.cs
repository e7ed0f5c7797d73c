using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// The terminal over a raw TCP connection to a module on the LAN.
    /// </summary>
    public class TCPComms : StreamTerminalComms
    {
        /// <summary>
        /// The module's raw terminal port, used when the port given is -1.
        /// </summary>
        public const int DefaultPort = 5025;

        private readonly string mName;
        private readonly int mPort;

        public TCPComms(string TcpName, int Port, uint Timeout) : base(Timeout)
        {
            mName = TcpName;
            mPort = Port == -1 ? DefaultPort : Port;
        }

        /// <summary>
        /// The module's address, known once OpenPort has looked the name up.
        /// </summary>
        public IPAddress TargetIp { get; private set; }

        protected override void Connect()
        {
            TargetIp = Resolve(mName);
            TcpClient client = ConnectTcp(TargetIp, mPort, Timeout);
            mStream = client.GetStream();
            mConnection = client;
        }

        internal static IPAddress Resolve(string Name)
        {
            return Dns.GetHostAddresses(Name).First(a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        internal static TcpClient ConnectTcp(IPAddress Ip, int Port, uint Timeout)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                if (!client.ConnectAsync(Ip, Port).Wait(Math.Max(1, (int)Timeout)))
                {
                    throw new TimeoutException("No connection to " + Ip + ":" + Port + " within " + Timeout + " ms");
                }
                client.NoDelay = true;
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }
    }
}
