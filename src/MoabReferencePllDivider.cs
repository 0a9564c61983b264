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
using DiagnosticFlagsEnum = Agilent.CalTest.Common.CommonTypes.DiagnosticFlagsEnum;


namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
	/// <summary>
	/// Self-test 206: steps the reference N.f slightly below and above 40 and checks how far the
	/// tune voltage moves from its reading at 40.
	/// </summary>
	[CalTestAlgorithm(206, "Reference PLL Divider Test", OperationTypeEnum.None, OperationRecoverTypeEnum.None), DesignerCategory("Code")]
	internal class MoabReferencePllDivider : MxgSelfTestBase
	{
		public MoabReferencePllDivider(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public MoabReferencePllDivider() : base()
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
			int origIntEnable;
			// Latches are saved before getRefNf, so the N.f recorded afterwards reflects the state
			// left in place before the test.
			SelfTestUtils.saveLatches(latchList, latchValues);
			string operationString;
			int refOscTuneDac;
			int curTestNum;

			double refNfSave;

			/* the previous versions of the CF test only measured MUAT_TUNE_VOLT one time
			 * and compared it to various calculated limits.  However, the MUAT_TUNE_VOLT may
			 * be slightly different between synths because resistors are selected 
			 * during ATE that pretune the MUAT and the amount of time between each 
			 * measurement varies.  So the number used for each limit calculation is the
			 * variation in MUAT_TUNE_VOLT from some nominal REF_INT_REF_OSC_TUNE_DAC.
			 */
			refNfSave = SelfTestUtils.getRefNf();
			//save latches in the list so we can recover them during our tests
			//latchValues gets written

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
			
				refOscTuneDac = 32768;

				// zeroMuatTune takes the DAC start value by reference and may change it; the value
				// written back is not used further here.
				SelfTestUtils.zeroMuatTune (ref refOscTuneDac);

				/* calculate what the limit should be for refDivHigh and refDivLow
				 * there are 2 outside of .0003 spaces in 80M, so the limit should be
				 * 2*3K/80 or 75*/

				double centerNf;
				double nfVariation;

				centerNf = 40;
				// Steps N.f by 0.0003 each way from 40, i.e. 39.9997 and 40.0003.
				nfVariation = .0003;

				double centerMeas;
				double measValue;

				// Center reading at N.f 40; the low and high results are differences from it, so a
				// shared offset cancels.
				centerMeas = measureTuneVolt(centerNf);
				curTestNum = 0;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "Ref Divider Low";
						measValue = measureTuneVolt(centerNf - nfVariation) - centerMeas;

						if (!compareDatumToLimits(curTestNum, measValue, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, measValue, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, measValue, operationString);
				}       // end of limit testing (Low)
				curTestNum = 1;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "Ref Divider High";
						measValue = measureTuneVolt(centerNf + nfVariation) - centerMeas;
						if (!compareDatumToLimits(curTestNum, measValue, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, measValue, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, measValue, operationString);
				}       // end of limit testing (High)	

				if (this.AbortRequested)
				{   testOutcome = PrimaryOutcome.Null;    }
				//recover the default setNf if necessary
				SelfTestUtils.setRefNf(40);
				// Always restore the original interrupt enable at end of operation.
				Dut.WriteLatch("RF: INT_ENABLE", origIntEnable);
				//clear previous instrument error messages
				MxgCalUtils.checkInstErrors(Dut);

				//useful logging routine that writes a statement of Pass, Fail, Marginal or Aborted to the log file.
				MxgCalUtils.writeLogfileFooter(this, testOutcome);
			} while (repeatTest);

			SelfTestUtils.setRefNf(refNfSave);
			SelfTestUtils.recallLatches(latchList, latchValues);
			return testOutcome;
		}	// end of UserRun
	
		
		//Measures MUAT_TUNE_VOLT with a given N.f setting
		private double measureTuneVolt (double nf)  
		{
			SelfTestUtils.setRefNf(nf);
			// Waits 250 ms after the N.f change for the loop to settle before reading.
			MiscUtils.sleep(250);
			string msg;
			double tuneVolt = Dut.ReadAbus ("RF: MUAT_TUNE_VOLT", 128, 20, 1);
			msg = string.Format("N.f = {0,-12:f10}   Muat Tune Volt = {1}", nf, tuneVolt);

			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, msg);

			// In pause mode each reading is shown to the operator as well as logged.
			if (mInteractiveFlag == DiagnosticFlagsEnum.Pause)
			{
                string s = string.Format("Test is paused...\n\nN.f = {0:g}\nMuat Tune Volt = {1} V", nf, tuneVolt);
				displayMessage(s);
			}

			return tuneVolt;
		}

	}   // end of MoabReferencePllDivider
}       // end of namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
