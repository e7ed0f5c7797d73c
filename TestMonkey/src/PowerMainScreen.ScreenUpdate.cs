/*
 * Copies the power module's settings and live readings into the screen's controls, and formats
 * values derived from them. UpdateScreenControls reads each setting from mModule and sets the
 * matching control, holding mIsSyncing true until its finally block. It ends by calling
 * UpdateRecordTime, which turns memory depth, recorded channels and averaging into a record
 * duration. SetControlOptions sets numeric ranges from the port limits, and SetControlLabels
 * builds captions from the port names. UpdateAllMeasurements refreshes the voltage, current and
 * power readouts, and the remaining members handle timers, disconnection and switching between
 * demo and live modules.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;

namespace TestMonkey
{
	public partial class PowerMainScreen : AbstractMainScreen
	{
		/// <summary>
		/// Returns false if any read or control update throws. The exception goes to
		/// ExceptionThrown and the remaining steps are skipped, so controls after the failing one
		/// keep their earlier values.
		/// </summary>
		private bool UpdateScreenControls()
		{
			bool resultOK = true;

			try
			{
				// Stays true for the whole update and is reset in finally, whether the update
				// succeeds or throws.
				mIsSyncing = true;
				mModule.Model_GetPortData();
				int dcLevel;
				// Each DC level is read by the port name the model reports for that output, and
				// the one out variable is reused for both ports.
				mModule.GetPortDcLevel(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, out dcLevel);
				numeric5vDcLevel.Value = dcLevel;
				mModule.GetPortDcLevel(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, out dcLevel);
				numeric12vDcLevel.Value = dcLevel;

				bool on;
				mModule.GetPowerUpState(out on);
				// Only the button that would change the current state is enabled: Power Down when
				// on, Power Up when off.
				if (on)
				{
					bPowerDown.Enabled = true;
					bPowerUp.Enabled = false;
				}
				else
				{
					bPowerDown.Enabled = false;
					bPowerUp.Enabled = true;
				}

				string aveMode;

				mModule.GetRecordAverageMode(out aveMode);
				// The string is matched on its leading count plus a space. The space stops "2 "
				// from matching "256 " or "2k ", and "16 " from matching "16k ". Index 0 is "0",
				// and from index 1 each index doubles the count, up to "32k " at 15. A string that
				// matches none of these leaves the selection unchanged.
				if (aveMode.IndexOf("0 ") == 0)
				{
					comboAveMode.SelectedIndex = 0;
				}
				else if (aveMode.IndexOf("2 ") == 0)
				{
					comboAveMode.SelectedIndex = 1;
				}
				else if (aveMode.IndexOf("4 ") == 0)
				{
					comboAveMode.SelectedIndex = 2;
				}
				else if (aveMode.IndexOf("8 ") == 0)
				{
					comboAveMode.SelectedIndex = 3;
				}
				else if (aveMode.IndexOf("16 ") == 0)
				{
					comboAveMode.SelectedIndex = 4;
				}
				else if (aveMode.IndexOf("32 ") == 0)
				{
					comboAveMode.SelectedIndex = 5;
				}
				else if (aveMode.IndexOf("64 ") == 0)
				{
					comboAveMode.SelectedIndex = 6;
				}
				else if (aveMode.IndexOf("128 ") == 0)
				{
					comboAveMode.SelectedIndex = 7;
				}
				else if (aveMode.IndexOf("256 ") == 0)
				{
					comboAveMode.SelectedIndex = 8;
				}
				else if (aveMode.IndexOf("512 ") == 0)
				{
					comboAveMode.SelectedIndex = 9;
				}
				else if (aveMode.IndexOf("1k ") == 0)
				{
					comboAveMode.SelectedIndex = 10;
				}
				else if (aveMode.IndexOf("2k ") == 0)
				{
					comboAveMode.SelectedIndex = 11;
				}
				else if (aveMode.IndexOf("4k ") == 0)
				{
					comboAveMode.SelectedIndex = 12;
				}
				else if (aveMode.IndexOf("8k ") == 0)
				{
					comboAveMode.SelectedIndex = 13;
				}
				else if (aveMode.IndexOf("16k ") == 0)
				{
					comboAveMode.SelectedIndex = 14;
				}
				else if (aveMode.IndexOf("32k ") == 0)
				{
					comboAveMode.SelectedIndex = 15;
				}

				// mode starts as the average-mode text, and each getter overwrites it through ref
				// before the matching combo takes it as SelectedItem.
				string mode = aveMode;
				mModule.GetRecordTriggerMode(ref mode);
				comboRecordTriggerMode.SelectedItem = mode;
				mModule.GetRecordTriggerType(ref mode);
				comboRecordTriggerType.SelectedItem = mode;

				mModule.GetPatternRunExternalTriggerType(ref mode);
				comboPatternTriggerType.SelectedItem = mode;
				mModule.GetTriggerOutMode(ref mode);
				comboTriggerOutAction.SelectedItem = mode;

				// on is reused for all four channel queries, and each checkbox takes the value
				// returned just before it.
				mModule.GetRecordChannelEnableState(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, TorridonPowerModule.RecordChannelType.VOLTAGE, ref on);
				checkRecord5v.Checked = on;
				mModule.GetRecordChannelEnableState(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, TorridonPowerModule.RecordChannelType.CURRENT, ref on);
				checkRecord5i.Checked = on;
				mModule.GetRecordChannelEnableState(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, TorridonPowerModule.RecordChannelType.VOLTAGE, ref on);
				checkRecord12v.Checked = on;
				mModule.GetRecordChannelEnableState(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, TorridonPowerModule.RecordChannelType.CURRENT, ref on);
				checkRecord12i.Checked = on;

				// On models with triggering, the pattern trigger mode shows EXTERNAL or MANUAL
				// from the external-trigger enable flag.
				if (mModule.Model_TriggeringPresent())
				{
					mModule.GetPatternRunExternalTriggerEnable(ref on);
					if (on)
					{
						comboPatternTriggerMode.SelectedItem = "EXTERNAL";
					}
					else
					{
						comboPatternTriggerMode.SelectedItem = "MANUAL";
					}
				}


				// A threshold of -1 means disabled. The numeric then shows the port's largest
				// measurable current, is disabled, and its unit combo moves to its last entry.
				// Other current thresholds are scaled: below 1,000,000 they are divided by 1000
				// with unit index 0, otherwise by 1,000,000 with index 1. Example: 250000 shows
				// 250 at index 0, and 2500000 shows 2.5 at index 1.
				if (mModule.Model_TriggeringPresent() || mModule.Model_ThresholdRecordTrigger_Present())
				{
					long value;
					mModule.GetTriggerOutThreshold(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, TorridonPowerModule.ThresholdChannelType.CURRENT, out value);
					if (value == -1)
					{
						cb5vCurrThreshDisable.Checked = true;
						numeric5vCurrentThresh.Value = mModule.Model_GetPort(PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);
						numeric5vCurrentThresh.Enabled = false;
						comboTrigOut5vCurrent.Enabled = false;
						comboTrigOut5vCurrent.SelectedIndex = comboTrigOut5vCurrent.Items.Count - 1;
					}
					else
					{
						numeric5vCurrentThresh.Enabled = true;
						cb5vCurrThreshDisable.Checked = false;
						if (value < 1000000)
						{
							numeric5vCurrentThresh.Value = (decimal)value / 1000;
							comboTrigOut5vCurrent.SelectedIndex = 0;
						}
						else
						{
							numeric5vCurrentThresh.Value = (decimal)value / 1000000;
							comboTrigOut5vCurrent.SelectedIndex = 1;
						}

						comboTrigOut5vCurrent.Enabled = true;
					}

					mModule.GetTriggerOutThreshold(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, TorridonPowerModule.ThresholdChannelType.CURRENT, out value);
					if (value == -1)
					{
						cb12vCurrThreshDisable.Checked = true;
						numeric12vCurrentThresh.Value = mModule.Model_GetPort(PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);
						numeric12vCurrentThresh.Enabled = false;
						comboTrigOut12vCurrent.Enabled = false;
						comboTrigOut12vCurrent.SelectedIndex = comboTrigOut12vCurrent.Items.Count - 1;
					}
					else
					{
						numeric12vCurrentThresh.Enabled = true;
						cb12vCurrThreshDisable.Checked = false;
						if (value < 1000000)
						{
							numeric12vCurrentThresh.Value = (decimal)value / 1000;
							comboTrigOut12vCurrent.SelectedIndex = 0;
						}
						else
						{
							numeric12vCurrentThresh.Value = (decimal)value / 1000000;
							comboTrigOut12vCurrent.SelectedIndex = 1;
						}

						comboTrigOut12vCurrent.Enabled = true;
					}

					// Power thresholds use three unit steps: below 1000 shown as is (index 0),
					// below 1,000,000 divided by 1000 (index 1), otherwise divided by 1,000,000
					// (index 2). Example: 4500 shows 4.5 at index 1.
					mModule.GetTriggerOutThreshold(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, TorridonPowerModule.ThresholdChannelType.POWER, out value);
					if (value == -1)
					{
						cb5vPowerThreshDisable.Checked = true;
						// The disabled value is the maximum current times the maximum voltage over
						// 1000. Example: 3000 and 5000 give 3000 * 5 = 15000.
						numeric5vPowerThresh.Value =
							(decimal)
							mModule.Model_GetPort(PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue)
							*
							((decimal)mModule.Model_GetPort(PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(Int64.MaxValue) / 1000)
							;
						numeric5vPowerThresh.Enabled = false;
						comboTrigOut5vPower.Enabled = false;
						comboTrigOut5vPower.SelectedIndex = comboTrigOut5vPower.Items.Count - 1;
					}
					else
					{
						numeric5vPowerThresh.Enabled = true;
						cb5vPowerThreshDisable.Checked = false;
						if (value < 1000)
						{
							numeric5vPowerThresh.Value = value;
							comboTrigOut5vPower.SelectedIndex = 0;
						}
						else if (value < 1000000)
						{
							numeric5vPowerThresh.Value = (decimal)value / 1000;
							comboTrigOut5vPower.SelectedIndex = 1;
						}
						else
						{
							numeric5vPowerThresh.Value = (decimal)value / 1000000;
							comboTrigOut5vPower.SelectedIndex = 2;
						}

						comboTrigOut5vPower.Enabled = true;
					}

					mModule.GetTriggerOutThreshold(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, TorridonPowerModule.ThresholdChannelType.POWER, out value);
					if (value == -1)
					{
						cb12vPowerThreshDisable.Checked = true;
						numeric12vPowerThresh.Value =
							(decimal)
							mModule.Model_GetPort(PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue)
							*
							((decimal)mModule.Model_GetPort(PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(Int64.MaxValue) / 1000)
							;
						numeric12vPowerThresh.Enabled = false;
						comboTrigOut12vPower.Enabled = false;
						comboTrigOut12vPower.SelectedIndex = comboTrigOut12vPower.Items.Count - 1;
					}
					else
					{
						numeric12vPowerThresh.Enabled = true;
						cb12vPowerThreshDisable.Checked = false;
						if (value < 1000)
						{
							numeric12vPowerThresh.Value = value;
							comboTrigOut12vPower.SelectedIndex = 0;
						}
						else if (value < 1000000)
						{
							numeric12vPowerThresh.Value = (decimal)value / 1000;
							comboTrigOut12vPower.SelectedIndex = 1;
						}
						else
						{
							numeric12vPowerThresh.Value = (decimal)value / 1000000;
							comboTrigOut12vPower.SelectedIndex = 2;
						}

						comboTrigOut12vPower.Enabled = true;
					}

					// Without multi-range thresholds, the unit combos are locked after being set,
					// so the unit chosen above is shown but cannot be changed.
					if (!mModule.Model_MultiRangeThresh_Present())
					{
						comboTrigOut12vPower.Enabled = false;
						comboTrigOut5vPower.Enabled = false;
						comboTrigOut5vCurrent.Enabled = false;
						comboTrigOut12vCurrent.Enabled = false;
					}

					if (mModule.Model_OutputVoltageLimit_Present())
					{
						// aveMode is reused here as the out variable for the power-up trigger
						// mode.
						mModule.GetPowerUpTriggerMode(out aveMode);
						comboPowerTriggerMode.SelectedItem = aveMode;
					}

				}

				if (mModule.Model_OutputVoltageLimit_Present())
				{
					mModule.GetPortVoltageLimit(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, ref dcLevel);
					// NumericUpDown.Value throws outside Minimum..Maximum, so the device value is
					// clamped to the control's floored Maximum first. Example: 6000 with a Maximum
					// of 5500.5 becomes 5500.
					if (dcLevel > numeric5vOutputVoltageLimit.Maximum)
					{
						dcLevel = (int)Math.Floor(numeric5vOutputVoltageLimit.Maximum);
					}

					numeric5vOutputVoltageLimit.Value = dcLevel;
					mModule.GetPortVoltageLimit(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, ref dcLevel);
					if (dcLevel > numeric12vOutputVoltageLimit.Maximum)
					{
						dcLevel = (int)Math.Floor(numeric12vOutputVoltageLimit.Maximum);
					}

					numeric12vOutputVoltageLimit.Value = dcLevel;
				}


				// The output-config group is enabled when either the pull-down or the capacitance
				// feature is present. Checkboxes for an absent feature are hidden.
				if (mModule.Model_OutputPullDown_Present())
				{
					groupOutputConfig.Enabled = true;
					mModule.GetOutputPulldownEnable(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, ref on);
					checkOutputPulldown12v.Checked = on;
					mModule.GetOutputPulldownEnable(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, ref on);
					checkOutputPulldown5v.Checked = on;
				}
				else
				{
					groupOutputConfig.Enabled = false;
					checkOutputPulldown12v.Visible = false;
					checkOutputPulldown5v.Visible = false;
				}

				if (mModule.Model_OutputCapacitance_Present())
				{
					groupOutputConfig.Enabled = true;
					mModule.GetOutputCapacitanceEnable(mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName, ref on);
					checkOutputCaps12v.Checked = on;
					mModule.GetOutputCapacitanceEnable(mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName, ref on);
					checkOutputCaps5v.Checked = on;
				}
				else
				{
					// The group is disabled only when pull-down is also absent, so this branch
					// never undoes the enable set in the pull-down branch.
					if (!mModule.Model_OutputPullDown_Present())
					{
						groupOutputConfig.Enabled = false;
					}
					checkOutputCaps12v.Visible = false;
					checkOutputCaps5v.Visible = false;
				}

				if (mModule.Model_OutputModeSwitch_Present())
				{
					mModule.GetOutputMode(out mode);
					// The output mode combo is disabled while the cable state is OFF. A reported
					// mode of "DISABLED" leaves the combo's selection as it was.
					if (mModule.CableState == TorridonPowerModule.CableStatus.OFF)
					{
						comboOutputMode.Enabled = false;
					}
					else
					{
						comboOutputMode.Enabled = true;
					}
					labOutputMode.Enabled = true;
					if (mode != "DISABLED")
					{
						comboOutputMode.SelectedItem = mode;
					}
				}


				if (mModule.Model_PreTriggerOffset_Present())
				{
					numericPreRecord.Visible = true;
					// dcLevel is reused here to carry the pre-trigger offset.
					mModule.GetTriggerOffset(ref dcLevel);
					numericPreRecord.Value = dcLevel;
				}
				else
				{
					numericPreRecord.Visible = false;
				}

				float recordDepth;

				if (mModule.Model_MemorySizable_Present())
				{
					numericMemoryDepth.Enabled = true;
					mModule.GetRecordDepth(out recordDepth);
					// A depth strictly between 0 and 1 is shown as 1, so a small nonzero depth
					// does not appear as 0. Other depths are truncated: 0.4 gives 1 and 37.9 gives
					// 37. Models without sizable memory show a fixed, disabled 100.
					if ((0 < recordDepth) && (recordDepth < 1.0))
						numericMemoryDepth.Value = 1;
					else
						numericMemoryDepth.Value = (int)recordDepth;
				}
				else
				{
					numericMemoryDepth.Enabled = false;
					numericMemoryDepth.Value = 100;
				}
				// Runs last because it reads the memory depth, record checkboxes and averaging
				// index set above.
				UpdateRecordTime();
			}
			catch (Exception ex)
			{
				resultOK = false;
				ExceptionThrown("Failed to update screen controls", true, ex);
			}
			finally
			{
				mIsSyncing = false;
			}

			return resultOK;
		}


		/// <summary>
		/// mSyncWaitDialog holds at most one splash. Clearing it after Close lets the next
		/// ShowSyncDialog create a new one.
		/// </summary>
		void CloseSyncDialog()
		{
			if (mSyncWaitDialog != null)
			{
				mSyncWaitDialog.Close();
				mSyncWaitDialog = null;
			}
		}

		void ShowSyncDialog()
		{
			if (mSyncWaitDialog == null)
			{
				// The point passed is this form's centre in screen coordinates: Location plus half
				// the width and height. Application.DoEvents processes pending messages so the
				// splash can paint before the caller's work continues.
				mSyncWaitDialog = new SyncSplash(new Point(Location.X + this.Width / 2, Location.Y + this.Height / 2));
				mSyncWaitDialog.Show();
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Estimates record duration. Twice the memory capacity is scaled by the depth percentage
		/// and rounded, then divided by units per sample: 2 per voltage channel and
		/// Model_CurrentMeasSize per current channel. With no channel checked the result is 0. Time
		/// is then 4 * 2^averaging index * samples. Example: capacity 1000 at depth 50 gives 1000;
		/// both voltages checked gives 4 units and 250 samples; index 2 gives 16 * 250 = 4000,
		/// shown as "4 mS".
		/// </summary>
		private void UpdateRecordTime()
		{
			long RecLimit = mModule.Model_MemoryCapacity() * 2;
			float memModifier = (float)numericMemoryDepth.Value / 100f;

			//Truncation intentional
			RecLimit = (int)(((double)RecLimit * memModifier) + 0.5);

			int UnitsPerSample = 0;
			if (this.checkRecord12v.Checked)
			{
				UnitsPerSample += 2;
			}
			if (this.checkRecord5v.Checked)
			{
				UnitsPerSample += 2;
			}
			if (this.checkRecord12i.Checked)
			{
				UnitsPerSample += mModule.Model_CurrentMeasSize();
			}
			if (this.checkRecord5i.Checked)
			{
				UnitsPerSample += mModule.Model_CurrentMeasSize();
			}
			if (UnitsPerSample != 0)
			{
				RecLimit = RecLimit / UnitsPerSample;
			}
			else
			{
				RecLimit = 0;
			}
			long TotalTime = 4;
			// With no averaging selected (SelectedIndex -1) the loop does not run and the factor
			// stays 4.
			for (int i = 0; i < comboAveMode.SelectedIndex; i++)
			{
				TotalTime *= 2;
			}
			TotalTime = TotalTime * RecLimit;

			float divisor;
			float output;
			string unit;
			// Zero shows a bare "0". Below 1000 the raw value shows with "uS", below 5,000,000 it
			// is divided by 1000 with "mS", otherwise it is divided by 1,000,000 with "S". The
			// result is floored, so 7,200,000 shows "7 S".
			if (TotalTime == 0)
			{
				divisor = 1;
				unit = "";
			}
			else if (TotalTime < 1000)
			{
				divisor = 1;
				unit = "uS";
			}
			else if (TotalTime < 500 * 1000 * 10)
			{
				divisor = 1000;
				unit = "mS";
			}
			else
			{
				divisor = 1000 * 1000;
				unit = "S";
			}
			output = (float)TotalTime / divisor;
			output = (float)Math.Floor(output);
			string result;
			if (unit != "")
			{
				result = output + " " + unit;
			}
			else
			{
				result = output.ToString();
			}
			tbRecordTime.Text = result;
		}



		/// <summary>
		/// The setter stores the module as a TorridonPowerModule. Any other module type is reported
		/// through ExceptionThrown before the cast.
		/// </summary>
		public override ITorridonBaseModule Module
		{
			get
			{
				return mModule;
			}
			set
			{
				if (!(value is TorridonPowerModule))
				{
					ExceptionThrown("Failed to setup Module screen", true, null);
				}
				mModule = (TorridonPowerModule)value;
			}
		}

		/// <summary>
		/// Reads voltage, current and temperature for every port the model reports, setting each
		/// failed read to -1. There is no catch, so exceptions go to the caller after finally
		/// clears mIsSyncing.
		/// </summary>
		private void UpdateAllMeasurements()
		{
			int voltage = 0;
			int current = 0;
			int temperature;
			int power;

			mIsSyncing = true;

			try
			{
				foreach (PowerModulePort port in mModule.Model_GetPortData())
				{
					if (mModule.GetPortVoltageMeasurement(port.PortName, ref voltage).Status != CommandResponse_Status.OK)
					{
						voltage = -1;
					}
					if (mModule.GetPortCurrentMeasurement(port.PortName, ref current).Status != CommandResponse_Status.OK)
					{
						current = -1;
					}
					if (mModule.GetPortTemperatureMeasurement(port.PortName, out temperature).Status != CommandResponse_Status.OK)
					{
						temperature = -1;
					}
					// Example: 5000 and 2000 give 5 * 2 * 1000 = 10000, rounded by the + 0.5 before
					// the cast. A failed voltage or current read marks the power failed too.
					power = (voltage < 0 || current < 0) ? -1 : (int)((float)((voltage / 1000f) * (current / 1000f) * 1000) + 0.5); // Cast to get rid of the decimal places...

					// Ports named 5v or 3v3 (any case) feed the 5V readouts, 12v feeds the 12V
					// readouts, and other names are skipped. Each mLast field changes only on a
					// non-negative reading, so a failed read keeps the previous value on screen
					// instead of -1.
					if ((port.PortName.ToLower() == "5v") ||
						(port.PortName.ToLower() == "3v3"))
					{
						if (voltage >= 0)
						{
							mLast5vValue = voltage;
						}
						if (current >= 0)
						{
							mLast5iValue = current;
						}
						if (power >= 0)
						{
							mLast5pValue = power;
						}

						tb5vValue.Text = mLast5vValue.ToString() + " mV";
						tb5iValue.Text = mLast5iValue.ToString() + " mA";
						tb5pValue.Text = mLast5pValue.ToString() + " mW";

						mModule.GetPortDcLevel(port.PortName, out voltage, true);
						numeric5vDcLevel.Value = port.DcVoltage;
					}
					else if (port.PortName.ToLower() == "12v")
					{
						if (voltage >= 0)
						{
							mLast12vValue = voltage;
						}
						if (current >= 0)
						{
							mLast12iValue = current;
						}
						if (power >= 0)
						{
							mLast12pValue = power;
						}

						tb12vValue.Text = mLast12vValue.ToString() + " mV";
						tb12iValue.Text = mLast12iValue.ToString() + " mA";
						tb12pValue.Text = mLast12pValue.ToString() + " mW";

						mModule.GetPortDcLevel(port.PortName, out voltage, true);
						numeric12vDcLevel.Value = port.DcVoltage;
					}
				}

				// The output editor is redrawn only if it exists and has not been disposed.
				if ((mOutputEditor != null) && (mOutputEditor.IsDisposed == false))
				{
					mOutputEditor.RedrawGraphics(false);
				}
			}
			finally
			{
				mIsSyncing = false;
			}
		}


		/// <summary>
		/// Sets control ranges from the port limits. GetClosestValue with Int32.MinValue and
		/// Int32.MaxValue gives the lowest and highest allowed values. The power threshold range is
		/// the current range times the maximum voltage over 1000. UpdateScreenControls clamps the
		/// voltage limits to the Maximum set here.
		/// </summary>
		private void SetControlOptions()
		{
			if (mModule.Model_TriggeringPresent() || mModule.Model_ThresholdRecordTrigger_Present())
			{
				numeric5vCurrentThresh.Minimum = mModule.Model_GetPort(PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(Int32.MinValue);
				numeric5vCurrentThresh.Maximum = mModule.Model_GetPort(PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);

				numeric12vCurrentThresh.Minimum = mModule.Model_GetPort(PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(Int32.MinValue);
				numeric12vCurrentThresh.Maximum = mModule.Model_GetPort(PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue);

				numeric5vPowerThresh.Minimum =
					(decimal)
					mModule.Model_GetPort(PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(Int32.MinValue)
					*
					((decimal)mModule.Model_GetPort(PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(Int32.MaxValue) / 1000);

				numeric5vPowerThresh.Maximum =
					(decimal)
					mModule.Model_GetPort(PowerModulePort.OUT_5V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue)
					*
					((decimal)mModule.Model_GetPort(PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(Int32.MaxValue) / 1000);

				numeric12vPowerThresh.Minimum =
					(decimal)
					mModule.Model_GetPort(PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(Int32.MinValue)
					*
					((decimal)mModule.Model_GetPort(PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(Int32.MaxValue) / 1000);

				numeric12vPowerThresh.Maximum =
					(decimal)
					mModule.Model_GetPort(PowerModulePort.OUT_12V).CurrentMeasureLimits.GetClosestValue(Int32.MaxValue)
					*
					((decimal)mModule.Model_GetPort(PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(Int32.MaxValue) / 1000);
			}

			if (mModule.Model_OutputVoltageLimit_Present())
			{
				numeric5vOutputVoltageLimit.Minimum = mModule.Model_GetPort(PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(Int32.MinValue);
				numeric5vOutputVoltageLimit.Maximum = mModule.Model_GetPort(PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(Int32.MaxValue);

				numeric12vOutputVoltageLimit.Minimum = mModule.Model_GetPort(PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(Int32.MinValue);
				numeric12vOutputVoltageLimit.Maximum = mModule.Model_GetPort(PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(Int32.MaxValue);

				// When the model supports output voltage limits, both limits start at their
				// maximum.
				numeric5vOutputVoltageLimit.Value = numeric5vOutputVoltageLimit.Maximum;
				numeric12vOutputVoltageLimit.Value = numeric12vOutputVoltageLimit.Maximum;
			}
			else
			{
				// Without that feature, the range is opened to 0..Int32.MaxValue and each control
				// shows its port's maximum voltage.
				numeric5vOutputVoltageLimit.Minimum = 0;
				numeric5vOutputVoltageLimit.Maximum = Int32.MaxValue;

				numeric12vOutputVoltageLimit.Minimum = 0;
				numeric12vOutputVoltageLimit.Maximum = Int32.MaxValue;

				numeric5vOutputVoltageLimit.Value = mModule.Model_GetPort(PowerModulePort.OUT_5V).VoltageLimits.GetClosestValue(Int32.MaxValue);
				numeric12vOutputVoltageLimit.Value = mModule.Model_GetPort(PowerModulePort.OUT_12V).VoltageLimits.GetClosestValue(Int32.MaxValue);
			}


			if (mModule.CableState == TorridonPowerModule.CableStatus.OFF)
			{
				comboOutputMode.Enabled = false;
			}
			else
			{
				comboOutputMode.Enabled = true;
			}

		}

		/// <summary>
		/// Builds captions from the model's port names, so each port's name appears in its
		/// controls' text. Port 1 is the OUT_12V port and port 2 the OUT_5V port.
		/// </summary>
		private void SetControlLabels()
		{

			labPort1ManualControl.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Output (mV)";
			labPort2ManualControl.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Output (mV)";

			lab12v.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Channel";
			lab5v.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Channel";

			lab12i.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Channel";
			lab5i.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Channel";

			lab12p.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Channel";
			lab5p.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Channel";

			checkRecord12v.Text = "Record " + mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Voltage";
			checkRecord12i.Text = "Record " + mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Current";

			checkRecord5v.Text = "Record " + mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Voltage";
			checkRecord5i.Text = "Record " + mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Current";

			labTrigOutThresh_1.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Channel Thresholds";
			labTrigOutThresh_2.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Channel Thresholds";

			labOutputLimit12v.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + @" Voltage";
			labOutputLimit5v.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + @" Voltage";

			checkOutputPulldown12v.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + " Output Pull-Down Enable";
			checkOutputPulldown5v.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + " Output Pull-Down Enable";

			checkOutputCaps12v.Text = mModule.Model_GetPort(PowerModulePort.OUT_12V).PortName + " Output Capacitance Enable";
			checkOutputCaps5v.Text = mModule.Model_GetPort(PowerModulePort.OUT_5V).PortName + " Output Capacitance Enable";

			labOutModeValue.Text = EnumHandler.GetDescriptionFromEnum(mModule.DetailedOutputMode);

		}


		/// <summary>
		/// Saves both timers' Enabled flags in a new dictionary, replacing any earlier one, before
		/// turning the timers off. Calling this twice in a row records both timers as false.
		/// </summary>
		protected internal override void StopAllTimers()
		{
			//record all current enable statusses
			mPreviousEnabledStates = new Dictionary<Timer, bool>();
			mPreviousEnabledStates.Add(timerPushGraph, timerPushGraph.Enabled);
			mPreviousEnabledStates.Add(timerStatus, timerStatus.Enabled);

			//disable all timers
			timerPushGraph.Enabled = false;
			timerStatus.Enabled = false;
		}

		/// <summary>
		/// Closes the device connection, logs the event for the end user, then has the controller
		/// show its disconnect message for this screen.
		/// </summary>
		public override void DeviceDisconnected()
		{
			Module.Device.CloseConnection();
			LogEventMessage("#Module disconnected!", CommsLogLine_Type.END_USER);
			mControllerClass.DisplayDisconnectMessage(this);
		}

		/// <summary>
		/// When called from another thread, this re-invokes itself on the UI thread through Invoke.
		/// The " (Demo Mode)" title suffix it adds is the text SwitchToLiveMode removes.
		/// </summary>
		internal override void SwitchToDemoMode()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new VoidDelegate(SwitchToDemoMode));
			}
			else
			{
				this.Text = this.Text + " (Demo Mode)";
				Module.DemoMode = true;
			}
		}

		/// <summary>
		/// If no module can be created, the user is told, mConnected is set false and the current
		/// module is kept. Otherwise the timeout flag is cleared, the module is installed through
		/// the Module setter, the demo suffix is removed, and a full sync runs; a failed sync only
		/// shows a warning.
		/// </summary>
		internal override void SwitchToLiveMode(AttachedDevice Device)
		{
			ITorridonBaseModule newModule = mControllerClass.CreateModuleForDevice(Device);
			if (newModule == null)
			{
				MessageBox.Show(this, "The Device failed to load correctly\n\nContinuing in Offline Mode", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				mConnected = false;
			}
			else
			{
				newModule.Device.TimeoutHasBeenFlagged = false;

				Module = newModule as TorridonPowerModule;

				this.Text = this.Text.Replace(" (Demo Mode)", "");
				if (SyncAllFromDevice() == false)
				{
					MessageBox.Show(this, "Failed to Sync from the Module", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}
	}
}
