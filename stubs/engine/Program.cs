// The engine stand-in as a console program:
//   engine <map folder> [--key KEY] [--capacity N] [--control-port P] [--data-in-port P] [--data-out-port P]
// Typing `publish <layer.yaml>` publishes that layer file as a new session.
using System;
using System.IO;
using System.Threading;

static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length < 1 || !Directory.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: engine <map folder> [--key KEY] [--capacity N] [--control-port P] [--data-in-port P] [--data-out-port P]");
            Environment.Exit(2);
        }
        var engine = new Engine(args[0]);
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--key": engine.Key = args[i + 1]; break;
                case "--capacity": engine.Capacity = int.Parse(args[i + 1]); break;
                case "--control-port": engine.ControlPort = int.Parse(args[i + 1]); break;
                case "--data-in-port": engine.DataInPort = int.Parse(args[i + 1]); break;
                case "--data-out-port": engine.DataOutPort = int.Parse(args[i + 1]); break;
            }
        }
        engine.Start();

        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!line.StartsWith("publish ")) continue;
                string file = line.Substring("publish ".Length).Trim();
                if (File.Exists(file))
                    engine.PublishSession((Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)));
                else
                    Console.Error.WriteLine($"engine: no such file '{file}'");
            }
        }) { IsBackground = true }.Start();
        stop.Wait();
        engine.Dispose();
    }
}
