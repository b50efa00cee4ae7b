// A stand-in for the document server that the client talks to, written for this project.
// Usage: WorkServer --port N --data DIR
using System;
using System.Threading;

namespace WorkServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") int.TryParse(args[i + 1], out port);
                else if (args[i] == "--data") data = args[i + 1];
            }
            if (port <= 0 || port > 65535 || string.IsNullOrEmpty(data) || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: WorkServer --port N --data DIR");
                return 2;
            }

            var server = new Server(port, data);
            server.Start();
            Console.WriteLine("WorkServer listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
