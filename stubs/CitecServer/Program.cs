// Stand-in server's start: mono CitecServer.exe [port] [username] [password] [fee]; runs until killed.
using System;
using System.Globalization;
using System.Threading;

namespace CitecServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var fee = args.Length > 3 ? decimal.Parse(args[3], CultureInfo.InvariantCulture) : 20m;
            using (var server = new StandInServer(port, args.Length > 1 ? args[1] : "firm", args.Length > 2 ? args[2] : "secret", fee))
            {
                Console.WriteLine("Listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
