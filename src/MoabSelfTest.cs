namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
	using Agilent.Apa.MfgTools.MfgUtils;
	using Agilent.Apa.MfgTools.MxgUtils;
	using Agilent.CalTest.ModuleCommon;
	using Agilent.CalTest.ModuleCommon.Data;
	using Agilent.CalTest.ModuleCommon.Logging;
	using Agilent.CalTest.ModuleCommon.TableXsdConstants;
	using Agilent.CalTest.Modules.MxgCalibration.Measurements;
	using Agilent.CalTest.Modules.MxgCalibration.Utilities;
	using Agilent.CalTest.Modules.MxgSelfTest.Utilities;
	using Agilent.Etms.MeasurementDrivers.Interfaces;
	using Agilent.TMFramework.ComponentModel;
	using System;
	using System.ComponentModel;
	
	
	#region LF Out Test
	
	/// <summary>
	/// Perform the LF Out test.
	/// </summary>
	[CalTestAlgorithm(505, "LF Out Test", OperationTypeEnum.MoveInstruction, OperationRecoverTypeEnum.ContinueOperation)]
	[DesignerCategory("Code")]
	class MoabLfout : MxgSelfTestBase
	{
		private static string[] latchList =
			new string[]
			{
				"RF: LFOUT_CAL_SCALE",
				"RF: LFOUT_CAL_OFFSET"
			};
		private static uint[] latchValues = new uint[latchList.Length];
		
		/// <summary>
		/// Standard constructor - required for as MethodVerifier.
		/// </summary>
		/// <param name="container">an IContainer object to use in the constructor</param>
		public MoabLfout(IContainer container) : base(container) {}
		
		/// <summary>
		/// Required for Easy Test framework.
		/// </summary>
		public MoabLfout() {}
		
		/// <summary>
		/// User code that actually performs the LF Out test.<br></br>
		/// </summary>
		/// <param name="passParameters">the parameters - first parameter is the initial order [unused]</param>
		public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(System.Object[] passParameters)
		{
			initSelfTestUtils();
			bool redoMeas = false, abortFlag = false, repeatCondition = false;
				
			// The latches are saved once, before the repeat loop, and recalled only after it ends,
			// so a repeated pass never overwrites the saved originals.
			SelfTestUtils.saveLatches(latchList, latchValues);
			
			string strDesc;
			double levelResult;
			PrimaryOutcome testResult;

			do
			{
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.writeLogfileHeader(this);
				MxgCalUtils.checkInstErrors(Dut);
				
				testResult = PrimaryOutcome.Pass;
				redoMeas = false;
				
				// Set to 0 and leave it so other tests are not affected.
				Dut.WriteLatch("RF: LFOUT_CAL_SCALE", 0.0);

				// The index selects both the limit row and the result slot, so the five steps must
				// stay in this order: 0, 1/2 +MAX, +MAX, 1/2 -MAX, -MAX.
				int index = 0;
				
				// At 0
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "LF Out at 0";

						Dut.WriteLatch("RF: LFOUT_CAL_OFFSET", 0.0);
						// The 100 ms wait lets the output settle after the offset change before
						// the Abus reading is taken.
						MiscUtils.sleep(100);
						levelResult = Dut.ReadAbus
							("RF: LFOUT", 1024, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
						
						// checkFlagsAndPause sets repeatCondition to repeat this same reading, and
						// redoMeas to skip the rest and run the whole pass again.
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					// Only the last reading from the inner loop is recorded, but a failing reading
					// earlier in the loop has already set the outcome to Fail.
					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				++index;
				
				// At half positive max
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "LF Out at 1/2 +MAX";

						Dut.WriteLatch("RF: LFOUT_CAL_OFFSET", 0x4000);
						MiscUtils.sleep(100);
						levelResult = Dut.ReadAbus
							("RF: LFOUT", 1024, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
						
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				++index;
				
				// At positive max
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "LF Out at +MAX";

						Dut.WriteLatch("RF: LFOUT_CAL_OFFSET", 0x7FFF);
						MiscUtils.sleep(100);
						levelResult = Dut.ReadAbus
							("RF: LFOUT", 1024, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
						
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				++index;
				
				// At half negative max
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "LF Out at 1/2 -MAX";

						Dut.WriteLatch("RF: LFOUT_CAL_OFFSET", 0xc000);
						MiscUtils.sleep(100);
						levelResult = Dut.ReadAbus
							("RF: LFOUT", 1024, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
						
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				++index;
				
				// At negative max
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "LF Out at -MAX";

						Dut.WriteLatch("RF: LFOUT_CAL_OFFSET", 0x8000);
						MiscUtils.sleep(100);
						levelResult = Dut.ReadAbus
							("RF: LFOUT", 1024, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
						
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested

				// Determine if user aborted the test
				if (AbortRequested)
					testResult = PrimaryOutcome.UserAborted;
				
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.checkInstErrors(Dut);
				MxgCalUtils.writeLogfileFooter(this, testResult);
			}
			while (redoMeas);

			// Restoring after the loop means the latches are put back after a repeat or an abort
			// as well, but not if an exception is thrown first.
			SelfTestUtils.recallLatches(latchList, latchValues);
	
			return testResult;
		} // UserRun
	} // class MoabLfout
	#endregion
	
	#region Output Voltages Test
	
	/// <summary>
	/// Perform the Output Voltages test.
	/// </summary>
	[CalTestAlgorithm(401, "Output Voltages Test", OperationTypeEnum.MoveInstruction, OperationRecoverTypeEnum.ContinueOperation)]
	[DesignerCategory("Code")]
	class MoabOutputVoltages : MxgSelfTestBase
	{
		private static string[] latchList =
			new string[]
			{
				"RF: RF_PULSE_MOD_MUX"
			};
		private static uint[] latchValues = new uint[latchList.Length];
		
		/// <summary>
		/// Standard constructor - required for as MethodVerifier.
		/// </summary>
		/// <param name="container">an IContainer object to use in the constructor</param>
		public MoabOutputVoltages(IContainer container) : base(container) {}
		
		/// <summary>
		/// Required for Easy Test framework.
		/// </summary>
		public MoabOutputVoltages() {}
		
		/// <summary>
		/// User code that actually performs the Output Voltages test.<br></br>
		/// </summary>
		/// <param name="passParameters">the parameters - first parameter is the initial order [unused]</param>
		public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(System.Object[] passParameters)
		{
			initSelfTestUtils();
			bool redoMeas = false, abortFlag = false, repeatCondition = false;
				
			SelfTestUtils.saveLatches(latchList, latchValues);

			// Default voltage locations
			string[] testList =
			{
				"Anlg FPGA VCCINT 1.2V",
				"Anlg FPGA VCCAUX 2.5V",
				"External +1VP",
				"LB Amp 1 Gate Bias",
				"LB Amp 2 Gate Bias",
				"LB Amp 3 Gate Bias",
				"HB Amp 1 Gate Bias",
				"HB Amp 5 Gate Bias",
				"HB Amp 6 Gate Bias"
			};

			// Voltage locations for RF hardware ID 5 and later
			if (MxgUtilities.getHwId(Dut, "RF") >= 5)
			{
				testList = new string[]
				{
					"Anlg FPGA VCCINT 1.2V",
					"Anlg FPGA VCCAUX 2.5V",
					"External +1VP",
					"LB Amp 1 Gate Bias",
					"LB Amp 2 Gate Bias",
					"LB Amp 3 Gate Bias",
					"+5p25V",
					"+9VAF_SW",
					"HB Amp 6 Gate Bias"
				};
			}

			// Do not have HB on F models, first 6 reads still valid
			if (!Dut.OptionPresent("506"))
			{
				testList = new string[]
				{
					"Anlg FPGA VCCINT 1.2V",
					"Anlg FPGA VCCAUX 2.5V",
					"External +1VP",
					"LB Amp 1 Gate Bias",
					"LB Amp 2 Gate Bias",
					"LB Amp 3 Gate Bias"
				};
			}
			
			// Default Abus numbers
			string[] latches =
			{
				"RF: AN_VCCINT_1V2",
				"RF: AN_VCCAUX_2V5",
				"RF: EXT_POS_1VP",
				"RF: RF_LB1_GATE",
				"RF: RF_LB2_GATE",
				"RF: RF_LB3_GATE",
				"RF: RF_HB1_GATE",
				"RF: RF_HB5_GATE",
				"RF: RF_HB6_GATE"
			};

			// RF hardware ID 5 and later use a different set of Abus numbers
			if (MxgUtilities.getHwId(Dut, "RF") >= 5)
			{
				latches = new string[]
				{
					"RF: AN_VCCINT_1V2",
					"RF: AN_VCCAUX_2V5",
					"RF: EXT_POS_1VP",
					"RF: RF_LB1_GATE",
					"RF: RF_LB2_GATE",
					"RF: RF_LB3_GATE",
					"RF: POS_5P25V",
					"RF: POS_9VAF_SW",
					"RF: RF_HB6_GATE"
				};
			}

			double levelResult;
			PrimaryOutcome testResult;

			do
			{
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.writeLogfileHeader(this);
				MxgCalUtils.checkInstErrors(Dut);
				
				testResult = PrimaryOutcome.Pass;
				redoMeas = false;
				
				// Set pulse mod off so we can read correctly
				Dut.WriteLatch("RF: RF_PULSE_MOD_MUX", 0);

				// The loop index is also the limit row, so the limit table must follow the order
				// of testList.
				for (int index = 0; index < testList.Length; ++index)
				{
					if (!redoMeas && !AbortRequested)
					{
						do
						{
							levelResult = Dut.ReadAbus
								(latches[index], 128, 20, 1) /* 1ms filter at fastest rate */;

							if (!compareDatumToLimits(index, levelResult, testList[index]))
								testResult = PrimaryOutcome.Fail;
						
							checkFlagsAndPause(index, levelResult, testList[index], out repeatCondition, out redoMeas, out abortFlag);
						} while (repeatCondition);

						addTestResult(index, levelResult, testList[index]);
					} // if not redoMeas and not AbortRequested
				} // for index
				
				// Determine if user aborted the test
				if (AbortRequested)
					testResult = PrimaryOutcome.UserAborted;
				
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.checkInstErrors(Dut);
				MxgCalUtils.writeLogfileFooter(this, testResult);
			}
			while (redoMeas);
			
			SelfTestUtils.recallLatches(latchList, latchValues);
			
			return testResult;
		} // UserRun
	} // class MoabOutputVoltages
	#endregion
	
	#region Pulse Mod Test
	/// <summary>
	/// Perform the Pulse Mod test.
	/// </summary>
	[CalTestAlgorithm(507, "Pulse Mod Test", OperationTypeEnum.MoveInstruction, OperationRecoverTypeEnum.ContinueOperation)]
	[DesignerCategory("Code")]
	class MoabPulseMod : MxgSelfTestBase
	{
		private static string[] latchList =
			new string[]
			{
				// init output
				"RF: ATTEN",
				"RF: RF_BAND_SEL",
				"RF: ALC_AM_ENABLE",
				"RF: ALC_BLANK_L",
				"RF: ALC_MOD_LIN_DAC",
				"RF: ALC_TC_ADJ_DAC",
				"RF: ALC_MOD_OFFSET_DAC",
				"RF: ALC_MOD_GAIN_DAC",
				"RF: ALC_BULK_R_DAC",
				"RF: ALC_AM_INPUT_GAIN_DAC",
				"RF: ALC_REF_DAC",
				"RF: ALC_DETECTOR_OFFSET_DAC",
				"RF: ALC_DET_BW_SEL",
				"RF: ALC_INT_GATE_HOLD_L",
				"RF: ALC_HOLD_MUX",
				"RF: ALC_INT_BW_CTL",
				"RF: ALC_OPEN_LOOP_H",
				"RF: ALC_RF_OFF_L",
				// test resources,
				"RF: RF_PULSE_MOD_MUX",
				"RF: BURST_PULSE_MUX",
				"RF: MOD_PATH_LATCH",
				"RF: ALC_POWER_LIMIT_DAC"
			};
		private static uint[] latchValues = new uint[latchList.Length];

		/// <summary>
		/// Standard constructor - required for as MethodVerifier.
		/// </summary>
		/// <param name="container">an IContainer object to use in the constructor</param>
		public MoabPulseMod(IContainer container) : base(container) {}
		
		/// <summary>
		/// Required for Easy Test framework.
		/// </summary>
		public MoabPulseMod() {}

		/// <summary>
		/// User code that actually performs the Pulse Mod test.  The test is for a single level in a single pass.
		/// </summary>
		public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
		{
			initSelfTestUtils();
			bool redoMeas = false, abortFlag = false, repeatCondition = false;
			string strDesc;
			double levelResult = 0.0;
				
			SelfTestUtils.saveLatches(latchList, latchValues);

			PrimaryOutcome testResult;
			// The user's frequency is saved before initTest changes it to 1 GHz, and written back
			// after all passes, before the latches are recalled.
			double userFrequency_MHz = Dut.Frequency_MHz;
			
			do
			{
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.writeLogfileHeader(this);
				MxgCalUtils.checkInstErrors(Dut);

				testResult = PrimaryOutcome.Pass;
				redoMeas = false;

				// initTest runs at the start of every pass, so a repeated measurement starts again
				// from the same 1 GHz open-loop state.
				initTest();
				
				int index = 0;
				
				// Disabled
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "Pulse Disabled"; 

						Dut.WriteLatch("RF: RF_PULSE_MOD_MUX", 1);
						MiscUtils.sleep(250);
						levelResult = Dut.ReadAbus
							("RF: ALC_DET", 256, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
                        
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested

				// Progress advances once per measurement even when the measurement was skipped for
				// a redo or an abort.
				base.IncrementProgress();
				
				index = 1;

				// Enabled
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "Pulse Enabled"; 

						Dut.WriteLatch("RF: RF_PULSE_MOD_MUX", 0);
						MiscUtils.sleep(500);
						levelResult = Dut.ReadAbus
							("RF: ALC_DET", 256, 20, 10);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
                        
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				
				base.IncrementProgress();
				
				// Determine if user aborted the test
				if (AbortRequested)
					testResult = PrimaryOutcome.UserAborted;
				
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.checkInstErrors(Dut);
				MxgCalUtils.writeLogfileFooter(this, testResult);
			}
			while (redoMeas);
				
			Dut.Frequency_MHz = userFrequency_MHz;
			SelfTestUtils.recallLatches(latchList, latchValues);
			
			return testResult;
		} // UserRun
		
		/// <summary>
		/// Initialize the test to be performed.
		/// </summary>
		private void initTest()
		{
			// Set frequency to 1 GHz.
			Dut.Frequency_MHz = 1000;

			SelfTestUtils.initOutput();

			// Microwave Board
			if (Dut.IsuWave)
			{
				Dut.WriteLatch("MW: ALC_LVL_DAC", 48000);
				Dut.WriteLatch("MW: ALC_OPEN_LOOP_H", 1);
				Dut.WriteLatch("MW: ALC_RF_OFF_L", 1);
			}
			else	// RF Board
			{
				Dut.WriteLatch("RF: ALC_REF_DAC", 48000);
				Dut.WriteLatch("RF: ALC_OPEN_LOOP_H", 1);
				Dut.WriteLatch("RF: ALC_RF_OFF_L", 1);
				Dut.WriteLatch("RF: ALC_DET_BW_SEL", 1);
			}
			
			Dut.WriteLatch("RF: ALC_DET_BW_SEL", 7);
			Dut.WriteLatch("RF: ALC_MOD_GAIN_DAC", 1550);

			Dut.WriteLatch("RF: BURST_PULSE_MUX", 1);

			int savLoopIntVal;
			double savLoopIntFreq;

			// We changed the frequency so zero our loop int to put the instrument
			// in a decent state.
			if (Dut.IsuWave)
				SelfTestUtils.zeroMwLoopInt(out savLoopIntVal, out savLoopIntFreq);
			else
				SelfTestUtils.zeroLoopInt(out savLoopIntVal, out savLoopIntFreq);
		} // initTest
	} // class MoabPulseMod
	#endregion
	
	#region Reference Detectors Test
	/// <summary>
	/// Perform the Reference Detectors test.
	/// </summary>
	[CalTestAlgorithm(208, "Reference Detectors Test", OperationTypeEnum.MoveInstruction, OperationRecoverTypeEnum.ContinueOperation)]
	[DesignerCategory("Code")]
	class MoabReferenceDetectors : MxgSelfTestBase
	{
		private static string[] latchList =
			new string[]
			{
				// init reference
				"RF: ATTEN",
				"RF: REF_DIVIDER",
				"RF: REF_CTL",
				"RF: REF_PLL_GAIN_BW",
				"RF: REF_INT_REF_OSC_TUNE_DAC"
			};
		private static uint[] latchValues = new uint[latchList.Length];
		
		/// <summary>
		/// Standard constructor - required for as MethodVerifier.
		/// </summary>
		/// <param name="container">an IContainer object to use in the constructor</param>
		public MoabReferenceDetectors(IContainer container) : base(container) {}
		
		/// <summary>
		/// Required for Easy Test framework.
		/// </summary>
		public MoabReferenceDetectors() {}
		
		/// <summary>
		/// User code that actually performs the Reference Detectors test.<br></br>
		/// This algorithm does not produce a continuity value, thus no continuitiy parameter are needed.<br></br>
		/// </summary>
		/// <param name="passParameters">the parameters [unused]</param>
		public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(System.Object[] passParameters)
		{
			initSelfTestUtils();
			bool redoMeas = false, abortFlag = false, repeatCondition = false;
			int savedIntEnable;
				
			SelfTestUtils.saveLatches(latchList, latchValues);

			string strDesc, refInfo;
			double levelResult;
			int index;
			PrimaryOutcome testResult;
			// The reference noise floor is saved before initReference runs and restored only after
			// all passes, because initReference may change it.
			double refNfSave = SelfTestUtils.getRefNf();

			do
			{
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.writeLogfileHeader(this);
				MxgCalUtils.checkInstErrors(Dut);

				testResult = PrimaryOutcome.Pass;
				redoMeas = false;

				// Make sure we don't read all at once
				savedIntEnable = (int)Dut.ReadLatch("RF: INT_ENABLE");
				Dut.WriteLatch("RF: INT_ENABLE", savedIntEnable & 871);

				// Do an init to make sure NFloor is valid and set what we need
				SelfTestUtils.initReference();

				// Measure box temperature to normalize 500 MHz measurement
				double localTemp = Dut.ReadAbus("RF: ALC_TC", 128, 20, 1) * 100.0;

				refInfo = "Measured box temperature is " + localTemp + " C.";
				Agilent.Apa.MfgTools.MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(Agilent.Apa.MfgTools.MfgUtils.LogVerbosityEnum.Moderate, refInfo);

				index = 0;
				
				// 500 MHz
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "500 MHz Detector";

						// Even without doing any correction, at 38.6 it is within 5 mV of 1 GHz measurement.
						levelResult = Dut.ReadAbus("RF: 500MHZ_DET", 128, 20, 1)
							+ (localTemp - 38.6) * 0.005 / 55;

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
                        
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				
				index = 1;

				// 1 GHz
				if (!redoMeas && !AbortRequested)
				{
					do
					{
						strDesc = "1 GHz Detector";

						levelResult = Dut.ReadAbus("RF: 1GHZ_DET", 128, 20, 1);

						if (!compareDatumToLimits(index, levelResult, strDesc))
							testResult = PrimaryOutcome.Fail;
                        
						checkFlagsAndPause(index, levelResult, strDesc, out repeatCondition, out redoMeas, out abortFlag);
					} while (repeatCondition);

					addTestResult(index, levelResult, strDesc);
				} // if not redoMeas and not AbortRequested
				
				// Determine if user aborted the test
				if (AbortRequested)
					testResult = PrimaryOutcome.UserAborted;

				// Be nice to the instrument, put these back the way we found them.
				Dut.WriteLatch("RF: INT_ENABLE", savedIntEnable);
				
				// Ensure that there are no outstanding errors in the instrument
				MxgCalUtils.checkInstErrors(Dut);
				MxgCalUtils.writeLogfileFooter(this, testResult);
			}
			while (redoMeas);

			// The noise floor is set back before the latches are recalled, so the instrument ends
			// in its state from before the test.
			SelfTestUtils.setRefNf(refNfSave);
			
			SelfTestUtils.recallLatches(latchList, latchValues);
			
			return testResult;
		} // UserRun
	} // class MoabReferenceDetectors	
	#endregion
	
} // namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
