using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Agilent.CalTest.Common.CommonTypes;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgSelfTest.Measurements;
using Agilent.CalTest.Modules.MxgSelfTest.Utilities;
using Agilent.TMFramework.ComponentModel;
using Xunit;

using static MxgSelfTest.Tests.Host;

namespace MxgSelfTest.Tests
{
    /// <summary>Calls the base class's limit forms, which no self-test calls with delta limits.</summary>
    [CalTestAlgorithm(1, "Limit probe", OperationTypeEnum.None, OperationRecoverTypeEnum.None)]
    internal class LimitProbe : MxgSelfTestBase
    {
        /// <summary>
        /// These record what the base class held during the run, so the test can assert on them
        /// afterwards.
        /// </summary>
        public List<Boolean> Compared = new List<Boolean>();
        public DiagnosticFlagsEnum InteractiveFlag;
        public Boolean StopOnFail;

        public LimitProbe(IContainer container) : base(container) { }

        public override PrimaryOutcome UserRun(Object[] passParameters)
        {
            InteractiveFlag = mInteractiveFlag;
            StopOnFail = mStopOnFailFlag;
            // For band limits 1 to 2: both bounds pass, 0.999 and 2.001 fail, and NaN fails.
            foreach (Double datum in new[] { 1.0, 2.0, 0.999, 2.001, Double.NaN })
            {
                Compared.Add(compareDatumToLimits(0, datum, "Band"));
                addTestResult(0, datum, "Band");
            }
            // The station's 1 and 2 with delta 2.0 give limits -3 to 5. So -3 and 5 pass, -3.001
            // and 5.001 fail, and NaN fails.
            foreach (Double datum in new[] { -3.0, 5.0, -3.001, 5.001, Double.NaN })
            {
                Compared.Add(compareDatumToDeltaLimits(0, datum, "Delta", 2.0));
                addTestResult_DeltaLimits(0, datum, "Delta", 2.0);
            }
            Boolean repeatCondition, repeatTest, abort;
            // Under Pause this sets TestCondition, whose limits are checked after the run.
            checkFlagsAndPauseDelta(0, 0.0, "Delta", 2.0, out repeatCondition, out repeatTest, out abort);
            return PrimaryOutcome.Pass;
        }
    }

    /// <summary>The rules, branches and error paths the self-tests rest on.</summary>
    public class RuleTests
    {
        private const String RefNf = "scpi :DIAG:REF:NF = 40";
        private static readonly String[] LfOutLimits = {
            "limit 0 LF Out at 0 = -0.1 0.1", "limit 1 LF Out at 1/2 +MAX = 1 1.5", "limit 2 LF Out at +MAX = 2 3",
            "limit 3 LF Out at 1/2 -MAX = -1.5 -1", "limit 4 LF Out at -MAX = -3 -2" };

        [Fact]
        public void LimitsAreInclusiveNaNFailsAndDeltaLimitsAreNominalPlusMinusScaledDelta()
        {
            Station station = new Station(new[] { "limit 0 Band = 1 2", "limit 0 Delta = 1 2", "flag Interactive Debug = Pause" });
            LimitProbe probe = new LimitProbe(station);
            // With no answers, every pause continues.
            Console.SetIn(new System.IO.StringReader(""));
            probe.Run();
            Boolean[] expected = { true, true, false, false, false };
            // The compare forms and the result-reporting forms must agree on every datum.
            Assert.Equal(expected.Concat(expected), probe.Compared);
            Assert.Equal(expected.Concat(expected), station.Results.Select(r => r.Status == CalTestStatusEnum.Pass));
            Assert.All(station.Results.Skip(5), r => Assert.Equal((-3.0, 5.0), (r.Lower, r.Upper)));
            Assert.Equal((-3.0, 5.0), (probe.TestCondition.Lower, probe.TestCondition.Upper));
        }

