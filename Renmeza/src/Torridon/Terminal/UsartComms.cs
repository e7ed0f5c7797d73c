/*
 * Runs the module terminal over a serial port: Connect opens the port at 115200 baud, 8N1, with
 * RTS/CTS handshaking only when asked, and hands its stream to StreamTerminalComms for commands.
 */
using System.IO.Ports;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// The terminal over a serial (COM) port: 115200 baud, 8 data bits, no parity, one stop bit.
    /// </summary>
    public class UsartComms : StreamTerminalComms
    {
        public const int BaudRate = 115200;

        private readonly string mComPort;
        private readonly bool mHardwareHandshake;

        public UsartComms(string ComPort, bool HardwareHandshake, uint Timeout) : base(Timeout)
        {
            mComPort = ComPort;
            mHardwareHandshake = HardwareHandshake;
        }

        protected override void Connect()
        {
            SerialPort port = new SerialPort(mComPort, BaudRate, Parity.None, 8, StopBits.One);
            port.Handshake = mHardwareHandshake ? Handshake.RequestToSend : Handshake.None;
            port.Open();
            mStream = port.BaseStream;
            // IsPortOpen tests mConnection and Close disposes it, so it is set only after Open has
            // succeeded.
            mConnection = port;
        }
    }
}
