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

using Agilent.CalTest.Modules.MxgSelfTest.Utilities;

using Agilent.CalTest.Modules.MxgSelfTest.Resources;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    internal class CarronadeDataPath : MxgSelfTestBase
    {
        /// <summary>
        /// Empty list: the latch save and restore calls are given nothing to store.
        /// </summary>
        private static String[] latchList = {};
        private static UInt32[] latchValues = new UInt32[latchList.Length];
        public CarronadeDataPath(IContainer container) : base(container)
        {

        }

        public CarronadeDataPath()
        {

        }

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            initSelfTestUtils();
            Boolean repeatTest = false, repeatCondition = false, abortFlag = false;
            // The save comes before the outer loop and the restore after it, so a whole-test
            // repeat does not save again.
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
                        condName = "Data Path Without Resampler";
                        // Selector 0 is logged as without Feldspar; the result is 1.0 on no
                        // failures, 0.0 otherwise.
                        tempValue = dataPathTest(0);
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
                        condName = "Data Path With Resampler";
                        tempValue = dataPathTest(1);
                        if (!compareDatumToLimits(lInd, tempValue, condName))
                            overallStatus = PrimaryOutcome.Fail;

                        checkFlagsAndPause(lInd, tempValue, condName, out repeatCondition,
                            out repeatTest, out abortFlag);
                    }
                    while (repeatCondition);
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

        private Double dataPathTest(Int32 pathSelect)
        {
            Double arbRate;
            String test4mCmd, cmpRespStr;
            Int32 commaPos;
            String errorInt;
            Int32 numFailures;
            String errorBits;
            UInt32 badBits;
            // Number of runs requested in the diagnostic query; it appears only in the command and
            // the log, not in the returned value.
            Int32 numRuns = 1000;
            String pathDesc;

            if (pathSelect == 0)
                pathDesc = "without Feldspar";
            else
                pathDesc = "with Feldspar";

            // Options are checked in the order 657, 655, 656, 653, so a unit reporting more than
            // one gets the rate of the first match; with none of them the rate falls back to 75
            // MHz.
            if (Dut.OptionPresent("657"))
            {
                arbRate = 200e6;
                test4mCmd = string.Format("Will perform data path test {0} with ARB rate set to 200 MHz (option 657)", pathDesc);
            }
            else if (Dut.OptionPresent("655"))
            {
                arbRate = 150e6;
                test4mCmd = string.Format("Will perform data path test {0} with ARB rate set to 150 MHz (option 655)", pathDesc);
            }
            else if (Dut.OptionPresent("656"))
            {
                arbRate = 100e6;
                test4mCmd = string.Format("Will perform data path test {0} with ARB rate set to 100 MHz (option 656)", pathDesc);
            }
            else if (Dut.OptionPresent("653"))
            {
                arbRate = 75e6;
                test4mCmd = string.Format("Will perform data path test {0} with ARB rate set to 75 MHz (option 653)", pathDesc);
            }
            else
            {
                arbRate = 75e6;
                test4mCmd = string.Format("Will perform data path test {0} with ARB rate set to 75 MHz (Unknown BBG option)", pathDesc);
            }

            //set the ARB sample rate
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DebugModule, test4mCmd);
            // test4mCmd is reused for both log text and instrument commands; here it becomes the
            // rate command, e.g. 200e6 formats as 200000000.
            test4mCmd = string.Format(":RAD:ARB:SCL:RATE {0}", arbRate);
            Dut.WriteDevice(test4mCmd);
            //do the aux data path test
            test4mCmd = string.Format(":DIAG:BBG:TEST:DPATH? {0},{1}", numRuns, pathSelect);
            Dut.WriteDevice(test4mCmd);
            cmpRespStr = Dut.ReadDevice();
            // The reply is parsed as failures,badBits, e.g. "3,65537" gives 3 failures and mask
            // 0x00010001; a reply with no comma makes IndexOf return -1 and Substring throw.
            commaPos = cmpRespStr.IndexOf(',');
            errorInt = cmpRespStr.Substring(0, commaPos);
            numFailures = Convert.ToInt32(errorInt);
            errorBits = cmpRespStr.Substring(commaPos + 1);
            badBits = Convert.ToUInt32(errorBits);
            test4mCmd = string.Format("Executed data path test {0}:  {1} failures / {2} runs", pathDesc, numFailures, numRuns);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DebugModule, test4mCmd);

            //generate summary results
            if (numFailures != 0)
            {
                //1.  print out the bad bits found
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DebugModule,
                    "Bad bit(s):");
                UInt32 mask;
                for (Int32 bNum = 0; bNum < 16; bNum++)
                {
                    mask = 0x10000u << bNum;
                    if ((badBits & mask) != 0)
                    {
                        test4mCmd = string.Format("I data bit {0}", bNum);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DebugModule, test4mCmd);
                    }
                }
                // The lower 16 bits are logged as the Q data bits.
                for (Int32 bNum = 0; bNum < 16; bNum++)
                {
                    mask = 0x00001u << bNum;
                    if ((badBits & mask) != 0)
                    {
                        test4mCmd = string.Format("Q data bit {0}", bNum);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DebugModule, test4mCmd);
                    }
                }
                // Bad bits are only logged; the datum is 0.0 or 1.0 whatever the failure count.
                return 0.0;
            }
            else
                return 1.0;
        }
    }
}
