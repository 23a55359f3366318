/*
 * Central access point for SQL Server connections, commands and adapters, configured once per
 * process. The connection string comes from web.config or an ApplicationService.config file, read
 * lazily through SqlSettings the first time any member needs it. That read also loads
 * per-procedure timeouts from the database and sets the standard timeout and RDBMS name as side
 * effects. Every execute helper and the command-based adapter factory stamp a command timeout
 * first, and connection creation reports to a shared SqlConnectionMonitor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using System.Xml.XPath;
using SolriVex.Common;
using SolriVex.Protect;
using SolriVex.Remoting;
using SolriVex.SqlLibrary;
using NLog;

namespace SolriVex.Sql
{
  //
  // SQL manager
  //
  public class SqlManager : IConnectionManager
  {
    /// <summary>
    /// Reading Database forces the settings to load, so this can throw when no configuration is
    /// found.
    /// </summary>
    public static bool IsDevelopmentDatabaseOnDevelopmentServer
    {
      get => IsDevelopmentServer && Database.Contains("Development");
    }

    #region private members

    internal static string AssemblyDirectory
    {
      get
      {
        // CodeBase is a URI, so it is turned into a path and unescaped, which turns sequences such
        // as %20 back into spaces.
        string codeBase = Assembly.GetExecutingAssembly().CodeBase;
        var uri = new UriBuilder(codeBase);
        string path = Uri.UnescapeDataString(uri.Path);
        return Path.GetDirectoryName(path);
      }
    }

    internal static bool IsDevelopmentServer
    {
      get
      {
        // True when either marker file's first line matches the expected text; any exception ends
        // the check but keeps whatever was already found.
        bool devServer = false;
        try
        {
          if (File.Exists(@"C:\DevelopmentMachine.txt"))
          {
            using (StreamReader readerCi = new StreamReader(@"C:\DevelopmentMachine.txt"))
            {
              if (readerCi.ReadLine() == "SolriVexDevelopmentMachine123")
              {
                devServer = true;
              }
            }
          }

          string fileName = AssemblyDirectory + @"\DevelopmentMachine.txt";
          if (File.Exists(fileName))
          {
            using (StreamReader reader = new StreamReader(fileName))
            {
              if (reader.ReadLine() == "SolriVexDevelopmentMachine123")
              {
                devServer = true;
              }
            }
          }
        }
        catch (System.Exception)
        {
        }

        return devServer;
      }
    }

    public static string Database
    {
      get
      {
        string database = "";
        // Splits on semicolons and takes the value of any part whose key is DATABASE= in any case;
        // e.g. "Server=db1;Database=Sales" gives "Sales", the last such part wins, and none gives
        // an empty string.
        string[] conn = ConnectionString.Split(';');
        for (int index = 0; index < conn.Length; index++)
        {
          if (conn[index].ToUpper().StartsWith("DATABASE="))
          {
            database = conn[index].Split('=')[1];
          }
        }

        return database;
      }
    }

    public static string DatabaseHost
    {
      get
      {
        string database = "";
        // Same parsing as Database but for the SERVER= key, so a host given only as Data Source
        // yields an empty string.
        string[] conn = ConnectionString.Split(';');
        for (int index = 0; index < conn.Length; index++)
        {
          if (conn[index].ToUpper().StartsWith("SERVER="))
          {
            database = conn[index].Split('=')[1];
          }
        }

        return database;
      }
    }

    /// <summary>
    /// Accessing this triggers the one-time settings load.
    /// </summary>
    public static string ConnectionString { get => SqlSettings.Value.ConnString; }

    public static string OLEDB_DatabaseProvider
    {
      get
      {
        string provider = "Provider=SQLOLEDB";
        // _rdbms is only set when ReadSetupFile reads ApplicationService.config; unknown values
        // keep the SQL Server provider.
        switch (_rdbms)
        {
          case "MSSQLServer":
            provider = "Provider=SQLOLEDB";
            break;
          case "Oracle":
            provider = "Provider=MSDAORA";
            break;
        }

        return provider;
      }
    }

    public static SqlConnection CreateConnection(bool openConnection = true)
    {
      // The check runs before the new connection is added, and a connection whose Open throws is
      // never tracked.
      _connectionMonitor.CheckForErrors();
      var conn = new SqlConnection(ConnectionString);
      if (openConnection)
      {
        conn.Open();
      }
      _connectionMonitor.MonitorNewConnection(conn);
      return conn;
    }

    public static SqlCommand CreateDBCommand()
    {
      return new SqlCommand();
    }

    public static DbDataAdapter CreateDataAdapter()
    {
      return new SqlDataAdapter();
    }

    public static DbDataAdapter CreateDataAdapter(IDbCommand cmd)
    {
      // A plain Exception naming the command text is raised before any timeout is applied.
      if (cmd.Connection == null)
      {
        throw new System.Exception("No connection setup for stored procedure call " + cmd.CommandText);
      }

      AddCommandTimeoutOrDefault(cmd);
      // The cast fails with InvalidCastException for any command that is not a SqlCommand.
      return new SqlDataAdapter((SqlCommand)cmd);
    }

    public static DbDataAdapter CreateDataAdapter(IDbCommand insert, IDbCommand update,
      IDbCommand delete)
    {
      // No timeout or connection check is applied here; a null argument simply leaves that adapter
      // command unset.
      var da = new SqlDataAdapter
      {
        InsertCommand = (SqlCommand)insert,
        UpdateCommand = (SqlCommand)update,
        DeleteCommand = (SqlCommand)delete
      };
      return da;
    }

    public static object ExecuteScalar(IDbCommand cmd)
    {
      // Each execute helper sets the timeout first, which on the first call loads the settings.
      AddCommandTimeoutOrDefault(cmd);
      return cmd.ExecuteScalar();
    }

    public static int ExecuteNonQuery(IDbCommand cmd)
    {
      AddCommandTimeoutOrDefault(cmd);
      return cmd.ExecuteNonQuery();
    }

    public static IDataReader ExecuteReader(IDbCommand cmd)
    {
      AddCommandTimeoutOrDefault(cmd);
      return cmd.ExecuteReader();
    }

    /// <summary>
    /// Everything loaded once per process: the connection string and the timeout overrides queried
    /// with it.
    /// </summary>
    public struct SqlSetting
    {
      public string ConnString;
      public List<StoredProcTimeout> StoredProcsWithSpecialTimeout;
    }

    public class StoredProcTimeout
    {
      /// <summary>
      /// Text searched for inside a command's CommandText; Timeout is in seconds, as CommandTimeout
      /// uses.
      /// </summary>
      public string SearchString { get; }
      public int Timeout { get; }

      public StoredProcTimeout(string searchString, int timeout)
      {
        SearchString = searchString;
        Timeout = timeout;
      }
    }

    /// <summary>
    /// PublicationOnly lets concurrent first readers each run the factory while only one result is
    /// kept, and a failing factory is retried on the next access instead of its exception being
    /// cached.
    /// </summary>
    private static readonly Lazy<SqlSetting> SqlSettings = new Lazy<SqlSetting>(
      () =>
      {
        var conn = ReadSetupFile();
        return new SqlSetting
        {
          ConnString = conn,
          StoredProcsWithSpecialTimeout = GetTimeoutParameters(conn)
        };
      }, LazyThreadSafetyMode.PublicationOnly);

    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// One monitor shared by every connection this class creates.
    /// </summary>
    private static readonly SqlConnectionMonitor _connectionMonitor = new SqlConnectionMonitor();

    #endregion

    #region TimeOut

    /// <summary>
    /// Queries parameters of type TO and keeps, for each search string, the row with the greatest
    /// Par_Code; e.g. rows (A, usp_Report, 600) and (B, usp_Report, 900) leave usp_Report at 900.
    /// </summary>
    private static List<StoredProcTimeout> GetTimeoutParameters(string connStr)
    {
      try
      {
        using (var conn = new SqlConnection(connStr))
        using (var command = new SqlCommand("EXEC usp_sys_par_SearchByParType 'TO'", conn))
        {
          conn.Open();
          using (var reader = command.ExecuteReader())
          {
            var dataTable = new DataTable();
            dataTable.Load(reader);

            var result = dataTable.AsEnumerable().Select(r => new
            {
              ParCode = r.Field<string>("Par_Code"),
              SearchString = r.Field<string>("Par_Acct1"),
              Timeout = r.Field<int>("Par_Num2")
            }).GroupBy(g => g.SearchString)
            .Select(g => g.OrderBy(r => r.ParCode).Last())
            .Select(r => new StoredProcTimeout(r.SearchString, r.Timeout))
            .ToList();

            return result;
          }
        }
      }
      catch (SqlException sqlEx)
      {
        // SQL errors and any other failure are wrapped, so the settings load fails as a whole.
        throw new System.Exception($"Sql connection error.  Please contact your system administrator.", sqlEx);
      }
      catch (System.Exception ex)
      {
        throw new System.Exception("Parameters search error", ex);
      }
    }

    private static void AddCommandTimeoutOrDefault(IDbCommand cmd)
    {
      try
      {
        // Uses the first override whose search text occurs in CommandText by case-sensitive
        // ordinal match; e.g. usp_Report with 900 gives usp_ReportMonthly 900 seconds, while
        // usp_Load gets the standard 300.
        cmd.CommandTimeout = SqlSettings.Value.StoredProcsWithSpecialTimeout.FirstOrDefault(sp => cmd.CommandText.Contains(sp.SearchString))?.Timeout ?? _command_Timeout_Standard;
      }
      catch (System.Exception)
      {
        // Any failure, such as settings that fail to load or a null CommandText, falls back to the
        // standard timeout.
        cmd.CommandTimeout = _command_Timeout_Standard;
      }
    }

    public static int CommandTimeoutStandard
    {
      get
      {
        // Forces the settings load first, because ReadSetupFile may overwrite the standard timeout
        // as a side effect.
        var dummy = SqlSettings.Value;
        return _command_Timeout_Standard;
      }
    }
    #endregion

    #region file reader
    /// <summary>
    /// Defaults that stand until ReadSetupFile replaces them; the timeout is in seconds.
    /// </summary>
    private static string _rdbms = "MSSQLServer";
    private static int _command_Timeout_Standard = 300;

    public static string ReadSetupFile()
    {
      try
      {
        string connect;
        // Only inside an ASP.NET application is web.config checked first, and an add element with
        // key DatabaseConnection and a value attribute wins.
        if (!string.IsNullOrEmpty(HttpRuntime.AppDomainAppId))
        {
          string configFilePath = Path.Combine(HttpRuntime.AppDomainAppPath, "web.config");
          if (File.Exists(configFilePath))
          {
            XDocument config = XDocument.Load(configFilePath);

            var connectionEl = config.XPathSelectElement("/configuration/solriVex/settings/add[@key='DatabaseConnection'][@value]");

            if (connectionEl != null)
            {
              var timeoutEl = config.XPathSelectElement("/configuration/solriVex/settings/add[@key='DatabaseTimeOut'][@value]");
              // A missing or non-numeric DatabaseTimeOut leaves the standard timeout as it was.
              if (timeoutEl != null && int.TryParse(timeoutEl.Attribute("value").Value, out var timeout))
              {
                _command_Timeout_Standard = timeout; 
              }
              // This path returns without the DATABASE= check and without setting the RDBMS name.
              return connectionEl.Attribute("value").Value; 
            }
          }
        }

        connect = "";
        var ds = new ServerRecord();
        var xmlPath = string.Empty;

        // The search order is the bin folder, then the application root (web apps only), then the
        // directory from Log.GetLogPath; the first existing file is used.
        var directories = new List<string>
        {
          Log.GetLogPath(),
        };
        if (!string.IsNullOrEmpty(HttpRuntime.AppDomainAppId))
        {
          directories.Insert(0, HttpRuntime.BinDirectory);  // works when .dll is loaded by web apps
          directories.Insert(1, HttpRuntime.AppDomainAppPath);
        }

        foreach (var folder in directories)
        {
          var file = Path.Combine(folder, @"ApplicationService.config");
          if (File.Exists(file))
          {
            xmlPath = file;
            break;
          }
        }

        // If none exists, the error lists every searched directory.
        if (string.IsNullOrEmpty(xmlPath))
        {
          var message = new System.Text.StringBuilder();
          message.AppendLine("Could not find ApplicationService.config in any of the following locations:");
          foreach (var dir in directories)
          {
            message.AppendLine(dir);
          }
          throw new ApplicationException(message.ToString());
        }

        ds.ReadXml(xmlPath);

        // Each row overwrites connect, the timeout and the RDBMS name, so with several rows the
        // last one wins.
        foreach (var row in ds.BusinessLayerInfo)
        {
          connect = row.Database_Connection;
          // A value without DATABASE= is treated as encrypted and decrypted with the upper-cased
          // service name.
          if (connect.ToUpper().IndexOf("DATABASE=") < 0)
          {
            // decrypt on the odd change that it is encrypted
            try
            {
              ProtectLibrary pl = new ProtectLibrary(ProtectLibrary.Store.File);
              connect = pl.Decrypt(row.Database_Connection, row.Service_Name.ToUpper());
            }
            catch (EncryptionException e)
            {
              connect = "";
              throw new System.Exception("SolriVex.SqlManager.ReadSetupFile: Decryption Failed.:JD Tmp pl.Decrypt(" + row.Database_Connection + ", " + row.Service_Name.ToUpper() + ")", e);
            }
          }

          try
          {
            if (!row.IsDatabase_Time_Out_StandardNull())
            {
              // A value that is not an integer is logged and the previous standard timeout is
              // kept.
              _command_Timeout_Standard = int.Parse(row.Database_Time_Out_Standard);
            }
          }
          catch
          {
            if (log.IsErrorEnabled)
            {
              log.Error("SolriVex.SqlManager.ReadSetupFile: Cannot convert Command_Timeout_Standard to Int " + row.Database_Time_Out_Standard);
            }
          }

          var connectTimeout = 0;
          try
          {
            if (!row.IsConnection_Time_OutNull())
            {
              connectTimeout = int.Parse(row.Connection_Time_Out);
            }
          }
          catch
          {
          }

          // Only a positive connect timeout is appended; e.g. 30 adds ";Connect Timeout=30".
          if (connectTimeout > 0)
          {
            connect = connect + ";Connect Timeout=" + connectTimeout;
          }

          if (!row.IsRDBMSNull())
          {
            _rdbms = row.RDBMS;
          }
        }

        // With no rows, connect stays empty and this check fails too.
        if (connect.ToUpper().IndexOf("DATABASE=") < 0)
        {
          connect = "";
          throw new System.Exception(
            "SolriVex.SqlManager.ReadSetupFile: Connection string doesn't contain 'database='.");
        }

        return connect;
      }
      catch (System.Exception ex)
      {
        if (log.IsErrorEnabled)
        {
          log.Error("SolriVex.SqlManager.ReadSetupFile: " + ex.Message);
        }

        // Rethrows after logging, keeping the original stack trace.
        throw;
      }
    }
    #endregion

    #region IConnectionManager Members

    /// <summary>
    /// Interface members forward to the static methods, so both routes share the settings and the
    /// monitor.
    /// </summary>
    SqlConnection IConnectionManager.CreateConnection(bool openConnection)
    {
      return CreateConnection(openConnection);
    }

    DbDataAdapter IConnectionManager.CreateDataAdapter(IDbCommand cmd)
    {
      return CreateDataAdapter(cmd);
    }

    int IConnectionManager.ExecuteNonQuery(IDbCommand cmd)
    {
      return ExecuteNonQuery(cmd);
    }

    #endregion

    public static void DisposeConnectionSafely(IDbConnection connection)
    {
      connection?.Dispose();
    }

    /// <summary>
    /// Null arguments are skipped, and the transaction is disposed before its connection.
    /// </summary>
    public static void DisposeConnectionSafely(IDbTransaction transaction, IDbConnection connection)
    {
      transaction?.Dispose();
      connection?.Dispose();
    }
  }
}
