using System;
using System.ComponentModel;
using System.Globalization;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Measurement.Interfaces;
using Agilent.CalTest.Modules.MxgCalibration.Measurements;
using Agilent.CalTest.Modules.MxgCalibration.Utilities;
using Agilent.CalTest.Modules.MxgSelfTest.Utilities;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.MeasurementDrivers.SS.Interfaces;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    /// <summary>
    /// Summary description for CarronadeUserClock.
    /// </summary>
    internal class CarronadeUserClock : MxgSelfTestBase
    {
        #region User clock storage variables
        /// <summary>
        /// Runtime scale read from the instrument in initBox, written back by restoreBox after the
        /// run.
        /// </summary>
        double m_runtimeScale;
        /// <summary>
        /// ARB sample clock rate read in initBox, written back by restoreBox so the instrument
        /// keeps its own rate.
        /// </summary>
        double m_arbClockRate;
        #endregion
        public CarronadeUserClock(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public CarronadeUserClock()
        {
        }
        #region June New SelfTest

        /// <summary>
        /// Saves the listed latches, runs eight user clock points per pass, restores the box and
        /// latches, then resets the ARB logic. A retry from the operator repeats the whole pass,
        /// not one point.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
        {
            // Must run before any SelfTestUtils call below, including the latch save.
            initSelfTestUtils();

            bool retryTest = false;
            bool pauseTest = false;
            bool abortTest = false;

            //Save latches for later recover
            SelfTestUtils.saveLatches(latchList, latchValues);

            PrimaryOutcome outcome;
            do
            {
                //Initialize this operations log file
                MxgCalUtils.writeLogfileHeader(this);
                MxgCalUtils.checkInstErrors(Dut);

                outcome = PrimaryOutcome.Passed;
                retryTest = false;
                double outcomeData;
                string itemString;

                //Setup SA box
                bool sineWavePresent =initBox();
                //Prepare for user clock test

                double[] testFrequencies = new double[] {
                                                                     100000, 
                                                                     1.999e6,
																	 1e7, 2.3999e7, 3.4999e7, 1.38999e8, 1.70999e8,
																	 2e8  
																 };
                // One progress step per test point, taken even when a point is skipped after a
                // retry or abort request.
                SetProgressBarTotalSteps(testFrequencies.Length);
                for (int testPointIndex = 0; testPointIndex < testFrequencies.Length; testPointIndex++)
                {

                        // Once a retry or abort is flagged, the remaining points are skipped and
                        // only progress advances, so the outer loop can restart or the run can
                        // end.
                        if (!retryTest & !AbortRequested)
                        {
                            do
                            {

                                itemString = string.Format("User Clock at {0:g} MHz", testFrequencies[testPointIndex] / 1000000);
                                // Returned in MHz, so limits for these indices are in MHz. For
                                // example, 1.999e6 Hz gives about 1.999.
                                outcomeData = testUserClock(testFrequencies[testPointIndex]);

                                if (!compareDatumToLimits(testPointIndex, outcomeData, itemString))
                                    outcome = PrimaryOutcome.Failed;

                                checkFlagsAndPause(testPointIndex, outcomeData, itemString, out pauseTest, out retryTest, out abortTest);
                            }
                            while (pauseTest);

                            // Logged once, after the operator has finished pausing, with the final
                            // reading of that point.
                            addTestResult(testPointIndex, outcomeData, itemString);
                        }
                        IncrementProgress();
                    }
                    // Abort overrides both Passed and Failed for this pass.
                    if (AbortRequested)
                        outcome = PrimaryOutcome.UserAbort;


                //Restore Box
                restoreBox(sineWavePresent);

                // Runs after restoreBox, so errors raised by the restore commands are also
                // reported.
                MxgCalUtils.checkInstErrors(Dut);

                //End the log
                MxgCalUtils.writeLogfileFooter(this, outcome);

            } while (retryTest);

            //Restore latches
            SelfTestUtils.recallLatches(latchList, latchValues);
			//Force reset of ARB logic.  Ensures Align Latch is restored.
            goxReset();
			
            // The latches and the ARB reset are restored once, after all retries, not once per
            // pass.
            return outcome;            
        }

        /// <summary>
        /// Routine to setup the box for user clock testing
        /// This routine will setup the box with a sine wave if one
        /// does not already exist in memory.  It will also save the
        /// arb runtime and arb rate for restoration later
        /// </summary>
        private bool initBox()
        {
            // Tells restoreBox whether the test created the waveform and so must delete it.
            bool sineWavePresent = true;

            Dut.WriteDevice(":MEM:SIZE? \"WFM1:SINE_TEST_WFM\"");
            // A size of -1 means the waveform is not in memory, so the test waveform is generated
            // instead.
            if (Convert.ToInt32(Dut.ReadDevice()) == -1)
            {
                Dut.WriteDevice(":RAD:ARB:GEN:TEST:WAV");
                sineWavePresent = false;
            }

            Dut.WriteDevice(":RAD:ARB:RSC?");
            // Replies are parsed with the invariant culture, so a decimal point is read correctly
            // under any Windows regional setting.
            m_runtimeScale = Convert.ToDouble(Dut.ReadDevice(), System.Globalization.CultureInfo.InvariantCulture);

            Dut.WriteDevice(":RAD:ARB:SCL:RATE?");
            m_arbClockRate = Convert.ToDouble(Dut.ReadDevice(), System.Globalization.CultureInfo.InvariantCulture);

            Dut.WriteDevice(":RAD:ARB:WAV \"WFM1:SINE_TEST_WFM\"");
            Dut.WriteDevice(":RAD:ARB:STAT ON");
            // A runtime scale of 1 is forced so the ARB runs at full scale during the measurement.
            // The value saved above is what gets restored.
            Dut.WriteDevice(":RAD:ARB:RSC 1");

            return sineWavePresent;
        }

        /// <summary>
        /// This function will reset the GOX board since we've changed the rate out from under
        /// it.  It could be smarter if we knew the rate at which to command the GOX board.
        /// 
        /// This generic function might be useful after measurements that drastically change
        /// the hardware state.
        /// </summary>
        private void goxReset()
        {
            //Reset the GOX board
            bool resetComplete = false;
            // Each BitM variable holds a single status bit, 0 or 1, taken from the latches below.
            int aclrBitM;
            int softwareResetBitM;
            int hardwareResetBitM;
            int resetCompleteBitM;
            int completeStatusBitM;
            double timeWaited = 0;


            //drop the ARB reset bit
            aclrBitM = (int)Dut.ReadLatch("BB: ARB_A1_CNTL");
            // Sets bit 0 to assert the ARB reset.
            aclrBitM = aclrBitM | 0x0001;
            Dut.WriteLatch("BB: ARB_A1_CNTL", aclrBitM);
            MiscUtils.sleep(20);

            // Subtracting 1 clears bit 0 only because the line above guarantees it is set.
            aclrBitM = aclrBitM - 1;
            Dut.WriteLatch("BB: ARB_A1_CNTL", aclrBitM);
            MiscUtils.sleep(20);

            //Check resets
            do
            {
                softwareResetBitM = ((int)Dut.ReadLatch("BB: ARB_READ_BACK_STATUS") & 0x001);
                hardwareResetBitM = ((int)Dut.ReadLatch("BB: ARB_READ_BACK_STATUS") >> 2 & 0x0001);
                resetCompleteBitM = ((int)Dut.ReadLatch("BB: ARB_READ_BACK_STATUS") >> 4 & 0x0001);
                completeStatusBitM = ((int)Dut.ReadLatch("BB: ARB_COMPLETE_STATUS") & 0x0001);

                // Reset is done when both reset bits are 0, reset-complete is 1 and complete
                // status is 0.
                if ((softwareResetBitM == 0) && (hardwareResetBitM == 0) && (resetCompleteBitM == 1) && (completeStatusBitM == 0))
                    resetComplete = true;
                else
                {
                    MiscUtils.sleep(5);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, "Waiting 5ms for ARB to complete reset.");
                    timeWaited += 5;
                }

                // Bounds the poll at about 300 ms of sleeps, roughly 60 polls. Past that it logs
                // and returns without proving the reset finished.
                if (timeWaited > 300)
                {
                    resetComplete = true;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, "Total wait time >300ms, continuing and hope for the best.");
                }
            }
            while (resetComplete == false);
        }

        /// <summary>
        /// Restores system after test
        /// </summary>
        /// <param name="sineWavePresent"></param>
        private void restoreBox(bool sineWavePresent)
        {
            //Stop generating
            Dut.WriteDevice(":RAD:ARB:STAT OFF");

            //Restore runtime scale
            string cmdStr = string.Format(CultureInfo.InvariantCulture, ":RAD:ARB:RSC {0:g}", m_runtimeScale);
            // Written with a decimal point in full, so for example 0.125 is sent as "0.125".
            Dut.WriteDevice(cmdStr);

            //Restore arb rate
            cmdStr = string.Format(CultureInfo.InvariantCulture, ":RAD:ARB:SCL:RATE {0:g}", m_arbClockRate);
            // {0:g} gives the shortest round-trip form, for example 1E+08 for 100 MHz.
            Dut.WriteDevice(cmdStr);

            //Delete waveform if it was not originally present
            if (!sineWavePresent)
            {
                // Only deleted when initBox generated it, so a waveform the user already had is
                // kept.
                Dut.WriteDevice(":MEM:DEL \"WFM1:SINE_TEST_WFM\"");
            }
            return;
        }

        /// <summary>
        /// This function sets the specified user clock rate and measures and averages
        /// the returned user clock
        /// </summary>
        /// <param name="arbFreq">Specified user clock</param>
        /// <returns>Measured user clock in MHz</returns>
        private double testUserClock(double arbFreq)
        {
            // fractValue stays 0 above 2 MHz, so the divider latch is written as 0 on those paths.
            double fractValue = 0.0, outVal = 0.0;
            int clkSelLatch = 0;

            //Calculate and set the user clock
            if (arbFreq < 2e6)
            {
                // Scales sub-2 MHz rates up by the largest power of two that keeps them at or
                // under 10 MHz. For 100 kHz: 10e6/1e5 = 100, log2 is 6.64, floor 6, factor 64,
                // giving a 6.4 MHz synthesized clock. The divider later gets 32.
                fractValue = Math.Pow(2, Math.Floor(Math.Log(10000000 / arbFreq) / Math.Log(2)));
                setUserClock(arbFreq * fractValue);
                clkSelLatch = 0x1;
            }
            else if ((arbFreq >= 2e6) && (arbFreq < 2.4e7))
            {
                // 2 to 24 MHz is synthesized directly with selector 0.
                setUserClock(arbFreq);
                clkSelLatch = 0x0;
            }
            else if ((arbFreq >= 2.4e7) && (arbFreq < 3.5e7))
            {
                // Each higher band synthesizes a lower rate and selects a path that multiplies it
                // back up. For 24 MHz this is 12 MHz on path 2.
                setUserClock(arbFreq / 2.0);
                clkSelLatch = 0x2;
            }
            else if ((arbFreq >= 3.5e7) && (arbFreq < 1.39e8))
            {
                setUserClock(arbFreq / 6.0);
                clkSelLatch = 0x3;
            }
            else if ((arbFreq >= 1.39e8) && (arbFreq < 1.71e8))
            {
                setUserClock(arbFreq / 7.2);
                clkSelLatch = 0x4;
            }
            else
            {
                setUserClock(arbFreq / 9.0);
                clkSelLatch = 0x5;
            }

            // Half the power-of-two factor, for example 32 for a factor of 64.
            Dut.WriteLatch("BB: AUX_IO_USER_CLK_DIVIDER", fractValue / 2);
            Dut.WriteLatch("BB: AUX_IO_USER_CLK_SEL", clkSelLatch);

            //Check the DCM lock
            int userClkStatus;
            // Only selectors 2 to 5 go through a DCM or PLL needing reset and lock. Selectors 0
            // and 1 skip the lock check.
            if (clkSelLatch > 1)
            {
                // Pulses the reset high then low so the DCM or PLL relocks at the new rate.
                Dut.WriteLatch("BB: AUX_IO_USER_CLK_RESET", 0x1);
                Dut.WriteLatch("BB: AUX_IO_USER_CLK_RESET", 0x0);

                int statusBit;
                int lockCounter = 0;
                if (clkSelLatch == 2)
                    statusBit = 1;
                else if (clkSelLatch == 3)
                    statusBit = 2;
                else
                    statusBit = 0;
                // Lock bit positions: selector 2 uses bit 1, selector 3 uses bit 2, and 4 and 5
                // use bit 0.
                userClkStatus = ((int)Dut.ReadLatch("BB: AUX_IO_USER_CLK_STATUS") >> statusBit) & 0x0001;
                // Checked up to three more times, 100 ms apart. A failure to lock is only logged,
                // and the measurement still runs and is judged by its limits.
                while ((userClkStatus != 0x1) && (lockCounter < 3))
                {
                    lockCounter = lockCounter + 1;
                    MiscUtils.sleep(100);
                    userClkStatus = ((int)Dut.ReadLatch("BB: AUX_IO_USER_CLK_STATUS") >> statusBit) & 0x0001;
                }
                if (userClkStatus != 0x1)
                {
                    if (clkSelLatch == 2)
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, "Unable to lock user clock DCM on x2 multiplication path.");
                    else if (clkSelLatch == 3)
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, "Unable to lock user clock DCM on x5 multiplication path.");
                    else
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, "Unable to lock user clock PLL.");
                }
            }

            
            // Settling time before sampling the frequency counter.
            MiscUtils.sleep(2000);		//USER_CLK_MEAS_SETTLE_SEL_MS
			
			// Repeat up to three times in case there is a glitch at the initial test phase.
			int counter = 0;
			// A 10-sample average outside ±0.5% of the requested rate is measured again, up to
			// three extra times. After that the out-of-range value is returned for the limit
			// check.
			bool repeat;
			do
			{
				repeat = false;
				outVal = 0;
				// Averages ten counter samples in Hz.
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, string.Format("Averaging measured frequency for rate of {0}",arbFreq));
				for (int loop = 0; loop < 10; loop++)
				{
					MiscUtils.sleep(1);
					// A 0 then 1 edge makes the counter sample before the read.
					Dut.WriteLatch("BB: AUX_IO_CNTR_SAMPLE_TRGRS", 0x0);
					Dut.WriteLatch("BB: AUX_IO_CNTR_SAMPLE_TRGRS", 0x1);

					double val = Dut.ReadLatch("BB: AUX_IO_INT_USER_CLK_FREQ");
					outVal = outVal + val;
					LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, string.Format("{0,-3:d}:   {1}",loop,val));
				}
				outVal = outVal / 10;
				// The band is ±0.5%. For 10 MHz that is 9.95 to 10.05 MHz.
				if ((outVal < arbFreq - (arbFreq * 0.005)) || (outVal > arbFreq + (arbFreq * 0.005)))
				{
					if (counter++ < 3) 
					{
						LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, string.Format("Measured frequency outside of range.  Will repeat frequency measurements (repeat count = {0})", counter));
						repeat = true;
						MiscUtils.sleep(100);
					}
				} 
			}
			while (repeat);
            // Converted to MHz, the unit the test limits use.
            return (outVal) / 1e6;
        }
        /// <summary>
        /// Sets UCLOCK. This is composed of the FELD55 and FELD58 CFM controls.
        /// FELD55 is the examined frequency.
        /// FELD58 is "something else".
        /// Theory of operation: THE GORY (but not complete) DETAILS
        /// Two components used in the calculation are the CTC (Common Tuning Clock), 
        /// which is a nominal 400 MHz clock, and the MTC (Master Timing Clock), which
        /// tells the GOX each step through the sequence.   See the programming note 
        /// for differences in operation between Carronade and Standalone.  This 
        /// function, based heavily on the original Perl-script firmware 
        /// and then Python model, is only valid for AWG (arbitrary waveform generator)
        /// use of the GOX
        /// 
        /// UCLOCK is an indirect definition of the arbitray waveform repeat rate; the
        /// arbitrary waveform repeat rate is found by dividing UCLOCK by the sample rate,
        /// where sample rate is independently defined.  
        /// 
        /// UCLOCK, the desired frequency, is calculated as follows: 
        ///
        ///   UCLOCK = (FELD55 + N) * FELD58 + (1/2^24) * (MTC + (FTC/2^24))
        ///
        ///     where N is an integer
        ///     
        /// To calculate N and FTC, MTC, given UCLOCK, the equation is rearranged to:
        /// 
        ///   (UCLOCK - (FELD55 + N) * FELD58) * 2^24 = MTC + (FTC/2^24)
        ///
        /// In fixed pt hexadecimal math, it's
        /// 
        /// E = (UCLOCK - (FELD55 + N) * FELD58) * 2^24 
        /// E = MTC + (FTC/2^24)  
        /// 
        /// we must choose N so that E > 0, approx.
        /// N is effectively chosen by examining the initial value of E
        /// 
        /// calculateCFM does this in integer math.
        /// 
        ///              BOTTOM LINE: F D F settable in the BB
        ///              ~~~~~~~~~~~~   1 0 1 fixed when AWG in use
        ///              FTC =              Combination D, D is fractional remainder
        ///              MTC =              Combination D, 1,2,4,8 divide become
        ///              FELD55 = ~FTC+1    Combination (smallest difference to next MTC boundary)
        ///              FELD58 = N         Combination 
        ///              if there is any integer remaining but the one captured in N
        ///              it will get removed by N-ing the FELD58, the integer multipler
        ///              when FTC is not 0, FELD55 = ~FTC 
        ///              when FTC is 0, FELD55 = 0
        ///          
        ///              A quirk is that 
        ///                 when FTC !=0, FELD55 = ~FTC 
        ///                 when FTC ==0, FELD55 = 0
        /// </summary>
        /// <param name="freq"></param>
        private void setUserClock(double freq)
        {
            //Rate multiplier for the requested frequency
            uint rateMult = (uint)(2.5e7 / freq - 1);

            //Divide by 100MHz to base at 1 and then multiply by rate mult, 
            //multiply by 2^22 to shift
            double freqR = freq * (rateMult + 1) * 2.0 / 1e8 * 4194304;


            // All CFM fields are masked to 24 bits by calculateCFM.
            uint FTC;
            uint FELD55;
            uint MTC;

            //returns MTC, FTC and FELD55.  Encoding normalizes the resultant frequency
            //over the check remainder, which is what the FTC is.
            calculateCFM(freqR, out FELD55, out FTC, out MTC);

            //FELD58_CLOCK = 0x001, link between FELD58 (N) and FELD55
            Dut.WriteLatch("BB: FELD55_CTC", 0x001);

            //FELD58 frequency is normalized ... = 1
            Dut.WriteLatch("BB: FELD58_CLOCK", 0x001);

            //FELD53 = MTC
            Dut.WriteLatch("BB: FELD53_MTC", MTC);

            //FELD54 = FTC
            Dut.WriteLatch("BB: FELD54_FTC", FTC);

            //FELD55 proper = ~FTC(+1) captures the next smallest normalized interval (smallest 24 bit remainder)
            Dut.WriteLatch("BB: FELD55_CTC", FELD55);

            //set other GOX outputs to zero.
            Dut.WriteLatch("BB: FELD56_RTC", 0x000);

            //FELD57 = 0
            Dut.WriteLatch("BB: FELD57_DTC", 0x000);

            //write rate multiplier
            Dut.WriteLatch("BB: FELD58_CLOCK", rateMult);

            //write noise generator at fixed value
            Dut.WriteLatch("BB: FELD59_NOISE", 0xA88);
        }
        /// <summary>
        /// Splits R into its integer part and a 24-bit fractional remainder. Ct is the integer part
        /// masked to 24 bits, Ft is the remainder denominator, and Mt is 2^24 minus the numerator.
        /// With no fractional part all remainder terms are 0.
        /// </summary>
        private void calculateCFM(double R, out uint Ct, out uint Ft, out uint Mt)
        {
            int N;
            uint Df, Nn;
            // 2^24, the fractional resolution and the largest denominator allowed.
            const uint M = 0x1000000;

            // "Round" R according to MTC precision.
            N = (int)(R + 0.5 / M);  // don't use Math.Round() because rounding may be different

            // Only a value with a fractional part gets a rational remainder. An exact integer
            // leaves Df and Nn at 0.
            if (Math.Abs(R) > Math.Abs((double)N))
            {
                doubleToRational(R - N, M, out Nn, out Df);
                // Stored as the complement against 2^24.
                Nn = M - Nn;

                if (R < 0)
                {
                    // For negative R, truncation went toward zero, so N is moved down one.
                    N--;
                }
            }
            else
            {
                Df = 0;
                Nn = 0;
            }
            Ct = (uint)(N & 0xFFFFFF);
            Ft = Df & 0xffffff;
            Mt = Nn;
        }

        // Regular continued fraction evaluation to see what the closest
        // common rational form is.
        /*-------------------------------------------------------------------------

            Function:		doubleToRational

            Description:	Converts a double to a fractional number whose
                            denominator will be: denominator <= dmax

            Input Parameters: 
                            double number: the double to be converted
                            uint dmax: the max denominator
                            numerator, denominator: return the numerator and
                                      denominator of the converted double

            Derived From:  C -- d2f_beta.c

        -------------------------------------------------------------------------*/
        private void doubleToRational(double number, uint dmax, out uint numerator, out uint denominator)
        {
            // Continued-fraction best rational approximation with denominator at most dmax.
            // Negative input is mirrored and the numerator reflected as denominator minus
            // numerator.
            bool reversed;
            double t;
            double range, int2;
            uint scale, intm1, intm2, intm3, intnum, intnum2, intden;

            //set up fractional conversion
            intm1 = 1;
            intm2 = 0;
            intden = 1;
            reversed = false;
            if (number < 0.0) // Invariant
            {
                reversed = true;
                number = -number;
            }
            t = number;
            // intnum must fit a uint. The caller passes only a fractional remainder, which is
            // below 1.
            intnum = (uint)Math.Floor(t);
            t -= intnum;
            //use continued fractions approximations, generate coefficients
            while (t > 0)
            {
                t = 1.0 / t;
                int2 = Math.Floor(t);
                // A zero partial quotient ends the expansion.
                if (int2 == 0)
                    break;
                // Candidate denominator from the next convergent. It is kept as a double so that
                // exceeding dmax is caught before any uint conversion.
                range = intm2 + int2 * intden;
                if (range > dmax)
                {
                    /* scale up by largest possible integer */
                    scale = (dmax - intm2) / intden;
                    // When even the smallest step overflows dmax, the current convergent is kept.
                    if (scale == 0)
                        break;
                    intm3 = intm2 + scale * intden;
                    intnum2 = intm1 + scale * intnum;
                    // The semiconvergent with the largest allowed scale replaces the convergent
                    // only if it lies closer to the input.
                    if (Math.Abs((double)intnum2 / intm3 - number) < Math.Abs((double)intnum / intden - number))
                    {
                        intnum = intnum2;
                        intden = intm3;
                    }
                    break;
                }
                intm2 = intden;
                intden = (uint)range;
                // Standard recurrence: the new numerator is the previous one plus the partial
                // quotient times the current one.
                intm3 = intm1 + (uint)int2 * intnum;
                intm1 = intnum;
                intnum = intm3;
                t -= int2;
            }
            if (reversed == true)
            {
                intnum = intden - intnum;
            }
            numerator = intnum;
            denominator = intden;
            return;
        }
        // List of latches to be considered not within measurement purview
        private static string[] latchList = 
        {
            "BB: FELD53_MTC",
            "BB: FELD54_FTC",
            "BB: FELD55_CTC",
            "BB: FELD56_RTC",
            "BB: FELD57_DTC",
            "BB: FELD58_CLOCK",
            "BB: FELD59_NOISE",
            "BB: AUX_IO_USER_CLK_DIVIDER",
            "BB: AUX_IO_USER_CLK_SEL",
            "BB: AUX_IO_USER_CLK_RESET",
            "BB: AUX_IO_CNTR_SAMPLE_TRGRS"
        };

        // Array of last known latch values
        private static uint[] latchValues = new uint[latchList.Length];        
        #endregion
    }
}
