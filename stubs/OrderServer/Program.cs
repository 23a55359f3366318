// Stand-in server's start: mono OrderServer.exe [port] [GlobalX user] [GlobalX password]; runs until killed.
using System;
using System.Threading;

namespace OrderServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new StandInServer(port, args.Length > 1 ? args[1] : "firm", args.Length > 2 ? args[2] : "secret"))
            {
                Console.WriteLine("Listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
