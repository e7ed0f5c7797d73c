/*
 * A Windows Forms screen for a Torridon power module that connects to the module, keeps its
 * controls in step with the device and shows live readings. After connection, SetupAfterConnection
 * sets the title, shows the sync dialog, subscribes to script-line events, loads port data and
 * pulls the full device state through SyncAllFromDevice. Two tick routines then poll the module:
 * one for output measurements, run and trigger flags, cable or fixture changes and the pattern run
 * state, and one for temperatures and faults. Both tick routines share the mIsSyncing and
 * mModuleInitialising flags and set the power-button state. Script lines are sent to an open
 * executer window, or kept in a buffer until one is opened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.Drawing;
using System.Data;
using Renmeza.Torridon.StandardModules;
using Microsoft.Win32;
using Renmeza.Torridon.ModuleSelector;

namespace TestMonkey
{
    public partial class PowerMainScreen : AbstractMainScreen
    {
        //Local storage used in process of communicating with the module
    internal TorridonPowerModule mModule;
        /// <summary>
        /// The sync dialog reference is held in mSyncWaitDialog.
        /// </summary>
        private SyncSplash mSyncWaitDialog;
        /// <summary>
        /// Script log lines that arrive while no executer window is open are kept here in arrival
        /// order.
        /// </summary>
        private List<CommsLogLine> mScriptLog;
        /// <summary>
        /// Fault and test-failure lines from the latest self-test tick. SelfTestProcess_Tick clears
        /// and rebuilds this list on every tick, so it holds only the current state.
        /// </summary>
        private List<String> mModuleFaults;
        /// <summary>
        /// Temperature warning messages from the latest self-test tick. It is cleared and refilled
        /// together with mModuleFaults.
        /// </summary>
        private List<String> mTemperatureWarnings;
        private ScriptExecuter mExecuteDialog;
        /// <summary>
        /// True while device state is being pushed into the controls. LogScriptLine skips the
        /// executer and the buffer while it is set, and it is raised around programmatic combo
        /// changes.
        /// </summary>
        private Boolean mIsSyncing;
        /// <summary>
        /// While this is true, the self-test tick shows the temperature and fault labels as OK
        /// whatever the readings are. It is volatile, so a write from another thread is seen by the
        /// tick code without a cached copy.
        /// </summary>
        private volatile Boolean mModuleInitialising;
    private PowerPatternEditor mOutputEditor;
        private PowerRecordViewer mRecordViewer;

        //Graphing datatable and settings
        private DataTable mPushChartData;
    /// <summary>
    /// Public flag, exposed for code outside this form.
    /// </summary>
    public Boolean mAbsolutePattern;

        //Colors for test READY/FAILED/PASSED labels
        private Color PassColor = Color.Green;
        /// <summary>
        /// Label colours: green means pass, yellow means a temperature warning, orange means a
        /// failure or trip on the temperature and fault labels, and red is the trip colour.
        /// </summary>
        private Color WarnColor = Color.Yellow;
        private Color FailColor = Color.Orange;
        private Color TripColor = Color.Red;

        //Measurements
        private int mLast5vValue, mLast12vValue;
        private int mLast5iValue, mLast12iValue;
        private int mLast12pValue, mLast5pValue;

        //Logging control for when we issue multiple commands that should not all be logged in the command history
        private Boolean mSkipLogging;

        /// <summary>
        /// Set to true while a cable or fixture change is being applied to the controls, and
        /// cleared once the combo and buttons have been updated.
        /// </summary>
        private Boolean mCabelChanged;

        //Form controls
        private System.ComponentModel.IContainer components;
        private MenuStrip menuMain;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem cmdChangeDevice;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem cmdExit;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem cmdScriptExecute;
        private ToolStripMenuItem scriptingToolStripMenuItem;
        private ToolStripMenuItem cmdSendFullState;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem cmdHelp;
        private ToolStripMenuItem cmdShowVersion;
        private HelpProvider helpProvider1;
        private ToolTip toolTip1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartPushVoltage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private TextBox tb5vValue;
        private TextBox tb12vValue;
        private TextBox tb5iValue;
        private TextBox tb12iValue;
        private TextBox tb5pValue;
        private TextBox tb12pValue;
        private System.Windows.Forms.Label lab12v;
        private System.Windows.Forms.Label lab5v;
        private System.Windows.Forms.Label lab12i;
        private System.Windows.Forms.Label lab5i;
        private System.Windows.Forms.Label lab12p;
        private System.Windows.Forms.Label lab5p;
        private Panel panel1;
        private CheckBox checkRecord12i;
        private CheckBox checkRecord5i;
        private CheckBox checkRecord12v;
        private CheckBox checkRecord5v;
        private Button bFaultReset;
        private System.Windows.Forms.Label labTriggerInLight;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private GroupBox groupBox1;
        private Button bEditPatterns;
        private ComboBox comboAveMode;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label labPort2ManualControl;
        private System.Windows.Forms.Label labPort1ManualControl;
        private Button bZeroOutputs;
        private Button bNominalOutputs;
        public NumericUpDown numeric12vDcLevel;
        public NumericUpDown numeric5vDcLevel;
        private GroupBox groupBox3;
        private Button bPowerUp;
        private Button bPowerDown;
        private GroupBox groupBox2;
        private Button bOpenRecord;
        private Button bManualTrigger;
        private Button bRunPattern1;
        private Button bStopPattern;
        private TabPage tabPage2;
        private GroupBox groupTriggerOutAction;
        private System.Windows.Forms.Label labTriggerOutAction;
        private ComboBox comboTriggerOutAction;
        private System.Windows.Forms.Label labExtRunTriggerType;
        private ComboBox comboPatternTriggerType;
        private System.Windows.Forms.Label label16;
        private ComboBox comboRecordTriggerType;
        private System.Windows.Forms.Label labExtRunTriggerMode;
        private ComboBox comboPatternTriggerMode;
        private System.Windows.Forms.Label label9;
        private ComboBox comboRecordTriggerMode;
        private GroupBox groupBox5;
        private System.Windows.Forms.Label labTrigOutThresh_2;
        private System.Windows.Forms.Label labTrigOutThresh_1;
        private NumericUpDown numeric12vPowerThresh;
        private NumericUpDown numeric5vPowerThresh;
        private NumericUpDown numeric12vCurrentThresh;
        private NumericUpDown numeric5vCurrentThresh;
        private GroupBox groupOutputLimit;
        private System.Windows.Forms.Label labOutputLimit12v;
        private System.Windows.Forms.Label labOutputLimit5v;
        private NumericUpDown numeric5vOutputVoltageLimit;
        private NumericUpDown numeric12vOutputVoltageLimit;
        private System.Windows.Forms.Label label15;
        private CheckBox cb5vCurrThreshDisable;
        private CheckBox cb5vPowerThreshDisable;
        private CheckBox cb12vCurrThreshDisable;
        private CheckBox cb12vPowerThreshDisable;
        private NumericUpDown numericPreRecord;
        private System.Windows.Forms.Label labPreTrigBuffer;
        private System.Windows.Forms.Label labMemoryState;
        private System.Windows.Forms.Label labRecState;
        private System.Windows.Forms.Label labMemState;
        private GroupBox groupBox6;
        private GroupBox groupBox7;
        private Button bStopRecord;
        private System.Windows.Forms.Label labPowerTriggerMode;
        private ComboBox comboPowerTriggerMode;
        private GroupBox groupOutputConfig;
        private CheckBox checkOutputCaps12v;
        private CheckBox checkOutputPulldown12v;
        private CheckBox checkOutputCaps5v;
        private CheckBox checkOutputPulldown5v;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private TextBox tbRecordTime;
        private System.Windows.Forms.Label label7;
        private NumericUpDown numericMemoryDepth;
        private ComboBox comboTrigOut5vCurrent;
        private ComboBox comboTrigOut5vPower;
        private ComboBox comboTrigOut12vCurrent;
        private ComboBox comboTrigOut12vPower;
        private System.Windows.Forms.Label labOutputMode;
        private ComboBox comboOutputMode;
        private System.Windows.Forms.Label labTotalPower;
        private TextBox tbTotalPower;
        private TabPage tabPage3;
        private GroupBox groupBox4;
        private CheckBox checkShowTotalPower;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem cmdShowDebugLog;
        public System.Windows.Forms.Timer timerPushGraph;
        public System.Windows.Forms.Timer timerStatus;
        private GroupBox groupBox8;
        private CheckBox checkPatEndMode;
        private System.Windows.Forms.Label labFaults;
        private GroupBox groupBox9;
        private System.Windows.Forms.Label labBufferStatus;
        private System.Windows.Forms.Label labTempStatus;
        private GroupBox groupBox10;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label labOutModeValue;
        private System.Windows.Forms.Label labelTriggerInStatus;
        
        //Devices constructor when a module is available
        public PowerMainScreen(TorridonPowerModule Module, InternalController ParentClass) : base(Module, ParentClass)
        {
            // The designer controls must exist before any field below is initialised or any
            // control is touched.
            InitializeComponent();

            mEventView = null;
            mSyncWaitDialog = null;
            mScriptLog = null;
            mExecuteDialog = null;
            mIsSyncing = false;
            mModuleInitialising = false;
            mCabelChanged = false;
            mAbsolutePattern = false;

            // mScriptLog is given an empty list here, so LogScriptLine can append to it before any
            // executer window exists.
            mScriptLog = new List<CommsLogLine>();
            mModuleFaults = new List<string>();
            mTemperatureWarnings = new List<string>();

            mLast5vValue = 0;
            mLast12vValue = 0;
            mLast5iValue = 0;
            mLast12iValue = 0;
            mLast12pValue = 0;
            mLast5pValue = 0;

            // Logging starts enabled, so every command is recorded in the history until this flag
            // is set.
            mSkipLogging = false;
        }

        //Subscribed function for script command events
        private void LogScriptLine(String Text, CommsLogLine_Type Type)
        {
            // Any exception in routing is swallowed, so a failure in a log window never breaks the
            // command that raised the line.
            try
            {
                // While syncing, the executer window and the buffer get nothing. The event view
                // below still receives every line.
                if (!mIsSyncing)
                {
                    // An open executer window receives the line directly. If there is none, or it
                    // has been disposed, the line is buffered in mScriptLog instead.
                    if (mExecuteDialog != null && !(mExecuteDialog.IsDisposed))
                    { mExecuteDialog.AppendLogLine(new CommsLogLine(Type, Text)); }
                    else
                    { mScriptLog.Add(new CommsLogLine(Type, Text)); }
                }
                // The event view is written to whenever it exists, whether or not a sync is
                // running.
                if (mEventView != null && !mEventView.IsDisposed)
                { mEventView.LogLine(Text, Type); }
            } catch (Exception)
            {
                // If the failure came from a disposed event view, the reference is dropped so
                // later lines skip it.
                if (mEventView != null && mEventView.IsDisposed)
                { mEventView = null; }
            }
        }

        //Timer tick functon to update instrumentation readings from Module
    private void OutputMeasurementProcess_Tick()
    {
        // Each flag records whether the module reported power directly for that output. If it did
        // not, power is worked out from voltage and current after the loop.
        Boolean botPowerMeasured = false;
        Boolean topPowerMeasured = false;
        Boolean poweredUp = false;
        int topVolt = 0, botVolt = 0;
        float topAmps = 0, botAmps = 0;
        float topPower = 0, botPower = 0;
        // Lower limit for the current and power axes. The Y maximum is held at this value until
        // some charted value goes above it.
        int posGraphLimit = mModule.Model_GetGraphDisplayMin();
        Boolean updateGraphMaxCurr = true;
        Boolean updateGraphMaxPow = true;
        Boolean patternRunning = false;
        String cMode, runMode = null;

        // Reads the output mode without forcing a refresh from the device (false). The refresh is
        // forced only when a change is detected below.
        mModule.GetOutputMode(out cMode, false);

        //Check current module state
        if (!mModule.FixtureModeChangeFlag || cMode == "UNKNOWN")
        {
        // The cable is checked when no fixture mode change is flagged, or when the mode is still
        // UNKNOWN.
        mModule.CheckCableStatus(ref cMode);

        //see if cable status has changed and needs an update
        if (mModule.CableStatusChanged)
        {
            // A cable change re-reads the mode with a refresh, rebuilds the control options and
            // labels, and then selects the new mode in the combo.
            mCabelChanged = true;
            mModule.GetOutputMode(out cMode, true);
            mModule.RefreshDetailedOutputMode();
            SetControlOptions();
            SetControlLabels();
        
                    // If no cable is connected, the combo selection is cleared, with mIsSyncing
                    // raised around the change just as during a full sync.
                    if (mModule.CableState != TorridonPowerModule.CableStatus.NotConnected)
                    {
                        comboOutputMode.SelectedItem = cMode;
                    }
                    else
                    { mIsSyncing = true; comboOutputMode.SelectedIndex = -1; mIsSyncing = false; }

                    // A DISABLED mode means the outputs are off, so only Power Up is left enabled.
                    if (cMode == "DISABLED")
                    {
                        bPowerDown.Enabled = false;
                        bPowerUp.Enabled = true;
                    }
                    mCabelChanged = false;
                }
            }
            
            //Measure the outputs
            List<TorridonPowerModule.OutputMeasurementValue> measurements;
            // Both outputs are read in one call. A null or empty list leaves the text boxes and
            // chart unchanged for this tick.
            mModule.GetOutputMeasurements(out measurements);

            //If measurements are valid, put them on the textboxes
            if (measurements != null && measurements.Count > 0)
            {
                // The "5v" and "3v3" names both fill the top row of boxes, and "12v" fills the
                // bottom row. A reading with any other port name is ignored.
                foreach (TorridonPowerModule.OutputMeasurementValue measurement in measurements)
                {
                    //places bounds to start of current/power at 0.00
                    if (measurement.Value < 0) { measurement.Value = 0; }

                    if (measurement.PortName == "5v" || measurement.PortName == "3v3")
                    {
                        if (measurement.MeasType == TorridonPowerModule.OutputMeasureType.Voltage)
                        {
                            tb5vValue.Text = measurement.Value.ToString() + " mV";
                            topVolt = (int)measurement.Value;
                        }
                        if (measurement.MeasType == TorridonPowerModule.OutputMeasureType.Current)
                        {
                            tb5iValue.Text = measurement.Value.ToString() + " mA";
                            topAmps = measurement.Value;
                        }
                        if (measurement.MeasType == TorridonPowerModule.OutputMeasureType.Power)
                        { tb5pValue.Text = measurement.Value.ToString() + " mW";
                            topPowerMeasured = true;
                            // A reported power value is cast to int, so its fractional part is
                            // dropped before it is charted. For example, 12.7 mW is stored as 12.
                            topPower = (int)measurement.Value;
                        }
                    }
                    else if (measurement.PortName == "12v")
                    {
                        if (measurement.MeasType == TorridonPowerModule.OutputMeasureType.Voltage)
                        {
                            tb12vValue.Text = measurement.Value.ToString() + " mV";
                            botVolt = (int)measurement.Value;
                        }
                        if (measurement.MeasType == TorridonPowerModule.OutputMeasureType.Current)
                        {
                            tb12iValue.Text = measurement.Value.ToString() + " mA";
                            botAmps = measurement.Value;
                        }
                        if (measurement.MeasType == TorridonPowerModule.OutputMeasureType.Power)
                        { tb12pValue.Text = measurement.Value.ToString() + " mW";
                            botPowerMeasured = true;
                            botPower = (int)measurement.Value;
                        }
                    }
                }

                // Power is computed when none was reported. Current in mA times voltage in mV,
                // divided by 1000, gives mW. For example, 500 mA at 5000 mV gives 2500 mW, shown
                // as "2500.00 mW".
                if (!(topPowerMeasured))
                {
                    topPower = (float)(Convert.ToDouble(topAmps) * Convert.ToDouble(topVolt) / 1000);
                    tb5pValue.Text = topPower.ToString("0.00#") + " mW";
                }
                
                if (!(botPowerMeasured))
                {
                    botPower = (float)(Convert.ToDouble(botAmps) * Convert.ToDouble(botVolt) / 1000);
                    tb12pValue.Text = botPower.ToString("0.00#") + " mW";
                }

                // The total is the sum of the reported or computed top and bottom powers.
                tbTotalPower.Text = (topPower + botPower).ToString("0.00#") + " mW";

                // The columns are top volts, bottom volts, top amps, bottom amps, top power,
                // bottom power and total power. Voltages are turned from mV into V, so 5000 mV
                // becomes 5.
                mPushChartData.Rows.Add(((float)topVolt / 1000), ((float)botVolt / 1000), topAmps, botAmps, topPower, botPower, topPower + botPower);
                // One row is added and the oldest removed, so the table keeps the row count it
                // started with as a sliding window. It must therefore already hold rows.
                mPushChartData.Rows.RemoveAt(0);

                // Scans the whole window. Columns 2 and 3 are currents and columns 4 and 5 are
                // powers. Convert.ToInt32 rounds to nearest, so with a limit of 100, a value of
                // 100.4 does not free the axis but 150 does.
                for (int i = 0; i < mPushChartData.Rows.Count; i++)
                {
                    if (((Convert.ToInt32(mPushChartData.Rows[i][2])) > posGraphLimit) || Convert.ToInt32(mPushChartData.Rows[i][3]) > posGraphLimit)
                    {
                        updateGraphMaxCurr = false;                        
                    }
                    if (((Convert.ToInt32(mPushChartData.Rows[i][4])) > posGraphLimit) || Convert.ToInt32(mPushChartData.Rows[i][5]) > posGraphLimit)
                    {
                        updateGraphMaxPow = false;
                    }
                }

                // Each axis is held at the limit only while every value in the window is at or
                // below it. Otherwise its maximum is left to automatic scaling.
                if (updateGraphMaxCurr)
                {
                    chartPushVoltage.ChartAreas["CurrentArea"].AxisY.Maximum = posGraphLimit;
                }
                else
                {
                    chartPushVoltage.ChartAreas["CurrentArea"].AxisY.Maximum = double.NaN; // setting as NaN sets it from full scale
                }

                if (updateGraphMaxPow)
                {
                    chartPushVoltage.ChartAreas["PowerArea"].AxisY.Maximum = posGraphLimit;
                }
                else
                {
                    chartPushVoltage.ChartAreas["PowerArea"].AxisY.Maximum = double.NaN; // setting as NaN sets it from full scale
                }
            }

        // Run and trigger status is read only on models that report an output voltage limit.
        // runMode is a string of flags tested with Contains.
        if (mModule.Model_OutputVoltageLimit_Present())
        {
        mModule.CheckRunInterruptStatus(ref runMode);

        // The trigger-in indicator turns green whenever the status contains TRIGGERED.
        if (runMode.Contains("TRIGGERED"))
        { labelTriggerInStatus.BackColor = Color.LightGreen; }
        else
        { labelTriggerInStatus.BackColor = Color.Gray; }

        // A fixture change is handled much like a cable change above, but only the labels are
        // refreshed, not the control options.
        if (runMode.Contains("FIX_CHANGE"))
        {
            mCabelChanged = true;
            mModule.GetOutputMode(out cMode, true);
            mModule.RefreshDetailedOutputMode();
            SetControlLabels();

            if (mModule.CableState != TorridonPowerModule.CableStatus.NotConnected)
            {
                comboOutputMode.SelectedItem = cMode;
            }
            else
            { mIsSyncing = true; comboOutputMode.SelectedIndex = -1; mIsSyncing = false; }

            if (cMode == "DISABLED")
            {
                bPowerDown.Enabled = false;
                bPowerUp.Enabled = true;
            }
            mCabelChanged = false;
        }

        // COMPLETE means a triggered run has finished. Readings and controls are refreshed because
        // the outputs may have changed during the run.
        if (runMode.Contains("COMPLETE"))
        {
            //measurement value may change after Run Trigger (e.g. regulation)
            UpdateAllMeasurements();

            //check current module control state
            UpdateScreenControls();
        }

        // Buffer state is tested in order M_BUFF, M_DONE, M_TRIG. The first match wins, and
        // STOPPED is shown when none is present.
        if (runMode.Contains("M_BUFF"))
        { labBufferStatus.BackColor = Color.Orange; labBufferStatus.Text = "PRE-FILL"; }
        else if (runMode.Contains("M_DONE"))
        { labBufferStatus.BackColor = Color.Green; labBufferStatus.Text = "READY"; }
        else if (runMode.Contains("M_TRIG"))
        { labBufferStatus.BackColor = Color.Green; labBufferStatus.Text = "TRIGGERED"; }
        else
        { labBufferStatus.BackColor = Color.Gray; labBufferStatus.Text = "STOPPED"; }

        // Record memory state is tested in order R_PART, then R_FULL, and EMPTY is shown when
        // neither is present.
        if (runMode.Contains("R_PART"))
        { labMemoryState.BackColor = Color.Orange; labMemoryState.Text = "FILLING"; }
        else if (runMode.Contains("R_FULL"))
        { labMemoryState.BackColor = Color.Green; labMemoryState.Text = "FULL"; }
        else
        { labMemoryState.BackColor = Color.Gray; labMemoryState.Text = "EMPTY"; }
        }

        //check the power up state when power is externally triggered
        if (mModule.Model_TriggeringPresent() && mModule.Model_PreTriggerOffset_Present() && (comboPowerTriggerMode.SelectedItem.ToString() == "EXTERNAL"))
            {
                // When power-up is triggered externally, the device may switch power itself, so
                // the real state is polled and the buttons follow it.
                mModule.GetPowerUpState(out poweredUp, true);
                if(poweredUp)
                {
                    bPowerDown.Enabled = true;
                    bPowerUp.Enabled = false;
                }
                else
                {
                    bPowerDown.Enabled = false;
                    bPowerUp.Enabled = true;
                }
            }
        
        // Run and Stop share a spot on the form. Only the one that fits the current run state is
        // visible, and BringToFront puts it on top.
        mModule.GetPatternRunState(ref patternRunning, true);

        if (patternRunning)
        {
            bRunPattern1.Visible = false;
            bStopPattern.Visible = true;
            bStopPattern.BringToFront();
        }
        else
        {
            bRunPattern1.Visible = true;
            bRunPattern1.BringToFront();
            bStopPattern.Visible = false;
        }
        }

        //Faults and temperatures update
        private void SelfTestProcess_Tick()
        {
            // The lists are cleared first, so a reading that fails this tick adds no stale
            // message.
            List<string> faultInfo;
            List<string> testInfo;
            int FetTemp1, FetTemp2, UnitTemp;
            bool doTripState = false;
            bool doWarnState = false;

            // The lists are cleared here so that every tick rebuilds them from scratch.
            mTemperatureWarnings.Clear();
            mModuleFaults.Clear();

            //check current temperature levels, add warnings or flag a trip if found
            if (mModule.GetPortTemperatureMeasurement(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, out FetTemp1).Status == CommandResponse_Status.OK)
            {
                //fet temperature item 1
                if(FetTemp1 >= mModule.FetWarningTemp && FetTemp1 < mModule.FetCutoffTemp)
                { mTemperatureWarnings.Add("12V FET Temperature is elevated"); }

                else if (FetTemp1 >= mModule.FetCutoffTemp)
                {
                    // Each temperature falls into one band. A value at or above the warning level
                    // but below the cut-off adds a warning, and a value at or above the cut-off
                    // also sets the trip flag. For example, with a warning level of 80 and a
                    // cut-off of 100, 85 warns and 100 trips.
                    doTripState = true;
                    mTemperatureWarnings.Add("12V FET Temperature near cut-off level");
                }
            }

            // The 5V-side message uses the port's own name in upper case, so the text follows
            // whatever name the model gives that port.
            if (mModule.GetPortTemperatureMeasurement(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, out FetTemp2).Status == CommandResponse_Status.OK)
            {
                //fet temperature item 2
                if (FetTemp2 >= mModule.FetWarningTemp && FetTemp2 < mModule.FetCutoffTemp)
                { mTemperatureWarnings.Add(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName.ToUpper() + " FET Temperature is elevated"); }

                else if (FetTemp2 >= mModule.FetCutoffTemp)
                {
                    doTripState = true;
                    mTemperatureWarnings.Add(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName.ToUpper() + " FET Temperature near cut-off level");
                }
            }

            //unit temperature item 3
            if (mModule.GetPortTemperatureMeasurement("Unit", out UnitTemp).Status == CommandResponse_Status.OK)
            {
                // The unit temperature uses its own warning and cut-off pair, with the same two
                // bands as the FET readings.
                if(UnitTemp >= mModule.UnitWarningTemp && UnitTemp < mModule.UnitCutoffTemp)
                { mTemperatureWarnings.Add("Unit Temperature is elevated"); }

                else if(UnitTemp >= mModule.UnitCutoffTemp)
                {
                    doTripState = true;
                    mTemperatureWarnings.Add("Unit Temperature near cut-off level");
                }
            }

            //check current fault status
            if (mModule.GetFaultState(out faultInfo).Status == CommandResponse_Status.OK && faultInfo != null && faultInfo.Count > 0 && faultInfo[0].Trim().ToLower() != "ok")
            {
                //fault info receive
                mModuleFaults.AddRange(faultInfo);

                //disallow the cmdPowerUp from being pressed again until user resets
                bPowerUp.Enabled = false;
            }
            // A test state whose first entry is exactly "OK" means no failure. This check is not
            // trimmed or lower-cased, unlike the fault-state check above. Entries are added only
            // if they are not already in the fault list.
            if (mModule.GetTestState(out testInfo).Status == CommandResponse_Status.OK && testInfo != null && testInfo.Count > 0 && testInfo[0] != "OK")
            {
                foreach (string s in testInfo)
                {
                    if (!mModuleFaults.Contains(s)) { mModuleFaults.Add(s); }
                }
            }

            //update test control state to reflect temp/fault reading from Module
            if ((!mModuleInitialising) && (mTemperatureWarnings.Count > 0))
            {
                // A trip shows FAIL and blocks power-up. A warning without a trip shows HIGH and
                // leaves the buttons to the block below.
                if (doTripState) { labTempStatus.BackColor = this.FailColor; labTempStatus.Text = "Temperature\nFAIL"; bPowerUp.Enabled = false; }
                else { labTempStatus.BackColor = this.WarnColor; labTempStatus.Text = "Temperature\nHIGH"; }

                //temp fail state
                toolTip1.SetToolTip(labTempStatus, "Click to view details");
                doWarnState = true;
            }
            else
            {
                // While the module is initialising, the label shows OK even if warnings exist.
                labTempStatus.BackColor = this.PassColor;
                labTempStatus.Text = "Temperature\nOK";
                toolTip1.SetToolTip(labTempStatus, "FET and Unit Temperature are good");
            }

            // Any fault or test failure blocks power-up, unless the module is still initialising.
            if ((!mModuleInitialising) && (mModuleFaults.Count > 0))
            {
                labFaults.BackColor = this.FailColor;
                labFaults.Text = "FAILURE\nDETECTED";
                toolTip1.SetToolTip(labFaults, "Click to view failure details");
                //disallow power up
                bPowerUp.Enabled = false;
                doWarnState = true;
            }
            else
            {
                labFaults.BackColor = this.PassColor;
                labFaults.Text = "Test Status\nOK";
                toolTip1.SetToolTip(labFaults, "No failures");
            }

            //if temp of fault state found
            if (doWarnState)
            {
                Boolean powerStateOn;
                // The power state is read again with a refresh, so the buttons follow the device
                // rather than the last known state.
                mModule.GetPowerUpState(out powerStateOn, true);
                
                //keep power up going and disable power up button
                if (powerStateOn)
                {
                    // If the outputs are already on, only Power Down stays available. The user can
                    // turn power off but cannot power up again.
                    bPowerDown.Enabled = true;
                    bPowerUp.Enabled = false;
                }

                //trip conditions found, disable power down and power up controls
                else if (doTripState)
                {
                    bPowerDown.Enabled = false;
                    bPowerUp.Enabled = false;
                }

                //fault conditions detected, power up cannot be done
                else if (mModuleFaults.Count > 0)
                {
                    bPowerDown.Enabled = false;
                    bPowerUp.Enabled = false;
                }

                //no faults but test module is not in power up mode
                else
                {
                    // Warnings alone, with no trip, no faults and the outputs off, still allow a
                    // power-up.
                    bPowerDown.Enabled = false;
                    bPowerUp.Enabled = true;
                }
            }
        }

        //Internal functions

        //function to refresh the main window with the devices info
        private void RefreshWindowTitle()
        {
            // Builds the title as "TestMonkey 2 - <serial> - <name>", then adds a demo suffix or a
            // stored alias in parentheses.
            string mainTitleBarText, SerialNo;

            //Set title
            SerialNo = mModule.Device.IdentityInfo.PrimarySerialNumber;
            mainTitleBarText = "TestMonkey 2 - " + SerialNo + " - " + mModule.IdentityInfo.Name;

            if (mModule.DemoMode)
            { mainTitleBarText += " (Demo Mode)"; }
            else
            { //add device alias if present
                try
                {
                    // Any failure in the alias lookup is ignored, so the title is still set
                    // without the alias.
                    string Alias = SettingsScreen.GetStoredAlias(SerialNo);
                    if (Alias != null)
                    { mainTitleBarText = mainTitleBarText + " (" + Alias + ")"; }
                }
                catch { }
            }
            this.Text = mainTitleBarText;
        }

        //Set the test module for this interface screen
        public Boolean SetupAfterConnection()
        {
            // Only an exception makes this return false. A failed sync is reported through
            // ExceptionThrown, but the result stays true.
            Boolean retBool = true;
            try
            {
                //window
                RefreshWindowTitle();
            
                {
                    // The wait cursor and sync dialog are set before any device traffic.
                    // SyncAllFromDevice restores the cursor and closes the dialog in its finally
                    // block.
                    this.Cursor = Cursors.WaitCursor;

                    //Set up sync dialog
                    ShowSyncDialog();

                //subscribe to script events
                mModule.ScriptLineSent += new TorridonPowerModule.ScriptLineSent_Handler(mModule_ScriptLineSent);

                //Connection established - update measurements controls
                mModule.Model_GetPortData();
                // Port data is loaded and readings refreshed before the full sync, and after the
                // script event handler has been subscribed.
                UpdateAllMeasurements();

                //Sync all controls with device
                if(!SyncAllFromDevice())
                { ExceptionThrown("Failed to sync with Module", true); }
                }
            }
            catch (Exception exc)
            {
                retBool = false;
                ExceptionThrown("Failed to setup device after connection",
                    true, exc);
            }
            return retBool;
        }

        //Pull all the settings back from the module
        public Boolean SyncAllFromDevice()
        {
            // Returns false if the device sync or the screen update fails or throws. The finally
            // block still clears mIsSyncing, restores the cursor and closes the sync dialog on
            // every path.
            Boolean retBool = true;
            
            try
            {
                // mIsSyncing is raised after the dialog is shown and before the device call, so
                // script lines from the sync skip the executer window and the buffer.
                this.Cursor = Cursors.WaitCursor;
                //Set up sync dialog
                ShowSyncDialog();
                mIsSyncing = true;
                
                //do single sync command - defaults already set in procedure
                if (mModule.SyncFromDevice().Status != CommandResponse_Status.OK)
                { return false; }

                // The controls are refreshed only after a successful device sync. A failure here
                // returns false through the same finally block.
                if(!UpdateScreenControls()) { return false; }
            }
            catch (Exception exc)
            {
                // An exception here is reported with false as the second argument, where setup
                // passes true.
                retBool = false;
                ExceptionThrown("Error while syncing data from device", false, exc);
            }
            finally
            {
                mIsSyncing = false;
                this.Cursor = Cursors.Default;
                CloseSyncDialog();
            }

            return retBool;
        }

        /// <summary>
        /// Reads the pattern points of the 5V port and then the 12V port with a forced refresh.
        /// Each command response goes to LogCmdResponse.
        /// </summary>
        internal void SyncPatternsFromDevice()
        {
            List<PowerModulePort.PowerModulePatternPoint> patPoints;
            LogCmdResponse(mModule.GetPatternPoints(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, out patPoints, true));
            LogCmdResponse(mModule.GetPatternPoints(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, out patPoints, true));
        }

        /// <summary>
        /// Stores the pattern points for the 5V port and then the 12V port, logging each response.
        /// It is the write-side counterpart of SyncPatternsFromDevice.
        /// </summary>
        internal void UpdateModulePatterns()
        {
            LogCmdResponse(mModule.StorePatternPoints(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName));
            LogCmdResponse(mModule.StorePatternPoints(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName));
        }
    }
}
