// Stand-in server's start: mono AuthSignServer.exe [port] [username] [password] [fee per signer]; runs until killed.
using System;
using System.Globalization;
using System.Threading;

namespace AuthSignServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var fee = args.Length > 3 ? decimal.Parse(args[3], CultureInfo.InvariantCulture) : 0m;
            using (var server = new StandInServer(port, args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "secret", fee))
            {
                Console.WriteLine("Listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
