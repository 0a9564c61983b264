/*
 * Runs two baseband clock checks: an IO clock count read back through the Hermes FX block, and a
 * user clock count read from the baseband ARB. Each is averaged over NUMBER_OF_AVERAGES reads and
 * divided by 100. UserRun saves the baseband and Hermes latches it disturbs, programs the FX FPGA
 * file named by mFxFpgaFilename, then runs the IO check at limit index 0 and the user clock check
 * at index 1. A retry skips what remains and reruns the pass; afterwards the Hermes latches and
 * then the baseband latches are written back from the saved values.
 */
using System;
using System.ComponentModel;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Measurement.Interfaces;
using Agilent.CalTest.MeasurementDrivers.SS.Interfaces;
using Agilent.CalTest.Modules.MxgCalibration.Measurements;
using Agilent.CalTest.Modules.MxgCalibration.Utilities;
using Agilent.CalTest.Modules.MxgSelfTest.Utilities;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    /// <summary>
    /// Summary description for HermesCarronadeClocks.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(1511, "RT - BB Clocks Test", OperationTypeEnum.Characterization, OperationRecoverTypeEnum.None)]

	internal class HermesCarronadeClocks : MxgSelfTestBase
    {
        #region Latch lists for bypassing
        // List of latches to be considered not within measurement purview
        private static string[] latchList = 
        {
            "BB: ARB_HG2_ALIGN_ADJUST"
        };

        // Array of last known latch values
        private static uint[] latchValues = new uint[latchList.Length];

        // List of Hermes latches to be considered not within measurement purview
        private static string[] hermesLatchList = 
        {
            "FX1: FX_RESET_CNTRL", 
            "FX1: FX_MARK_DIAG"
        };

        // Array of last known Hermes latch values
        private static uint[] hermesLatchValues = new uint[hermesLatchList.Length];

		/// <summary>
		/// Used by both measurements as the number of reads and as the divisor of the summed
		/// counts, so changing it changes both averages.
		/// </summary>
		private static int NUMBER_OF_AVERAGES = 25;
        #endregion
        public HermesCarronadeClocks(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public HermesCarronadeClocks()
        {
        }
        /// <summary>
        /// This string indicates the FPGA filename that will control MXG board FX block.
        /// </summary>
		private string mFxFpgaFilename = "v4_fx_stream_even_mta.bit";
        #region New SelfTest

        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
        {
            initSelfTestUtils();

            bool retryTest = false;
            bool pauseTest = false;
            bool abortTest = false;
            bool reloadFpgaImages = false;

            //Save latches for later recover
            SelfTestUtils.saveLatches(latchList, latchValues);
            SelfTestUtils.saveHermesLatches(hermesLatchList, hermesLatchValues);
            PrimaryOutcome outcome;
            do
            {
                //Initialize this operations log file
                MxgCalUtils.writeLogfileHeader(this);
                MxgCalUtils.checkInstErrors(Dut);

                outcome = PrimaryOutcome.Passed;
                retryTest = false;

                // Called at the start of every pass, including retries, before either clock is
                // read; the result is combined into reloadFpgaImages with OR, so a true from any
                // pass is kept.
                reloadFpgaImages = SelfTestUtils.programHermesFpga(1, mFxFpgaFilename, true) || reloadFpgaImages;
                
                double outputResult;
                
                

                int OutputValuesIndex = 0;
                #region I/O Clock Test

                //IO clock check
                string ioClockString = "IO Clock Check";
                // A retry or abort flagged before this point skips the check; the same guard at
                // the user clock step means a retry raised here also skips that step.
                if (!(retryTest | AbortRequested))
                {
                    do
                    {

                        
                        outputResult = testIoClock();

                        //Test results
                        if (!compareDatumToLimits(OutputValuesIndex, outputResult, ioClockString))
                            outcome = PrimaryOutcome.Failed;

                        // When pauseTest is true the IO measurement repeats, and the recorded
                        // result is the last one taken.
                        checkFlagsAndPause(OutputValuesIndex, outputResult, ioClockString, out pauseTest, out retryTest, out abortTest);

                    }
                    while (pauseTest);
                    addTestResult(OutputValuesIndex, outputResult, ioClockString);
                }

                #endregion
                OutputValuesIndex = 1;
                #region User Clock Test

                //User clock check
                string clockString = "User Clock Check";
                if (!(retryTest | AbortRequested))
                {
                    do
                    {

                        outputResult = testUserClock();

                        if (!compareDatumToLimits(OutputValuesIndex, outputResult, clockString))
                            outcome = PrimaryOutcome.Failed;
                        checkFlagsAndPause(OutputValuesIndex, outputResult, clockString, out pauseTest, out retryTest, out abortTest);

                    }
                    while (pauseTest);
                    addTestResult(OutputValuesIndex, outputResult, clockString);
                }

                #endregion


                // An abort overrides any Failed result from the steps that did run.
                if (AbortRequested)
                    outcome = PrimaryOutcome.UserAbort;

                MxgCalUtils.checkInstErrors(Dut);

                //End the log
                MxgCalUtils.writeLogfileFooter(this, outcome);

            } while (retryTest);

            //Restore latches
            SelfTestUtils.recallHermesLatches(hermesLatchList, hermesLatchValues);
            // Restored only after the retry loop, so latch values written by testIoClock and
            // testUserClock stay in place across retried passes until here.
            SelfTestUtils.recallLatches(latchList, latchValues);

            return outcome;
        }
//=============================================================================
//	Function  : HermesClock_TestIoClock
//	Description:This routine measures the internal IO FPGA clocks
//                          Parameters: None
//	Return	  : Averaged IO clock count
//===========================================================================

        private double testIoClock()
        {
            //Divide ARB output from x16 to x8 to remove risk of overshadowing complementary bit
            Dut.WriteLatch("BB: ARB_HG2_ALIGN_ADJUST", 0x40);
            // ARB_HG2_ALIGN_ADJUST is in latchList, so UserRun restores its earlier value after
            // the test.
            MiscUtils.sleep(100);

            //Take IO Clock measurement
            double totalClock = 0;
            double averageClock;
            for (int ioTestCounter = 0; ioTestCounter < NUMBER_OF_AVERAGES; ioTestCounter++)
            {
                // Each sample writes FX_RESET_CNTRL as 1 and then 3, waits 10 ms and then reads
                // FX_IO_CLK_COUNT, so every read follows the same write-and-wait sequence.
                Dut.WriteHermesLatch("FX1: FX_RESET_CNTRL", 0x1);
                Dut.WriteHermesLatch("FX1: FX_RESET_CNTRL", 3);
                MiscUtils.sleep(10);
                totalClock = totalClock + Dut.ReadHermesLatch("FX1: FX_IO_CLK_COUNT");
            }
            // The average of the samples is divided by 100: if 25 reads sum to 1,250,000, the
            // average count is 50,000 and the returned value is 500.
            averageClock = (totalClock / NUMBER_OF_AVERAGES) / 100;
            
            return averageClock;
        }
        private double testUserClock()
        {
            // FX_RESET_CNTRL is written as 1 and left there; UserRun restores it from
            // hermesLatchValues.
            Dut.WriteHermesLatch("FX1: FX_RESET_CNTRL", 1);
            Dut.WriteHermesLatch("FX1: FX_USER_CLK_ENABLE", 1);
            // The starting control value is kept so that each sample toggles only bit 4 and the
            // register can be put back at the end.
            int initArbAlignControlValue = (int)Dut.ReadLatch("BB: ARB_HG2_ALIGN_CONTROL");
            double totalClock = 0;
            double averageClock;
            for (int userClockCounter = 0; userClockCounter < NUMBER_OF_AVERAGES; userClockCounter++)
            {
                //Reset arb channels
                Dut.WriteLatch("BB: ARB_HG2_ALIGN_CONTROL", initArbAlignControlValue | 0x10);
                // The mask keeps the low 16 bits with bit 4 cleared: a starting value of 0x0003
                // gives writes of 0x0013 and then 0x0003.
                Dut.WriteLatch("BB: ARB_HG2_ALIGN_CONTROL", initArbAlignControlValue & 0xFFEF); //clear user clock reset
                MiscUtils.sleep(10);
                // The counter is read 10 ms after bit 4 is cleared, the same wait as in the IO
                // clock samples.
                totalClock = totalClock + Dut.ReadLatch("BB: ARB_USER_CLK_COUNTER");

            }
            averageClock = (totalClock / NUMBER_OF_AVERAGES) / 100;

            // ARB_HG2_ALIGN_CONTROL is not in latchList, so this write is what returns it to its
            // starting value.
            Dut.WriteLatch("BB: ARB_HG2_ALIGN_CONTROL", initArbAlignControlValue);
            return averageClock;
        }
        #endregion
    }
}