        [Fact]
        public void SetupReadsTheFlagsAndCleanupUndoesSetupInMirroredOrder()
        {
            Station station = new Station(new[] { "limit 0 Band = 1 2", "limit 0 Delta = 1 2",
                                                  "flag Interactive Debug = pAUSE", "flag StopOnFail = true" });
            LimitProbe probe = new LimitProbe(station);
            Console.SetIn(new System.IO.StringReader(""));
            probe.Run();
            Assert.Equal(DiagnosticFlagsEnum.Pause, probe.InteractiveFlag);
            Assert.True(probe.StopOnFail);

            station = new Station(new[] { "flag Interactive Debug = Sometimes" });
            // A flag value naming no DiagnosticFlagsEnum member makes the run throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Run<CarronadeArbFpga>(station));

            station = new Station(new[] { "limit 0 ARB FPGA communication = 0.5 1.5" });
            Run<CarronadeArbFpga>(station);
            List<String> writes = station.Instrument.Writes;
            // Setup's commands must come first, and cleanup's must come last in reverse order.
            Assert.Equal(new[] { "SYST:ERROR:QUEUE ALTERNATE", ":DIAG:OPS:STAT:SUPP ON" }, writes.Take(2));
            Assert.Equal(new[] { ":DIAG:OPS:STAT:SUPP OFF", "SYST:ERROR:QUEUE PRIMARY" }, writes.Skip(writes.Count - 2));
            // :DIAG:EXT:STAT is sent only by the Hermes self-tests, as the next case shows.
            Assert.DoesNotContain(writes, w => w.StartsWith(":DIAG:EXT:STAT"));

            station = new Station(new[] { "scpi :DIAG:FX1:FPGA = \"x.bit\"", "limit 0 IO Clock Check = 0 1",
                                          "limit 1 User Clock Check = 0 1" });
            Run<HermesCarronadeClocks>(station);
            writes = station.Instrument.Writes;
            Assert.Equal(new[] { "SYST:ERROR:QUEUE ALTERNATE", ":DIAG:OPS:STAT:SUPP ON", ":DIAG:EXT:STAT 1" }, writes.Take(3));
            Assert.Equal(new[] { ":DIAG:EXT:STAT 0", ":DIAG:OPS:STAT:SUPP OFF", "SYST:ERROR:QUEUE PRIMARY" },
                         writes.Skip(writes.Count - 3));
        }

        [Fact]
        public void RepeatConditionMeasuresAgainAndRecordsOnlyTheLastReading()
        {
            Station station = new Station(LfOutLimits.Concat(new[] {
                "flag Interactive Debug = Pause", "abus RF: LFOUT = 0.5 | 0.01 | 1.2 | 2.5 | -1.2 | -2.5" }));
            // All five recorded data lie within their limits, yet Fail is expected. The 0.5 read
            // before the repeat is not recorded.
            Assert.Equal(PrimaryOutcome.Fail, Run<MoabLfout>(station, "r\n"));
            Assert.Equal(new[] { 0.01, 1.2, 2.5, -1.2, -2.5 }, Data(station));
        }

        [Fact]
        public void RepeatTestRunsTheWholePassAgain()
        {
            Station station = new Station(new[] { "flag Interactive Debug = Pause", "limit 0 ARB FPGA communication = 0.5 1.5" });
            // Repeating the test doubles both the results and the LED pattern write.
            Assert.Equal(PrimaryOutcome.Pass, Run<CarronadeArbFpga>(station, "t\n"));
            Assert.Equal(2, station.Results.Count);
            Assert.Equal(2, station.Instrument.Writes.Count(w => w == "BB: ARB_LEDS = 43690"));
        }

