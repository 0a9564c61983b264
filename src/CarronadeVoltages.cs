/*
 * Measures a fixed list of baseband supply and reference voltages, taking one analog-bus reading
 * per latch name and scoring each reading against the limit at the same index. UserRun wraps each
 * pass in a log header and footer and instrument error checks. checkFlagsAndPause can hold a point
 * for remeasurement or request a retry; a retry skips the remaining points and reruns the whole
 * pass with a fresh outcome and log.
 */
using System.ComponentModel;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.Measurement.Interfaces;
using Agilent.CalTest.MeasurementDrivers.SS.Interfaces;
using Agilent.CalTest.Modules.MxgCalibration.Utilities;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    /// <summary>
    /// Summary description for CarronadeVoltages.
    /// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	[CalTestAlgorithmAttribute(701, "BB Board Voltages Test", OperationTypeEnum.Characterization, OperationRecoverTypeEnum.None)]
	internal class CarronadeVoltages : MxgSelfTestBase
    {
        public CarronadeVoltages(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public CarronadeVoltages()
        {
        }

		#region June New SelfTest

        /// <summary>
        /// The result is Failed if any reading misses its limits and UserAbort if an abort was
        /// requested, which overrides Failed; otherwise it is Passed. Only the last pass of a retry
        /// loop decides it.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] passParameters)
		{
            initSelfTestUtils();

			bool retryTest = false;
			bool pauseTest = false;
			bool abortTest = false;

			PrimaryOutcome outcome;
            do
            {
                //Initialize this operations log file
                MxgCalUtils.writeLogfileHeader(this);
                MxgCalUtils.checkInstErrors(Dut);

                // Reset on every pass so that a failure from an earlier, retried pass does not
                // carry into the new one.
                outcome = PrimaryOutcome.Passed;
                retryTest = false;
                double outputResult;
                // These are the measurements to be made
                string[] sourceDesc = new string[] { 
														"+10V Reference Voltage", 
														"-10V Reference Voltage",
														"+12VD", 
														"+15VA", 
														"+0V9_VTT",
													   "+1V2D", 
													   "+1V8DF_B", 
													   "+2V5D", 
													   "+2V5R", 
													   "+1V0D",
													   "+3V3A", 
													   "+3V3D", 
													   "+5VA", 
													   "+9VA", 
													   "-15VA",
													   "-6VA", 
													   "-6VA_I", 
													   "-7VA" 
												   };
                // These are the proper latches used in the measurements
                string[] voltagesToTest = new string[] { "BB: +10VP", 
														   "BB: -10VP", 
														   "BB: +12VD", 
														   "BB: +15VA", 
														   "BB: +0V9_VTT",
														   "BB: +1V2D", 
														   "BB: +1V8DF_B", 
														   "BB: +2V5D", 
														   "BB: +2V5R",
														   "BB: +1V0D", 
														   "BB: +3V3A", 
														   "BB: +3V3D", 
														   "BB: +5VA", 
														   "BB: +9VA",
														   "BB: -15VA",
														   "BB: -6VA", 
														   "BB: -6VA_I", 
														   "BB: -7VA" 
													   };

                // perform measurements
                for (int i = 0; i < voltagesToTest.Length; i++)
                {
                    // Once a retry or abort is flagged, later points are neither measured nor
                    // recorded, but the loop still runs to its end.
                    if ((!retryTest) & (!AbortRequested))
                    {
                        do
                        {
                            // Index i must line up across voltagesToTest, sourceDesc and the limit
                            // table used by compareDatumToLimits, so the two arrays must be edited
                            // together and kept the same length.
                            outputResult = mDut.ReadAbus(voltagesToTest[i], 128, 20.0, 1.0);
                            // Perform comparison of limits.  If any step fails, the whole procedure fails
                            if (!compareDatumToLimits(i, outputResult, sourceDesc[i]))
                                outcome = PrimaryOutcome.Failed;
                            // While pauseTest comes back true the same point is measured again,
                            // and only the last reading is recorded below.
                            checkFlagsAndPause(i, outputResult, sourceDesc[i], out pauseTest, out retryTest, out abortTest);
                        }
                        while (pauseTest);
                        addTestResult(i, outputResult, sourceDesc[i]);
                    }
                }
                if (AbortRequested)
                    outcome = PrimaryOutcome.UserAbort;


                MxgCalUtils.checkInstErrors(Dut);

                //End the log
                MxgCalUtils.writeLogfileFooter(this, outcome);

            } while (retryTest);

			return outcome;
		}
		#endregion
    }
}
