// SQL Server stand-in (not SQL Server): a TDS server on 127.0.0.1 over a SQLite file, for running the data
// layer where no SQL Server is. Usage and the SQL file convention: ../README.md.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length < 2 || !int.TryParse(args[0], out int port))
      {
        Console.Error.WriteLine("usage: mono SqlServer.exe PORT DATABASE_FILE [SQL_FOLDER]   (PORT 0: any free port)");
        return 2;
      }

      var sqlFolder = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql");
      var db = new Database(Path.GetFullPath(args[1]), Path.GetFullPath(sqlFolder));
      db.CreateSchema();

      var listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port);
      Console.Out.Flush();
      while (true)
      {
        var client = listener.AcceptTcpClient();
        new Thread(new Session(client, db).Run) { IsBackground = true }.Start();
      }
    }
  }
}
