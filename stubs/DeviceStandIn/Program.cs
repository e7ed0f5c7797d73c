// Stand-in for the hardware module: a console program that serves one simulated module (or an
// array controller with modules on its ports) on a loopback address, over the terminal protocol
// of Renmeza.Torridon.Terminal: raw TCP, Telnet, HTTP (ReST) and the UDP identity query.
// It prints "Listening on <address>" once every port is bound and stops when its input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Renmeza.Torridon.Terminal;

namespace DeviceStandIn
{
    internal static class Program
    {
        /// <summary>
        /// The ports and the UDP query LocateDevices uses.
        /// </summary>
        private const int TelnetPort = 23;
        private const int UdpPort = 30303;
        private const string DiscoveryRequest = "Discovery: Who is out there?";

        private const string Usage = "options: [--address 127.0.0.1] [--serial S] [--part P] [--name N] [--enclosure E]"
            + " [--controller] [--module PORT=SERIAL,PART,NAME]... [--no-udp]";

        private static SimulatedModule mModule;

        private static int Main(string[] Args)
        {
            IPAddress address = IPAddress.Loopback;
            string serial = "2000-01-001", part = "QTL2000-01", name = null, enclosure = null;
            bool controller = false, udp = true;
            var modules = new SortedDictionary<string, SimulatedModule>();
            try
            {
                for (int i = 0; i < Args.Length; i++)
                {
                    switch (Args[i])
                    {
                        case "--address": address = IPAddress.Parse(Args[++i]); break;
                        case "--serial": serial = Args[++i]; break;
                        case "--part": part = Args[++i]; break;
                        case "--name": name = Args[++i]; break;
                        case "--enclosure": enclosure = Args[++i]; break;
                        case "--controller": controller = true; break;
                        case "--no-udp": udp = false; break;
                        case "--module":
                            string[] portAndIdentity = Args[++i].Split(new[] { '=' }, 2);
                            string[] identity = portAndIdentity[1].Split(new[] { ',' }, 3);
                            modules[portAndIdentity[0]] = new SimulatedModule(identity[0], identity[1], identity[2]);
                            controller = true;
                            break;
                        default: throw new ArgumentException(Args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            mModule = new SimulatedModule(serial, part, name ?? (controller ? "Array Controller" : "Power Module"));
            mModule.Enclosure = enclosure;
            if (controller) { mModule.SubModules = modules; }

            Listen(address, TCPComms.DefaultPort, false);
            Listen(address, TelnetPort, true);
            ServeHttp(address);
            if (udp) { ServeUdp(address); }
            Console.WriteLine("Listening on " + address);

            while (Console.In.ReadLine() != null) { }
            return 0;
        }

        private static void Listen(IPAddress Address, int Port, bool Telnet)
        {
            TcpListener listener = new TcpListener(Address, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Background(() => Session(client, Telnet));
                }
            });
        }

        /// <summary>
        /// One terminal connection: each command line gets its reply lines and the ReplyEnd line.
        /// </summary>
        private static void Session(TcpClient Client, bool Telnet)
        {
            using (Client)
            {
                try
                {
                    NetworkStream stream = Client.GetStream();
                    if (Telnet)
                    {
                        // IAC WILL SUPPRESS-GO-AHEAD: a Telnet server opens with its options.
                        stream.Write(new byte[] { 255, 251, 3 }, 0, 3);
                    }
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(ReplyText(line) + ITerminalComms.ReplyEnd + ITerminalComms.LineEnd);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static string ReplyText(string CommandLine)
        {
            return string.Concat(mModule.Execute(CommandLine).Select(l => l + ITerminalComms.LineEnd));
        }

        /// <summary>
        /// ReST: POST RestComms.CommandPath with the command line as the body; the reply lines are
        /// the response body.
        /// </summary>
        private static void ServeHttp(IPAddress Address)
        {
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://" + Address + ":" + RestComms.HttpPort + "/");
            http.Start();
            Background(() =>
            {
                while (true)
                {
                    HttpListenerContext context = http.GetContext();
                    byte[] reply = new byte[0];
                    if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == RestComms.CommandPath)
                    {
                        using (StreamReader body = new StreamReader(context.Request.InputStream, Encoding.ASCII))
                        {
                            reply = Encoding.ASCII.GetBytes(ReplyText(body.ReadToEnd()));
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
        }

        private static void ServeUdp(IPAddress Address)
        {
            UdpClient udp = new UdpClient(new IPEndPoint(Address, UdpPort));
            Background(() =>
            {
                while (true)
                {
                    IPEndPoint sender = null;
                    byte[] request = udp.Receive(ref sender);
                    if (Encoding.ASCII.GetString(request) == DiscoveryRequest)
                    {
                        byte[] reply = mModule.UdpIdentity(TCPComms.DefaultPort, TelnetPort);
                        udp.Send(reply, reply.Length, sender);
                    }
                }
            });
        }

        private static void Background(ThreadStart Work)
        {
            new Thread(Work) { IsBackground = true }.Start();
        }
    }
}
