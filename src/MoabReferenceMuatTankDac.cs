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
	/// Self-test 202: checks the 100 MHz tank DAC latch value and the temperature-corrected 100 MHz
	/// detector reading.
	/// </summary>
	[CalTestAlgorithm(202, "Reference 100MHz Tank DAC Test", OperationTypeEnum.None, OperationRecoverTypeEnum.None), DesignerCategory("Code")]
	internal class MoabReferenceMuatTankDac : MxgSelfTestBase
	{
		public MoabReferenceMuatTankDac(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public MoabReferenceMuatTankDac() : base()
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
			SelfTestUtils.saveLatches(latchList, latchValues);
			string operationString;
			double value;
			int curTestNum;
			string msg;
			double refNfSave;
			double temp;
					
			//save latches in the list so we can recover them during our tests
			//latchValues gets written

			refNfSave = SelfTestUtils.getRefNf();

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
				// Masks the interrupt enable with 0x367 for the test; the original value is
				// written back once per pass after the limit tests.
				Dut.WriteLatch("RF: INT_ENABLE", origIntEnable & 0x367);
	
				SelfTestUtils.initReference();
				// ALC_TC is scaled by 100 to give degrees C, e.g. 0.40 reads as 40 C.
				temp = Dut.ReadAbus ("RF: ALC_TC", 128, 20, 1) * 100;
				msg = "\nBox temp is " + temp + " C.";
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, msg);
				curTestNum = 0;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "100MHz Tank DAC Adjust";
						// Reads the DAC value the reference left in the latch after initReference;
						// nothing is written to it here.
						value = Dut.ReadLatch ("RF: REF_MUAT_TANK_DAC");
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of limit testing (Tank DAC)	
				curTestNum = 1;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "100MHz Detector";
						// Temperature correction of 0.022/55 per degree from 38.3 C; at 48.3 C
						// this adds 10 * 0.022 / 55 = 0.004 to the detector reading.
						value = Dut.ReadAbus ("RF: 100MHZ_DET", 128, 20, 1) + (temp - 38.3) * 0.022/55;
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of limit testing (Detector)	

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
	
		
	}   // end of MoabReferenceMuatTankDac
}       // end of namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
