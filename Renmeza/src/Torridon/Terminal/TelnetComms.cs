namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// The terminal over a Telnet connection: TCP on the port given, with the server's option
    /// negotiation skipped (nothing is negotiated back).
    /// </summary>
    public class TelnetComms : TCPComms
    {
        private const int Iac = 255;
        private const int SubnegotiationBegin = 250;
        private const int SubnegotiationEnd = 240;
        private const int Will = 251;

        public TelnetComms(string TelnetName, int Port, uint Timeout) : base(TelnetName, Port, Timeout)
        {
        }

        /// <summary>
        /// Skips "IAC WILL/WONT/DO/DONT option" and "IAC SB ... IAC SE"; "IAC IAC" is a data byte 255.
        /// </summary>
        protected override int ReadByte()
        {
            int b = base.ReadByte();
            while (b == Iac)
            {
                int command = base.ReadByte();
                if (command == Iac)
                {
                    return Iac;
                }
                if (command == SubnegotiationBegin)
                {
                    while (base.ReadByte() != Iac || base.ReadByte() != SubnegotiationEnd)
                    {
                    }
                }
                else if (command >= Will)
                {
                    base.ReadByte();
                }
                b = base.ReadByte();
            }
            return b;
        }
    }
}
