/*
 * Measures three clocks on the baseband board and checks each against its limit, at limit indices
 * 0, 1 and 2. The first value is the mean of 100 direct latch reads scaled down by 1e6. The other
 * two are the mean of 100 counter reads scaled down by 100, and each read comes after a pulse on a
 * bit in the ARB_HG2_ALIGN_CONTROL latch. Each condition can be repeated on its own through the
 * pause service. A request to repeat the whole test skips the remaining conditions and restarts
 * the outer loop.
 */
using System;
using System.ComponentModel;

using Agilent.TMFramework;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.CommonTypes;

using Agilent.CalTest.Instrument.Drivers;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgCalibration.Measurements;
using Agilent.CalTest.Modules.MxgCalibration.Utilities;

using Agilent.Apa.MfgTools.MfgUtils;

using Agilent.CalTest.Modules.MxgSelfTest.Resources;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    [CalTestAlgorithmAttribute(704, "Clock Test", OperationTypeEnum.BERIn, OperationRecoverTypeEnum.Retry)]
    [DesignerCategory("Code")]
    internal class CarronadeClocks : MxgSelfTestBase
    {
        public CarronadeClocks(IContainer container) : base(container)
        {

        }

        public CarronadeClocks()
        {

        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            initSelfTestUtils();
            Boolean repeatTest = false, repeatCondition = false, abortFlag = false;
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
                // repeatTest was just cleared, so this block always runs unless an abort is
                // pending; the same test in later blocks is what skips them once a whole-test
                // repeat is requested.
                if (!repeatTest && !AbortRequested)
                {
                    do
                    {
                        condName = "100 MHz Interface Clock";
                        // Dividing the mean by 1e6 means a mean reading of 100,000,000 is reported
                        // as 100.
                        tempValue = averageLatchReading("BB: FREQ_100MHZ_CLOCK_INPUT", 100) / 1.0e6;
                        if (!compareDatumToLimits(lInd, tempValue, condName))
                            overallStatus = PrimaryOutcome.Fail;

                        checkFlagsAndPause(lInd, tempValue, condName, out repeatCondition,
                            out repeatTest, out abortFlag);
                    }
                    while (repeatCondition);
                    addTestResult(lInd, tempValue, condName);
                }


                 lInd = 1;
                if (!repeatTest && !AbortRequested)
                {
                    do
                    {
                        condName = "200 MHz ARB Clock";
                        // The averaged counter value is divided by 100, so a mean count of 20,000
                        // is reported as 200.
                        tempValue = averageArbCounter("BB: ARB_200MHZ_COUNTER", 100) / 100.0;
                        if (!compareDatumToLimits(lInd, tempValue, condName))
                            overallStatus = PrimaryOutcome.Fail;

                        checkFlagsAndPause(lInd, tempValue, condName, out repeatCondition,
                            out repeatTest, out abortFlag);
                    }
                    while (repeatCondition);
                    addTestResult(lInd, tempValue, condName);
                }


                 lInd = 2;
                if (!repeatTest && !AbortRequested)
                {
                    do
                    {
                        condName = "100 MHz ARB Clock";
                        tempValue = averageArbCounter("BB: ARB_100MHZ_COUNTER", 100) / 100.0;
                        if (!compareDatumToLimits(lInd, tempValue, condName))
                            overallStatus = PrimaryOutcome.Fail;

                        checkFlagsAndPause(lInd, tempValue, condName, out repeatCondition,
                            out repeatTest, out abortFlag);
                    }
                    while (repeatCondition);
                    addTestResult(lInd, tempValue, condName);
                }

                // An abort request overrides both Pass and Fail in the logged and returned status.
                if (AbortRequested) overallStatus = PrimaryOutcome.Abort;
                MxgCalUtils.checkInstErrors(Dut);
                MxgCalUtils.writeLogfileFooter(this, overallStatus);
            }
            while (repeatTest);

            return overallStatus;
        }

        private Double averageLatchReading(String latchName, Int32 numSamples)
        {
            Double temp = 0.0;
            for (int i = 0; i < numSamples; i++)
                temp += Dut.ReadLatch(latchName);
            // With numSamples of 0 the loop is skipped and 0.0/0 gives NaN, which fails every
            // limit check.
            return temp / numSamples;
        }

        private Double averageArbCounter(String counterName, Int32 numSamples)
        {
            Double temp = 0.0;
            // The starting value is kept so only bit 4 is toggled per sample and the latch can be
            // restored after the loop.
            Int32 initArbAlignControlValue = (Int32)Dut.ReadLatch("BB: ARB_HG2_ALIGN_CONTROL");
            for (int i = 0; i < numSamples; i++)
            {
                // Setting then clearing bit 4 (0x0010, cleared via mask 0xFFEF) gives one pulse
                // per sample before the counter is read; the mask also clears any bits above 15 of
                // the starting value on that second write.
                Dut.WriteLatch("BB: ARB_HG2_ALIGN_CONTROL", initArbAlignControlValue | 0x0010);
                Dut.WriteLatch("BB: ARB_HG2_ALIGN_CONTROL", initArbAlignControlValue & 0xFFEF);
                MiscUtils.sleep(10);
                Double read = Dut.ReadLatch(counterName);
                // Each raw counter reading is logged at driver-debug verbosity.
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DebugDrivers,
                    String.Format("{0}", read));
                temp += read;
            }
            Dut.WriteLatch("BB: ARB_HG2_ALIGN_CONTROL", initArbAlignControlValue);
            return temp / numSamples;
        }
    }
}
