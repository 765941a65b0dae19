// Stand-in for the SimStore 2020 content service (and its licence server): serves a user's collections
// and scenario files from a local folder; subscription and whitelist requests are always refused.
using System;
using System.Threading;

namespace SimStore.Stubs
{
    static class Program
    {
        // Usage: ContentServer.exe <port> <dataFolder>; runs until standard input closes or Ctrl+C.
        static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: ContentServer.exe <port> <dataFolder>");
                return 2;
            }
            using (var server = new ContentServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Content server on http://127.0.0.1:" + port + "/ serving " + args[1]);
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                new Thread(() =>
                {
                    // Mono puts a terminal in raw mode, so there Ctrl+D arrives as byte 4 rather than as the end of input.
                    var stdin = Console.OpenStandardInput();
                    var buffer = new byte[256];
                    int n;
                    while ((n = stdin.Read(buffer, 0, buffer.Length)) > 0 && Array.IndexOf(buffer, (byte)4, 0, n) < 0) { }
                    done.Set();
                }) { IsBackground = true }.Start();
                done.WaitOne();
            }
            return 0;
        }
    }
}
