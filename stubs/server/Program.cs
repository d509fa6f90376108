// Stand-in for the document-management REST server: console entry point.
// Usage: DocServer.exe --port N [--versions v1|v2|both] [--seed path]; runs until Enter, Ctrl+C or killed.
using System;
using System.Threading;

namespace DocServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string versions = "both", seed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--versions") versions = args[i + 1];
                else if (args[i] == "--seed") seed = args[i + 1];
            }
            if (port <= 0)
            {
                Console.Error.WriteLine("Usage: DocServer.exe --port N [--versions v1|v2|both] [--seed path]");
                return 2;
            }

            using (Server server = new Server(port, versions, seed))
            {
                server.Start();
                Console.WriteLine(server.Url);
                ManualResetEvent done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                // Enter stops the server; with stdin at end of file (run in the background) it runs until killed.
                new Thread(() => { if (Console.ReadLine() != null) done.Set(); }) { IsBackground = true }.Start();
                done.WaitOne();
            }
            return 0;
        }
    }
}
