// Stand-in for the test executive's station: the container that hands an algorithm its services
// (configuration flags, limit tables, result status, operator pause, dialogs) and the simulated
// instrument, all read from a station file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.CommonTypes;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.CalTest.ModuleCommon
{
    /// <summary>One result handed to the status service.</summary>
    public class ConditionStatus
    {
        public String Name;
        public Double Datum, Lower, Upper;
        public CalTestStatusEnum Status;
    }

    public class Station : Container, IConfigurationService, IStatusService, IDatapointService,
                           ISequenceService, IPauseService
    {
        private readonly Dictionary<String, String> mFlags = new Dictionary<String, String>();
        private readonly Dictionary<String, Double[]> mLimits = new Dictionary<String, Double[]>();

        public Station(IEnumerable<String> lines)
        {
            Instrument = new SimulatedMxg();
            Results = new List<ConditionStatus>();
            LoggingUtils.Verbosity = LogVerbosityEnum.Moderate;
            foreach (String raw in lines)
            {
                String line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                String[] words = line.Split((Char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                String rest = words.Length > 1 ? words[1] : "";
                Int32 eq = rest.IndexOf('=');
                String name = eq < 0 ? rest : rest.Substring(0, eq).Trim();
                String value = eq < 0 ? "" : rest.Substring(eq + 1).Trim();
                switch (words[0])
                {
                    case "flag": mFlags[name] = value; break;
                    case "verbosity": LoggingUtils.Verbosity = (LogVerbosityEnum)Enum.Parse(typeof(LogVerbosityEnum), rest); break;
                    case "limit":
                        String[] indexAndName = name.Split((Char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
                        mLimits[limitKey(indexAndName[1], Int32.Parse(indexAndName[0]))] =
                            value.Split((Char[])null, StringSplitOptions.RemoveEmptyEntries)
                                 .Select(v => Double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                        break;
                    case "option": Instrument.Options.Add(rest); break;
                    case "uwave": Instrument.IsuWave = true; break;
                    case "singleloop": Instrument.IsSingleLoop = true; break;
                    case "latch":
                    case "hermes":
                    case "abus": Instrument.AddReadings(words[0] + ":" + name, value.Split('|')); break;
                    case "scpi": Instrument.AddReadings(SimulatedMxg.ScpiKey(name), value.Split('|')); break;
                    default: throw new FormatException("Unknown station line: " + line);
                }
            }
        }

        public static Station Load(String path)
        {
            return new Station(File.ReadAllLines(path));
        }

        public SimulatedMxg Instrument { get; }

        public List<ConditionStatus> Results { get; }

        protected override Object GetService(Type service)
        {
            if (service == typeof(IMxgAdjustment))
                return Instrument;
            if (service.IsInstanceOfType(this))
                return this;
            return base.GetService(service);
        }

        private static String limitKey(String conditionName, Int32 index)
        {
            return index + " " + conditionName;
        }

        public String GetFlag(String name)
        {
            String value;
            return mFlags.TryGetValue(name, out value) ? value : null;
        }

        public void GetLimits(Object algorithm, Dictionary<String, Object> conditions,
                              out Double lower, out Double upper)
        {
            KeyValuePair<String, Object> condition = conditions.Single();
            Double[] limits;
            if (!mLimits.TryGetValue(limitKey(condition.Key, Convert.ToInt32(condition.Value)), out limits))
                throw new KeyNotFoundException(String.Format("No limit {0} for \"{1}\" in the station file",
                                                             condition.Value, condition.Key));
            lower = limits[0];
            upper = limits[1];
        }

        public void UpdateConditionStatus(Object algorithm, String conditionName, Double datum,
                                          Double upper, Double lower, CalTestStatusEnum status)
        {
            Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}: {1} ({2} to {3}) {4}",
                                            conditionName, datum, lower, upper, status));
            Results.Add(new ConditionStatus { Name = conditionName, Datum = datum, Lower = lower,
                                              Upper = upper, Status = status });
        }

        public void PopupDialogBox(String message, String button1, String button2, String button3,
                                   String button4, String button5)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Under Interactive Debug = Pause, asks the operator on standard input: empty or c
        /// continues, r repeats the condition, t repeats the test, a aborts.
        /// </summary>
        public void Check(CalTestAlgorithmBase algorithm)
        {
            if (!String.Equals(GetFlag("Interactive Debug"), "Pause", StringComparison.OrdinalIgnoreCase))
                return;
            ConditionResult condition = algorithm.TestCondition;
            Console.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "Paused at {0}: {1} ({2} to {3}). [c]ontinue, [r]epeat condition, repeat [t]est, [a]bort?",
                condition.Name, condition.Datum, condition.Lower, condition.Upper));
            String answer = Console.In.ReadLine();
            switch (answer == null ? "" : answer.Trim().ToLowerInvariant())
            {
                case "r": condition.RepeatCondition = true; break;
                case "t": condition.RepeatTest = true; break;
                case "a":
                    condition.AbortFlag = true;
                    algorithm.AbortRequested = true;
                    break;
            }
        }
    }
}
