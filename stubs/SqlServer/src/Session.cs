// SQL Server stand-in (not SQL Server): one client connection - TDS packets in, pre-login without
// encryption, login (any user and password), then SQL batches, RPC calls and transaction requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace SqlServerStandIn
{
  internal sealed class Session
  {
    private readonly TcpClient _client;
    private readonly Database _db;
    private readonly TokenWriter _out = new TokenWriter();
    private NetworkStream _stream;
    private Runner _runner;

    public Session(TcpClient client, Database db)
    {
      _client = client;
      _db = db;
    }

    public void Run()
    {
      try
      {
        _stream = _client.GetStream();
        while (ReadMessage(out byte type, out byte[] data, out bool reset))
        {
          try
          {
            lock (_db.Gate)
            {
              if (reset) _runner?.Reset();
              Dispatch(type, data);
            }
          }
          catch (Exception e) when (!(e is IOException))
          {
            _out.Error(e as SqlError ?? new SqlError(0, e.Message));
            _out.Done(type == 3 ? TokenWriter.DONEPROC : TokenWriter.DONE, TokenWriter.DoneError, 0, 0);
          }

          _out.Send(_stream);
        }
      }
      catch (IOException)
      {
        // the client went away
      }
      finally
      {
        _runner?.Dispose();
        _client.Close();
      }
    }

    private void Dispatch(byte type, byte[] data)
    {
      var r = new PayloadReader(data, 0);
      switch (type)
      {
        case 0x12: // PRELOGIN: VERSION 15.0.2000, ENCRYPTION = ENCRYPT_NOT_SUP
          _out.Raw(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
          break;
        case 0x10: // LOGIN7: the database named in it becomes the session's
          _runner = new Runner(_db, _out);
          r.Position = 68;
          int offset = r.UShort(), length = r.UShort();
          r.Position = offset;
          _out.LoginAck(r.Unicode(length));
          break;
        case 0x01: // SQL batch
          r.SkipAllHeaders();
          _runner.Batch(r.Unicode((data.Length - r.Position) / 2), new Dictionary<string, object>(), TokenWriter.DONE);
          _out.Done(TokenWriter.DONE, 0, 0, 0);
          break;
        case 0x03:
          r.SkipAllHeaders();
          Rpc(r);
          break;
        case 0x0E: // transaction manager request
        {
          r.SkipAllHeaders();
          ushort request = r.UShort();
          if (request == 5) r.Byte(); // isolation level
          _runner.TransactionRequest(request, r.AtEnd ? "" : r.Unicode(r.Byte() / 2)); // name length in bytes
          break;
        }
        case 0x06: // attention: everything asked was already answered
          _out.Done(TokenWriter.DONE, TokenWriter.DoneAttention, 0, 0);
          break;
        default:
          throw new SqlError(0, $"The stand-in does not take TDS messages of type {type}.");
      }
    }

    /// <summary>One or more RPC calls: sp_executesql (procedure id 10) runs its text, any other name a procedure or function file.</summary>
    private void Rpc(PayloadReader r)
    {
      while (!r.AtEnd)
      {
        ushort nameLength = r.UShort();
        string name = nameLength == 0xFFFF ? "#" + r.UShort() : r.Unicode(nameLength);
        r.UShort(); // option flags
        var args = new List<RpcParam>();
        while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80)
        {
          args.Add(r.Param());
        }

        if (!r.AtEnd) r.Byte(); // batch separator
        if (name == "#10" || name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
          var vars = args.Skip(2).ToDictionary(a => a.Name, a => a.Value, StringComparer.OrdinalIgnoreCase);
          _runner.Batch((string)args[0].Value, vars, TokenWriter.DONEINPROC);
          _out.ReturnStatus(0);
        }
        else if (name.StartsWith("#"))
        {
          throw new SqlError(0, $"The stand-in does not take system procedure id {name.Substring(1)}.");
        }
        else
        {
          _runner.Call(name, args, true);
        }

        _out.Done(TokenWriter.DONEPROC, r.AtEnd ? (ushort)0 : TokenWriter.DoneMore, 0, 0);
      }
    }

    /// <summary>Reads the packets of one message (up to the end-of-message status bit).</summary>
    private bool ReadMessage(out byte type, out byte[] data, out bool reset)
    {
      var message = new MemoryStream();
      type = 0;
      reset = false;
      data = null;
      while (true)
      {
        var header = ReadExactly(8);
        if (header == null) return false;
        type = header[0];
        reset |= (header[1] & 0x08) != 0;
        var body = ReadExactly(((header[2] << 8) | header[3]) - 8);
        if (body == null) return false;
        message.Write(body, 0, body.Length);
        if ((header[1] & 0x01) != 0) break;
      }

      data = message.ToArray();
      return true;
    }

    private byte[] ReadExactly(int n)
    {
      var buffer = new byte[n];
      for (int read = 0; read < n;)
      {
        int got = _stream.Read(buffer, read, n - read);
        if (got <= 0) return null;
        read += got;
      }

      return buffer;
    }
  }
}
