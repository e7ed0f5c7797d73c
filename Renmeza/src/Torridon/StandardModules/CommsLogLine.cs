namespace Renmeza.Torridon.StandardModules
{
    public enum CommsLogLine_Type
    {
        /// <summary>A command line sent to the module.</summary>
        COMMAND,
        /// <summary>A reply line from the module.</summary>
        RESPONSE,
        /// <summary>A message for the user.</summary>
        END_USER,
        /// <summary>An error caught by the program.</summary>
        DTS_EXCEPTION
    }

    /// <summary>
    /// One line of the script and event logs.
    /// </summary>
    public class CommsLogLine
    {
        public CommsLogLine(CommsLogLine_Type Type, string Text)
        {
            this.Type = Type;
            this.Text = Text;
        }

        public CommsLogLine_Type Type { get; private set; }

        public string Text { get; private set; }
    }
}
