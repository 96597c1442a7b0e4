using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Threading;

namespace TORVALIX.Windows
{
    /// <summary>
    /// The command line a later start handed to the running instance.
    /// </summary>
    public class CommandLineEventArgs : EventArgs
    {
        /// <summary>
        /// The later start's arguments, the program's path first.
        /// </summary>
        public string[] args;

        public CommandLineEventArgs(string[] args)
        {
            this.args = args;
        }
    }

    /// <summary>
    /// Keeps one running instance per user: a later start hands its command line to the first
    /// instance over a named pipe and ends.
    /// </summary>
    public static class SingleInstance
    {
        private static Mutex _mutex;
        private static Dispatcher _dispatcher;
        private static string _pipeName;

        /// <summary>
        /// Raised on the first instance's UI thread for each command line a later start hands over.
        /// </summary>
        public static event EventHandler<CommandLineEventArgs> ReceivedCommandLine;

        /// <summary>
        /// Call on the UI thread at start with the program's command line. True for the first
        /// instance, which then listens for later starts; false when another instance runs, which
        /// has then received args, and this start should end.
        /// </summary>
        public static bool Start(string name, string[] args)
        {
            string uniqueName = name + "_" + Environment.UserName;
            bool createdNew;
            var mutex = new Mutex(true, uniqueName, out createdNew);
            if (!createdNew)
            {
                mutex.Close();
                SendCommandLine(uniqueName, args);
                return false;
            }

            _mutex = mutex;
            _pipeName = uniqueName;
            _dispatcher = Dispatcher.CurrentDispatcher;
            new Thread(Listen) { IsBackground = true, Name = "SingleInstance" }.Start();
            return true;
        }

        private static void SendCommandLine(string pipeName, string[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                // The first instance may still be starting its listener.
                pipe.Connect(5000);
                var writer = new BinaryWriter(pipe);
                writer.Write(args.Length);
                foreach (string arg in args)
                {
                    writer.Write(arg);
                }
                writer.Flush();
            }
        }

        private static void Listen()
        {
            while (true)
            {
                string[] args;
                using (var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1))
                {
                    pipe.WaitForConnection();
                    try
                    {
                        var reader = new BinaryReader(pipe);
                        args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                        {
                            args[i] = reader.ReadString();
                        }
                    }
                    catch (IOException)
                    {
                        // A start that broke off while sending hands over nothing.
                        continue;
                    }
                }

                _dispatcher.BeginInvoke(new Action(() =>
                {
                    var handler = ReceivedCommandLine;
                    if (handler != null)
                    {
                        handler(null, new CommandLineEventArgs(args));
                    }
                }));
            }
        }
    }
}