        [Fact]
        public void AbortStopsTheRemainingConditionsWithEachFamilysOutcome()
        {
            const String pause = "flag Interactive Debug = Pause";
            Station station = new Station(LfOutLimits.Concat(new[] { pause }));
            // Each family reports an abort with its own outcome: UserAborted, Abort, UserAbort or
            // Null. Only the condition paused at is recorded.
            Assert.Equal(PrimaryOutcome.UserAborted, Run<MoabLfout>(station, "a\n"));
            Assert.Single(station.Results);

            station = new Station(new[] { pause, "scpi :DIAG:BBG:TEST:DPATH = 0,0", "limit 0 Data Path Without Resampler = 0.5 1.5" });
            Assert.Equal(PrimaryOutcome.Abort, Run<CarronadeDataPath>(station, "a\n"));
            Assert.Single(station.Results);

            station = new Station(new[] { pause, "limit 0 +10V Reference Voltage = -1 1" });
            Assert.Equal(PrimaryOutcome.UserAbort, Run<CarronadeVoltages>(station, "a\n"));
            Assert.Single(station.Results);

            station = new Station(new[] { pause, RefNf, "limit 0 100MHz Tank DAC Adjust = -1 1" });
            Assert.Equal(PrimaryOutcome.Null, Run<MoabReferenceMuatTankDac>(station, "a\n"));
            Assert.Single(station.Results);
        }

        [Fact]
        public void PllDividerPopsUpEachNfReadingUnderPause()
        {
            Station station = new Station(new[] { "flag Interactive Debug = Pause", RefNf,
                "limit 0 Ref Divider Low = -1 1", "limit 1 Ref Divider High = -1 1" });
            String output = Output(() => Run<MoabReferencePllDivider>(station));
            // Split gives one more piece than there are markers, so three pauses are expected.
            Assert.Equal(3, output.Split("Test is paused...").Length - 1);
            Assert.Contains("N.f = 39.9997", output);
        }

        [Fact]
        public void OutputVoltagesFollowsRfHardwareIdAndOption506()
        {
            String[] names = { "Anlg FPGA VCCINT 1.2V", "Anlg FPGA VCCAUX 2.5V", "External +1VP", "LB Amp 1 Gate Bias",
                               "LB Amp 2 Gate Bias", "LB Amp 3 Gate Bias", "+5p25V", "+9VAF_SW", "HB Amp 6 Gate Bias" };
            String[] lines = Limits(names, "-10 10").Concat(new[] { "abus RF: POS_5P25V = 5.25", "abus RF: POS_9VAF_SW = 9",
                                                                     "scpi :DIAG:INFO:BOARD:HWID = 5" }).ToArray();
            Station station = new Station(lines.Concat(new[] { "option 506" }));
            Run<MoabOutputVoltages>(station);
            Assert.Equal(names, station.Results.Select(r => r.Name));
            // The seventh and eighth data are the ABUS readings 5.25 and 9.
            Assert.Equal(new[] { 5.25, 9 }, Data(station).Skip(6).Take(2));

            station = new Station(lines);
            Run<MoabOutputVoltages>(station);
            // Without option 506, the +5p25V, +9VAF_SW and HB Amp 6 conditions are not measured.
            Assert.Equal(names.Take(6), station.Results.Select(r => r.Name));
        }

        [Fact]
        public void IntOscCheckOnSingleLoopRfUnitTakesMinAndMaxStatistics()
        {
            Station station = new Station(new[] { "singleloop", RefNf, "abus RF: MUAT_TUNE_VOLT = 0.5",
                "scpi DIAG:BLOC:ABUS:STAT = 0.4,0.9,2.2,-1.3", "limit 0 Ref Oscillator DAC Low = -3 -0.5",
                "limit 1 Ref Oscillator DAC High = 0.5 3", "limit 2 Ref Oscillator delta = 1 6" });
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferenceIntOscCheck>(station));
            // Rounding absorbs float error, since 0.4 - 2.2 is not exactly -1.8. The delta 3.5 is
            // 1.7 - (-1.8).
            Assert.Equal(new[] { -1.8, 1.7, 3.5 }, Data(station).Select(d => Math.Round(d, 9)));
            Assert.Contains("DIAG:BLOC:ABUS \"RF: MUAT_TUNE_VOLT\"", station.Instrument.Writes);
            Assert.Equal(new[] { 16384, 8192, 24576 }.Select(d => "RF: REF_INT_REF_OSC_TUNE_DAC = " + d),
                         station.Instrument.Writes.Where(w => w.StartsWith("RF: REF_INT_REF_OSC_TUNE_DAC")).Skip(1).Take(3));
        }

