// Stand-in for SailPlay's API v2 server, started by hand: SailPlay.Server.exe PORT DATA.json
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace SailPlay.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: SailPlay.Server.exe PORT DATA.json");
                return 2;
            }

            var data = JsonConvert.DeserializeObject<SailPlayData>(File.ReadAllText(args[1]));
            using var server = new SailPlayServer(port, data).Start();
            Console.WriteLine($"SailPlay stand-in listening on {server.Url}api/v2/ (Ctrl+C stops it)");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            return 0;
        }
    }
}
