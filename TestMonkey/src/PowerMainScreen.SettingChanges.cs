/*
 * Event handlers for a power-module screen turn changes to buttons, combo boxes, check boxes and
 * numeric fields into commands on mModule, and each command's response goes to LogCmdResponse. The
 * mIsSyncing flag separates user edits from updates the screen makes itself: while it is set, most
 * handlers skip sending and only adjust which controls are enabled or visible. When a handler
 * rejects a value, it writes the old value back with mIsSyncing set, so the change event that
 * follows returns without sending anything. The run-pattern handler checks in a fixed order before
 * running: power state, then empty patterns, then (for absolute patterns) start voltages and
 * limits, then the repeat count to pick a run method. Changing the output mode triggers a full
 * resync of options, values, layout and labels from the device.
 */
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.StandardModules;
using System;
using System.Linq;
using System.Windows.Forms;
using static Renmeza.Torridon.StandardModules.TorridonPowerModule;


namespace TestMonkey
{
    public partial class PowerMainScreen : AbstractMainScreen
    {
        /// <summary>
        /// Each check here can end the click early, so the pattern runs only after all of them
        /// pass. Once a run starts, the editor, the measurements and the power buttons are
        /// refreshed.
        /// </summary>
        private void bRunPattern1_Click(object sender, EventArgs e)
        {
            //Show as busy from here... we lose that if switching to a different module!
            using (new DisplayWaitCursor(this))
            {
                // The power state comes back through the out parameter. It is read again at the
                // end, after the run.
                mModule.GetPowerUpState(out bool powerState, false);
                if (powerState == false)
                {
                    if (MessageBox.Show("Outputs must be enabled to run a pattern\n\nOK to enable the outputs?", "Outputs are off", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        // Calls the power-up click handler directly with null arguments. The
                        // return below means the pattern does not run on this click even if the
                        // user chose OK, so Run must be clicked again once the outputs are on.
                        bPowerUp_Click(null, null);
                    }
                    return;
                }

                // With no pattern points there is nothing to run, so the user is told and nothing
                // is sent.
                if (mModule.ArePatternsEmpty())
                {
                    ExceptionThrown("No pattern points: You must add points to the pattern first");
                    return;
                }


                // Only absolute patterns check the DC level fields against the pattern's first
                // points and the voltage limits. Other patterns go straight to the repeat check.
                if (mAbsolutePattern == true)
                {
                    // Stays 0 unless the port's first pattern point is at time 0. For example, if
                    // the first 12V point is at time 100, the expected start is 0, so a 12V DC
                    // level of 0 raises no prompt for that port.
                    int initialZeroOut12vValue = 0;
                    int initialZeroOut5vValue = 0;
                    // Reads the first point of the 12V port's pattern. Only a point at time 0
                    // counts as the pattern's starting voltage.
                    if (mModule.Model_GetPort((int)PowerModulePort.OUT_12V).mPatternPoints[0].Time == 0)
                        initialZeroOut12vValue = mModule.Model_GetPort((int)PowerModulePort.OUT_12V).mPatternPoints[0].Voltage;

                    if (mModule.Model_GetPort((int)PowerModulePort.OUT_5V).mPatternPoints[0].Time == 0)
                        initialZeroOut5vValue = mModule.Model_GetPort((int)PowerModulePort.OUT_5V).mPatternPoints[0].Voltage;

                    // The prompt appears if either port's DC level field differs from its expected
                    // start. It does not appear only when both match.
                    if (numeric12vDcLevel.Value != initialZeroOut12vValue || numeric5vDcLevel.Value != initialZeroOut5vValue)
                    {
                        if (MessageBox.Show("This is an absolute pattern, do you wish to set the initial output voltages to those in the pattern?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // Setting Value raises the numeric ValueChanged handlers below when
                            // the value actually changes. Those handlers check the user voltage
                            // limit and send the new DC level to the module unless mIsSyncing is
                            // set.
                            this.numeric12vDcLevel.Value = mModule.Model_GetPort((int)PowerModulePort.OUT_12V).mPatternPoints[0].Voltage;
                            this.numeric5vDcLevel.Value = mModule.Model_GetPort((int)PowerModulePort.OUT_5V).mPatternPoints[0].Voltage;
                        }
                    }

                    int max12;
                    int max5;
                    int max12Limit;
                    int max5Limit;

                    // Fills the pattern maxima and the limits for both ports through out
                    // parameters. These are compared with the DC level fields just below.
                    mModule.getMaxVoltages(out max12, out max5, out max12Limit, out max5Limit);

                    string warningMessage = "";

                    // Each pattern maximum is added to its port's current DC level before it is
                    // compared with the limit. For example, max12 2000 plus a 12V level of 11000
                    // gives 13000, which is above a limit of 12000 and brings up the warning.
                    if ((max12 + numeric12vDcLevel.Value) > max12Limit || (max5 + numeric5vDcLevel.Value) > max5Limit)
                    {
                        if ((max12 + numeric12vDcLevel.Value) > max12Limit)
                            warningMessage = warningMessage + "\nPattern 12V maximum output voltage: " + (max12);


                        if ((max5 + numeric5vDcLevel.Value) > max5Limit)
                            warningMessage = warningMessage + "\nPattern 5V/3V3 maximum output voltage: " + (max5);


                        // Answering No aborts the run. Answering Yes carries on to the repeat
                        // handling below.
                        if (MessageBox.Show("Warning, some of the points in the pattern exceed the defined maximum output voltage values\nContinue with the Pattern run anyway?", "Power Limit Exceeded", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                            return;
                        
                    }
                }

                // The repeat count picks one of three run methods: run once, run as a cycle, or
                // run a set number of times.
                mModule.GetPatternRepeats(out int repeats);

                // A count of exactly 1 uses the single-run command and leaves the run button as it
                // is.
                if (repeats == 1)
                {
                    //Single run
                    mModule.RunPatternOnce();
                }
                else if (repeats == mModule.Model_GetPort((int)PowerModulePort.OUT_5V).PatternRepeatLimits.GetClosestValue(int.MaxValue))
                {
                    // This branch is taken when repeats equals the value the 5V port's
                    // PatternRepeatLimits gives for int.MaxValue. In that case the pattern runs as
                    // a cycle.
                    var resp = mModule.RunPatternCycle();
                    if (resp.Status == CommandResponse_Status.OK)
                    {
                        // The run button is swapped for the stop button only when the cycle
                        // command returns OK. bStopPattern_Click swaps them back.
                        bRunPattern1.Visible = false;
                        bRunPattern1.SendToBack();

                        bStopPattern.Visible = true;
                        bStopPattern.BringToFront();
                    }
                }
                else
                {
                    // Any other count is passed straight to the counted-run command.
                    mModule.RunPatternCount(repeats);
                }

                // The output editor may be null or already closed, so it is redrawn only while it
                // is still alive.
                if (mOutputEditor != null && !mOutputEditor.IsDisposed)
                    mOutputEditor.RedrawGraphics(false);

                UpdateAllMeasurements();

                //Could just toggle these... perhaps better to sync and check whole set...
                mModule.GetPowerUpState(out powerState, false);
                // The power state is read again rather than assumed. The buttons are then set so
                // that exactly one of power-up and power-down is enabled.
                if (powerState)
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
        }

        /// <summary>
        /// Sends the 12V DC level only if it is within the port's user output voltage limit.
        /// Otherwise the field goes back to the model's DcVoltage.
        /// </summary>
        private void numeric12vDcLevel_ValueChanged(object sender, EventArgs e)
        {
            // During a sync the field is being set from device state, so nothing is sent back to
            // the module.
            if (mIsSyncing) return;

            int limit = mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).UserOutputVoltageLimit;
            // The decimal value is cast to int, which drops any fraction. A value equal to the
            // limit is accepted, so with a limit of 5000, 5000 is sent and 5001 is refused.
            if ((int)numeric12vDcLevel.Value <= limit)
            {
                // This handler passes the literal port name "12v". The 5V handler takes its port
                // name from the model instead.
                LogCmdResponse(mModule.SetPortDcLevel("12v", (int)numeric12vDcLevel.Value));
            }
            else
            {
                ExceptionThrown("User voltage limit reached: The user output limit on this port is " + limit + "mV");

                //Revert back
                mIsSyncing = true;
                // Assigning Value raises this handler again. Because mIsSyncing is set around the
                // assignment, the nested call returns at once and does not re-check or send the
                // old value.
                numeric12vDcLevel.Value = mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).DcVoltage;
                mIsSyncing = false;
            }
        }

        /// <summary>
        /// Does the same as the 12V handler for the 5V port, except that the port name passed to
        /// SetPortDcLevel comes from the model.
        /// </summary>
        private void numeric5vDcLevel_ValueChanged(object sender, EventArgs e)
        {
            if (mIsSyncing) return;

            int limit = mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).UserOutputVoltageLimit;
            // The user output voltage limit is inclusive here as well, and any fractional part of
            // the value is dropped by the int cast.
            if ((int)numeric5vDcLevel.Value <= limit)
            {
                LogCmdResponse(mModule.SetPortDcLevel(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, (int)numeric5vDcLevel.Value));
            }
            else
            {
                ExceptionThrown("User voltage limit reached: The user output limit on this port is " + limit + "mV");

                //Revert back
                mIsSyncing = true;
                // The model's DcVoltage is written back with mIsSyncing set, so the nested
                // ValueChanged returns without sending a command.
                numeric5vDcLevel.Value = mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).DcVoltage;
                mIsSyncing = false;
            }
        }

       

        /// <summary>
        /// The trigger mode is sent only for user changes. The visibility and enabled updates below
        /// also run during a sync, so the controls match the mode read from the device.
        /// </summary>
        private void comboTriggerMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            //fire and forget.
            if (!mIsSyncing)
            {
                // The combo's Text is sent as the record trigger mode string.
                LogCmdResponse(mModule.SetRecordTriggerMode(comboRecordTriggerMode.Text));
            }

            //Hide manual trigger button if on new pre-trigger supporting firmware
            if (mModule.Model_PreTriggerOffset_Present() == false)
            {
                // SelectedItem is dereferenced here, so an item must be selected. The manual
                // trigger button is shown or hidden only when the module reports no pre-trigger
                // offset; otherwise its visibility is left as it was.
                if (comboRecordTriggerMode.SelectedItem.ToString() == "MANUAL")
                {
                    bManualTrigger.Visible = true;
                }
                else
                {
                    bManualTrigger.Visible = false;
                }
            }

            // The record trigger type can only be changed while the mode is EXTERNAL.
            if (comboRecordTriggerMode.SelectedItem.ToString() == "EXTERNAL")
            {
                comboRecordTriggerType.Enabled = true;
            }
            else
            {
                comboRecordTriggerType.Enabled = false;
            }

        }

