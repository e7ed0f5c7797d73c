using System;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;
using TestMonkey;

namespace Renmeza.Torridon.BaseForm
{
    /// <summary>
    /// The first screen: the modules found (sub-modules under their controller or enclosure), a
    /// scan, a search at an IP address, a scan for a controller's sub-modules, the settings, and
    /// connecting to the selected module.
    /// </summary>
    public class ModuleSelectionScreen : Form
    {
        private readonly InternalController mController;
        private readonly TreeView mModules;
        private readonly TextBox mIpAddress;
        private readonly Label mStatus;
        private readonly Timer mStatusTimer;
        private volatile bool mListChanged;

        public ModuleSelectionScreen(InternalController Controller)
        {
            mController = Controller;
            Text = "TestMonkey 2 - Select a Module";
            ClientSize = new Size(680, 400);
            StartPosition = FormStartPosition.CenterScreen;

            mModules = new TreeView { Name = "treeModules", Dock = DockStyle.Fill, HideSelection = false };
            mModules.NodeMouseDoubleClick += delegate { Connect(); };
            mIpAddress = new TextBox { Name = "tbIpAddress", Width = 140 };
            mStatus = new Label { Name = "labScanStatus", Dock = DockStyle.Bottom, Height = 20, Text = "Ready" };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            buttons.Controls.Add(NewButton("bScan", "Scan", delegate { ShowErrors(mController.Locator.RefreshList()); }));
            buttons.Controls.Add(mIpAddress);
            buttons.Controls.Add(NewButton("bSearchIp", "Search IP", delegate { SearchIp(); }));
            buttons.Controls.Add(NewButton("bScanSubModules", "Scan Sub-Modules", delegate { ScanSubModules(); }));
            buttons.Controls.Add(NewButton("bSettings", "Settings", delegate { EditSettings(); }));
            buttons.Controls.Add(NewButton("bConnect", "Connect", delegate { Connect(); }));
            Controls.Add(mModules);
            Controls.Add(buttons);
            Controls.Add(mStatus);

            LocateDevices.DeviceConnectionChangedHandler listChanged = delegate { mListChanged = true; };
            mController.Locator.NewDeviceWasDiscovered += listChanged;
            mController.Locator.DeviceConnectionsWereChanged += listChanged;
            mController.Locator.DeviceWasRemoved += listChanged;
            mStatusTimer = new Timer { Interval = 250, Enabled = true };
            mStatusTimer.Tick += StatusTimer_Tick;
            Shown += delegate { ShowErrors(mController.Locator.RefreshList()); };
        }

        public Icon ScreenIcon
        {
            set { Icon = value; }
        }

        private Button NewButton(string Name, string Text, EventHandler Click)
        {
            Button button = new Button { Name = Name, Text = Text, AutoSize = true };
            button.Click += Click;
            return button;
        }

        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            string status = mController.Locator.ScanStatus;
            mStatus.Text = status ?? "Ready";
            if (mListChanged || mController.Locator.ScanJustCompleted)
            {
                mListChanged = false;
                RefreshList();
            }
        }

        /// <summary>
        /// Lists the modules found, each with the modules that hang off it.
        /// </summary>
        private void RefreshList()
        {
            AttachedDevice selected = SelectedDevice;
            mModules.BeginUpdate();
            mModules.Nodes.Clear();
            foreach (AttachedDevice device in mController.Locator.AttachedDevices)
            {
                if (device.ParentDevice == null)
                {
                    AddNode(mModules.Nodes, device, selected);
                }
            }
            mModules.ExpandAll();
            mModules.EndUpdate();
        }

        private void AddNode(TreeNodeCollection Nodes, AttachedDevice Device, AttachedDevice Selected)
        {
            string connection = " [" + string.Join(", ", Device.AvailableConnectionTypes.Keys) + (Device.DeviceTarget == null ? "" : " " + (Device.DeviceTarget.DevicePath ?? Device.DeviceTarget.Address)) + "]";
            TreeNode node = Nodes.Add(Device.IdentityInfo.PrimarySerialNumber + " - " + Device.IdentityInfo.Name + " (" + Device.IdentityInfo.PartNumber + ")" + connection);
            node.Tag = Device;
            if (Device == Selected) mModules.SelectedNode = node;
            foreach (AttachedDevice child in mController.Locator.FindChildren(Device))
            {
                AddNode(node.Nodes, child, Selected);
            }
        }

        private AttachedDevice SelectedDevice
        {
            get { return mModules.SelectedNode == null ? null : (AttachedDevice)mModules.SelectedNode.Tag; }
        }

        private void SearchIp()
        {
            if (mIpAddress.Text.Trim().Length > 0)
            {
                mController.Locator.SearchForDeviceAtIpAddress(new string[] { mIpAddress.Text });
            }
        }

        private void ScanSubModules()
        {
            AttachedDevice controller = SelectedDevice;
            if (controller == null || !controller.IsController)
            {
                MessageBox.Show(this, "Select an array controller first", "Scan Sub-Modules");
                return;
            }
            string error;
            mController.Locator.SearchForControllerSubDevices(controller, true, out error);
            if (error != null) MessageBox.Show(this, error, "Scan Sub-Modules", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void EditSettings()
        {
            using (Renmeza.Torridon.ModuleSelector.SettingsScreen settings = new Renmeza.Torridon.ModuleSelector.SettingsScreen())
            {
                if (settings.ShowDialog(this) == DialogResult.OK) mController.ApplySettings();
            }
        }

        private void Connect()
        {
            AttachedDevice device = SelectedDevice;
            if (device == null)
            {
                MessageBox.Show(this, "Select a module first", "Connect");
                return;
            }
            mController.OpenModule(device);
        }

        private void ShowErrors(System.Collections.Generic.List<string> Errors)
        {
            if (Errors.Count > 0) MessageBox.Show(this, string.Join("\n", Errors), "Scan", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
