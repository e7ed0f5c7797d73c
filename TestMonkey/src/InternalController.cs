using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Renmeza.Torridon.BaseForm;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.ModuleSelector;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Terminal;

namespace TestMonkey
{
    /// <summary>
    /// The hidden controller beneath the screens. One controller at a time may drive the modules
    /// (device locks are held per process), so it holds a lock file in the common application data
    /// folder for as long as it runs. It finds modules through LocateDevices, opens a module's
    /// screen, and handles changing module and a module that stops answering.
    /// </summary>
    public class InternalController : Form
    {
        private static readonly string LockFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TestMonkey", "TestMonkey.lock");

        private FileStream mAccessLock;
        private ModuleSelectionScreen mSelectionScreen;
        private AbstractMainScreen mMainScreen;

        public InternalController()
        {
            ShowInTaskbar = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LockFile));
                mAccessLock = new FileStream(LockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                mAccessLock.Lock(0, 1);
            }
            catch (IOException)
            {
                // Another TestMonkey holds the lock.
                if (mAccessLock != null) mAccessLock.Dispose();
                mAccessLock = null;
                AccessControlRequiresExit = true;
                return;
            }
            Locator = new LocateDevices(new LocateParameters { openParameters = new OpenParameters() });
            ApplySettings();
        }

        public bool AccessControlRequiresExit { get; private set; }

        internal LocateDevices Locator { get; private set; }

        public ModuleSelectionScreen SelectionScreen
        {
            get
            {
                if (mSelectionScreen == null || mSelectionScreen.IsDisposed) mSelectionScreen = new ModuleSelectionScreen(this);
                return mSelectionScreen;
            }
        }

        /// <summary>
        /// Gives LocateDevices the stored settings.
        /// </summary>
        internal void ApplySettings()
        {
            Locator.LanTimeout = SettingsScreen.LanTimeout;
            Locator.UsbTimeout = SettingsScreen.UsbTimeout;
            Locator.SerialTimeout = SettingsScreen.SerialTimeout;
            Locator.ConnectionPreferenceOrder = SettingsScreen.ConnectionOrder;
            Locator.UdpEnabled = SettingsScreen.UdpEnabled;
            Locator.UdpBroadcastEnabled = SettingsScreen.UdpBroadcastEnabled;
        }

        /// <summary>
        /// Connects to the module and opens its screen in place of the selection screen.
        /// </summary>
        internal void OpenModule(AttachedDevice Device)
        {
            StartDebugLog();
            ITorridonBaseModule module = Locator.ConnectToDevice(Device) ? CreateModuleForDevice(Device) : null;
            if (module == null)
            {
                Device.CloseConnection();
                MessageBox.Show(mSelectionScreen, "Unable to open " + Device.IdentityInfo.PrimarySerialNumber + " as a power module", "Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            PowerMainScreen screen = new PowerMainScreen((TorridonPowerModule)module, this);
            screen.Icon = mSelectionScreen.Icon;
            // Closing the module's screen ends the program, unless the user is changing module.
            screen.FormClosed += delegate { if (mMainScreen == screen) mSelectionScreen.Close(); };
            mMainScreen = screen;
            mSelectionScreen.Hide();
            screen.Show();
        }

        /// <summary>
        /// A power module's part number gives a TorridonPowerModule; any other device gives null.
        /// </summary>
        public ITorridonBaseModule CreateModuleForDevice(AttachedDevice Device)
        {
            try
            {
                return new TorridonPowerModule(Device);
            }
            catch (ArgumentException)
            {
                // No power-module model for this part number.
                return null;
            }
        }

        /// <summary>
        /// Closes the module's screen (its connection is already closed) and goes back to the
        /// selection screen.
        /// </summary>
        public void ChildFormChangeModule(AbstractMainScreen Screen)
        {
            mMainScreen = null;
            Screen.Close();
            mSelectionScreen.Show();
        }

        /// <summary>
        /// Tells the user the module stopped answering; if it answers again when asked, the screen
        /// goes back to live, otherwise it carries on in demo mode.
        /// </summary>
        public void DisplayDisconnectMessage(AbstractMainScreen Screen)
        {
            AttachedDevice device = Screen.Module.Device;
            while (MessageBox.Show(Screen, "The connection to " + device.IdentityInfo.PrimarySerialNumber + " was lost.\n\nRetry to connect to it again, or Cancel to carry on in demo mode.", "Module Disconnected", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry)
            {
                if (Locator.ConnectToDevice(device) && device.ExecuteTerminalCommand("hello?").Success)
                {
                    Screen.SwitchToLiveMode(device);
                    Screen.RestoreTimers();
                    return;
                }
                device.CloseConnection();
            }
            Screen.SwitchToDemoMode();
        }

        public void ExceptionThrown(object Sender, Exception Exc)
        {
            Trace.TraceError("Unhandled exception: " + Exc);
            MessageBox.Show(Exc.Message, "TestMonkey Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Stops the scans, closes every connection and frees the access lock.
        /// </summary>
        public void InternalController_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Locator != null) Locator.Close();
            if (mAccessLock != null)
            {
                mAccessLock.Dispose();
                mAccessLock = null;
            }
        }

        /// <summary>
        /// From the first connection on, the trace goes to DebugLog.txt, which the screens open.
        /// </summary>
        private void StartDebugLog()
        {
            string debugLog = Path.Combine(Application.CommonAppDataPath, "DebugLog.txt");
            foreach (TraceListener listener in Trace.Listeners)
            {
                if (listener.Name == debugLog) return;
            }
            Trace.Listeners.Add(new TextWriterTraceListener(debugLog, debugLog));
        }
    }
}
