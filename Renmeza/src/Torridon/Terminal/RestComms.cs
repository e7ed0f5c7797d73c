using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// The terminal over the module's ReST (HTTP) port: each command is one
    /// "POST http://&lt;module&gt;/terminal" whose body is the command line; the reply body holds the
    /// reply lines, each ended by LineEnd (no ReplyEnd line: the HTTP reply ends it).
    /// </summary>
    public class RestComms : StreamTerminalComms
    {
        public const int HttpPort = 80;
        public const string CommandPath = "/terminal";

        private readonly string mName;
        private readonly OpenParameters mOpenParameters;
        private bool mIsOpen;

        public RestComms(string RestName, uint Timeout, OpenParameters Parameters) : base(Timeout)
        {
            mName = RestName;
            mOpenParameters = Parameters;
        }

        /// <summary>
        /// The module's address, known once OpenPort has looked the name up.
        /// </summary>
        public IPAddress TargetIp { get; private set; }

        public override bool IsPortOpen { get { return mIsOpen; } }

        public override void Close()
        {
            mIsOpen = false;
        }

        /// <summary>
        /// HTTP keeps no connection open: this only checks that the module's HTTP port accepts one.
        /// </summary>
        protected override void Connect()
        {
            TargetIp = TCPComms.Resolve(mName);
            TCPComms.ConnectTcp(TargetIp, HttpPort, Timeout).Close();
            mIsOpen = true;
        }

        protected override List<string> Exchange(string Command)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new UriBuilder("http", TargetIp.ToString(), HttpPort, CommandPath).Uri);
            request.Method = "POST";
            request.Proxy = null;
            request.KeepAlive = false;
            request.Timeout = request.ReadWriteTimeout = (int)Timeout;
            request.ContentType = "text/plain";
            byte[] body = Encoding.ASCII.GetBytes(Command);
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
            {
                List<string> lines = new List<string>(reader.ReadToEnd().Split(new[] { LineEnd }, StringSplitOptions.None));
                // The text after the last LineEnd is empty.
                lines.RemoveAt(lines.Count - 1);
                return lines;
            }
        }
    }
}
