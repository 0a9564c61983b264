/*
 * Runs the MXG self-test measurements end to end, one per test. Each test builds a Station from
 * text lines that seed abus readings, latch values, SCPI responses, options and named limits, then
 * runs one measurement class through Run. It then checks the overall PrimaryOutcome, the data and
 * names of the results, and the exact strings the instrument received in Writes. Readings
 * separated by "|" reach the results in the order listed, so each data assertion traces which
 * reading feeds which result.
 */
using System;
using System.Linq;

using Agilent.CalTest.Common.CommonTypes;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgSelfTest.Measurements;
using Agilent.TMFramework.ComponentModel;
using Xunit;

using static MxgSelfTest.Tests.Host;

namespace MxgSelfTest.Tests
{
    /// <summary>One test a self-test, each run as the host runs it on a station.</summary>
    public class SelfTestRunTests
    {
        /// <summary>
        /// Shared seed line for the reference-oscillator tests. It gives 40.5 as the instrument's
        /// NF response, and the reference-detector test expects the last NF write to restore that
        /// value.
        /// </summary>
        private const String RefNf = "scpi :DIAG:REF:NF = 40.5";

        [Fact]
        public void LfOutMeasuresFiveLevelsAgainstLimitsZeroToFour()
        {
            Station station = new Station(new[] {
                "abus RF: LFOUT = 0.01 | 1.2 | 2.5 | -1.2 | -3.5",
                "limit 0 LF Out at 0 = -0.1 0.1", "limit 1 LF Out at 1/2 +MAX = 1 1.5",
                "limit 2 LF Out at +MAX = 2 3", "limit 3 LF Out at 1/2 -MAX = -1.5 -1",
                "limit 4 LF Out at -MAX = -3 -2" });
            // Only the fifth reading, -3.5, lies outside its limits (-3 to -2). That single
            // failing result is enough to make the whole run Fail.
            Assert.Equal(PrimaryOutcome.Fail, Run<MoabLfout>(station));
            Assert.Equal(new[] { 0.01, 1.2, 2.5, -1.2, -3.5 }, Data(station));
            Assert.Equal(new[] { "LF Out at 0", "LF Out at 1/2 +MAX", "LF Out at +MAX", "LF Out at 1/2 -MAX", "LF Out at -MAX" },
                         station.Results.Select(r => r.Name));
            Assert.Equal(CalTestStatusEnum.Fail, station.Results[4].Status);
            // Besides reading the levels, the module is expected to write 32768 as the LF output
            // calibration offset.
            Assert.Contains("RF: LFOUT_CAL_OFFSET = 32768", station.Instrument.Writes);
        }

        [Fact]
        public void OutputVoltagesReadsNineLinesInOrder()
        {
            String[] names = { "Anlg FPGA VCCINT 1.2V", "Anlg FPGA VCCAUX 2.5V", "External +1VP", "LB Amp 1 Gate Bias",
                               "LB Amp 2 Gate Bias", "LB Amp 3 Gate Bias", "HB Amp 1 Gate Bias", "HB Amp 5 Gate Bias",
                               "HB Amp 6 Gate Bias" };
            String[] abus = { "AN_VCCINT_1V2", "AN_VCCAUX_2V5", "EXT_POS_1VP", "RF_LB1_GATE", "RF_LB2_GATE",
                              "RF_LB3_GATE", "RF_HB1_GATE", "RF_HB5_GATE", "RF_HB6_GATE" };
            // All nine limits are -10 to 10, so the readings 1 to 9 (the abus line index plus one)
            // all pass. Option 506 and hardware ID 4 are seeded because this configuration is
            // expected to yield all nine lines.
            Station station = new Station(Limits(names, "-10 10")
                .Concat(abus.Select((a, i) => "abus RF: " + a + " = " + (i + 1)))
                .Concat(new[] { "option 506", "scpi :DIAG:INFO:BOARD:HWID = 4" }));
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabOutputVoltages>(station));
            Assert.Equal(names, station.Results.Select(r => r.Name));
            // The data must follow the abus order exactly. This proves each named result reads its
            // own line rather than a shuffled one.
            Assert.Equal(new Double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, Data(station));
            Assert.Contains("RF: RF_PULSE_MOD_MUX = 0", station.Instrument.Writes);
        }

