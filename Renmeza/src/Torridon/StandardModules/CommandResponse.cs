using System.Collections.Generic;

namespace Renmeza.Torridon.StandardModules
{
    public enum CommandResponse_Status
    {
        /// <summary>The module answered and did the command.</summary>
        OK,
        /// <summary>The module answered with a failure ("FAIL: &lt;code&gt; ..."); see ErrorCode.</summary>
        ERROR,
        /// <summary>No answer: timeout, not connected or an unreadable reply.</summary>
        NO_RESPONSE,
        /// <summary>Demo mode: nothing was sent.</summary>
        DEMO_MODE
    }

    /// <summary>
    /// The outcome of one module command.
    /// </summary>
    public class CommandResponse
    {
        public CommandResponse(string Command, CommandResponse_Status Status, List<string> Lines, int ErrorCode)
        {
            this.Command = Command;
            this.Status = Status;
            this.Lines = Lines ?? new List<string>();
            this.ErrorCode = ErrorCode;
        }

        public string Command { get; private set; }

        public CommandResponse_Status Status { get; private set; }

        /// <summary>
        /// The reply lines (the failure line when Status is ERROR, the transport error when NO_RESPONSE).
        /// </summary>
        public List<string> Lines { get; private set; }

        /// <summary>
        /// The module's error code when Status is ERROR (0 when the failure line carries none).
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