        /// <summary>
        /// Sends the part of the selected text before the colon as the average mode, then updates
        /// the estimated record time. Neither step runs during a sync.
        /// </summary>
        private void comboAveMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            //fire and forget.
            if (!mIsSyncing)
            {
                string aveMode = this.comboAveMode.Text;
                // The text must contain a colon. If IndexOf returns -1, Substring(0, -1) throws
                // ArgumentOutOfRangeException.
                int index = aveMode.IndexOf(':');
                aveMode = aveMode.Substring(0, index); // We just want the number not the translated format e.g 1024x: Default
                LogCmdResponse(mModule.SetRecordAverageMode(aveMode));

                //Update the total estimated time
                UpdateRecordTime();
            }
        }

        /// <summary>
        /// Sends a record state of true each time it is clicked. Unlike most handlers here, it is
        /// not guarded by mIsSyncing.
        /// </summary>
        private void bManualTrigger_Click(object sender, EventArgs e)
        {
            LogCmdResponse(mModule.SetRecordState(true));
        }

        /// <summary>
        /// The OR includes this box's own state, so the else branch runs only when every recording
        /// channel is now off. In that case the user has just unchecked the last one.
        /// </summary>
        private void checkRecord5v_CheckedChanged(object sender, EventArgs e)
        {
            // Update 5v Current and 5v Voltage settings based on the check box setting
            if (this.checkRecord5i.Checked || this.checkRecord12v.Checked || this.checkRecord12i.Checked || this.checkRecord5v.Checked)
            {
                // Sends the enable state for the 5V port's voltage channel, using the port name
                // from the model.
                LogCmdResponse(mModule.SetRecordChannelEnableState(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, TorridonPowerModule.RecordChannelType.VOLTAGE, this.checkRecord5v.Checked));
            }
            else
            {
                // Msg box - At least one channel must be enabled - data not recorded
                ExceptionThrown("Invalid Recording Channels: At least one recording channel must be enabled at all times.");
                // Checking the box again raises this handler once more. With the box now checked
                // the OR is true, so the nested call sends enable = true for this channel and
                // updates the record time. The outer call then updates the record time again.
                this.checkRecord5v.Checked = true;
            }
            // Update screen data (if the device is recording the progress bar needs to be updated)
            UpdateRecordTime();
        }

