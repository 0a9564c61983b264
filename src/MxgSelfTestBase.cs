/*
 * Shared base for the self-test measurements. It prepares the instrument before a test and undoes
 * that afterwards, reads the interactive-debug and stop-on-fail flags, and wraps limit lookup,
 * pass/fail checks, result reporting and pause handling. Every limit lookup builds a one-entry
 * dictionary mapping the condition name to its limit index and asks the datapoint service for two
 * numbers, read either as lower and upper or as nominal and delta. Derived tests call
 * initSelfTestUtils first; for each condition they compare, call checkFlagsAndPause until no
 * condition repeat is asked for, then call addTestResult. Services are fetched lazily and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Agilent.TMFramework.ComponentModel;

using Agilent.CalTest.Common;
using Agilent.CalTest.Common.CommonTypes;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgCalibration.Measurements;
using Agilent.CalTest.Modules.MxgCalibration.Utilities;
using Agilent.CalTest.Modules.MxgSelfTest.Utilities;

using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.MxgSelfTest.Measurements
{
    public abstract class MxgSelfTestBase : MxgAdjustmentBase
    {
        private CalTestAlgorithmAttribute mCalTestAttribute;

        /// <summary>
        /// Set in UserSetup from the Interactive Debug flag; Disabled when the flag is absent.
        /// </summary>
        protected DiagnosticFlagsEnum mInteractiveFlag;
        /// <summary>
        /// Set in UserSetup from the StopOnFail flag; false when absent.
        /// </summary>
        protected Boolean mStopOnFailFlag;

        private IConfigurationService mConfigurationService;
        private IStatusService mStatusService;
        private IDatapointService mMxgDatapointService;

        #region Constructors

        public MxgSelfTestBase(System.ComponentModel.IContainer container) : base(container)
        {
            // Inherited attributes count too; only the first CalTestAlgorithmAttribute found is
            // kept, and the field stays null when none is present.
            Object[] attributes = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute),
                                                                     true);
            if (attributes.Length > 0)
            {
                mCalTestAttribute = (CalTestAlgorithmAttribute)attributes[0];
            }
        }

        public MxgSelfTestBase() { }


        #endregion Constructors

        /// <summary>
        /// Exposes mDut, typed as IMxgAdjustment, for the derived tests and for initSelfTestUtils.
        /// </summary>
        internal Etms.MeasurementDrivers.Interfaces.IMxgAdjustment Dut
        {
            get { return mDut; }
        }

        protected IConfigurationService ConfigurationService
        {
            get
            {
                // Cached only once GetService returns non-null; a null result is looked up again
                // on the next access, and the other two service properties follow the same rule.
                if (mConfigurationService == null)
                    mConfigurationService = (IConfigurationService)
                                           this.GetService(typeof(IConfigurationService));
                return mConfigurationService;
            }
        }

        protected IStatusService StatusService
        {
            get
            {
                if (mStatusService == null)
                    mStatusService = (IStatusService)
                                           this.GetService(typeof(IStatusService));
                return mStatusService;
            }
        }

        protected IDatapointService MxgDatapointService
        {
            get
            {
                if (mMxgDatapointService == null)
                    mMxgDatapointService = (IDatapointService)
                                           this.GetService(typeof(IDatapointService));
                return mMxgDatapointService;
            }
        }

        #region Common Methods

        /// <devdoc>
        /// User setup method: A standard place to handle per test initialization.
        /// </devdoc>
        protected override void UserSetup()
        {
            base.UserSetup();
            // The base setup runs first; these commands switch the error queue and status
            // suppression, and UserCleanup reverses them in the opposite order.
            Dut.WriteDevice("SYST:ERROR:QUEUE ALTERNATE");
            Dut.WriteDevice(":DIAG:OPS:STAT:SUPP ON");

            // Operations numbered 1500 to 1599 also turn on the extended status setting, and
            // cleanup turns it off for the same range.
            if(OperationNumber >= 1500 && OperationNumber < 1600)
            {
                Dut.WriteDevice(":DIAG:EXT:STAT 1");
            }

            //Default interactive parameters
            String tempString = ConfigurationService.GetFlag("Interactive Debug");
            if (tempString == null)
                mInteractiveFlag = DiagnosticFlagsEnum.Disabled;
            else
                mInteractiveFlag = (DiagnosticFlagsEnum)Enum.Parse(typeof(DiagnosticFlagsEnum),
                                                       tempString, true);

            tempString = ConfigurationService.GetFlag("StopOnFail");
            if (tempString == null)
                mStopOnFailFlag = false;
            else
                mStopOnFailFlag = Convert.ToBoolean(tempString);
        }

        /// <devdoc>
        /// User cleanup method: Clean up method performs all tasks associated
        /// with preparing the module for exit.
        /// </devdoc>
        protected override void UserCleanup()
        {
            if (OperationNumber >= 1500 && OperationNumber < 1600)
            {
                Dut.WriteDevice(":DIAG:EXT:STAT 0");
            }
            Dut.WriteDevice(":DIAG:OPS:STAT:SUPP OFF");
            Dut.WriteDevice("SYST:ERROR:QUEUE PRIMARY");
        }


        protected void initSelfTestUtils()
        {
            // SelfTestUtils.Dut is static, so each test must set it before calling any
            // SelfTestUtils member.
            SelfTestUtils.Dut = Dut;
        }

        protected Boolean compareDatumToLimits(Double datum, Double lower, Double upper, String conditionName)
        {
            Boolean pass = true;
            // Limits are inclusive, and the negated comparisons make a NaN datum fail because NaN
            // >= lower is false; conditionName is not used here.
            if (!(datum >= lower) || !(datum <= upper))
                pass = false;
            return pass;
        }

        protected Boolean compareDatumToLimits(Int32 limIndex, Double datum, String conditionName)
        {
            Double lower, upper;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            // The datapoint service gets one entry mapping the condition name to limIndex and
            // returns the pair as lower and upper.
            conditions.Add(conditionName, limIndex);
            MxgDatapointService.GetLimits(this, conditions, out lower, out upper);
            return compareDatumToLimits(datum, lower, upper, conditionName);
        }

        /// <summary>
        /// This function allows you to specify a scale factor to apply to the band
        /// from the SSM pad limits. For example, if the pad limit is 1.0 dB +- 2.0
        /// and the scale factor is 2.0, the limits to apply will be 1.0 dB +- 4.0.
        /// </summary>
        protected Boolean compareDatumToDeltaLimits(Int32 limIndex, Double datum,
            String conditionName, Double scaleFactor)
        {
            Boolean pass = true;
            Double nominal, deltaLimit, tempLower, tempUpper;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            MxgDatapointService.GetLimits(this, conditions, out nominal, out deltaLimit);
            // Example: nominal 100, delta 0.5 and scale 3 give limits 98.5 to 101.5; a scale of 0
            // collapses both limits to the nominal.
            tempLower = nominal - deltaLimit * scaleFactor;
            tempUpper = nominal + deltaLimit * scaleFactor;
            pass = compareDatumToLimits(datum, tempLower, tempUpper, conditionName);
            return pass;
        }

        protected void addTestResult(Int32 limIndex, Double datum, String conditionName)
        {
            Double lower, upper;
            CalTestStatusEnum status;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            MxgDatapointService.GetLimits(this, conditions, out lower, out upper);
            // Status is recomputed with the same inclusive rule as compareDatumToLimits, so a NaN
            // datum is reported as Fail; limits are passed upper before lower.
            status = (datum >= lower) && (datum <= upper) ?
                CalTestStatusEnum.Pass : CalTestStatusEnum.Fail;
            StatusService.UpdateConditionStatus(this, conditionName, datum,
                                                upper, lower, status);
        }

        /// <summary>
        /// This function allows you to specify a scale factor to apply to the band
        /// from the SSM pad limits. For example, if the pad limit is 1.0 dB +- 2.0
        /// and the scale factor is 2.0, the limits to apply will be 1.0 dB +- 4.0.
        /// </summary>
        protected void addTestResult_DeltaLimits(Int32 limIndex, Double datum,
            String conditionName, Double scaleFactor)
        {
            Double nominal, deltaLimit, tempLower, tempUpper;
            CalTestStatusEnum status;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            MxgDatapointService.GetLimits(this, conditions, out nominal, out deltaLimit);
            // Same widening as compareDatumToDeltaLimits, so the reported limits match the ones
            // checked when both use the same scale factor.
            tempLower = nominal - deltaLimit * scaleFactor;
            tempUpper = nominal + deltaLimit * scaleFactor;
            status = (datum >= tempLower) && (datum <= tempUpper) ?
                CalTestStatusEnum.Pass : CalTestStatusEnum.Fail;
            StatusService.UpdateConditionStatus(this, conditionName,
                datum, tempUpper, tempLower, status);
        }

        protected void checkFlagsAndPause(Double datum, Double lower, Double upper,
            String conditionName, out Boolean condRepeat,
            out Boolean testRepeat, out Boolean abortFlag)
        {
            // Check is given this test, and the repeat and abort flags are read back from
            // TestCondition after it returns.
            TestCondition = new ConditionResult(conditionName, datum,
                                                lower, upper, true);
            try
            {
                PauseService.Check(this);
                condRepeat = TestCondition.RepeatCondition;
                testRepeat = TestCondition.RepeatTest;
                abortFlag = TestCondition.AbortFlag;
            }
            catch
            {
                // Any exception from the pause check is treated as an abort with no repeats, so
                // both the condition and whole-test loops in the caller end.
                condRepeat = false;
                testRepeat = false;
                abortFlag = true;
            }
        }

        protected void checkFlagsAndPause(Int32 limIndex, Double datum, 
            String conditionName, out Boolean condRepeat, out Boolean testRepeat,
            out Boolean abortFlag)
        {
            Double lower, upper;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            // Limits come from the same lookup as compareDatumToLimits, so the pause service sees
            // the limits the datum was judged against.
            MxgDatapointService.GetLimits(this, conditions, out lower, out upper);
            checkFlagsAndPause(datum, lower, upper, conditionName, out condRepeat,
                out testRepeat, out abortFlag);
        }

        protected void checkFlagsAndPauseDelta(Int32 limIndex, Double datum,
            String conditionName, Double scaleFactor, out Boolean condRepeat,
            out Boolean testRepeat, out Boolean abortFlag)
        {
            Double nominal, deltaLimit, tempLower, tempUpper;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            MxgDatapointService.GetLimits(this, conditions, out nominal, out deltaLimit);
            tempLower = nominal - deltaLimit * scaleFactor;
            tempUpper = nominal + deltaLimit * scaleFactor;
            // Limits are widened the same way as in compareDatumToDeltaLimits before being passed
            // on.
            checkFlagsAndPause(datum, tempLower, tempUpper, conditionName, out condRepeat,
                out testRepeat, out abortFlag);
        }

        /// <summary>
        /// Display a message referent to "Cont"
        /// </summary>
        protected void displayMessage(string message)
        {
            // The sequence service is looked up on every call; when none is available the message
            // is skipped, and only the Cont button label is filled in.
            ISequenceService SequenceService = (ISequenceService)this.GetService(typeof(ISequenceService));
            if (SequenceService != null)
                SequenceService.PopupDialogBox(message, "Cont", "", "", "", "");

        }

        #endregion
    }
}
