// Stand-in for the instrument (the signal generator under test) and its driver interfaces: a
// simulated instrument whose readings come from the station file and which records every write.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public interface ISourceAdjustment
    {
        void WriteLatch(String name, Double value);
        Double ReadLatch(String name);
        Double ReadAbus(String name, Int32 samples, Double rate, Double filter);
        Boolean OptionPresent(String option);
        Double Frequency_MHz { get; set; }
    }

    public interface IMxgAdjustment : ISourceAdjustment
    {
        void WriteDevice(String command);
        String ReadDevice();
        Boolean IsuWave { get; }
        Boolean IsSingleLoop { get; }
        void WriteHermesLatch(String name, Double value);
        Double ReadHermesLatch(String name);
    }

    /// <summary>
    /// Readings listed for a latch, ABUS line or query header are answered in turn, the last one
    /// repeating; a latch without them reads back what was last written to it, and a query
    /// without them the value last set by a command with its header.
    /// </summary>
    public class SimulatedMxg : IMxgAdjustment
    {
        private readonly Dictionary<String, Queue<String>> mReadings = new Dictionary<String, Queue<String>>();
        private readonly Dictionary<String, String> mWritten = new Dictionary<String, String>();
        private String mReply;

        public SimulatedMxg()
        {
            Options = new HashSet<String>();
            Writes = new List<String>();
        }

        public HashSet<String> Options { get; }

        /// <summary>Every SCPI command as sent and every latch write as "name = value", in order.</summary>
        public List<String> Writes { get; }

        public Boolean IsuWave { get; set; }

        public Boolean IsSingleLoop { get; set; }

        public Double Frequency_MHz { get; set; }

        /// <summary>Adds readings for a key: "latch:", "hermes:" or "abus:" and the name, or "scpi:" and the header.</summary>
        public void AddReadings(String key, IEnumerable<String> values)
        {
            if (!mReadings.ContainsKey(key))
                mReadings[key] = new Queue<String>();
            foreach (String value in values)
                mReadings[key].Enqueue(value.Trim());
        }

        private String nextReading(String key)
        {
            Queue<String> values;
            if (!mReadings.TryGetValue(key, out values) || values.Count == 0)
                return null;
            return values.Count > 1 ? values.Dequeue() : values.Peek();
        }

        private Double readRegister(String key)
        {
            String value = nextReading(key);
            if (value == null && !mWritten.TryGetValue(key, out value))
                value = "0";
            return Double.Parse(value, CultureInfo.InvariantCulture);
        }

        private void writeRegister(String key, String name, Double value)
        {
            String text = value.ToString(CultureInfo.InvariantCulture);
            mWritten[key] = text;
            Writes.Add(name + " = " + text);
        }

        public void WriteLatch(String name, Double value)
        {
            writeRegister("latch:" + name, name, value);
        }

        public Double ReadLatch(String name)
        {
            return readRegister("latch:" + name);
        }

        public void WriteHermesLatch(String name, Double value)
        {
            writeRegister("hermes:" + name, name, value);
        }

        public Double ReadHermesLatch(String name)
        {
            return readRegister("hermes:" + name);
        }

        public Double ReadAbus(String name, Int32 samples, Double rate, Double filter)
        {
            return Double.Parse(nextReading("abus:" + name) ?? "0", CultureInfo.InvariantCulture);
        }

        public Boolean OptionPresent(String option)
        {
            return Options.Contains(option);
        }

        /// <summary>The key of a command's or query's header: no leading ':' or trailing '?', upper case.</summary>
        public static String ScpiKey(String command)
        {
            String head = command.Trim().Split(' ')[0];
            return "scpi:" + head.TrimStart(':').TrimEnd('?').ToUpperInvariant();
        }

        public void WriteDevice(String command)
        {
            Writes.Add(command);
            String head = command.Trim().Split(' ')[0];
            String key = ScpiKey(command);
            if (!head.EndsWith("?"))
            {
                mWritten[key] = command.Trim().Substring(head.Length).Trim();
                return;
            }
            mReply = nextReading(key);
            if (mReply == null && !mWritten.TryGetValue(key, out mReply) && key == "scpi:SYST:ERR")
                mReply = "+0,\"No error\"";
            if (mReply == null)
                throw new InvalidOperationException("The simulated instrument has no reply to " + command);
        }

        public String ReadDevice()
        {
            if (mReply == null)
                throw new InvalidOperationException("ReadDevice without a query");
            String reply = mReply;
            mReply = null;
            return reply;
        }
    }
}
