// A stand-in for the Work agent and the Update Manager (other programs of the product), written
// for this project: it listens on their named pipes and prints each message it receives, one a
// line, as "PIPE: JSON". Each name is listened on as it is (the machine's program, as
// WIPCLocalMachineClient sends) and followed by "." and the user's name (the user's own, as
// WIPCClient sends).
// Usage: WorkAgent [PIPE ...]   (default: the agent's pipe and the Update Manager's pipe)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace WorkAgent
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var names = args.Length > 0 ? args : new[] { "weldaVo Work Agent pipe", "weldaVo Work Update Manager service pipe" };
            new Agent(Console.Out, names);
            Console.WriteLine("WorkAgent listening on: " + string.Join(", ", names));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>
    /// Listens on the pipes until disposed, writing each line a sender writes.
    /// </summary>
    public sealed class Agent : IDisposable
    {
        private readonly TextWriter _output;
        private readonly List<string> _pipes = new List<string>();
        private volatile bool _stopped;

        public Agent(TextWriter output, params string[] names)
        {
            _output = output;
            foreach (string name in names)
            {
                _pipes.Add(name);
                _pipes.Add(name + "." + Environment.UserName);
            }
            foreach (string pipe in _pipes)
            {
                new Thread(() => Listen(pipe)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The next instance of the pipe waits before the connected one is read, so that a sender
        /// who comes meanwhile is kept.
        /// </summary>
        private void Listen(string pipe)
        {
            var server = new NamedPipeServerStream(pipe, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
            while (!_stopped)
            {
                server.WaitForConnection();
                var connected = server;
                server = new NamedPipeServerStream(pipe, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                using (var reader = new StreamReader(connected, Encoding.UTF8))
                {
                    for (string line = reader.ReadLine(); line != null && !_stopped; line = reader.ReadLine())
                    {
                        lock (_output)
                        {
                            _output.WriteLine(pipe + ": " + line);
                            _output.Flush();
                        }
                    }
                }
            }
            server.Dispose();
        }

        /// <summary>
        /// Stops listening: each waiting pipe gets an empty connection that ends its loop.
        /// </summary>
        public void Dispose()
        {
            _stopped = true;
            foreach (string pipe in _pipes)
            {
                try
                {
                    using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out))
                    {
                        client.Connect(200);
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}
