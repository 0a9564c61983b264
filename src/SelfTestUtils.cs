using System;
using System.Globalization;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.CalTest.Modules.MxgSelfTest.Utilities
{
    /// <summary>
    /// Latch, reference and output helpers shared by the self-tests. Every member works through
    /// Dut, which each self-test sets with initSelfTestUtils before its first call.
    /// </summary>
    internal static class SelfTestUtils
    {
        public static IMxgAdjustment Dut;

        // Nominal reference state the reference tests start from
        private static String[] referenceLatches =
        {
            "RF: ATTEN",
            "RF: REF_DIVIDER",
            "RF: REF_CTL",
            "RF: REF_PLL_GAIN_BW",
            "RF: REF_INT_REF_OSC_TUNE_DAC"
        };
        private static UInt32[] referenceValues = { 0, 0, 7, 123, 32768 };

        // Nominal output state: closed loop, RF on and unblanked, ALC DACs at mid-scale
        private static String[] outputLatches =
        {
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
            "RF: ALC_RF_OFF_L"
        };
        private static UInt32[] outputValues =
        {
            0, 0, 0, 1, 32768, 32768, 32768, 32768, 32768, 32768, 32768, 32768, 0, 1, 0, 0, 0, 1
        };

        public static void saveLatches(String[] names, UInt32[] values)
        {
            for (int i = 0; i < names.Length; i++)
                values[i] = (UInt32)Dut.ReadLatch(names[i]);
        }

        public static void recallLatches(String[] names, UInt32[] values)
        {
            for (int i = 0; i < names.Length; i++)
                Dut.WriteLatch(names[i], values[i]);
        }

        public static void saveHermesLatches(String[] names, UInt32[] values)
        {
            for (int i = 0; i < names.Length; i++)
                values[i] = (UInt32)Dut.ReadHermesLatch(names[i]);
        }

        public static void recallHermesLatches(String[] names, UInt32[] values)
        {
            for (int i = 0; i < names.Length; i++)
                Dut.WriteHermesLatch(names[i], values[i]);
        }

        /// <summary>
        /// Writes the pattern and reads it back; true when the low bits agree.
        /// </summary>
        public static Boolean testLatch(String name, UInt32 pattern, Int32 bits)
        {
            UInt32 mask = (UInt32)((1UL << bits) - 1);
            Dut.WriteLatch(name, pattern);
            UInt32 read = (UInt32)Dut.ReadLatch(name);
            if ((read & mask) == (pattern & mask))
                return true;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum,
                String.Format("Latch {0}: wrote 0x{1:X4}, read 0x{2:X4}", name, pattern, read));
            return false;
        }

        public static Double getRefNf()
        {
            Dut.WriteDevice(":DIAG:REF:NF?");
            return Double.Parse(Dut.ReadDevice(), CultureInfo.InvariantCulture);
        }

        public static void setRefNf(Double nf)
        {
            Dut.WriteDevice(String.Format(CultureInfo.InvariantCulture, ":DIAG:REF:NF {0}", nf));
        }

        public static void initReference()
        {
            recallLatches(referenceLatches, referenceValues);
            setRefNf(40);
        }

        public static void initOutput()
        {
            recallLatches(outputLatches, outputValues);
        }

        /// <summary>
        /// Tunes the internal reference oscillator DAC, from the value given, until the MUAT tune
        /// voltage reads zero, and hands back the DAC found.
        /// </summary>
        public static void zeroMuatTune(ref Int32 dac)
        {
            dac = zeroAbus("RF: REF_INT_REF_OSC_TUNE_DAC", "RF: MUAT_TUNE_VOLT", dac);
        }

        public static void zeroLoopInt(out Int32 value, out Double freqMHz)
        {
            value = zeroAbus("RF: SYN_PRETUNE_DAC", "RF: SYN_LOOP_INT", 32768);
            freqMHz = Dut.Frequency_MHz;
        }

        public static void zeroMwLoopInt(out Int32 value, out Double freqMHz)
        {
            value = zeroAbus("MW: YO_PRETUNE_DAC", "MW: YO_LOOP_INT", 32768);
            freqMHz = Dut.Frequency_MHz;
        }

        /// <summary>
        /// Successive approximation: steps halving from 16384, down while the reading is above
        /// zero and up while below, the DAC kept in 0 to 65535.
        /// </summary>
        private static Int32 zeroAbus(String dacLatch, String abusName, Int32 dac)
        {
            for (Int32 step = 16384; step > 0; step /= 2)
            {
                Dut.WriteLatch(dacLatch, dac);
                MiscUtils.sleep(10);
                Double reading = Dut.ReadAbus(abusName, 128, 20, 1);
                if (reading > 0)
                    dac = Math.Max(dac - step, 0);
                else if (reading < 0)
                    dac = Math.Min(dac + step, 65535);
                else
                    break;
            }
            Dut.WriteLatch(dacLatch, dac);
            return dac;
        }

        /// <summary>
        /// Loads the FPGA image into FX block fx unless it is there already and force is false.
        /// True when the block held another image, so the standard images need reloading.
        /// </summary>
        public static Boolean programHermesFpga(Int32 fx, String file, Boolean force)
        {
            Dut.WriteDevice(String.Format(":DIAG:FX{0}:FPGA?", fx));
            Boolean otherImage = !String.Equals(Dut.ReadDevice().Trim().Trim('"'), file,
                                                StringComparison.OrdinalIgnoreCase);
            if (otherImage || force)
                Dut.WriteDevice(String.Format(":DIAG:FX{0}:FPGA \"{1}\"", fx, file));
            return otherImage;
        }
    }
}
