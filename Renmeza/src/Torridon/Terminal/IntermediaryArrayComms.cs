using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Renmeza.Torridon.Terminal
{
    /// <summary>
    /// This object allows us to send commands through the chassis array controller
    /// to reach the second level controller in the chassis, which has sole control over the
    /// addressed modules.
    /// </summary>
    public class IntermediaryArrayComms : ITerminalComms
    {
        #region Variables
        /// <summary>
        /// Shared reference count per parent connection, so the parent is only closed when its last
        /// intermediary closes.
        /// </summary>
        private static ConcurrentDictionary<ITerminalComms, int> mConnectionsThroughController = new ConcurrentDictionary<ITerminalComms, int>();

        private ITerminalComms mParent;
        private string mPort;
        private bool mIsPortOpen;
        #endregion

        #region constructor functions
        public IntermediaryArrayComms(ITerminalComms Parent, string Port) : base()
        {
            mParent = Parent;
            mPort = Port;
            mLastErrors = new List<string>();
            mSupportsStream = Parent.SupportsStream;
        }
        #endregion

        #region Inherited Terminal API
        /// <summary>
        /// Open the connection
        /// </summary>
        /// <returns>Returns true on success</returns>
        /// <remarks></remarks>
        public override bool OpenPort()
        {
            // Locking the parent serialises every intermediary that shares it.
            using (var commsLock = new TerminalCommsLock(mParent))
            {
                if (mIsPortOpen && mParent.IsPortOpen)
                {
                    // Connection already open
                    return true;
                }

                // else we want to connect, but first use a command to check if any other thread is using it.
                // if so they will retain control.
                bool counted = mIsPortOpen;
                mIsPortOpen = mParent.IsPortOpen;

                if (!mIsPortOpen)
                {
                    //Connection is not already open, now open it.
                    mIsPortOpen = mParent.OpenPort();

                    if (!mIsPortOpen)
                    {
                        List<string> errors = mParent.GetLastError();
                        mLastErrors.Add(errors[errors.Count - 1]);
                    }
                }

                // Counts one reference per successful open, including when the parent was already
                // open; an intermediary still open while its parent was closed keeps its one.
                if (IsPortOpen && !counted)
                {
                    mConnectionsThroughController.AddOrUpdate(mParent, 1, (key, oldValue) => oldValue + 1);
                }

                return mIsPortOpen;
            }//Using _lock
        }//Open


        /// <summary>
        /// Close the connection
        /// </summary>
        /// <remarks></remarks>
        public override void Close()
        {
            // A second Close does nothing, so the count can only drop once per open.
            if (mIsPortOpen)
            {
                using (var _lock = new TerminalCommsLock(mParent))
                {
                    mIsPortOpen = false;
                    // (total references) number of remaining devices accessing a controller though an array controller
                    int numberOfRemainingReferences = mConnectionsThroughController[mParent];
                    // The read and the update both happen while holding the parent's lock, so the
                    // compare always succeeds here.
                    mConnectionsThroughController.TryUpdate(mParent, numberOfRemainingReferences - 1, numberOfRemainingReferences);
                    if (mConnectionsThroughController[mParent] < 1)
                    {
                        //We dont need this comms channel any more.
                        mParent.Close();
                        mConnectionsThroughController.TryRemove(mParent, out numberOfRemainingReferences);
                    }
                }
            }
        }

        /// <summary>
        /// Test that the port comms are active and responsive
        /// </summary>
        /// <returns></returns>
        public override bool CheckComms()
        {
            // A greeting is judged only by the first line being longer than 5 characters.
            var response = RunCommand("hello?");
            if (response.Success)
            {
                if (response.TerminalResponse != null && response.TerminalResponse.Count >= 1 && response.TerminalResponse[0].Length > 5)
                {
                    //This line is some form of greeting.
                    return true;
                }
                else
                {
                    //The response wasn't great, but at least the port is still open.
                    return false;
                }

            }
            else
            {
                if (response.TerminalResponse != null && response.TerminalResponse.Count > 0)
                {
                    //The command repsonded, but we failed to read the greeting.  We should be connected, but the port lock is messed up.
                    //It might just be that a device is still in bootloader mode though.
                    response = RunCommand("conf term user");    //Automatically places us in user mode.  Might work if device is in manual mode.
                    response = RunCommand("hello?");
                    if (response.Success)
                    {
                        if (response.TerminalResponse != null && response.TerminalResponse.Count >= 1 && response.TerminalResponse[0].Length > 5)
                        {
                            //This line is some form of greeting.
                            return true;
                        }
                        else
                        {
                            //The response wasn't great, but at least the port is still open.
                            return false;
                        }

                    }
                    else
                    {
                        //Having tried to unlock the lock and still failed, we know the comms have failed.
                        return false;
                    }
                }
                else
                {
                    //The comms probably failed.
                    return false;
                }
            }
        }
        /// <summary>
        /// Send a command and wait for a response
        /// </summary>
        /// <param name="Command">Command string to send</param>
        /// <returns>Response object</returns>
        /// <remarks></remarks>
        public override SynchronousResponseReader RunCommand(string Command)
        {
            using (var _lock = new TerminalCommsLock(mParent))
            {
                // The port address in angle brackets is what routes the command through the
                // controller.
                var TerminalResult = mParent.RunCommand(Command + " <" + mPort + ">");

                //Locally wrap errors
                if (TerminalResult.Success == false)
                {
                    mLastErrors.Clear();
                    List<string> errors = mParent.GetLastError();
                    // Assumes the parent has at least one recorded error; an empty list throws.
                    mLastErrors.Add(errors[errors.Count - 1]);
                }

                if (TerminalResult.TerminalResponse != null && TerminalResult.TerminalResponse.Count > 0)
                {
                    // A port with no module answering is reported as a TIMEOUT with no lines.
                    if (IsArrayControllerDisconnect(TerminalResult.TerminalResponse[0]))
                    {
                        TerminalResult.Error = "TIMEOUT";
                        mLastErrors.Clear();
                        mLastErrors.Add("Port not responding");
                        TerminalResult.TerminalResponse.Clear();
                    }
                    //Strip off the port adddress from the responses.
                    for (int i = 0; i < TerminalResult.TerminalResponse.Count; i++)
                    {
                        TerminalResult.TerminalResponse[i] = StripPortAddress(TerminalResult.TerminalResponse[i]);
                    }
                }
                return TerminalResult;
            }
        }//RunCommand


        /// <summary>
        /// Run a terminal command asynchronously. This starts the process, and just returns. To monitor
        /// its progress use the AsyncResponseReader object - see class comments
        /// </summary>
        /// <param name="Command">Command string to be sent</param>
        /// <param name="ReadType">Completion timeout reach or specific prompt - use the prompt method if you can for speed</param>
        /// <param name="ParseMode"></param>
        /// <returns>A response object to monitor the ongoing command</returns>
        /// <remarks></remarks>
        public override AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode)
        {
            //Our responese won't have a port identifier in it, because it will come from the main array controller.
            return mParent.BeginTerminalCommand(Command + " <" + mPort + ">", ReadType, ReaderParseMode.StripTerminalAddress);
        }
        /// <summary>
        /// Send the command required to enter bootloader mode
        /// </summary>
        public override bool SetToBootloaderMode()
        {
            string Cmd = "conf mode boot";
            using (var _lock = new TerminalCommsLock(mParent))
            {
                mParent.RunCommand(Cmd + " <" + mPort + ">");
            }
            // Always reports success; the response to the command is not examined.
            return true;
        }

        /// <summary>
        /// Is the port connection open
        /// </summary>
        /// <returns>True if open</returns>
        /// <remarks></remarks>
        public override bool IsPortOpen
        {
            get
            {
                using (var _lock = new TerminalCommsLock(mParent))
                {
                    return mIsPortOpen;
                }

            }
        }

        /// <summary>
        /// Inter Command Timeout
        /// </summary>
        /// <remarks></remarks>
        public override uint Timeout
        {
            get { return mParent.Timeout; }
            set { mParent.Timeout = value; }
        }
    }
    #endregion
   
    #region Lock object

    /// <summary>
    /// Create a lifetime object to automate entering and leaving a lock section
    /// </summary>
    /// <remarks></remarks>
    public class TerminalCommsLock : IDisposable
    {
        private static ConcurrentDictionary<ITerminalComms, Object> mLocks = new ConcurrentDictionary<ITerminalComms, object>();
        private ITerminalComms mCurrentConn;
        private bool mLocked;
        /// <summary>
        /// When we first create a lock, add it to our static collection of locks
        /// </summary>
        /// <param name="CommsToLock"></param>
        /// <remarks></remarks>
        public TerminalCommsLock(ITerminalComms CommsToLock)
        {
            mCurrentConn = CommsToLock;
            // One lock object per connection, created on first use and kept; reentrant through
            // Monitor, so nested locks on the same thread are allowed.
            mLocks.TryAdd(CommsToLock, new Object());
            System.Threading.Monitor.Enter(mLocks[mCurrentConn]);
        }

        public void Dispose()
        {
            // Must be disposed on the thread that created it, because Monitor.Exit requires the
            // owning thread.
            System.Threading.Monitor.Exit(mLocks[mCurrentConn]);
        }

    }
    #endregion
}
