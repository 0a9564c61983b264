using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Agilent.CalTest.Modules.MxgCalibration.Utilities;
using Agilent.CalTest.Modules.MxgSelfTest.Utilities;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgCalibration.Measurements;
using Agilent.CalTest.MeasurementDrivers.SS.Interfaces;
using Agilent.CalTest.MeasurementDrivers.SS.Definitions;
using Agilent.CalTest.MeasurementDrivers.SS.Exceptions;
using Agilent.CalTest.Instruments;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.Definitions;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;


namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
	/// <summary>
	/// Self-test 205: relocks the reference PLL at several REF_PLL_GAIN_BW settings and checks how
	/// far each moves MUAT_TUNE_VOLT from the initial reading.
	/// </summary>
	[CalTestAlgorithm(205, "Reference PLL Integrator Test", OperationTypeEnum.None, OperationRecoverTypeEnum.None), DesignerCategory("Code")]
	internal class MoabReferencePllInt : MxgSelfTestBase
	{
		public MoabReferencePllInt(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public MoabReferencePllInt() : base()
		{
		}

		private static string[] latchList = new string[] { 	
			"RF: ATTEN",
			"RF: REF_DIVIDER",
			"RF: REF_CTL",
			"RF: REF_PLL_GAIN_BW", 
			"RF: REF_INT_REF_OSC_TUNE_DAC"
		};
		private static uint[] latchValues = new uint[latchList.Length];

        
        override public PrimaryOutcome UserRun (object[] passParameters) 
		{
			initSelfTestUtils();
			bool repeatTest = false;
			bool paused = false;
			bool exitAppSelection = false;
			string msg;
			int origIntEnable;
			SelfTestUtils.saveLatches(latchList, latchValues);

			
			// Progress total is 8 steps; single-loop uWave units skip the Gain 5 test, so they get
			// 7.
			if ((!Dut.IsSingleLoop) || (!Dut.IsuWave))
				base.SetProgressBarTotalSteps (8);
			else
				base.SetProgressBarTotalSteps (7);
			//save latches in the list so we can recover them during our tests
			//latchValues gets written
			string operationString;
			double tuneVolt;
			double value;
			
			int curTestNum;

			double refNfSave;


			refNfSave = SelfTestUtils.getRefNf();

			/* the previous versions of the CF test only measured MUAT_TUNE_VOLT one time
			 * and compared it to various calculated limits.  However, the MUAT_TUNE_VOLT may
			 * be slightly different between synths because resistors are selected 
			 * during ATE that pretune the MUAT and the amount of time between each 
			 * measurement varies.  So the number used for each limit calculation is the
			 * variation in MUAT_TUNE_VOLT from some nominal REF_INT_REF_OSC_TUNE_DAC.
			 */

			Dut.ReadAbus ("RF: MUAT_TUNE_VOLT", 128, 20, 1);

			PrimaryOutcome testOutcome;
			do
			{
				//Log the header information to the logfile if requested (and calibPrefsObject exists).
				//This includes the date, time, and stuff...
				MxgCalUtils.writeLogfileHeader(this);

				//clear previous instrument error messages
				MxgCalUtils.checkInstErrors(Dut);

				testOutcome = PrimaryOutcome.Pass;		// default test result.

				repeatTest = false;

				//allow test to execute with interrupts from the PLLs
				origIntEnable = (int)Dut.ReadLatch ("RF: INT_ENABLE");
				Dut.WriteLatch("RF: INT_ENABLE", origIntEnable & 0x367);

				SelfTestUtils.initReference();

				// Waits 2 s after initReference before the baseline reading, so the baseline comes
				// from a settled loop.
				MiscUtils.sleep(2000);

				//get Muat Tune Volt - should be same with each combo of setNf and refOscDac
				tuneVolt = Dut.ReadAbus ("RF: MUAT_TUNE_VOLT", 128, 20, 1);

				msg = string.Format("Initial MUAT tune voltage is {0:f}V.", tuneVolt);
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, msg);
			
				//now check the adjustments
				base.IncrementProgress();
				// Each result is the gain/BW reading minus the baseline, so a correct setting
				// should give a value near zero.
				curTestNum = 0;
				if (!repeatTest && !this.AbortRequested)
				{
					do
					{
						operationString = "HBW, Gain 1";
						//for this loop, we take the difference between the initial Muat Tune volt
						//and the Muat Tune Volt we got for each setup

						value = (gainBwTest (126) - tuneVolt);
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of 1 limit test
				base.IncrementProgress();
				curTestNum = 1;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "HBW, Gain 2";
						value = (gainBwTest (125) - tuneVolt);
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of 2 limit testing
				base.IncrementProgress();
				curTestNum = 2;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "HBW, Gain 3";
						value = (gainBwTest (123) - tuneVolt);
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of 3 limit testing
				base.IncrementProgress();
				curTestNum = 3;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "HBW, Gain 4";
						value = (gainBwTest (119) - tuneVolt);
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of 4 limit testing
				base.IncrementProgress();

				//test Gain 5 setting (not available in Single Loop uWaves)
				if ((!Dut.IsSingleLoop) || (!Dut.IsuWave))
				{
					curTestNum = 4;
					if (!repeatTest && !this.AbortRequested)
					{
						do 
						{
							operationString = "HBW, Gain 5";
							value = (gainBwTest (111) - tuneVolt);
							if (!compareDatumToLimits(curTestNum, value, operationString))
							{ testOutcome = PrimaryOutcome.Fail; }
							checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
						}   while (paused);
						addTestResult(curTestNum, value, operationString);
					}       // end of 5 limit testing
					base.IncrementProgress();
				}

				// curTestNum stays fixed at 5 and 6 even when Gain 5 is skipped, so the limit
				// indexes do not shift.
				curTestNum = 5;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "Low fbBW, High capBW, Gain 3";
						value = (gainBwTest (187) - tuneVolt);
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of 6 limit testing
				base.IncrementProgress();
				curTestNum = 6;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "Low fbBW, Low capBW, Gain 3";
						value = (gainBwTest (155) - tuneVolt);
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of 7 limit testing
				base.IncrementProgress();


				if (this.AbortRequested)
				{   testOutcome = PrimaryOutcome.Null;    }
				// Always restore the original interrupt enable at end of operation.
				Dut.WriteLatch("RF: INT_ENABLE", origIntEnable);
				//clear previous instrument error messages
				MxgCalUtils.checkInstErrors(Dut);

				//useful logging routine that writes a statement of Pass, Fail, Marginal or Aborted to the log file.
				MxgCalUtils.writeLogfileFooter(this, testOutcome);
			} while (repeatTest);

			//recover the default setNf if necessary
			SelfTestUtils.setRefNf(refNfSave);

			SelfTestUtils.recallLatches(latchList, latchValues);
			return testOutcome;
		}	// end of UserRun
	
		
		//Measures MUAT_TUNE_VOLT with a given REF_PLL_GAIN_BW setting
		private double gainBwTest (int refPllGainBw)  
		{
			//set the first adjustment to something different
			//so that the PLL must relock to the new setting
			// this value is tilted towards the wideband settings
			// because there are no new settings for the narrowband
			// adjustments

			Dut.WriteLatch("RF: REF_PLL_GAIN_BW", 128);
			
			//set NF to something different (41)
			Dut.WriteDevice(":DIAG:REF:NF 41");

			//wait a moment for the PLL to settle
			MiscUtils.sleep(100);

			//set the PLL adj to the setting of interest
			Dut.WriteLatch("RF: REF_PLL_GAIN_BW", refPllGainBw);

			//reset NF to default
			Dut.WriteDevice(":DIAG:REF:NF 40");

			//wait a second for the PLL to lock
			MiscUtils.sleep(1000);

			string msg;
			double tuneVolt = Dut.ReadAbus ("RF: MUAT_TUNE_VOLT", 128, 20, 1);
			msg = string.Format("REF_PLL_GAIN_BW latch at {0:d} ----- MUAT tune voltage is {1:f}V.", refPllGainBw, tuneVolt);
			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, msg);

			return tuneVolt;
		}
	}   // end of MoabReferencePllInt class
}       // end of namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
