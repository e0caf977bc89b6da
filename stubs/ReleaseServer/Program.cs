// Start of the stand-in for the release server and the external-IP lookup service (see
// ReleaseServerHost.cs): ReleaseServer <folder> <user> <password> [port], runs until stopped.
using System;
using System.Threading;

namespace ReleaseServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ReleaseServer <folder> <user> <password> [port (default 8090)]");
                return 2;
            }

            int port = args.Length > 3 ? int.Parse(args[3]) : 8090;
            using (var host = new ReleaseServerHost(args[0], args[1], args[2], port))
            {
                Console.WriteLine($"Serving {args[0]} on {host.Url} (Basic auth); caller's address on {host.Url}ip");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
