// Stand-in: the start of the stand-in servers, run beside the program for a try on this machine.
using System;

namespace StandIns.Servers
{
    public static class Program
    {
        /// <summary>
        /// StandInServers.exe [PORT]: serves every stand-in service on http://localhost:PORT/
        /// (8085 unless given) until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            using (var server = new StandInServer())
            {
                server.Start(port);
                Console.WriteLine("Stand-in servers on " + server.BaseUrl + " (Enter stops them)");
                Console.ReadLine();
            }
        }
    }
}
