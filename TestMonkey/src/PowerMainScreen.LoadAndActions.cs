/*
 * Sets up the power-module screen on load and handles its buttons and timers. OnLoad fills combo
 * boxes, enables or hides controls by the features the module reports, syncs control values, seeds
 * the table behind the three stacked chart areas and shows self-test results. Only after that does
 * it start the timers that redraw the chart and poll status. Click handlers send module commands,
 * log each response through LogCmdResponse and refresh readings with UpdateAllMeasurements. The
 * mIsSyncing flag marks programmatic control changes, and script lines go either to an open script
 * window or to a capped buffer that is replayed into the next one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Terminal;
using System.Threading;

namespace TestMonkey {
    public partial class PowerMainScreen : AbstractMainScreen {

        #region Screen Setup

        /// <summary>
        /// All setup runs inside one try, so an exception at any step skips every later step,
        /// including the timers and the mFormLoading reset, and is reported through
        /// ExceptionThrown. The order matters: option lists and labels are filled before selections
        /// are made, and the timers are enabled last, after mPushChartData exists, because
        /// timerPushGraph_Tick binds the chart to that table.
        /// </summary>
        protected override void OnLoad(object sender, System.EventArgs e) {

            try {

                //Create new child forms
                mEventView = new ScriptLogViewer(mControllerClass);
                // The viewer created here keeps receiving raw script lines from
                // mModule_ScriptLineSent for as long as it is not disposed.
                mEventView.EventMode = true;

                //Set max/min limits of the controls based on those limits given by the module.
                numeric12vDcLevel.Minimum = 0;
                // The bounds are fixed constants, not read from the module. In WinForms, assigning
                // a NumericUpDown Value outside [Minimum, Maximum] throws
                // ArgumentOutOfRangeException, so later syncs depend on module values staying
                // within 0..14400 and 0..6000.
                numeric12vDcLevel.Maximum = 14400;
                numeric5vDcLevel.Minimum = 0;
                numeric5vDcLevel.Maximum = 6000;

                //Add items in the child dialogues output editor and pattern editor UserControls that 
                //change depending on the connected module.
                comboAveMode.Items.Add("0: No Averaging / 250KHz");
                // Items are added in ascending order, so an item's index is its position in this
                // list. Each step doubles the averaging count and halves the rate shown in the
                // text, from 250KHz at index 0 to 7Hz at index 15.
                comboAveMode.Items.Add("2: 8uS / 125KHz");
                comboAveMode.Items.Add("4: 16uS / 62.5KHz");
                comboAveMode.Items.Add("8: 32uS / 31.25KHz");
                comboAveMode.Items.Add("16: 64uS / 15.63KHz");
                comboAveMode.Items.Add("32: ~0.13mS / 7.81KHz");
                comboAveMode.Items.Add("64: ~0.25mS / 3.91KHz");
                comboAveMode.Items.Add("128: ~0.5mS / 1.95KHz");
                comboAveMode.Items.Add("256: ~1mS / 980Hz");
                comboAveMode.Items.Add("512: ~2mS / 488Hz");
                comboAveMode.Items.Add("1k: ~4.1mS / 244Hz");
                comboAveMode.Items.Add("2k: ~8.2mS / 122Hz");
                comboAveMode.Items.Add("4k: ~16.4mS / 61Hz");
                comboAveMode.Items.Add("8k: ~32.8mS / 30Hz");
                comboAveMode.Items.Add("16k: ~65.5mS / 15Hz");
                comboAveMode.Items.Add("32k: ~131mS / 7Hz");

                //Output mode is used further down the line to set the
                //selection of the output mode combo box
                string tempOutputMode;
                // The mode read here lands in tempOutputMode. CheckCableStatus receives it by ref
                // and may change it before it is used below to select the output mode item.
                mModule.GetOutputMode(out tempOutputMode, true);
                
                //Initially set the status of the cable
                mModule.CheckCableStatus(ref tempOutputMode);

                //Refresh the details of the current output mode and available output modes
                mModule.RefreshDetailedOutputMode();
                
                //Set the values of the controls if the module has the options.
                SetControlOptions();

                //Set the contents of the output and trigger mode boxes information labels
                //by getting them from the VariableBinder file per module.
                SetControlLabels();

                //mIsSyncing is used to denote if values are through a loop of startup
                //so that any handlers do not call functionality reserved for user only.
                mIsSyncing = true;
                // mIsSyncing is already true, so the combo's change handlers can tell this
                // selection apart from a user edit. With an open-circuit cable, index -1 leaves no
                // output mode selected.
                if (mModule.CableState != TorridonPowerModule.CableStatus.OPEN_CIRCUIT)
                {
                    comboOutputMode.SelectedItem = tempOutputMode;
                }
                else
                {
                    comboOutputMode.SelectedIndex = -1;
                }
                mIsSyncing = false;

                //Add the available record trigger modes to the combobox and load up any other
                //options that specific modules have, allowing for extra functionality
                List<string> allOptions = mModule.Model_GetRecordTriggerModes();
                // There is no null check here, so the module must return a list, which may be
                // empty. The output mode switch options below are allowed to be null and are then
                // skipped.
                foreach (string option in allOptions)
                    comboRecordTriggerMode.Items.Add(option);

                allOptions = mModule.Model_GetOutputModeSwitchOptions();
                if (allOptions != null)
                    foreach (string option in allOptions)
                        comboOutputMode.Items.Add(option);

                //Triggering Options
                if (mModule.Model_TriggeringPresent())
                {
                    // The same trigger type list fills both the record and pattern trigger type
                    // boxes, so the two always offer the same choices. The pattern and power
                    // trigger mode lists are fixed strings, added in opposite orders.
                    allOptions = mModule.Model_GetRecordTriggerTypes();
                    foreach (string option in allOptions)
                    {
                        comboRecordTriggerType.Items.Add(option);
                        comboPatternTriggerType.Items.Add(option);
                    }

                    comboPatternTriggerMode.Items.Add("EXTERNAL");
                    comboPatternTriggerMode.Items.Add("MANUAL");

                    comboPowerTriggerMode.Items.Add("MANUAL");
                    comboPowerTriggerMode.Items.Add("EXTERNAL");

                    allOptions = mModule.Model_GetTriggerOutModes();
                    foreach (string option in allOptions)
                        comboTriggerOutAction.Items.Add(option);

                    // The power trigger controls are only ever enabled here. When triggering is
                    // present but the pre-trigger offset is not, their enabled state is left
                    // unchanged.
                    if (mModule.Model_PreTriggerOffset_Present())
                    {
                        labPowerTriggerMode.Enabled = true;
                        comboPowerTriggerMode.Enabled = true;
                    }
                }
                else
                {
                    // Without triggering, trigger-out action shrinks to a single disabled "NONE"
                    // entry. If threshold record triggering is also absent, the whole group and
                    // every threshold control are disabled. Otherwise the group stays usable,
                    // renamed "Threshold Trigger", with only its action label and combo disabled.
                    comboTriggerOutAction.Items.Clear();
                    comboTriggerOutAction.Items.Add("NONE");
                    comboTriggerOutAction.Enabled = false;
                    if (!mModule.Model_ThresholdRecordTrigger_Present())
                    {
                        groupTriggerOutAction.Enabled = false;
                        numeric12vCurrentThresh.Enabled = false;
                        numeric12vPowerThresh.Enabled = false;
                        numeric5vCurrentThresh.Enabled = false;
                        numeric5vPowerThresh.Enabled = false;
                        labTrigOutThresh_1.Enabled = false;
                        labTrigOutThresh_2.Enabled = false;
                        comboTrigOut12vPower.Enabled = false;
                        comboTrigOut12vCurrent.Enabled = false;
                        comboTrigOut5vPower.Enabled = false;
                        comboTrigOut5vCurrent.Enabled = false;
                    }
                    else
                    {
                        groupTriggerOutAction.Enabled = true;
                        groupTriggerOutAction.Text = "Threshold Trigger";
                        labTriggerOutAction.Enabled = false;
                        comboTriggerOutAction.Enabled = false;
                    }
                    // In both no-trigger cases the pattern and power trigger controls and the
                    // trigger-in indicators are disabled.
                    comboPatternTriggerMode.Enabled = false;
                    comboPatternTriggerType.Enabled = false;
                    labExtRunTriggerMode.Enabled = false;
                    labExtRunTriggerType.Enabled = false;

                    labTriggerInLight.Enabled = false;
                    labelTriggerInStatus.Enabled = false;

                    labPowerTriggerMode.Enabled = false;
                    comboPowerTriggerMode.Enabled = false;
                }

                //Set the output voltage limits (Voltage clamp) if relevant
                if (mModule.Model_OutputVoltageLimit_Present())
                {
                    numeric5vOutputVoltageLimit.Enabled = true;
                    numeric12vOutputVoltageLimit.Enabled = true;
                }
                else
                {
                    //5v output
                    numeric5vOutputVoltageLimit.Enabled = false;
                    // When the limit feature is absent, the disabled boxes get a 0..int.MaxValue
                    // range, so assigning them any non-negative int during a later sync cannot
                    // throw an out-of-range error.
                    numeric5vOutputVoltageLimit.Minimum = 0;
                    numeric5vOutputVoltageLimit.Maximum = int.MaxValue;

                    //12v output
                    numeric12vOutputVoltageLimit.Enabled = false;
                    numeric12vOutputVoltageLimit.Minimum = 0;
                    numeric12vOutputVoltageLimit.Maximum = int.MaxValue;

                    //Groups and Labels
                    labOutputLimit12v.Enabled = false;
                    labOutputLimit5v.Enabled = false;
                    groupOutputLimit.Enabled = false;
                }

                //Set the record memory options
                if (mModule.Model_PreTriggerOffset_Present())
                {
                    // With a pre-trigger offset, the manual trigger button reads "Record Enable"
                    // and the buffer and memory status labels, the pre-record input and the stop
                    // button are shown. Otherwise the button reads "Start Recording", gets a
                    // tooltip, and all of those are hidden.
                    labBufferStatus.Visible = true;
                    labMemoryState.Visible = true;
                    bManualTrigger.Text = "Record Enable";
                    numericPreRecord.Visible = true;
                    labPreTrigBuffer.Visible = true;
                    labMemState.Visible = true;
                    labRecState.Visible = true;
                    labMemoryState.Visible = true;
                    labBufferStatus.Visible = true;
                    bStopRecord.Visible = true;
                }
                else
                {
                    labBufferStatus.Visible = false;
                    labMemoryState.Visible = false;
                    bManualTrigger.Text = "Start Recording";
                    toolTip1.SetToolTip(bManualTrigger, "Starts recording the output immediately");
                    numericPreRecord.Visible = false;
                    labPreTrigBuffer.Visible = false;
                    labMemState.Visible = false;
                    labRecState.Visible = false;
                    labMemoryState.Visible = false;
                    labBufferStatus.Visible = false;
                    bStopRecord.Visible = false;
                }

                //See if this module allows the memory depth to be changed
                if (mModule.Model_MemorySizable_Present())
                {
                    // tbRecordTime is read-only in both branches; only the memory depth
                    // editability differs. Without sizable memory the depth is pinned to 100,
                    // which must lie inside numericMemoryDepth's range or the assignment throws.
                    tbRecordTime.ReadOnly = true;
                    numericMemoryDepth.ReadOnly = false;
                }
                else
                {
                    numericMemoryDepth.ReadOnly = true;
                    numericMemoryDepth.Value = 100;
                    tbRecordTime.ReadOnly = true;
                }

                //Sync again with module to refresh VariableBindings
                SetControlLabels();

                // Labels and options are synced again after the feature-dependent setup so the
                // controls reflect the module. mIsSyncing wraps SetControlOptions because it
                // writes control values whose change handlers would otherwise act as user edits.
                mIsSyncing = true;
                SetControlOptions();
                mIsSyncing = false;

                // A false result is reported, but it does not stop the load; the steps below still
                // run.
                if (!SetupAfterConnection())
                {
                    ExceptionThrown("Failed to setup module correctly", true);
                }

                // Discards script lines buffered during load, so the first script window opened
                // later starts without them. Measurements are then refreshed and a third label and
                // option pass keeps the controls in line with those readings.
                mScriptLog.Clear();
                UpdateAllMeasurements();
                SetControlLabels();

                mIsSyncing = true;
                SetControlOptions();
                mIsSyncing = false;

                //Setup graphs for push interface
                mPushChartData = new DataTable();
                // Seven float columns, one per chart series. The series bind to them by name
                // through DataBindY, so renaming a column means changing every bind call here and
                // in timerPushGraph_Tick.
                mPushChartData.Columns.Add("5v Voltage", typeof(float));
                mPushChartData.Columns.Add("12v Voltage", typeof(float));
                mPushChartData.Columns.Add("5v Current", typeof(float));
                mPushChartData.Columns.Add("12v Current", typeof(float));
                mPushChartData.Columns.Add("5v Power", typeof(float));
                mPushChartData.Columns.Add("12v Power", typeof(float));
                mPushChartData.Columns.Add("Total Power", typeof(float));

                // Last current readings below 6 are plotted as 0; anything else is plotted as
                // read. For example, mLast5iValue 4 gives 0 and 40 gives 40. These seed values go
                // into every starting row.
                int offsetCurrent5v;
                if (mLast5iValue < 6)
                    offsetCurrent5v = 0;
                else
                    offsetCurrent5v = mLast5iValue;

                int offsetCurrent12v;
                if (mLast12iValue < 6)
                    offsetCurrent12v = 0;
                else
                    offsetCurrent12v = mLast12iValue;

                // PUSH_CHART_LENGTH identical rows make the chart open with a full-width flat
                // history at the last readings instead of empty. Voltages are divided by 1000.0f
                // for the "V" axis, so a stored 12000 plots as 12.0.
                for (int i = 0; i < PUSH_CHART_LENGTH; i++)
                    mPushChartData.Rows.Add(new object[] { mLast5vValue / 1000.0f, mLast12vValue / 1000.0f, offsetCurrent5v, offsetCurrent12v, mLast5pValue, mLast12pValue });

                // Series are cleared first because adding a series whose name already exists
                // throws ArgumentException. Each series colour is copied to its matching label,
                // which serves as the legend, so chart legends are cleared.
                chartPushVoltage.Series.Clear();
                chartPushVoltage.Series.Add("5v Voltage");
                chartPushVoltage.Series.Add("12v Voltage");
                chartPushVoltage.Series["5v Voltage"].Color = Color.Red;
                chartPushVoltage.Series["5v Voltage"].ChartArea = "VoltageArea";
                lab5v.ForeColor = Color.Red;
                chartPushVoltage.Series["12v Voltage"].Color = Color.Blue;
                chartPushVoltage.Series["12v Voltage"].ChartArea = "VoltageArea";
                lab12v.ForeColor = Color.Blue;
                chartPushVoltage.Series["5v Voltage"].BorderWidth = 2;
                chartPushVoltage.Series["12v Voltage"].BorderWidth = 2;
                chartPushVoltage.Series["5v Voltage"].ChartType = SeriesChartType.FastLine;
                // DataBindY takes Y values from the named column of the view, and each point's X
                // is its row position. The "VoltageArea", "CurrentArea" and "PowerArea" chart
                // areas must already exist in the chart, or the area indexers here throw.
                chartPushVoltage.Series["5v Voltage"].Points.DataBindY(mPushChartData.DefaultView, "5V Voltage");
                chartPushVoltage.Series["12v Voltage"].ChartType = SeriesChartType.FastLine;
                chartPushVoltage.Series["12v Voltage"].Points.DataBindY(mPushChartData.DefaultView, "12V Voltage");
                // Only the voltage axis gets a fixed 0..15 range; the current and power axes keep
                // automatic scaling.
                chartPushVoltage.ChartAreas["VoltageArea"].AxisY.Minimum = 0;
                chartPushVoltage.ChartAreas["VoltageArea"].AxisY.Maximum = 15.0;
                chartPushVoltage.Legends.Clear();
                chartPushVoltage.ChartAreas["VoltageArea"].AxisY.Title = "V";

                chartPushVoltage.Series.Add("5v Current");
                chartPushVoltage.Series.Add("12v Current");
                chartPushVoltage.Series["5v Current"].Color = Color.PaleVioletRed;
                chartPushVoltage.Series["5v Current"].ChartArea = "CurrentArea";
                lab5i.ForeColor = Color.PaleVioletRed;
                chartPushVoltage.Series["12v Current"].Color = Color.DeepSkyBlue;
                chartPushVoltage.Series["12v Current"].ChartArea = "CurrentArea";
                lab12i.ForeColor = Color.DeepSkyBlue;
                chartPushVoltage.Series["5v Current"].BorderWidth = 2;
                chartPushVoltage.Series["12v Current"].BorderWidth = 2;
                chartPushVoltage.Series["5v Current"].ChartType = SeriesChartType.FastLine;
                chartPushVoltage.Series["5v Current"].Points.DataBindY(mPushChartData.DefaultView, "5V Current");
                chartPushVoltage.Series["12v Current"].ChartType = SeriesChartType.FastLine;
                chartPushVoltage.Series["12v Current"].Points.DataBindY(mPushChartData.DefaultView, "12V Current");
                chartPushVoltage.Legends.Clear();
                chartPushVoltage.ChartAreas["CurrentArea"].AxisY.Title = "mA";

                chartPushVoltage.Series.Add("5v Power");
                chartPushVoltage.Series.Add("12v Power");
                chartPushVoltage.Series.Add("Total Power");
                chartPushVoltage.Series["5v Power"].Color = Color.MediumPurple;
                chartPushVoltage.Series["5v Power"].ChartArea = "PowerArea";
                lab5p.ForeColor = Color.MediumPurple;
                chartPushVoltage.Series["12v Power"].Color = Color.Cyan;
                chartPushVoltage.Series["12v Power"].ChartArea = "PowerArea";
                lab12p.ForeColor = Color.Cyan;
                chartPushVoltage.Series["Total Power"].Color = Color.Gray;
                chartPushVoltage.Series["Total Power"].ChartArea = "PowerArea";
                labTotalPower.ForeColor = Color.Gray;
                chartPushVoltage.Series["5v Power"].BorderWidth = 2;
                chartPushVoltage.Series["12v Power"].BorderWidth = 2;
                chartPushVoltage.Series["Total Power"].BorderWidth = 2;
                chartPushVoltage.Series["5v Power"].ChartType = SeriesChartType.FastLine;
                chartPushVoltage.Series["5v Power"].Points.DataBindY(mPushChartData.DefaultView, "5V Power");
                chartPushVoltage.Series["12v Power"].ChartType = SeriesChartType.FastLine;
                chartPushVoltage.Series["12v Power"].Points.DataBindY(mPushChartData.DefaultView, "12V Power");
                chartPushVoltage.Series["Total Power"].ChartType = SeriesChartType.FastLine;
                chartPushVoltage.Series["Total Power"].Points.DataBindY(mPushChartData.DefaultView, "Total Power");
                chartPushVoltage.Legends.Clear();
                chartPushVoltage.ChartAreas["PowerArea"].AxisY.Title = "mW";

                // Current is aligned to voltage and power to current, vertically with every
                // alignment style, so the three stacked areas share plot width and their X axes
                // line up.
                chartPushVoltage.ChartAreas["CurrentArea"].AlignWithChartArea = "VoltageArea";
                chartPushVoltage.ChartAreas["CurrentArea"].AlignmentOrientation = AreaAlignmentOrientations.Vertical;
                chartPushVoltage.ChartAreas["CurrentArea"].AlignmentStyle = AreaAlignmentStyles.All;
                chartPushVoltage.ChartAreas["PowerArea"].AlignWithChartArea = "CurrentArea";
                chartPushVoltage.ChartAreas["PowerArea"].AlignmentOrientation = AreaAlignmentOrientations.Vertical;
                chartPushVoltage.ChartAreas["PowerArea"].AlignmentStyle = AreaAlignmentStyles.All;

                //Setup the self failure reporting panel
                List<string> testState;
                // A null or empty state list leaves the fault label untouched. Only a first entry
                // equal to "OK" counts as a pass. Otherwise each entry is added to mModuleFaults
                // once, so repeated loads do not duplicate it. For example, ["A","B"] produces the
                // message "...error:" followed by "\n\t* A\n\t* B".
                mModule.GetTestState(out testState);

                if ((testState != null) && (testState.Count > 0))
                {
                    if (testState[0] != "OK")
                    {
                        foreach (String state in testState)
                        {
                            if (!mModuleFaults.Contains(state))
                            {
                                mModuleFaults.Add(state);
                            }
                        }

                        labFaults.BackColor = FailColor;
                        labFaults.Text = "FAILURE\nDETECTED";
                        toolTip1.SetToolTip(labFaults, "Click to view failure details");
                        string errorMessage = "Unit failed self test with the following error:";
                        errorMessage += "\n\t* " + string.Join("\n\t* ", testState);
                        this.ExceptionThrown(errorMessage, false);
                    }
                    else
                    {
                        labFaults.BackColor = PassColor;
                        labFaults.Text = "Test Status\nOK";
                        toolTip1.SetToolTip(labFaults, "No failures");
                    }
                }

                //Enable timers
                timerPushGraph.Enabled = true;
                // The timers start only at the end of a load that reached this point without an
                // exception.
                timerStatus.Enabled = true;

                // Because this is the last step of the try, an exception anywhere earlier leaves
                // mFormLoading at its previous value.
                mFormLoading = false;
            }
            catch (Exception ex) { this.ExceptionThrown("Error on load of screen", true, ex); }
        }

        #endregion
        #region Events

        /// <summary>
        /// Subscribed when a script window is created in cmdScriptExecute_Click. When that window
        /// asks for a full sync, every value is re-read from the device, and a false result is
        /// reported through ExceptionThrown.
        /// </summary>
        private void mExecuteDialog_FullSync_Required() {

            if (!SyncAllFromDevice()) {
                this.ExceptionThrown("Failed to sync with Module", false);
            }
        }

        /// <summary>
        /// Each tick first runs the measurement step, then rebinds every series to mPushChartData
        /// so the chart shows the table's current rows.
        /// </summary>
        private void timerPushGraph_Tick(object sender, EventArgs e) {
            // Check that module has been connected
            if (mModule != null)
            {
                try
                {
                    // GUI Update
                    OutputMeasurementProcess_Tick();

                    // If the timer has been disabled by the time the measurement step returns, the
                    // chart is left as it is for this tick.
                    if (!timerPushGraph.Enabled)
                    {
                        return;
                    }

                    chartPushVoltage.Series["5v Voltage"].Points.DataBindY(mPushChartData.DefaultView, "5V Voltage");
                    chartPushVoltage.Series["12v Voltage"].Points.DataBindY(mPushChartData.DefaultView, "12V Voltage");

                    chartPushVoltage.Series["5v Current"].Points.DataBindY(mPushChartData.DefaultView, "5V Current");
                    chartPushVoltage.Series["12v Current"].Points.DataBindY(mPushChartData.DefaultView, "12V Current");

                    chartPushVoltage.Series["5v Power"].Points.DataBindY(mPushChartData.DefaultView, "5V Power");
                    chartPushVoltage.Series["12v Power"].Points.DataBindY(mPushChartData.DefaultView, "12V Power");

                    // Total Power is drawn only while the box is checked. Otherwise its points are
                    // cleared on every tick, so unchecking hides it at the next tick.
                    if (checkShowTotalPower.Checked)
                    {
                        chartPushVoltage.Series["Total Power"].Points.DataBindY(mPushChartData.DefaultView, "Total Power");
                    }
                    else
                    {
                        chartPushVoltage.Series["Total Power"].Points.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised while the form is closing are swallowed. At any other time
                    // they are rethrown out of the timer handler.
                    if (!mFormClosing)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Polls self-test status with the same guard as the chart tick: nothing runs before a
        /// module is set, and errors are swallowed only while the form is closing.
        /// </summary>
        private void timerStatus_Tick(object sender, EventArgs e) {
            // Check that module has been connected
            if (mModule != null)
            {
                {
                    try
                    {
                        //GUI Update
                        SelfTestProcess_Tick();

                    }
                    catch (Exception ex)
                    {
                        if (!mFormClosing)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        private void PowerMainScreen_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Timers are stopped first so no tick runs against windows that are being closed.
            StopAllTimers();

            try {
                // The try closes only child windows that are visible and not disposed; any error
                // there is ignored. The finally then closes the editor and record viewer again
                // whatever their state, while the script window is closed only in the try.
                if ((mOutputEditor != null) && (mOutputEditor.Visible) && (!mOutputEditor.IsDisposed)) {
                    mOutputEditor.Close();
                }
                if ((mRecordViewer != null) && (mRecordViewer.Visible) && (!mRecordViewer.IsDisposed)) {
                    mRecordViewer.Close();
                }
                if ((mExecuteDialog != null) && (mExecuteDialog.Visible) && (!mExecuteDialog.IsDisposed)) {
                    mExecuteDialog.Close();
                }
            }
            catch {
                //ignore
            }
            finally {
                if (mOutputEditor != null) {
                    mOutputEditor.Close();
                }

                if (mRecordViewer != null) {
                    mRecordViewer.Close();
                }
            }
        }

        private void cmdHelp_Click(object sender, EventArgs e)
        {
            // Opens the help file named by helpProvider1's HelpNamespace, with this form as
            // parent.
            Help.ShowHelp(this, helpProvider1.HelpNamespace);
        }
        
        private void cmdShowVersion_Click(object sender, EventArgs e)
        {
            // Application.ProductVersion comes from the running assembly's version attributes.
            MessageBox.Show("Version: " + Application.ProductVersion.ToString(),
                "Software Version", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void cmdSendFullState_Click(object sender, EventArgs e)
        {
            // Only shows the message; nothing is sent to the module.
            ExceptionThrown("Sorry, this function is not yet available for Power modules", false);
        }

        private void bStartStream_Click(object sender, EventArgs e) {
            // The output path and the value 5 are fixed in code; nothing on the form supplies
            // them.
            mModule.BeginDataStream("c:\\temp\\stream_test.csv", 5);
        }

        private void cmdScriptExecute_Click(object sender, EventArgs e) {
            // One script window is kept; while it is open a click only brings it to the front.
            if ((mExecuteDialog != null) && (!mExecuteDialog.IsDisposed)) {
                mExecuteDialog.Show();
                mExecuteDialog.BringToFront();
                return;
            }
            // The new window gets the module's device, this form and the LAN timeout from the
            // settings screen. Buffered lines are replayed in order and then cleared, so from here
            // on mModule_ScriptLineSent writes directly to the window. Each newly created window
            // subscribes its FullSync event once.
            mExecuteDialog = new ScriptExecuter(mModule.Device, this);
            mExecuteDialog.Timeout = Renmeza.Torridon.ModuleSelector.SettingsScreen.LanTimeout;
            foreach (CommsLogLine log in mScriptLog) {
                mExecuteDialog.AppendLogLine(log);
            }
            mScriptLog.Clear();
            mExecuteDialog.FullSync_Required += new ScriptExecuter.FullSync_Handler(mExecuteDialog_FullSync_Required);
            mExecuteDialog.Show();
        }

        private void labFaults_Click(object sender, EventArgs e) {
            // mModuleFaults is filled by OnLoad from the self-test state, so with no recorded
            // faults a click does nothing.
            if (mModuleFaults.Count > 0) {
                string message = "* " + string.Join("\n* ", mModuleFaults);
                MessageBox.Show(this, message, "Self Test Failures", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void bFaultReset_Click(object sender, EventArgs e)
        {
            bool state;
            using (new DisplayWaitCursor(this))
            {
                // mModuleInitialising stays true for the reset and a one-second sleep on the UI
                // thread, which blocks the form for that second. The using block restores the
                // cursor even if a call throws. The power-up state is then re-read before the
                // controls are updated.
                mModuleInitialising = true;
                LogCmdResponse(mModule.ResetFaultState());
                Thread.Sleep(1000);
                mModuleInitialising = false;
                mModule.GetPowerUpState(out state, true);
                UpdateScreenControls();
            }
        }

        private void panelTemperatureStatus_Click(object sender, EventArgs e) {
            // Same pattern as labFaults_Click, but listing temperature warnings; an empty list
            // makes the click do nothing.
            if (mTemperatureWarnings.Count > 0) {
                string message = "* " + string.Join("\n* ", mTemperatureWarnings);
                MessageBox.Show(this, message, "Self Test Failures", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void cmdChangeDevice_Click(object sender, EventArgs e) {
            // Nothing happens unless the user picks OK. The device connection is closed before the
            // controller is handed this form for the module change.
            if (MessageBox.Show(
                 "This will close the currently connected module", "Close Current Device?",
                 MessageBoxButtons.OKCancel,
                 MessageBoxIcon.Question) == DialogResult.OK) {
                //Close the device connection
                mModule.Device.CloseConnection();

                mControllerClass.ChildFormChangeModule(this);
            }
        }

        private void cmdExit_Click(object sender, EventArgs e) {
            // Close goes through the normal form closing path rather than ending the application
            // directly.
            Close();
        }

        /// <summary>
        /// A line is kept for the script window when no sync is running, or during a sync if
        /// mSkipLogging is set. It goes to an open script window, or else into mScriptLog, which
        /// holds at most 1000 lines: the 1001st line removes the oldest. The event view receives
        /// every line regardless of sync state.
        /// </summary>
        private void mModule_ScriptLineSent(string Text, CommsLogLine_Type Type) {
            try {
                //Log all raw script to the event viewer
                if (!mIsSyncing || mSkipLogging) {
                    if ((mExecuteDialog != null) && (!mExecuteDialog.IsDisposed)) {
                        mExecuteDialog.AppendLogLine(new CommsLogLine(Type, Text));
                    }
                    else {
                        mScriptLog.Add(new CommsLogLine(Type, Text));
                        if (mScriptLog.Count > 1000) {
                            mScriptLog.RemoveAt(0);
                        }
                    }
                }
                if ((mEventView != null) && (!mEventView.IsDisposed)) {
                    mEventView.LogLine(Text, Type);
                }
            }
            catch {
                // Any error is swallowed. A disposed event view is dropped here so later calls
                // skip it.
                if (mEventView != null && mEventView.IsDisposed) {
                    mEventView = null;
                }
            }
        }

        private void bPowerUp_Click(object sender, EventArgs e)
        {
            // RunPowerUpEvent(true) powers up; bPowerDown_Click calls it with false.
            this.Cursor = Cursors.WaitCursor;

            //Power up the device
            CommandResponse resp = mModule.RunPowerUpEvent(true);

            // If the device has failed to power on because it has moved to a state where it is forcing 3V on the output
            if (resp.Status == CommandResponse_Status.ERROR && resp.ErrorCode == 96)
            {
                // In this error case the response is not logged and the buttons are not changed.
                // Cancelling the dialog only restores the cursor.
                OutputOverrideSelect dialog = new OutputOverrideSelect();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (dialog.OverrideMode == OutputOverrideSelect.OverrideSelectResult.Override3v3)
                    {
                        // The mode is sent directly only when the combo already shows it, because
                        // assigning the selected item again raises no selection change. Otherwise
                        // the selection is changed here, outside mIsSyncing, so its handlers treat
                        // it as a user choice.
                        if (comboOutputMode.Text.Equals("3V3"))
                        {
                            LogCmdResponse(mModule.SetOutputMode("3V3"));
                        }
                        else
                        {
                            comboOutputMode.SelectedItem = "3V3";
                        }
                    }
                    else if (dialog.OverrideMode == OutputOverrideSelect.OverrideSelectResult.Override5v)
                    {
                        if (comboOutputMode.Text.Equals("5V"))
                        {
                            LogCmdResponse(mModule.SetOutputMode("5V"));
                        }
                        else
                        {
                            comboOutputMode.SelectedItem = "5V";
                        }
                    }

                    this.Cursor = Cursors.Default;
                    return;
                }

                this.Cursor = Cursors.Default;
                return;
            }

            //Log the response
            LogCmdResponse(resp);

            //Update measurements on the screen, or errors.
            UpdateAllMeasurements();

            // The buttons swap only on an OK status; on any other status both keep their current
            // state.
            if (resp.Status == CommandResponse_Status.OK)
            {
                bPowerDown.Enabled = true;
                bPowerUp.Enabled = false;
            }

            this.Cursor = Cursors.Default;
        }

        private void bPowerDown_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            //Power down the device
            CommandResponse resp = mModule.RunPowerUpEvent(false);

            //Log the response
            LogCmdResponse(resp);

            //Update measurements on the screen, or errors.
            UpdateAllMeasurements();

            // Mirrors bPowerUp_Click: the buttons swap back only on an OK response, after logging
            // and a refresh.
            if (resp.Status == CommandResponse_Status.OK)
            {
                bPowerDown.Enabled = false;
                bPowerUp.Enabled = true;
            }

            this.Cursor = Cursors.Default;
        }

        private void PowerMainScreen_Resize(object sender, EventArgs e)
        {
            // A repaint is forced only when the window is maximized; other size changes use
            // default painting.
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.Invalidate();
            }
        }

        private void bRefreshMeas_Click(object sender, EventArgs e) {
            this.Cursor = Cursors.WaitCursor;
            // The cursor is reset only after UpdateAllMeasurements returns.
            UpdateAllMeasurements();
            this.Cursor = Cursors.Default;
        }

        private void bZeroOutputs_Click(object sender, EventArgs e) {
            this.Cursor = Cursors.WaitCursor;
            // Every port from Model_GetPortData is set to 0 and each response is logged. A failed
            // port does not stop the loop, and readings are refreshed once at the end.
            foreach (PowerModulePort port in mModule.Model_GetPortData())
                LogCmdResponse(mModule.SetPortDcLevel(port.PortName, 0));
            UpdateAllMeasurements();
            this.Cursor = Cursors.Default;
        }

        private void bNominalOutputs_Click(object sender, EventArgs e) {
            string overLimitOutputs = "";
            using (new DisplayAppStartingCursor(this)) {
                foreach (PowerModulePort port in mModule.Model_GetPortData()) {
                    // A port is set only if its nominal voltage is at or below its user limit. For
                    // example, nominal 5000 with limit 4500 is skipped and adds "Port (X) has a
                    // user set maximum of 4500mV" with the port name in upper case. All skipped
                    // ports are reported together after the refresh.
                    if (port.NominalVoltage <= port.UserOutputVoltageLimit) {
                        LogCmdResponse(mModule.SetPortDcLevel(port.PortName, port.NominalVoltage));
                    }
                    else {
                        overLimitOutputs += "Port (" + port.PortName.ToUpper() + ") has a user set maximum of " + port.UserOutputVoltageLimit.ToString() + "mV\n";
                    }
                }
                UpdateAllMeasurements();
                if (overLimitOutputs.Length > 0) {
                    ExceptionThrown("User set output limits are below nominal: " + overLimitOutputs, false);
                }
            }
        }

        private void bEditPatterns_Click(object sender, EventArgs e) {
            // One editor is kept and reused; a new one is built only after the previous one has
            // been disposed. The 5V port's pattern is passed before the 12V port's.
            if ((mOutputEditor == null) || (mOutputEditor.IsDisposed)) {
                mOutputEditor = new PowerPatternEditor(this, mModule.Model_GetPort(PowerModulePort.OUT_5V).OutputPattern, mModule.Model_GetPort(PowerModulePort.OUT_12V).OutputPattern);
            }
            // Show followed by BringToFront also raises an editor that is already open behind
            // other windows.
            mOutputEditor.Show();
            mOutputEditor.BringToFront();
        }

        private void bOpenRecord_Click(object sender, EventArgs e) {
            // Viewing is refused only when the label reads exactly "FILLING" and the module
            // disallows midway viewing. The check relies on whatever last wrote labMemoryState.
            // Otherwise one viewer is reused until it is disposed.
            if (this.labMemoryState.Text == "FILLING" && mModule.DisallowMidwayRecordViewing) {
                ExceptionThrown("Unable to Display Data: This Module does not support the viewing of part-recorded data.\n\nPlease stop the recording or wait for it to complete before viewing the result.", false);
                return;
            }
            if ((mRecordViewer == null) || (mRecordViewer.IsDisposed)) {
                mRecordViewer = new PowerRecordViewer(this, mModule);
            }
            mRecordViewer.Show();
            mRecordViewer.BringToFront();
        }
        #endregion
    }
}
