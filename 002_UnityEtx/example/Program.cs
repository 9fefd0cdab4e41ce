/*
 * Command-line tool that parses an ETX manifest with XCEFile and prints the provider's defaults
 * and each event with its fields. It then writes a C# wrapper for the events with
 * UnityCSLiveServicesDynamicEventWrapper. Exit codes are 2 for a wrong argument count, 1 when
 * parsing fails (each error is printed), and 0 after the wrapper is written.
 */
using System;
using UnityEtx;

// Reads an ETX manifest, prints what it holds and writes the C# wrapper for its events.
// Usage: UnityEtxExample <manifest.xml> <output.cs>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: UnityEtxExample <manifest.xml> <output.cs>");
            return 2;
        }

        // Templates are set up once, before any parsing or generation.
        XCETemplates.InitializeTemplates();
        XCEFile file = new XCEFile(true);
        if (!file.ParseFile(args[0]))
        {
            Console.WriteLine("Parsing failed:");
            // Errors holds the messages gathered while ParseFile returned false.
            foreach (string error in file.Errors)
            {
                Console.WriteLine("  " + error);
            }
            return 1;
        }

        Console.WriteLine("Provider {0} {1}", file.Name, file.GUID);
        Console.WriteLine("Defaults: latency {0}, priority {1}, upload {2}, population sample {3}",
            file.DefaultLatency, file.DefaultPriority, file.DefaultUploadEnabledState, file.DefaultPopulationSample);
        foreach (XCEEvent e in file.Events)
        {
            Console.WriteLine("Event {0} {1}: latency {2}, priority {3}, upload {4}, population sample {5}, schema {6}",
                e.Id, e.Name, e.Latency, e.Priority, e.UploadEnabled, e.PopulationSampleRate, e.SchemaVersion);
            Console.WriteLine("  {0}", e.Description);
            foreach (XCEField f in e.Fields)
            {
                Console.WriteLine("  {0} {1}  {2}", f.Type, f.Name, f.Description);
            }
        }

        // The using block disposes the wrapper after Generate even if Generate throws; "Wrote" is
        // printed only when it returns.
        using (UnityCSLiveServicesDynamicEventWrapper wrapper = new UnityCSLiveServicesDynamicEventWrapper(file))
        {
            wrapper.Generate(args[1]);
        }
        Console.WriteLine("Wrote " + args[1]);
        return 0;
    }
}
