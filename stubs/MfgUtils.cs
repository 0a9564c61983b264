// Small working replacement for the maker's manufacturing utility libraries: sleeping, logging by
// verbosity, and the board hardware ID query.
using System;
using System.Globalization;
using System.Threading;

using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Apa.MfgTools.MfgUtils
{
    public enum LogVerbosityEnum { Minimum, Low, Moderate, Verbose, DebugModule, DebugDrivers }

    public static class MiscUtils
    {
        public static void sleep(Int32 milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }

    public static class LoggingUtils
    {
        /// <summary>Lines up to this level are written; the station file sets it.</summary>
        public static LogVerbosityEnum Verbosity = LogVerbosityEnum.Moderate;

        public static void WriteTextBasedOnVerbosity(LogVerbosityEnum level, String text)
        {
            if (level <= Verbosity)
                Console.WriteLine(text);
        }
    }
}

namespace Agilent.Apa.MfgTools.MxgUtils
{
    public static class MxgUtilities
    {
        public static Int32 getHwId(IMxgAdjustment dut, String board)
        {
            dut.WriteDevice(":DIAG:INFO:BOARD:HWID? \"" + board + "\"");
            return Int32.Parse(dut.ReadDevice(), CultureInfo.InvariantCulture);
        }
    }
}
