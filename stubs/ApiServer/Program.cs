// Stand-in for the platform's web API server; see README.
using System;
using System.IO;
using System.Threading;

public static class Program
{
    /// <summary>
    /// ApiServer &lt;seed.json&gt; [port]: serves the seed on http://127.0.0.1:port/ (8080 when no
    /// port is given) until Ctrl+C.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: ApiServer <seed.json> [port]");
            return 2;
        }
        int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
        using var server = new ApiServer.Server(File.ReadAllText(args[0]), port);
        server.Start();
        Console.WriteLine($"Listening on {server.Url}");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        return 0;
    }
}