        [Fact]
        public void PllIntOnSingleLoopMicrowaveUnitSkipsGain5()
        {
            Station station = new Station(new[] { "singleloop", "uwave", RefNf }.Concat(Limits(new[] {
                "HBW, Gain 1", "HBW, Gain 2", "HBW, Gain 3", "HBW, Gain 4" }, "-1 1")).Concat(new[] {
                "limit 5 Low fbBW, High capBW, Gain 3 = -1 1", "limit 6 Low fbBW, Low capBW, Gain 3 = -1 1" }));
            Assert.Equal(PrimaryOutcome.Pass, Run<MoabReferencePllInt>(station));
            Assert.Equal(6, station.Results.Count);
            // Six results come from limits 0 to 3, 5 and 6; no Gain 5 condition is measured.
            Assert.DoesNotContain("RF: REF_PLL_GAIN_BW = 111", station.Instrument.Writes);
        }

        [Fact]
        public void PulseModOnMicrowaveUnitWritesTheMicrowaveAlcAndRestoresFrequency()
        {
            Station station = new Station(new[] { "uwave", "limit 0 Pulse Disabled = -1 1", "limit 1 Pulse Enabled = -1 1" });
            station.Instrument.Frequency_MHz = 3000;
            Run<MoabPulseMod>(station);
            List<String> writes = station.Instrument.Writes;
            Assert.Contains("MW: ALC_LVL_DAC = 48000", writes);
            Assert.Contains("MW: ALC_OPEN_LOOP_H = 1", writes);
            Assert.Contains("MW: YO_PRETUNE_DAC = 32768", writes);
            Assert.DoesNotContain("RF: ALC_REF_DAC = 48000", writes);
            // The frequency set before the run must be back afterwards.
            Assert.Equal(3000, station.Instrument.Frequency_MHz);
        }

        [Fact]
        public void DataPathTakesTheArbRateOfTheHighestOption()
        {
            String[] lines = { "scpi :DIAG:BBG:TEST:DPATH = 0,0", "limit 0 Data Path Without Resampler = 0.5 1.5",
                               "limit 1 Data Path With Resampler = 0.5 1.5" };
            Station station = new Station(lines.Concat(new[] { "option 653", "option 656" }));
            Run<CarronadeDataPath>(station);
            // With options 653 and 656 the rate is 100000000; with neither it is 75000000.
            Assert.Contains(":RAD:ARB:SCL:RATE 100000000", station.Instrument.Writes);

            station = new Station(lines);
            Run<CarronadeDataPath>(station);
            Assert.Contains(":RAD:ARB:SCL:RATE 75000000", station.Instrument.Writes);
        }

        [Fact]
        public void DataPathFailureLogsBadBitsAndAReplyWithoutCommaThrows()
        {
            // DebugModule verbosity lets the bad-bit lines reach the output.
            Station station = new Station(new[] { "verbosity DebugModule", "scpi :DIAG:BBG:TEST:DPATH = 3,131076",
                "limit 0 Data Path Without Resampler = 0.5 1.5", "limit 1 Data Path With Resampler = 0.5 1.5" });
            String output = Output(() => Assert.Equal(PrimaryOutcome.Fail, Run<CarronadeDataPath>(station)));
            Assert.Equal(new[] { 0.0, 0.0 }, Data(station));
            Assert.Contains("I data bit 1" + Environment.NewLine, output);
            Assert.Contains("Q data bit 2" + Environment.NewLine, output);
            Assert.DoesNotContain("I data bit 2", output);

            station = new Station(new[] { "scpi :DIAG:BBG:TEST:DPATH = 5" });
            // A DPATH reply without a comma throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Run<CarronadeDataPath>(station));
        }