        /// <summary>
        /// This is the 12V voltage channel's version of the at-least-one-channel rule, and it has
        /// the same re-entry when the box is checked again.
        /// </summary>
        private void checkRecord12v_CheckedChanged(object sender, EventArgs e)
        {
            // Update 12v Current and 12v Voltage settings based on the check box setting
            if (this.checkRecord5i.Checked || this.checkRecord5v.Checked || this.checkRecord12i.Checked || this.checkRecord12v.Checked)
            {
                //Logged.
                LogCmdResponse(mModule.SetRecordChannelEnableState(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).PortName, TorridonPowerModule.RecordChannelType.VOLTAGE, this.checkRecord12v.Checked));
            }
            else
            {
                // Msg box - At least one channel must be enabled - data not recorded
                ExceptionThrown("Invalid Recording Channels: At least one recording channel must be enabled at all times.");
                // Setting Checked re-enters this handler, and that nested call sends enable = true
                // for the 12V voltage channel.
                this.checkRecord12v.Checked = true;
            }
            // Update screen data (if the device is recording the progress bar needs to be updated)
            UpdateRecordTime();
        }

        /// <summary>
        /// This is the 5V current channel's version of the at-least-one-channel rule. It sends
        /// RecordChannelType.CURRENT for the 5V port.
        /// </summary>
        private void checkRecord5i_CheckedChanged(object sender, EventArgs e)
        {
            // Update 5v Current and 5v Current settings based on the check box setting
            if (this.checkRecord5v.Checked || this.checkRecord12v.Checked || this.checkRecord12i.Checked || this.checkRecord5i.Checked)
            {
                LogCmdResponse(mModule.SetRecordChannelEnableState(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, TorridonPowerModule.RecordChannelType.CURRENT, this.checkRecord5i.Checked));
            }
            else
            {
                // Msg box - At least one channel must be enabled - data not recorded
                ExceptionThrown("Invalid Recording Channels: At least one recording channel must be enabled at all times.");
                // Setting Checked re-enters this handler, and that nested call sends enable = true
                // for the 5V current channel.
                this.checkRecord5i.Checked = true;
            }
            // Update screen data (if the device is recording the progress bar needs to be updated)
            UpdateRecordTime();
        }

        /// <summary>
        /// This is the 12V current channel's version of the at-least-one-channel rule. It sends
        /// RecordChannelType.CURRENT for the 12V port.
        /// </summary>
        private void checkRecord12i_CheckedChanged(object sender, EventArgs e)
        {
            // Update 12v Current and 12v Current settings based on the check box setting
            if (this.checkRecord5i.Checked || this.checkRecord12v.Checked || this.checkRecord5v.Checked || this.checkRecord12i.Checked)
            {
                LogCmdResponse(mModule.SetRecordChannelEnableState(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).PortName, TorridonPowerModule.RecordChannelType.CURRENT, this.checkRecord12i.Checked));
            }
            else
            {
                // Msg box - At least one channel must be enabled - data not recorded
                ExceptionThrown("Invalid Recording Channels: At least one recording channel must be enabled at all times.");
                // Setting Checked re-enters this handler, and that nested call sends enable = true
                // for the 12V current channel.
                this.checkRecord12i.Checked = true;
            }
            // Update screen data (if the device is recording the progress bar needs to be updated)
            UpdateRecordTime();
        }

        private void comboRunMode_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

       

        /// <summary>
        /// For user changes, sends external trigger enable as a bool: true only for EXTERNAL. The
        /// run/stop buttons and the trigger type combo are updated even during a sync, so they
        /// follow the device.
        /// </summary>
        private void comboPatternTriggerMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                // This check uses SelectedItem, but the layout check below uses Text.
                if ((string)comboPatternTriggerMode.SelectedItem == "EXTERNAL")
                {
                    LogCmdResponse(mModule.SetPatternRunExternalTriggerEnable(true));
                }
                else
                {
                    LogCmdResponse(mModule.SetPatternRunExternalTriggerEnable(false));
                }
            }

            // In EXTERNAL mode the stop button replaces the run button, and the trigger type combo
            // is enabled. Any other mode brings back the run button and disables the trigger type
            // combo.
            if (comboPatternTriggerMode.Text == "EXTERNAL")
            {
                comboPatternTriggerType.Enabled = true;

                bRunPattern1.Visible = false;

                bStopPattern.Visible = true;
                bStopPattern.BringToFront();
            }
            else
            {
                comboPatternTriggerType.Enabled = false;

                bRunPattern1.Visible = true;
                bRunPattern1.BringToFront();

                bStopPattern.Visible = false;
            }
        }


        /// <summary>
        /// Sends the record trigger type as the combo's text, but only for user changes.
        /// </summary>
        private void comboRecordTriggerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetRecordTriggerType(comboRecordTriggerType.Text));
            }
        }

        /// <summary>
        /// Sends the pattern external trigger type as the combo's text, but only for user changes.
        /// </summary>
        private void comboPatternTriggerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            //fire and forget.
            if (!mIsSyncing)
            {
               LogCmdResponse(mModule.SetPatternRunExternalTriggerType(comboPatternTriggerType.Text));
            }
        }

        /// <summary>
        /// The THRESHOLD action enables all four threshold fields and any other action disables
        /// them. This happens even during a sync, but the layout is refreshed only for user
        /// changes.
        /// </summary>
        private void comboTriggerOutAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            //fire and forget.
            if (!mIsSyncing)
            {
                // The combo's text is sent as the trigger-out mode.
                LogCmdResponse(mModule.SetTriggerOutMode(comboTriggerOutAction.Text));
            }
            
            //Set UI class
            if (comboTriggerOutAction.Text == "THRESHOLD")
            {
                numeric12vCurrentThresh.Enabled = true;
                numeric5vCurrentThresh.Enabled = true;
                numeric12vPowerThresh.Enabled = true;
                numeric5vPowerThresh.Enabled = true;
            }
            else
            {
                numeric12vCurrentThresh.Enabled = false;
                numeric5vCurrentThresh.Enabled = false;
                numeric12vPowerThresh.Enabled = false;
                numeric5vPowerThresh.Enabled = false;
            }

            //Update layout
            if (!mIsSyncing)
            {
                // Skipped during a sync. Whatever drives the sync is left to refresh the layout
                // itself.
                UpdateScreenControls();
            }


        }

        /// <summary>
        /// The checkPatEndMode box chooses between the stop and end commands. The buttons are
        /// swapped back whatever response comes back.
        /// </summary>
        private void bStopPattern_Click(object sender, EventArgs e)
        {
            // Unchecked sends StopPattern and checked sends EndPattern.
            if (this.checkPatEndMode.Checked == false)
                LogCmdResponse(mModule.StopPattern());
            else
                LogCmdResponse(mModule.EndPattern());

            // Undoes the button swap made when a cycle run or EXTERNAL trigger mode started, so
            // the run button is back on top.
            bStopPattern.Visible = false;
            bStopPattern.SendToBack();

            bRunPattern1.Visible = true;
            bRunPattern1.BringToFront();
        }
        

        

        /// <summary>
        /// The 5V power threshold unit comes from the combo: index 0 is MICRO, 1 is MILLI, and
        /// anything else, including no selection (-1), is BASE. For example, 250 with index 1 is
        /// sent as 250 with MILLI.
        /// </summary>
        private void numeric5vPowerThresh_ValueChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut5vPower.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MICRO;
            }
            else if (comboTrigOut5vPower.SelectedIndex == 1)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }

            // The multiplier is always worked out, but it is sent only for user changes.
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, TorridonPowerModule.ThresholdChannelType.POWER, (int)numeric5vPowerThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Changing the unit resends the current number with the new multiplier. The number is not
        /// converted, so 250 MILLI becomes 250 MICRO.
        /// </summary>
        private void comboTrigOut5vPower_SelectedIndexChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut5vPower.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MICRO;
            }
            else if (comboTrigOut5vPower.SelectedIndex == 1)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, TorridonPowerModule.ThresholdChannelType.POWER, (int)numeric5vPowerThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Current thresholds have only two units: index 0 is MILLI and any other index is BASE.
        /// Power thresholds also have a MICRO option.
        /// </summary>
        private void numeric5vCurrentThresh_ValueChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut5vCurrent.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, TorridonPowerModule.ThresholdChannelType.CURRENT, (int)numeric5vCurrentThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Changing the 5V current unit resends the current number unchanged with the new
        /// multiplier.
        /// </summary>
        private void comboTrigOut5vCurrent_SelectedIndexChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut5vCurrent.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, TorridonPowerModule.ThresholdChannelType.CURRENT, (int)numeric5vCurrentThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Uses the same three-way unit mapping as the 5V power threshold, but for the 12V port.
        /// </summary>
        private void numeric12vPowerThresh_ValueChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut12vPower.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MICRO;
            }
            else if (comboTrigOut12vPower.SelectedIndex == 1)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).PortName, TorridonPowerModule.ThresholdChannelType.POWER, (int)numeric12vPowerThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Changing the 12V power unit resends the current number unchanged with the new
        /// multiplier.
        /// </summary>
        private void comboTrigOut12vPower_SelectedIndexChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut12vPower.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MICRO;
            }
            else if (comboTrigOut12vPower.SelectedIndex == 1)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).PortName, TorridonPowerModule.ThresholdChannelType.POWER, (int)numeric12vPowerThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Uses the two-way current unit mapping (MILLI or BASE) for the 12V port.
        /// </summary>
        private void numeric12vCurrentThresh_ValueChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut12vCurrent.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).PortName, TorridonPowerModule.ThresholdChannelType.CURRENT, (int)numeric12vCurrentThresh.Value, multiplier));
            }
        }

        /// <summary>
        /// Changing the 12V current unit resends the current number unchanged with the new
        /// multiplier.
        /// </summary>
        private void comboTrigOut12vCurrent_SelectedIndexChanged(object sender, EventArgs e)
        {
            UnitValueMultiplier multiplier;
            if (comboTrigOut12vCurrent.SelectedIndex == 0)
            {
                multiplier = UnitValueMultiplier.MILLI;
            }
            else
            {
                multiplier = UnitValueMultiplier.BASE;
            }
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOutThreshold(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_12V).PortName, TorridonPowerModule.ThresholdChannelType.CURRENT, (int)numeric12vCurrentThresh.Value, multiplier));
            }
        }


        /// <summary>
        /// Sends the 5V port voltage limit as an int and then refreshes the readings. Neither step
        /// runs during a sync.
        /// </summary>
        private void numeric5vOutputVoltageLimit_ValueChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetPortVoltageLimit(mModule.Model_GetPort((int)PowerModulePort.OUT_5V).PortName, (int)numeric5vOutputVoltageLimit.Value));
                UpdateAllMeasurements(); //Limits affect range so update readings.
            }
        }

        /// <summary>
        /// Sends the 12V port voltage limit as an int and then refreshes the readings. Neither step
        /// runs during a sync.
        /// </summary>
        private void numeric12vOutputVoltageLimit_ValueChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetPortVoltageLimit(mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName, (int)numeric12vOutputVoltageLimit.Value));
                UpdateAllMeasurements(); //Limits affect range so update readings.
            }
        }

        /// <summary>
        /// Checked sends -1 with BASE as the 12V power threshold. Unchecked sends a threshold
        /// calculated from the port's current measure and voltage limits. Either way the layout is
        /// refreshed afterwards.
        /// </summary>
        private void cb12vPowerThreshDisable_CheckedChanged(object sender, EventArgs e)
        {
            //We set a really high limit in practice... as custom running direct at 12V can could share legitimately high power.
            if (!mIsSyncing)
            {
                if (cb12vPowerThreshDisable.Checked)
                {
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName,
                            ThresholdChannelType.POWER,
                            -1,
                            UnitValueMultiplier.BASE));
                }
                else
                {
                    // The threshold is the current-limit value times the voltage-limit value
                    // divided by 1000, then rounded half up by adding 0.5 and truncating. For
                    // example, 333 × (3300 / 1000) = 1098.9, and adding 0.5 gives 1099.4, which is
                    // sent as 1099.
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName,
                            ThresholdChannelType.POWER,
                            (int)(((double)mModule.Model_GetPort((int)PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(int.MaxValue) * ((double)mModule.Model_GetPort((int)PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(int.MaxValue) / 1000)) + 0.5),
                            UnitValueMultiplier.BASE));
                }

                UpdateScreenControls();
            }
        }

        /// <summary>
        /// Checked sends -1 with BASE as the 12V current threshold. Unchecked sends the value the
        /// port's CurrentMeasureLimits give for int.MaxValue.
        /// </summary>
        private void cb12vCurrThreshDisable_CheckedChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                if (cb12vCurrThreshDisable.Checked)
                {
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName,
                            ThresholdChannelType.CURRENT,
                            -1,
                            UnitValueMultiplier.BASE));
                }
                else
                {
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName,
                            ThresholdChannelType.CURRENT,
                            (int)mModule.Model_GetPort((int)PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(int.MaxValue),
                            UnitValueMultiplier.BASE));
                }

                UpdateScreenControls();
            }
        }
        /// <summary>
        /// Does the same as the 12V power disable box for the 5V port. When unchecked, the
        /// threshold is the product of the 5V limit values, rounded half up.
        /// </summary>
        private void cb5vPowerThreshDisable_CheckedChanged(object sender, EventArgs e)
        {
            //We set a really high limit in practice... as custom running direct at 5V can could share legitimately high power.
            if (!mIsSyncing)
            {
                if (cb5vPowerThreshDisable.Checked)
                {
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_5V).PortName,
                            ThresholdChannelType.POWER,
                            -1,
                            UnitValueMultiplier.BASE));
                }
                else
                {
                    // The double arithmetic, the division by 1000, the +0.5 and the int cast match
                    // the 12V version. That makes the result the product rounded to the nearest
                    // whole number.
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_5V).PortName,
                            ThresholdChannelType.POWER,
                            (int)(((double)mModule.Model_GetPort((int)PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(int.MaxValue) * ((double)mModule.Model_GetPort((int)PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(int.MaxValue) / 1000)) + 0.5),
                            UnitValueMultiplier.BASE));
                }

                UpdateScreenControls();
            }
        }

        /// <summary>
        /// Does the same as the 12V current disable box for the 5V port. Checked sends -1 and
        /// unchecked sends the port's current measure limit value.
        /// </summary>
        private void cb5vCurrThreshDisable_CheckedChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                if (cb5vCurrThreshDisable.Checked)
                {
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_5V).PortName,
                            ThresholdChannelType.CURRENT,
                            -1,
                            UnitValueMultiplier.BASE));
                }
                else
                {
                    LogCmdResponse(mModule.SetTriggerOutThreshold(
                            mModule.Model_GetPort((int)PowerModulePort.OUT_5V).PortName,
                            ThresholdChannelType.CURRENT,
                            (int)mModule.Model_GetPort((int)PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(int.MaxValue),
                            UnitValueMultiplier.BASE));
                }

                UpdateScreenControls();
            }
        }

        /// <summary>
        /// The pre-record field is sent as the trigger offset after its decimal value is truncated
        /// to int.
        /// </summary>
        private void numericPreRecord_ValueChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetTriggerOffset(
                    (int)this.numericPreRecord.Value));
            }
        }

        /// <summary>
        /// Sends a record state of false, but not during a sync.
        /// </summary>
        private void bStopRecord_Click(object sender, EventArgs e)
        {

            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetRecordState(false));
            }
        }

        /// <summary>
        /// SelectedItem is dereferenced, so an item must be selected. Its string is sent as the
        /// power-up trigger mode.
        /// </summary>
        private void comboPowerTriggerMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetPowerUpTriggerMode(comboPowerTriggerMode.SelectedItem.ToString()));
            }
        }

        /// <summary>
        /// Sends the 12V output pulldown enable to match the box, but only for user changes.
        /// </summary>
        private void checkOutputPulldown_CheckedChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                if (checkOutputPulldown12v.Checked) 
                {
                    LogCmdResponse(mModule.SetOutputPulldownEnable(mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName, true));
                }
                else
                {
                    LogCmdResponse(mModule.SetOutputPulldownEnable(mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName, false));
                }
            }
        }

        /// <summary>
        /// Sends the 12V output capacitance enable to match the box, but only for user changes.
        /// </summary>
        private void checkOutputCaps_CheckedChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                if (checkOutputCaps12v.Checked) 
                {
                    LogCmdResponse(mModule.SetOutputCapacitanceEnable(mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName, true));
                }
                else
                {
                    LogCmdResponse(mModule.SetOutputCapacitanceEnable(mModule.Model_GetPort((int)PowerModulePort.OUT_12V).PortName, false));
                }
            }
        }

        /// <summary>
        /// Sends the 5V output pulldown enable to match the box, using the port name from the
        /// model.
        /// </summary>
        private void checkOutputPulldown5v_CheckedChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                if (checkOutputPulldown5v.Checked)
                {
                    LogCmdResponse(mModule.SetOutputPulldownEnable(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, true));
                }
                else
                {
                    LogCmdResponse(mModule.SetOutputPulldownEnable(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, false));
                }
            }
        }

        /// <summary>
        /// Sends the 5V output capacitance enable to match the box, using the port name from the
        /// model.
        /// </summary>
        private void checkOutputCaps5v_CheckedChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                if (checkOutputCaps5v.Checked)
                {
                    LogCmdResponse(mModule.SetOutputCapacitanceEnable(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, true));
                }
                else
                {
                    LogCmdResponse(mModule.SetOutputCapacitanceEnable(mModule.Model_GetPort((int)TorridonPowerModule.PowerModulePort.OUT_5V).PortName, false));
                }
            }
        }

        /// <summary>
        /// The record limit is sent only for user changes. Unlike the average-mode handler, the
        /// record time estimate is updated even during a sync.
        /// </summary>
        private void numericMemoryDepth_ValueChanged(object sender, EventArgs e)
        {
            if (!mIsSyncing)
            {
                LogCmdResponse(mModule.SetRecordLimit((int)numericMemoryDepth.Value));
            }
            UpdateRecordTime(); //Update the total estimated time

        }

        /// <summary>
        /// A user change sends the new mode and then resyncs the whole screen. When mCabelChanged
        /// is set, only the resync happens. A SelectedIndex of -1 (selection cleared) does nothing.
        /// </summary>
        private void comboOutputMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboOutputMode.SelectedIndex < 0) return;
            if (!mIsSyncing && !mCabelChanged)
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;

                    var response = mModule.SetOutputMode(comboOutputMode.Text);
                    // Error code 98 means the mode was refused. The combo is set back to the mode
                    // read from the device, with mIsSyncing set so that change does not send
                    // again, and the user is told.
                    if (response.Status == CommandResponse_Status.ERROR && response.ErrorCode == 98)
                    {
                        this.mIsSyncing = true;
                        mModule.GetOutputMode(out string outputMode);
                        comboOutputMode.Text = outputMode;
                        this.mIsSyncing = false;
                        ExceptionThrown("Unable to change mode: The current fixture is specifying the output mode, this cannot be changed");
                        this.Cursor = Cursors.Default;
                        // The finally block still runs after this return and resets mIsSyncing and
                        // the cursor again.
                        return;
                    }
                    else
                    {

                        LogCmdResponse(response);
                    }

                    // mIsSyncing stays set through the resync, so control changes made by the sync
                    // methods do not send commands back to the module. The finally block clears
                    // it.
                    mIsSyncing = true;
                    mModule.RefreshDetailedOutputMode();

                    // Order as written: control options, full sync from the device, options again,
                    // then layout and labels. A failed sync is reported, but the later steps still
                    // run.
                    SetControlOptions();
                    if (!SyncAllFromDevice()) ExceptionThrown("Failed to sync with Module");
                    SetControlOptions();
                    UpdateScreenControls();
                    SetControlLabels();

                }
                catch (Exception ex)
                {
                    // Exceptions on the user-change path are logged as DTS_EXCEPTION and not
                    // rethrown. The cursor and flag are still reset in the finally block.
                    LogEventMessage("Failed to switch mode: " + ex.Message, CommsLogLine_Type.DTS_EXCEPTION);
                }
                finally
                {
                    mIsSyncing = false;
                    this.Cursor = Cursors.Default;
                }
            }
            else if (mCabelChanged)
            {
                // This path has no catch, so an exception leaves the handler after the finally
                // block has cleared mIsSyncing and the cursor.
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    mIsSyncing = true;


                    // Does the same resync sequence as the user-change path but sends no output
                    // mode command.
                    SetControlOptions();
                    if (!SyncAllFromDevice()) ExceptionThrown("Failed to sync with Module");
                    SetControlOptions();
                    UpdateScreenControls();
                    SetControlLabels();
                }
                finally
                {
                    mIsSyncing = false;
                    this.Cursor = Cursors.Default;
                }
            }
        }

        private void checkShowTotalPower_CheckedChanged(object sender, EventArgs e)
        {
            // The total power box and its label are shown or hidden together to match the check
            // box.
            tbTotalPower.Visible = checkShowTotalPower.Checked;
            labTotalPower.Visible = checkShowTotalPower.Checked;
        }

        private void cmdShowDebugLog_Click(object sender, EventArgs e)
        {
            // The log path is the file DebugLog.txt under Application.CommonAppDataPath.
            string filename = System.IO.Path.Combine(Application.CommonAppDataPath, "DebugLog.txt");

            if (System.IO.File.Exists(filename) == true)
            {
                // If the file exists, its path is handed to Process.Start; otherwise the user is
                // told it has not been created yet.
                System.Diagnostics.Process.Start(filename);
            }
            else
            {
                ExceptionThrown("Log file not found.\nIt will only be created after first connection to a module");
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose call (disposing is
            // true), never from a finalizer. The base class then disposes the form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
