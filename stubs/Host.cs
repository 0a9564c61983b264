// Stand-in for the test executive (the host) that loads and runs calibration and self-test
// algorithms: its outcome and status types, its service interfaces and its algorithm base class.
// Only the members the self-tests call; Station.cs holds the services themselves.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.TMFramework.ComponentModel
{
    public enum PrimaryOutcome { Pass, Fail, Abort, Passed, Failed, UserAbort, UserAborted, Null }
}

namespace Agilent.CalTest.Common.CommonTypes
{
    public enum DiagnosticFlagsEnum { Disabled, Pause }

    public enum CalTestStatusEnum { Pass, Fail }
}

namespace Agilent.CalTest.Common
{
    using Agilent.CalTest.Common.CommonTypes;

    public interface IConfigurationService
    {
        /// <summary>The flag's value, or null when the flag is not set.</summary>
        String GetFlag(String name);
    }

    public interface IStatusService
    {
        void UpdateConditionStatus(Object algorithm, String conditionName, Double datum,
                                   Double upper, Double lower, CalTestStatusEnum status);
    }

    public interface IDatapointService
    {
        void GetLimits(Object algorithm, Dictionary<String, Object> conditions,
                       out Double lower, out Double upper);
    }

    public interface ISequenceService
    {
        void PopupDialogBox(String message, String button1, String button2, String button3,
                            String button4, String button5);
    }
}

namespace Agilent.CalTest.ModuleCommon
{
    using Agilent.TMFramework.ComponentModel;

    public enum OperationTypeEnum { None, BERIn, MoveInstruction, Characterization }

    public enum OperationRecoverTypeEnum { None, Retry, ContinueOperation }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CalTestAlgorithmAttribute : Attribute
    {
        public CalTestAlgorithmAttribute(Int32 number, String name, OperationTypeEnum operationType,
                                         OperationRecoverTypeEnum recoverType)
        {
            Number = number;
            Name = name;
        }

        public Int32 Number { get; }
        public String Name { get; }
    }

    /// <summary>
    /// One measured condition handed to the pause service, which sets the operator's choice.
    /// </summary>
    public class ConditionResult
    {
        public ConditionResult(String name, Double datum, Double lower, Double upper, Boolean pauseEnabled)
        {
            Name = name;
            Datum = datum;
            Lower = lower;
            Upper = upper;
        }

        public String Name { get; }
        public Double Datum { get; }
        public Double Lower { get; }
        public Double Upper { get; }
        public Boolean RepeatCondition { get; set; }
        public Boolean RepeatTest { get; set; }
        public Boolean AbortFlag { get; set; }
    }

    public interface IPauseService
    {
        void Check(CalTestAlgorithmBase algorithm);
    }

    /// <summary>
    /// The host's algorithm base: a component in the host's container, from which it gets its
    /// services, run through Run as setup, run and cleanup.
    /// </summary>
    public abstract class CalTestAlgorithmBase : Component
    {
        protected CalTestAlgorithmBase() { }

        protected CalTestAlgorithmBase(IContainer container)
        {
            container.Add(this);
        }

        private CalTestAlgorithmAttribute Attribute
        {
            get
            {
                Object[] attributes = GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
                return attributes.Length > 0 ? (CalTestAlgorithmAttribute)attributes[0] : null;
            }
        }

        public Int32 OperationNumber
        {
            get { return Attribute == null ? 0 : Attribute.Number; }
        }

        public String OperationName
        {
            get { return Attribute == null ? GetType().Name : Attribute.Name; }
        }

        public Boolean AbortRequested { get; set; }

        public ConditionResult TestCondition { get; set; }

        public Int32 ProgressTotalSteps { get; private set; }

        public Int32 ProgressStep { get; private set; }

        protected IPauseService PauseService
        {
            get { return (IPauseService)GetService(typeof(IPauseService)); }
        }

        protected void IncrementProgress()
        {
            ProgressStep++;
        }

        protected void SetProgressBarTotalSteps(Int32 steps)
        {
            ProgressTotalSteps = steps;
            ProgressStep = 0;
        }

        protected virtual void UserSetup() { }

        public abstract PrimaryOutcome UserRun(Object[] passParameters);

        protected virtual void UserCleanup() { }

        /// <summary>Runs the algorithm as the host does; cleanup runs whatever happens.</summary>
        public PrimaryOutcome Run(params Object[] passParameters)
        {
            try
            {
                UserSetup();
                return UserRun(passParameters);
            }
            finally
            {
                UserCleanup();
            }
        }
    }
}
