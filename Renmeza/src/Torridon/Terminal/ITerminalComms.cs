using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Renmeza.Torridon.CommonIONameSpace;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// A terminal connection to a module. The protocol, shared by every transport:
    /// a command is one ASCII line ended by CR LF; the reply is zero or more CR LF lines followed by
    /// the prompt line ReplyEnd. A module reports a failed command with a first line starting
    /// "FAIL". A reply that is not complete within Timeout (ms) gives Success false and Error
    /// "TIMEOUT" (and the transport closes the connection); a connection that is not open gives
    /// Error "NOT CONNECTED". Every failure adds its reason to GetLastError(); OpenPort never throws.
    /// Raw TCP listens on TCPComms.DefaultPort, Telnet on 23; ReST (HTTP) carries one command per
    /// request, in the form RestComms describes.
    /// An array controller routes a command ending in " &lt;port&gt;" to the module on that port and
    /// starts each reply line with "&lt;port&gt; "; a port with no module answers PortNotResponding.
    /// </summary>
    public abstract class ITerminalComms
    {
        public const string LineEnd = "\r\n";
        public const string ReplyEnd = ">";
        public const string PortNotResponding = "FAIL: Port not responding";

        protected List<string> mLastErrors = new List<string>();
        protected bool mSupportsStream;

        public bool SupportsStream { get { return mSupportsStream; } }

        public virtual CommonIOAbstract commonIO { get { return null; } }

        public abstract bool OpenPort();

        public abstract void Close();

        public abstract bool CheckComms();

        public abstract SynchronousResponseReader RunCommand(string Command);

        /// <summary>
        /// Runs the command in the background; with StripTerminalAddress the port address is
        /// removed from each reply line.
        /// </summary>
        public virtual AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            return new AsyncResponseReader(() =>
            {
                SynchronousResponseReader response = RunCommand(Command);
                if (ParseMode == ReaderParseMode.StripTerminalAddress)
                {
                    for (int i = 0; i < response.TerminalResponse.Count; i++)
                    {
                        response.TerminalResponse[i] = StripPortAddress(response.TerminalResponse[i]);
                    }
                }
                return response;
            });
        }

        public abstract bool SetToBootloaderMode();

        public abstract bool IsPortOpen { get; }

        public abstract uint Timeout { get; set; }

        public List<string> GetLastError()
        {
            return mLastErrors;
        }

        /// <summary>
        /// True when an array controller says that no module answers on the addressed port.
        /// </summary>
        protected bool IsArrayControllerDisconnect(string ResponseLine)
        {
            return StripPortAddress(ResponseLine) == PortNotResponding;
        }

        /// <summary>
        /// Removes the "&lt;port&gt; " address an array controller puts before each reply line.
        /// </summary>
        protected string StripPortAddress(string ResponseLine)
        {
            if (ResponseLine != null && ResponseLine.StartsWith("<"))
            {
                int end = ResponseLine.IndexOf('>');
                if (end > 0)
                {
                    return ResponseLine.Substring(end + 1).TrimStart();
                }
            }
            return ResponseLine;
        }
    }

    /// <summary>
    /// The reply to one command: its lines, and the transport error if it failed.
    /// </summary>
    public class SynchronousResponseReader
    {
        public SynchronousResponseReader(List<string> Lines, string Error)
        {
            TerminalResponse = Lines ?? new List<string>();
            this.Error = Error;
        }

        public List<string> TerminalResponse { get; private set; }

        /// <summary>
        /// Null when the reply arrived; otherwise "TIMEOUT", "NOT CONNECTED" or "Invalid Response".
        /// </summary>
        public string Error { get; set; }

        public bool Success { get { return Error == null; } }
    }

    /// <summary>
    /// A command running in the background; its reply is read once it is complete.
    /// </summary>
    public class AsyncResponseReader
    {
        private readonly Task<SynchronousResponseReader> mTask;

        public AsyncResponseReader(Func<SynchronousResponseReader> Command)
        {
            mTask = Task.Run(Command);
        }

        public bool IsComplete { get { return mTask.IsCompleted; } }

        /// <summary>
        /// Waits for the command to finish and returns its reply.
        /// </summary>
        public SynchronousResponseReader Response { get { return mTask.Result; } }
    }
}
