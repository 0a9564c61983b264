// The host's part: loads a station file, creates the named self-test with the station as its
// container, runs it and prints the outcome.
using System;
using System.IO;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.MxgSelfTest.Measurements;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: RunSelfTest <ClassName> <station file>");
            return 2;
        }
        Type type = typeof(MxgSelfTestBase).Assembly.GetType(typeof(MxgSelfTestBase).Namespace + "." + args[0]);
        if (type == null || type.IsAbstract || !typeof(MxgSelfTestBase).IsAssignableFrom(type))
        {
            Console.Error.WriteLine("No self-test named " + args[0]);
            return 1;
        }
        if (!File.Exists(args[1]))
        {
            Console.Error.WriteLine("No station file " + args[1]);
            return 1;
        }
        using (Station station = Station.Load(args[1]))
        {
            CalTestAlgorithmBase test = (CalTestAlgorithmBase)Activator.CreateInstance(type, station);
            Console.WriteLine("Outcome: " + test.Run());
        }
        return 0;
    }
}