        [Fact]
        public void PulseModMeasuresDetectorWithPulseDisabledAndEnabled()
        {
            Station station = new Station(new[] {
                "abus RF: ALC_DET = 1.2 | 0.05",
                "limit 0 Pulse Disabled = 0.8 1.6", "limit 1 Pulse Enabled = 0 0.3" });
            station.Instrument.Frequency_MHz = 2500;
            // 1.2 lies within 0.8 to 1.6 with pulse disabled, and 0.05 lies within 0 to 0.3 with
            // pulse enabled.
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabPulseMod>(station));
            Assert.Equal(new[] { 1.2, 0.05 }, Data(station));
            String[] writes = station.Instrument.Writes.ToArray();
            // The mux must be set to 1 before it is set back to 0, which checks the order of the
            // writes.
            Assert.True(Array.IndexOf(writes, "RF: RF_PULSE_MOD_MUX = 1") < Array.IndexOf(writes, "RF: RF_PULSE_MOD_MUX = 0"));
            Assert.Contains("RF: ALC_REF_DAC = 48000", writes);
            Assert.Contains("RF: SYN_PRETUNE_DAC = 32768", writes);
            // The frequency set before the run must still be 2500 afterwards, so the module has to
            // leave it unchanged or restore it.
            Assert.Equal(2500, station.Instrument.Frequency_MHz);
        }

        [Fact]
        public void ReferenceDetectorsCorrectTheFiveHundredMegahertzDetectorForTemperature()
        {
            Station station = new Station(new[] {
                RefNf, "latch RF: INT_ENABLE = 4095", "abus RF: ALC_TC = 0.5",
                "abus RF: 500MHZ_DET = 0.45", "abus RF: 1GHZ_DET = 0.46",
                "limit 0 500 MHz Detector = 0.3 0.6", "limit 1 1 GHz Detector = 0.3 0.6" });
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferenceDetectors>(station));
            // Only the 500 MHz detector is temperature-corrected. Raw 0.45 plus (50 - 38.6) *
            // 0.005 / 55 = 11.4 * 0.005 / 55 ≈ 0.0010364 gives about 0.4510364, checked to 12
            // decimals.
            Assert.Equal(0.45 + (50 - 38.6) * 0.005 / 55, station.Results[0].Datum, 12);
            Assert.Equal(0.46, station.Results[1].Datum);
            // The module is expected to write 871 to INT_ENABLE after the latch reads 4095.
            Assert.Contains("RF: INT_ENABLE = 871", station.Instrument.Writes);
            // The last NF write must equal the seeded 40.5, so the run has to put NF back when it
            // finishes.
            Assert.Equal(":DIAG:REF:NF 40.5", station.Instrument.Writes.Last(w => w.StartsWith(":DIAG:REF:NF ")));
        }

        [Fact]
        public void MuatTankDacReadsTheTankLatchAndCorrectsTheDetector()
        {
            Station station = new Station(new[] {
                RefNf, "latch RF: REF_MUAT_TANK_DAC = 2100", "abus RF: ALC_TC = 0.483", "abus RF: 100MHZ_DET = 0.5",
                "limit 0 100MHz Tank DAC Adjust = 1000 3000", "limit 1 100MHz Detector = 0.3 0.7" });
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferenceMuatTankDac>(station));
            // The tank DAC result is the latched value itself, 2100.
            Assert.Equal(2100, station.Results[0].Datum);
            // The 100 MHz detector is corrected like the 500 MHz one. With ALC_TC 0.483, raw 0.5
            // must come out as 0.504.
            Assert.Equal(0.504, station.Results[1].Datum, 9);
        }

        [Fact]
        public void IntOscCheckReportsLowAndHighOffsetsAndTheirDelta()
        {
            Station station = new Station(new[] {
                RefNf, "abus RF: MUAT_TUNE_VOLT = 3.0 | 1.2 | 4.7",
                "limit 0 Ref Oscillator DAC Low = -3 -0.5", "limit 1 Ref Oscillator DAC High = 0.5 3",
                "limit 2 Ref Oscillator delta = 1 6" });
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferenceIntOscCheck>(station));
            // Both offsets are taken from the first tune-voltage reading, 3.0. Low is 1.2 - 3.0 =
            // -1.8, high is 4.7 - 3.0 = 1.7, and delta is 1.7 - (-1.8) = 3.5. Rounding to 9 places
            // absorbs floating-point error.
            Assert.Equal(new[] { -1.8, 1.7, 3.5 }, Data(station).Select(d => Math.Round(d, 9)));
            // The tune DAC goes to mid-scale twice, then to 0 for the low reading, then to 65535
            // for the high reading.
            Assert.Equal(new[] { "RF: REF_INT_REF_OSC_TUNE_DAC = 32768", "RF: REF_INT_REF_OSC_TUNE_DAC = 32768",
                                 "RF: REF_INT_REF_OSC_TUNE_DAC = 0", "RF: REF_INT_REF_OSC_TUNE_DAC = 65535" },
                         station.Instrument.Writes.Where(w => w.StartsWith("RF: REF_INT_REF_OSC_TUNE_DAC")).Take(4));
        }

        [Fact]
        public void PllIntReportsSevenGainBandwidthOffsets()
        {
            Station station = new Station(new[] {
                RefNf, "abus RF: MUAT_TUNE_VOLT = 9 | 1.0 | 1.01 | 1.02 | 0.99 | 0.98 | 1.03 | 0.97 | 1.0" }
                .Concat(Limits(new[] { "HBW, Gain 1", "HBW, Gain 2", "HBW, Gain 3", "HBW, Gain 4", "HBW, Gain 5",
                                       "Low fbBW, High capBW, Gain 3", "Low fbBW, Low capBW, Gain 3" }, "-0.1 0.1")));
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferencePllInt>(station));
            // The first reading, 9, appears in no result, and the second reading, 1.0, is the
            // reference. The seven later readings minus 1.0 give the offsets, for example 1.01 -
            // 1.0 = 0.01 and the final 1.0 - 1.0 = 0.
            Assert.Equal(new[] { 0.01, 0.02, -0.01, -0.02, 0.03, -0.03, 0 }, Data(station).Select(d => Math.Round(d, 9)));
            // Writes of 128 are filtered out, so this checks only the eight other gain/bandwidth
            // settings in their exact order.
            Assert.Equal(new[] { 123, 126, 125, 123, 119, 111, 187, 155 }.Select(g => "RF: REF_PLL_GAIN_BW = " + g),
                         station.Instrument.Writes.Where(w => w.StartsWith("RF: REF_PLL_GAIN_BW") && !w.EndsWith("= 128")).Take(8));
        }

        [Fact]
        public void PllDividerReportsTuneVoltageOffsetsAroundNf40()
        {
            Station station = new Station(new[] {
                RefNf, "abus RF: MUAT_TUNE_VOLT = 0 | 1.0 | 0.96 | 1.05",
                "limit 0 Ref Divider Low = -0.075 0.075", "limit 1 Ref Divider High = -0.075 0.075" });
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferencePllDivider>(station));
            // As with the PLL test, the first reading, 0, appears in no result. Both offsets are
            // relative to 1.0: 0.96 - 1.0 = -0.04 and 1.05 - 1.0 = 0.05.
            Assert.Equal(new[] { -0.04, 0.05 }, Data(station).Select(d => Math.Round(d, 9)));
            // The divider steps NF to 40 ± 0.0003, not to the seeded 40.5.
            Assert.Contains(":DIAG:REF:NF 39.9997", station.Instrument.Writes);
            Assert.Contains(":DIAG:REF:NF 40.0003", station.Instrument.Writes);
        }

        [Fact]
        public void BasebandVoltagesReadsEighteenLines()
        {
            String[] names = { "+10V Reference Voltage", "-10V Reference Voltage", "+12VD", "+15VA", "+0V9_VTT", "+1V2D",
                               "+1V8DF_B", "+2V5D", "+2V5R", "+1V0D", "+3V3A", "+3V3D", "+5VA", "+9VA", "-15VA", "-6VA",
                               "-6VA_I", "-7VA" };
            // The abus names match the result names except for the first two, which are read from
            // +10VP and -10VP.
            String[] abus = new[] { "+10VP", "-10VP" }.Concat(names.Skip(2)).ToArray();
            Station station = new Station(Limits(names, "0 18")
                .Concat(abus.Select((a, i) => "abus BB: " + a + " = " + (i + 1))));
            Assert.Equal(PrimaryOutcome.Passed, Run<CarronadeVoltages>(station));
            Assert.Equal(Enumerable.Range(1, 18).Select(i => (Double)i), Data(station));
            Assert.Equal(names, station.Results.Select(r => r.Name));
        }

        [Fact]
        public void ClocksReportsThreeFrequenciesFromTheirCounts()
        {
            Station station = new Station(new[] {
                "latch BB: FREQ_100MHZ_CLOCK_INPUT = 100000000", "latch BB: ARB_200MHZ_COUNTER = 20000",
                "latch BB: ARB_100MHZ_COUNTER = 10000", "limit 0 100 MHz Interface Clock = 99 101",
                "limit 1 200 MHz ARB Clock = 199 201", "limit 2 100 MHz ARB Clock = 99 101" });
            Assert.Equal(PrimaryOutcome.Pass, Run<CarronadeClocks>(station));
            // Each result is in MHz. The 100000000 input gives 100, and the counters 20000 and
            // 10000 give 200 and 100, so the counters scale by 1/100.
            Assert.Equal(new Double[] { 100, 200, 100 }, Data(station));
        }

        [Fact]
        public void ArbFpgaPassesWhenTheLatchEchoesAllTenPatterns()
        {
            Station station = new Station(new[] { "limit 0 ARB FPGA communication = 0.5 1.5" });
            Assert.Equal(PrimaryOutcome.Pass, Run<CarronadeArbFpga>(station));
            Assert.Equal(new[] { 1.0 }, Data(station));
            // Ten patterns are written in complementary pairs, followed by a final 0.
            Assert.Equal(new[] { 0x0000, 0xFFFF, 0x00FF, 0xFF00, 0x0F0F, 0xF0F0, 0x3333, 0xCCCC, 0x5555, 0xAAAA, 0 }
                             .Select(p => "BB: ARB_LEDS = " + p),
                         station.Instrument.Writes.Where(w => w.StartsWith("BB: ARB_LEDS")));
        }

        [Fact]
        public void DataPathRunsWithAndWithoutResampler()
        {
            Station station = new Station(new[] {
                "option 657", "scpi :DIAG:BBG:TEST:DPATH = 0,0",
                "limit 0 Data Path Without Resampler = 0.5 1.5", "limit 1 Data Path With Resampler = 0.5 1.5" });
            Assert.Equal(PrimaryOutcome.Pass, Run<CarronadeDataPath>(station));
            Assert.Equal(new[] { 1.0, 1.0 }, Data(station));
            Assert.Contains(":RAD:ARB:SCL:RATE 200000000", station.Instrument.Writes);
            // The two data-path queries differ only in their second argument, 0 or 1. Each seeded
            // "0,0" response must yield a datum of 1.0.
            Assert.Contains(":DIAG:BBG:TEST:DPATH? 1000,0", station.Instrument.Writes);
            Assert.Contains(":DIAG:BBG:TEST:DPATH? 1000,1", station.Instrument.Writes);
        }

        /// <summary>
        /// The eight user-clock test frequencies, in Hz.
        /// </summary>
        internal static readonly Double[] UserClockPoints = { 1e5, 1.999e6, 1e7, 2.3999e7, 3.4999e7, 1.38999e8, 1.70999e8, 2e8 };

        /// <summary>
        /// Builds the station lines for the user-clock tests from the memory size and clock status
        /// given. Each frequency is listed 10 times with round-trip formatting, giving 80 latch
        /// readings. Limit names use the {0:g} form in MHz, so 1.999e6 becomes "User Clock at 1.999
        /// MHz", and every limit is 0 to 250.
        /// </summary>
        internal static String[] UserClockStation(String memorySize, String status)
        {
            return new[] {
                "scpi :MEM:SIZE = " + memorySize, "scpi :RAD:ARB:RSC = 0.5", "scpi :RAD:ARB:SCL:RATE = 80000000",
                "latch BB: ARB_READ_BACK_STATUS = 16", "latch BB: AUX_IO_USER_CLK_STATUS = " + status,
                "latch BB: AUX_IO_INT_USER_CLK_FREQ = " + String.Join(" | ", UserClockPoints.SelectMany(f => Enumerable.Repeat(f.ToString("R"), 10))) }
                .Concat(Limits(UserClockPoints.Select(f => String.Format("User Clock at {0:g} MHz", f / 1e6)).ToArray(), "0 250"))
                .ToArray();
        }

        [Fact]
        public void UserClockMeasuresEightPointsAndRestoresTheBox()
        {
            Station station = new Station(UserClockStation("1024", "7"));
            Assert.Equal(PrimaryOutcome.Passed, Run<CarronadeUserClock>(station));
            // Each point's ten identical readings must give back that point in MHz, for example
            // 1e5 gives 0.1.
            Assert.Equal(UserClockPoints.Select(f => f / 1e6), Data(station));
            // The seeded RSC 0.5 and rate 80000000 must both be written back, and the ARB must be
            // switched off.
            Assert.Contains(":RAD:ARB:RSC 0.5", station.Instrument.Writes);
            Assert.Contains(":RAD:ARB:SCL:RATE 80000000", station.Instrument.Writes);
            Assert.Contains(":RAD:ARB:STAT OFF", station.Instrument.Writes);
            // On a collection, DoesNotContain compares whole strings. These two lines therefore
            // assert that neither exact command was sent with this memory size and status.
            Assert.DoesNotContain(":RAD:ARB:GEN:TEST:WAV", station.Instrument.Writes);
            Assert.DoesNotContain(":MEM:DEL \"WFM1:SINE_TEST_WFM\"", station.Instrument.Writes);
        }

        [Fact]
        public void HermesClocksLoadsTheFxImageAndAveragesBothClocks()
        {
            Station station = new Station(new[] {
                "scpi :DIAG:FX1:FPGA = \"other.bit\"", "hermes FX1: FX_IO_CLK_COUNT = 12500",
                "latch BB: ARB_USER_CLK_COUNTER = 10000", "limit 0 IO Clock Check = 124 126", "limit 1 User Clock Check = 99 101" });
            Assert.Equal(PrimaryOutcome.Passed, Run<HermesCarronadeClocks>(station));
            // Both clocks are scaled by 1/100: the FX I/O count 12500 gives 125 and the user clock
            // count 10000 gives 100.
            Assert.Equal(new Double[] { 125, 100 }, Data(station));
            // Because the seeded image is "other.bit", the module is expected to load the named
            // stream image.
            Assert.Contains(":DIAG:FX1:FPGA \"v4_fx_stream_even_mta.bit\"", station.Instrument.Writes);
        }
    }
}
