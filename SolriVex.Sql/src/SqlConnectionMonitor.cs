/*
 * Tracks SQL connections created through SqlManager to spot leaks, but only while debug logging is
 * on. Each new connection is stored with the call stack that created it. At most once a second the
 * list is pruned of closed, disposed or collected connections. A grouped report is logged when
 * more than 20 remain or trace logging is on. One lock guards the list and the throttle state.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using NLog;

namespace SolriVex.Sql
{
  public class SqlConnectionMonitor
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    private const int ConnectionCountToTreatAsSuspicious = 20;
    private static readonly TimeSpan TimeBetweenLoggingMessages = TimeSpan.FromSeconds(1);
    private readonly object _lock = new object();
    private readonly List<ConnectionTrackingData> _trackedConnections = new List<ConnectionTrackingData>();
    private DateTime _lastLoggedTime;
    private bool _loggedFirstCall;

    public void CheckForErrors()
    {
      // With debug logging off, nothing is tracked or checked, so the monitor costs almost
      // nothing.
      if (!log.IsDebugEnabled)
      {
        return;
      }

      lock (_lock)
      {
        if (!_loggedFirstCall)
        {
          _loggedFirstCall = true;
          log.Debug("Diagnostic logging enabled");
        }

        // _lastLoggedTime starts at DateTime.MinValue, so the first check always passes; later
        // checks within one second skip both pruning and reporting.
        if (DateTime.Now - _lastLoggedTime > TimeBetweenLoggingMessages)
        {
          _lastLoggedTime = DateTime.Now;
          RemoveClosedConnectionsFromList();
          if (_trackedConnections.Count > ConnectionCountToTreatAsSuspicious || log.IsTraceEnabled)
          {
            log.Debug(GetDiagnosticInfo());
          }
        }
      }
    }

    public void MonitorNewConnection(SqlConnection sqlConnection)
    {
      if (!log.IsDebugEnabled)
      {
        return;
      }

      // The stack is captured before taking the lock to keep the locked section short.
      var stackTrace = new StackTrace();
      lock (_lock)
      {
        _trackedConnections.Add(new ConnectionTrackingData(sqlConnection, stackTrace));
        // CheckForErrors takes the same lock again, which a C# lock allows on the same thread.
        CheckForErrors();
      }
    }

    private void RemoveClosedConnectionsFromList()
    {
      lock (_lock)
      {
        _trackedConnections.RemoveAll(listEntry => ConnectionClosed(listEntry));
      }
    }

    private static bool ConnectionClosed(ConnectionTrackingData listEntry)
    {
      // Any one of the three conditions counts as closed, so a connection created without being
      // opened is dropped at the next check.
      return listEntry.Disposed || !listEntry.Connection.TryGetTarget(out SqlConnection connection) || connection.State == System.Data.ConnectionState.Closed;
    }

    public string GetDiagnosticInfo()
    {
      var connectionList = new List<string>();
      lock (_lock)
      {
        foreach (ConnectionTrackingData trackingData in _trackedConnections)
        {
          string state = trackingData.Connection.TryGetTarget(out SqlConnection connection) ? connection.State.ToString() : "GCed";
          connectionList.Add($"State={state}, callstack:{trackingData.StackTrace}");
        }
      }

      // Identical state-and-stack strings are grouped, so the report gives one line per distinct
      // call site with its count.
      IEnumerable<IGrouping<string, string>> stacktraceGroups =
        from s in connectionList
        group s by s;

      var sb = new StringBuilder();
      sb.AppendLine($"Suspicious number of open SQL connections. Count={connectionList.Count}");

      foreach (IGrouping<string, string> stacktraceGroup in stacktraceGroups)
      {
        sb.AppendLine($"{stacktraceGroup.Count()} connections with {stacktraceGroup.Key}");
      }

      return sb.ToString();
    }

    private class ConnectionTrackingData
    {
      public ConnectionTrackingData(SqlConnection connection, StackTrace stackTrace)
      {
        // A weak reference lets tracked connections still be garbage collected; the Disposed
        // handler flags those disposed while still reachable.
        Connection = new WeakReference<SqlConnection>(connection);
        StackTrace = stackTrace;
        connection.Disposed += (sender, eventArgs) => Disposed = true;
      }

      public WeakReference<SqlConnection> Connection { get; }

      public StackTrace StackTrace { get; }

      public bool Disposed { get; private set; }
    }
  }
}
