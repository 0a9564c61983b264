/*
 * Checks that the ARB FPGA latch path can be written and read back, as a retryable self-test step.
 * UserRun saves the ARB_LEDS latch, runs one pass/fail condition built from ten pattern writes in
 * fpgaComm, records it against limit index 0, and restores the saved latch once no whole-test
 * repeat is requested. SelfTestUtils has to be pointed at the instrument before the latch is
 * saved.
 */
using System;
using System.ComponentModel;

using Agilent.TMFramework;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.CommonTypes;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgCalibration.Measurements;
using Agilent.CalTest.Modules.MxgCalibration.Utilities;

using Agilent.CalTest.Instrument.Drivers;

using Agilent.Apa.MfgTools.MfgUtils;

using Agilent.CalTest.Modules.MxgSelfTest.Utilities;

using Agilent.CalTest.Modules.MxgSelfTest.Resources;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(705, "ARB FPGA Test", OperationTypeEnum.BERIn, OperationRecoverTypeEnum.Retry)]
    internal class CarronadeArbFpga : MxgSelfTestBase
    {
        /// <summary>
        /// The latch touched by the pattern test; latchValues is sized from this list so
        /// saveLatches and recallLatches work on matching positions.
        /// </summary>
        private static String[] latchList = { "BB: ARB_LEDS" };
        private static UInt32[] latchValues = new UInt32[latchList.Length];

        public CarronadeArbFpga(IContainer container) : base(container)
        {

        }

        public CarronadeArbFpga()
        {

        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            // Points SelfTestUtils at this test's instrument before any latch is saved or tested.
            initSelfTestUtils();
            Boolean repeatTest = false, repeatCondition = false, abortFlag = false;

            SelfTestUtils.saveLatches(latchList, latchValues);

            PrimaryOutcome overallStatus;
            do
            {
                MxgCalUtils.writeLogfileHeader(this);
                MxgCalUtils.checkInstErrors(Dut);
                overallStatus = PrimaryOutcome.Pass;
                repeatTest = false;
                Double tempValue;
                String condName;

                Int32 lInd = 0;
                if (!repeatTest && !AbortRequested)
                {
                    do
                    {
                        condName = "ARB FPGA communication";
                        // Maps the Boolean pattern result to 1.0 or 0.0 so it can be checked
                        // against the numeric limits like any other datum.
                        tempValue = fpgaComm() ? 1.0 : 0.0;
                        if (!compareDatumToLimits(lInd, tempValue, condName))
                            overallStatus = PrimaryOutcome.Fail;

                        checkFlagsAndPause(lInd, tempValue, condName, out repeatCondition,
                            out repeatTest, out abortFlag);
                    }
                    while (repeatCondition);
                    // Only the value from the last pass of the condition loop is recorded.
                    addTestResult(lInd, tempValue, condName);
                }

                if (AbortRequested) overallStatus = PrimaryOutcome.Abort;
                MxgCalUtils.checkInstErrors(Dut);
                MxgCalUtils.writeLogfileFooter(this, overallStatus);
            }
            while (repeatTest);

            SelfTestUtils.recallLatches(latchList, latchValues);

            return overallStatus;
        }

        private Boolean fpgaComm()
        {
            Boolean pass = true;
            // &= on Boolean does not short-circuit, so all ten patterns are written even after an
            // earlier one fails; they cover all-zero, all-one, byte halves, nibble halves, bit
            // pairs and alternating bits across 16 bits.
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0x0000, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0xFFFF, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0x00FF, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0xFF00, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0x0F0F, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0xF0F0, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0x3333, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0xCCCC, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0x5555, 16);
            pass &= SelfTestUtils.testLatch("BB: ARB_LEDS", 0xAAAA, 16);
            return pass;
        }
    }
}
