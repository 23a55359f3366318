// Stand-in gateway's start: mono AtoGateway.exe [port] [user] [password]; runs until killed.
using System;
using System.Threading;

namespace AtoGateway
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new StandInServer(port, args.Length > 1 ? args[1] : "user", args.Length > 2 ? args[2] : "secret"))
            {
                Console.WriteLine("Listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
