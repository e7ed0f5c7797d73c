using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.ModuleSelector
{
    /// <summary>
    /// The settings the controller gives LocateDevices (timeouts, connection types in order of
    /// preference, UDP queries and broadcasts) and the aliases of modules, kept as "name=value"
    /// lines in Settings.txt in the user's application data folder, and the window that edits them.
    /// </summary>
    public class SettingsScreen : Form
    {
        private static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TestMonkey", "Settings.txt");
        private const string AliasPrefix = "alias.";
        private static Dictionary<string, string> mSettings;

        public static uint LanTimeout { get { return Convert.ToUInt32(Get("LanTimeout", "3000")); } }
        public static uint UsbTimeout { get { return Convert.ToUInt32(Get("UsbTimeout", "1000")); } }
        public static uint SerialTimeout { get { return Convert.ToUInt32(Get("SerialTimeout", "1000")); } }
        public static bool UdpEnabled { get { return Get("UdpEnabled", "true") == "true"; } }
        /// <summary>
        /// Broadcasts go to every machine on the network, so they stay off unless the user sets them.
        /// </summary>
        public static bool UdpBroadcastEnabled { get { return Get("UdpBroadcastEnabled", "false") == "true"; } }

        public static EnumeratedDeviceTarget.CommsType[] ConnectionOrder
        {
            get
            {
                return Get("ConnectionOrder", "Usb,Rest,Tcp,Telnet,Serial,ArrayController").Split(',')
                    .Select(type => (EnumeratedDeviceTarget.CommsType)Enum.Parse(typeof(EnumeratedDeviceTarget.CommsType), type.Trim(), true)).ToArray();
            }
        }

        /// <summary>
        /// The alias the user gave the module with this serial number, or null.
        /// </summary>
        public static string GetStoredAlias(string SerialNumber)
        {
            string alias = Get(AliasPrefix + SerialNumber, "");
            return alias == "" ? null : alias;
        }

        private static string Get(string Name, string Default)
        {
            if (mSettings == null)
            {
                mSettings = new Dictionary<string, string>();
                if (File.Exists(SettingsFile))
                {
                    foreach (string line in File.ReadAllLines(SettingsFile))
                    {
                        int equals = line.IndexOf('=');
                        if (equals > 0) mSettings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            string value;
            return mSettings.TryGetValue(Name, out value) ? value : Default;
        }

        private readonly TextBox mText;

        /// <summary>
        /// Edits the settings as their "name=value" lines (aliases as "alias.SERIAL=name").
        /// </summary>
        public SettingsScreen()
        {
            Text = "Settings";
            ClientSize = new Size(460, 320);
            StartPosition = FormStartPosition.CenterParent;
            mText = new TextBox { Name = "tbSettings", Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, Font = new Font(FontFamily.GenericMonospace, 9) };
            string[] names = { "LanTimeout", "UsbTimeout", "SerialTimeout", "ConnectionOrder", "UdpEnabled", "UdpBroadcastEnabled" };
            string[] values = { LanTimeout.ToString(), UsbTimeout.ToString(), SerialTimeout.ToString(), string.Join(",", ConnectionOrder), UdpEnabled ? "true" : "false", UdpBroadcastEnabled ? "true" : "false" };
            mText.Lines = names.Select((name, i) => name + "=" + values[i])
                .Concat(mSettings.Where(setting => setting.Key.StartsWith(AliasPrefix)).Select(setting => setting.Key + "=" + setting.Value)).ToArray();
            Button save = new Button { Name = "bSave", Text = "Save", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            save.Click += delegate { Save(mText.Lines); };
            Controls.Add(mText);
            Controls.Add(save);
        }

        private static void Save(string[] Lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllLines(SettingsFile, Lines);
            mSettings = null;
        }
    }
}
