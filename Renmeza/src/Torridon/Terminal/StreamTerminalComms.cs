using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// The protocol of ITerminalComms over a byte stream, shared by TCPComms, TelnetComms and
    /// UsartComms; RestComms replaces only the exchange of one command. Commands on one connection
    /// run one at a time. A failed exchange closes the connection, because a reply that did not
    /// end leaves the stream out of step.
    /// </summary>
    public abstract class StreamTerminalComms : ITerminalComms
    {
        private readonly object mIoLock = new object();
        private readonly byte[] mBuffer = new byte[4096];
        private int mBufferPosition;
        private int mBufferLength;
        private readonly Stopwatch mReplyTime = new Stopwatch();

        /// <summary>
        /// The open connection (null when closed) and the stream it carries.
        /// </summary>
        protected IDisposable mConnection;
        protected Stream mStream;

        protected StreamTerminalComms(uint Timeout)
        {
            this.Timeout = Timeout;
        }

        public override uint Timeout { get; set; }

        public override bool IsPortOpen { get { return mConnection != null; } }

        /// <summary>
        /// Makes the connection: sets mConnection and mStream, or throws.
        /// </summary>
        protected abstract void Connect();

        public override bool OpenPort()
        {
            lock (mIoLock)
            {
                if (IsPortOpen)
                {
                    return true;
                }
                try
                {
                    Connect();
                    return true;
                }
                catch (Exception ex)
                {
                    Close();
                    mLastErrors.Add((ex.InnerException ?? ex).Message);
                    return false;
                }
            }
        }

        public override void Close()
        {
            lock (mIoLock)
            {
                if (mConnection != null)
                {
                    mConnection.Dispose();
                }
                mConnection = null;
                mStream = null;
                mBufferPosition = mBufferLength = 0;
            }
        }

        public override bool CheckComms()
        {
            SynchronousResponseReader response = RunCommand("hello?");
            return response.Success && response.TerminalResponse.Count > 0 && response.TerminalResponse[0].Length > 5;
        }

        public override SynchronousResponseReader RunCommand(string Command)
        {
            lock (mIoLock)
            {
                if (!IsPortOpen)
                {
                    mLastErrors.Add("Not connected");
                    return new SynchronousResponseReader(null, "NOT CONNECTED");
                }
                try
                {
                    return new SynchronousResponseReader(Exchange(Command), null);
                }
                catch (Exception ex)
                {
                    mLastErrors.Add(Command + ": " + (ex.InnerException ?? ex).Message);
                    Close();
                    return new SynchronousResponseReader(null, "TIMEOUT");
                }
            }
        }

        public override bool SetToBootloaderMode()
        {
            return RunCommand("conf mode boot").Success;
        }

        /// <summary>
        /// Sends the command line and reads the reply lines up to the ReplyEnd line; throws when the
        /// reply is not complete within Timeout.
        /// </summary>
        protected virtual List<string> Exchange(string Command)
        {
            byte[] request = Encoding.ASCII.GetBytes(Command + LineEnd);
            mStream.WriteTimeout = Math.Max(1, (int)Timeout);
            mStream.Write(request, 0, request.Length);
            mReplyTime.Restart();
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = ReadByte();
                if (b != '\n')
                {
                    line.Append((char)b);
                    continue;
                }
                string text = line.ToString().TrimEnd('\r');
                if (text == ReplyEnd)
                {
                    return lines;
                }
                lines.Add(text);
                line.Clear();
            }
        }

        /// <summary>
        /// The next byte of the reply.
        /// </summary>
        protected virtual int ReadByte()
        {
            if (mBufferPosition == mBufferLength)
            {
                long remaining = Timeout - mReplyTime.ElapsedMilliseconds;
                if (remaining <= 0)
                {
                    throw new TimeoutException("No complete reply within " + Timeout + " ms");
                }
                mStream.ReadTimeout = (int)remaining;
                mBufferLength = mStream.Read(mBuffer, 0, mBuffer.Length);
                mBufferPosition = 0;
                if (mBufferLength == 0)
                {
                    throw new IOException("The connection was closed");
                }
            }
            return mBuffer[mBufferPosition++];
        }
    }
}
