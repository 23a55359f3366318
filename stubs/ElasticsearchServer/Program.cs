// Stand-in search server's start: mono ElasticsearchServer.exe [port]; runs until killed.
using System;
using System.Threading;

namespace ElasticsearchServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new StandInServer(port))
            {
                Console.WriteLine("Listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