        [Fact]
        public void UserClockWritesCfmLatchesMakesTheWaveformAndMeasuresUnlockedPoints()
        {
            Station station = new Station(SelfTestRunTests.UserClockStation("-1", "0"));
            String output = Output(() => Run<CarronadeUserClock>(station));
            List<String> writes = station.Instrument.Writes;
            Assert.Equal(new[] { "FELD55_CTC = 1", "FELD58_CLOCK = 1", "FELD53_MTC = 16777213", "FELD54_FTC = 5",
                                 "FELD55_CTC = 1677721", "FELD56_RTC = 0", "FELD57_DTC = 0", "FELD58_CLOCK = 1",
                                 "FELD59_NOISE = 2696" }.Select(w => "BB: " + w),
                         writes.Where(w => w.StartsWith("BB: FELD5")).Skip(18).Take(9));
            Assert.Contains(":RAD:ARB:GEN:TEST:WAV", writes);
            Assert.Contains(":MEM:DEL \"WFM1:SINE_TEST_WFM\"", writes);
            Assert.Contains("Unable to lock user clock DCM on x2 multiplication path.", output);
            Assert.Contains("Unable to lock user clock PLL.", output);
            Assert.Equal(8, station.Results.Count);
        }

        [Fact]
        public void ArbFpgaFailsOnALatchThatDoesNotEchoAndPutsTheLatchBack()
        {
            Station station = new Station(new[] { "latch BB: ARB_LEDS = 0", "limit 0 ARB FPGA communication = 0.5 1.5" });
            String output = Output(() => Assert.Equal(PrimaryOutcome.Fail, Run<CarronadeArbFpga>(station)));
            Assert.Equal(new[] { 0.0 }, Data(station));
            // The reading is fixed at 0, so the readback never echoes, and testLatch logs both
            // values with X4 formatting.
            Assert.Contains("wrote 0xFFFF, read 0x0000", output);

            station = new Station(new[] { "limit 0 ARB FPGA communication = 0.5 1.5" });
            // A value set before the run must be restored after it.
            station.Instrument.WriteLatch("BB: ARB_LEDS", 0x1234);
            Run<CarronadeArbFpga>(station);
            Assert.Equal(0x1234, station.Instrument.ReadLatch("BB: ARB_LEDS"));
        }

        [Fact]
        public void ZeroMuatTuneStepsTheDacTowardTheReadingsZero()
        {
            Station station = new Station(new[] { RefNf, "abus RF: MUAT_TUNE_VOLT = 0.5 | -0.2 | 0 | 1.0",
                "limit 0 Ref Divider Low = -1 1", "limit 1 Ref Divider High = -1 1" });
            Run<MoabReferencePllDivider>(station);
            // 32768 comes from initReference. Then zeroAbus writes 32768; 0.5 steps down to 16384,
            // -0.2 up to 24576, and 0 stops with a final 24576. The 1.0 is never read.
            Assert.Equal(new[] { 32768, 32768, 16384, 24576, 24576 }.Select(d => "RF: REF_INT_REF_OSC_TUNE_DAC = " + d),
                         station.Instrument.Writes.Where(w => w.StartsWith("RF: REF_INT_REF_OSC_TUNE_DAC")).Take(5));
        }

        [Fact]
        public void ProgramHermesFpgaAsksForAReloadOnlyWhenTheBlockHeldAnotherImage()
        {
            Station station = new Station(new[] { "scpi :DIAG:FX1:FPGA = \"a.bit\"" });
            SelfTestUtils.Dut = station.Instrument;
            Assert.False(SelfTestUtils.programHermesFpga(1, "a.bit", false));
            Assert.DoesNotContain(":DIAG:FX1:FPGA \"a.bit\"", station.Instrument.Writes);
            // force reloads the same image but still returns false.
            Assert.False(SelfTestUtils.programHermesFpga(1, "a.bit", true));
            Assert.Contains(":DIAG:FX1:FPGA \"a.bit\"", station.Instrument.Writes);
            Assert.True(SelfTestUtils.programHermesFpga(1, "b.bit", false));
            Assert.Contains(":DIAG:FX1:FPGA \"b.bit\"", station.Instrument.Writes);
        }
    }
}
