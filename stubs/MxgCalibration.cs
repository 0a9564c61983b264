// Small working replacement for the calibration module's measurement base class and its logging
// and instrument error utilities.
using System;
using System.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.MxgCalibration.Measurements
{
    public abstract class MxgAdjustmentBase : CalTestAlgorithmBase
    {
        protected IMxgAdjustment mDut;

        protected MxgAdjustmentBase() { }

        protected MxgAdjustmentBase(IContainer container) : base(container) { }

        protected override void UserSetup()
        {
            base.UserSetup();
            mDut = (IMxgAdjustment)GetService(typeof(IMxgAdjustment));
        }
    }
}

namespace Agilent.CalTest.Modules.MxgCalibration.Utilities
{
    public static class MxgCalUtils
    {
        public static void writeLogfileHeader(CalTestAlgorithmBase algorithm)
        {
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, String.Format("{0:yyyy-MM-dd HH:mm:ss} Operation {1}: {2}",
                DateTime.Now, algorithm.OperationNumber, algorithm.OperationName));
        }

        public static void writeLogfileFooter(CalTestAlgorithmBase algorithm, PrimaryOutcome outcome)
        {
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, String.Format("{0:yyyy-MM-dd HH:mm:ss} Operation {1}: {2} {3}",
                DateTime.Now, algorithm.OperationNumber, algorithm.OperationName, outcome));
        }

        /// <summary>Empties the instrument's error queue, logging each error.</summary>
        public static void checkInstErrors(IMxgAdjustment dut)
        {
            while (true)
            {
                dut.WriteDevice("SYST:ERR?");
                String reply = dut.ReadDevice();
                if (reply.StartsWith("+0") || reply.StartsWith("0"))
                    return;
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimum, "Instrument error: " + reply);
            }
        }
    }
}
