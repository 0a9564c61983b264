using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Xunit;

// SelfTestUtils.Dut and the console are shared: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MxgSelfTest.Tests
{
    /// <summary>Does the host's part: creates a self-test in a station and runs it.</summary>
    internal static class Host
    {
        public static PrimaryOutcome Run<T>(Station station, String operatorAnswers = "") where T : CalTestAlgorithmBase
        {
            Console.SetIn(new StringReader(operatorAnswers));
            T test = (T)Activator.CreateInstance(typeof(T), (IContainer)station);
            return test.Run();
        }

        /// <summary>What the action writes to standard output.</summary>
        public static String Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        public static Double[] Data(Station station)
        {
            return station.Results.Select(r => r.Datum).ToArray();
        }

        public static String[] Limits(String[] names, String limits)
        {
            return names.Select((name, i) => "limit " + i + " " + name + " = " + limits).ToArray();
        }
    }
}
