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
	/// Self-test 204: measures MUAT_TUNE_VOLT at the nominal, minimum and maximum oscillator tune
	/// DAC settings and checks the two offsets from nominal and the span between them.
	/// </summary>
	[CalTestAlgorithm(204, "Reference Oscillator Test", OperationTypeEnum.None, OperationRecoverTypeEnum.None), DesignerCategory("Code")]
	internal class MoabReferenceIntOscCheck : MxgSelfTestBase
	{
		public MoabReferenceIntOscCheck(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public MoabReferenceIntOscCheck() : base()
		{
		}
        private static string[] latchList = new string[] { 	
			"RF: INT_ENABLE", 
			"RF: ATTEN",
			"RF: REF_DIVIDER",
			"RF: REF_CTL",
			"RF: REF_PLL_GAIN_BW", 
			"RF: REF_INT_REF_OSC_TUNE_DAC"
		};

		/// <summary>
		/// Filled by saveLatches at the start of UserRun and written back by recallLatches at the
		/// end; it is static, so instances of this class share it.
		/// </summary>
		private static uint[] latchValues = new uint[latchList.Length];

        override public PrimaryOutcome UserRun (object[] passParameters) 
		{
			initSelfTestUtils();
			bool repeatTest = false;
			bool paused = false;
			bool exitAppSelection = false;
			int origIntEnable;
			string operationString;
			double refNfSave;
			double refOscTuneDacAt32768 = 0;
			double refOscTuneDacAtMinus32768 = 0;
			double value;
			// Full-range DAC by default, 0 to 65535 with nominal 32768; single-loop non-uWave
			// units use 8192 to 24576 around 16384 instead.
			int refOscDac = 32768;
			int refOscDacMin = 0;
			int refOscDacMax = 65535;
			//save latches in the list so we can recover them during our tests
			//latchValues gets written
			SelfTestUtils.saveLatches(latchList, latchValues);

			/* the previous versions of the CF test only measured MUAT_TUNE_VOLT one time
			 * and compared it to various calculated limits.  However, the MUAT_TUNE_VOLT may
			 * be slightly different between synths because resistors are selected 
			 * during ATE that pretune the MUAT and the amount of time between each 
			 * measurement varies.  So the number used for each limit calculation is the
			 * variation in MUAT_TUNE_VOLT from some nominal REF_INT_REF_OSC_TUNE_DAC.
			 */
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
				// Masks the interrupt enable with 0x367 so only those bits stay set; this file
				// never writes origIntEnable back, and INT_ENABLE is restored only through
				// recallLatches.
				Dut.WriteLatch("RF: INT_ENABLE", origIntEnable & 0x367);

				SelfTestUtils.initReference();

				//setup MUAT search limits for oscillator test and take into account single loop
				//resistors only apply to uWave synth
				if (Dut.IsuWave && Dut.IsSingleLoop)
					Dut.WriteLatch("RF: REF_CTL", 22);
				else
					Dut.WriteLatch("RF: REF_CTL", 7);  

				Dut.WriteLatch("RF: REF_PLL_GAIN_BW", 155);

				if ((Dut.IsSingleLoop) && (!Dut.IsuWave))
				{
					refOscDac = 16384;
					refOscDacMin = 8192;
					refOscDacMax = 24576;
				}

				// Nominal reading; the low and high results are offsets from it, so unit-to-unit
				// pretune differences cancel out.
				value = intOscCheck(refOscDac);
				int curTestNum = 0;
				if (!repeatTest && !this.AbortRequested)
				{
					do
					{
						operationString = "Ref Oscillator DAC Low";
						// Offset at the low DAC end, e.g. 1.2 V measured against 3.0 V nominal
						// gives -1.8.
						refOscTuneDacAtMinus32768 = intOscCheck(refOscDacMin) - value;
						if (!compareDatumToLimits(curTestNum, refOscTuneDacAtMinus32768, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, refOscTuneDacAtMinus32768, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, refOscTuneDacAtMinus32768, operationString);
				}       // end of limit testing (Low)
				curTestNum = 1;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "Ref Oscillator DAC High";
						refOscTuneDacAt32768 = intOscCheck(refOscDacMax) - value;
						if (!compareDatumToLimits(curTestNum, refOscTuneDacAt32768, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, refOscTuneDacAt32768, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, refOscTuneDacAt32768, operationString);
				}       // end of limit testing (High)	
				curTestNum = 2;
				if (!repeatTest && !this.AbortRequested)
				{
					do 
					{
						operationString = "Ref Oscillator delta";
						// Span between the high and low offsets; the nominal reading cancels, e.g.
						// 1.7 - (-1.8) = 3.5.
						value = refOscTuneDacAt32768 - refOscTuneDacAtMinus32768;
						if (!compareDatumToLimits(curTestNum, value, operationString))
						{ testOutcome = PrimaryOutcome.Fail; }
						checkFlagsAndPause(curTestNum, value, operationString, out paused, out repeatTest, out exitAppSelection);
					}   while (paused);
					addTestResult(curTestNum, value, operationString);
				}       // end of limit testing (delta)	

				if (this.AbortRequested)
				{   testOutcome = PrimaryOutcome.Null;    }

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
	
		
		//Measures MUAT_TUNE_VOLT with a given RefOscDac setting
		private double intOscCheck (int refOscDac)  
		{
			Dut.WriteLatch ("RF: REF_INT_REF_OSC_TUNE_DAC", refOscDac);
			// Waits 2 s after the DAC write so the tune voltage can settle before it is read.
			MiscUtils.sleep(2000);
			//if min or max is to be read, and abus routing is in place,
			//then the raw low or high value can be needlessly measured
			//the desired min or max is decoupled from actual latch settings
			//so we can just read the min or max 
			string msg;
			double tuneVolt;
			// The single-loop non-uWave limits 8192 and 24576 are read as the Min and Max
			// statistic of the abus instead of a plain average; any other value, including 0 and
			// 65535, takes the normal read.
			if (refOscDac == 8192)
				tuneVolt = ReadAbusStat("RF: MUAT_TUNE_VOLT", "Min");
			else if (refOscDac == 24576)
				tuneVolt = ReadAbusStat("RF: MUAT_TUNE_VOLT", "Max");
			else
				tuneVolt = Dut.ReadAbus ("RF: MUAT_TUNE_VOLT", 128, 20, 1);
			msg = string.Format("REF_INT_REF_OSC_TUNE_DAC at {0:d}:\nMeasured MUAT_TUNE_VOLT is {1:f}", refOscDac, tuneVolt);
			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, msg);
			return tuneVolt;
		}

		private double ReadAbusStat(string abusName, string stat)
		{
			Dut.WriteDevice("DIAG:BLOC:ABUS \"" + abusName + "\"");
			// Requests the abus statistics with arguments 1024 and 80, then waits 500 ms before
			// reading the reply.
			Dut.WriteDevice("DIAG:BLOC:ABUS:STAT? " + 1024 + ", " + 80);
			MiscUtils.sleep(500);
			string ret = Dut.ReadDevice();

			// The reply is comma separated; field 0 is the mean, field 2 the max and field 3 the
			// min. A reply with fewer than four fields throws when indexed.
			string[] fields = ret.Split(',');

			string msg = string.Format("Min is {0}\tMax is {1}\tMean is {2}", fields[3], fields[2], fields[0]);
			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, msg);

			if (stat.Equals("Max"))
				return Convert.ToDouble(fields[2], System.Globalization.CultureInfo.InvariantCulture);
			else if (stat.Equals("Min"))
				return Convert.ToDouble(fields[3], System.Globalization.CultureInfo.InvariantCulture);

			// Returned for any stat other than "Max" or "Min".
			return 0;
		}
    }   // end of MoabReferenceIntOscCheck
}       // end of namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
