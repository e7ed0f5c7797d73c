using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Renmeza.Torridon.BinaryCommands;
using Renmeza.Torridon.CommonIONameSpace;
using Renmeza.Torridon.WinUsb;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// The terminal of a device over USB: each command line is written
    /// with TERMINAL_WRITE and the terminal output is polled with TERMINAL_READ until the prompt
    /// line ends the reply (protocol: ITerminalComms). The device's binary channel stays
    /// reachable as commonIO.
    /// </summary>
    public class UsbComms : ITerminalComms
    {
        private const int PollIntervalMs = 5;
        private readonly WinUsbDevice mDevice;
        private uint mTimeout;

        public UsbComms(WinUsbDevice Device, uint Timeout)
        {
            mDevice = Device;
            mTimeout = Timeout;
        }

        public override CommonIOAbstract commonIO { get { return mDevice.commonIO; } }

        public override bool IsPortOpen { get { return mDevice.IsOpen; } }

        public override uint Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        public override bool OpenPort()
        {
            try
            {
                if (mDevice.IsOpen || mDevice.Open()) return true;
                mLastErrors.Add("Unable to open USB device " + mDevice.DevicePath);
            }
            catch (Exception e)
            {
                // No WinUSB on this machine.
                mLastErrors.Add("Unable to open USB device " + mDevice.DevicePath + ": " + e.Message);
            }
            return false;
        }

        public override void Close()
        {
            mDevice.Close();
        }

        public override bool CheckComms()
        {
            return RunCommand("hello?").Success;
        }

        public override bool SetToBootloaderMode()
        {
            return RunCommand("conf mode boot").Success;
        }

        public override SynchronousResponseReader RunCommand(string Command)
        {
            string error = "NOT CONNECTED";
            if (IsPortOpen)
            {
                error = "TIMEOUT";
                if (BinaryPacket.IsOk(mDevice.BinaryCommand(CmdBinaryCommand.TERMINAL_WRITE, Encoding.ASCII.GetBytes(Command + LineEnd))))
                {
                    StringBuilder output = new StringBuilder();
                    Stopwatch watch = Stopwatch.StartNew();
                    while (watch.ElapsedMilliseconds < mTimeout)
                    {
                        byte[] reply = mDevice.BinaryCommand(CmdBinaryCommand.TERMINAL_READ, null);
                        if (BinaryPacket.IsOk(reply) && reply.Length > BinaryPacket.DataIndex)
                        {
                            output.Append(Encoding.ASCII.GetString(reply, BinaryPacket.DataIndex, reply.Length - BinaryPacket.DataIndex));
                            List<string> lines = new List<string>(output.ToString().Split(new string[] { LineEnd }, StringSplitOptions.None));
                            int end = lines.IndexOf(ReplyEnd);
                            if (end >= 0) return new SynchronousResponseReader(lines.GetRange(0, end), null);
                        }
                        else Thread.Sleep(PollIntervalMs);
                    }
                }
            }
            mLastErrors.Add(error);
            return new SynchronousResponseReader(null, error);
        }
    }
}
