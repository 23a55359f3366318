// SQL Server stand-in (not SQL Server): the TDS wire format it speaks - response tokens, column types and
// values, and the reading of RPC parameters. Layouts follow the MS-TDS specification, TDS 7.4.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
  /// <summary>The column and parameter types the stand-in sends.</summary>
  internal enum SqlType { Int, BigInt, SmallInt, TinyInt, Bit, Real, Float, Money, Decimal, DateTime, Guid, NVarChar, NVarCharMax, VarBinaryMax }

  internal sealed class Column
  {
    public string Name;
    public SqlType Type;
    public byte Scale = 4;

    public Column(string name, SqlType type, byte scale = 4)
    {
      Name = name;
      Type = type;
      Scale = scale;
    }
  }

  /// <summary>An error sent to the client as an ERROR token (the client raises SqlException).</summary>
  internal sealed class SqlError : Exception
  {
    public readonly int Number;
    public readonly byte State;
    public string Procedure = "";

    public SqlError(int number, string message, byte state = 1) : base(message)
    {
      Number = number;
      State = state;
    }
  }

  /// <summary>Collects the tokens of one response and sends them as tabular-result packets.</summary>
  internal sealed class TokenWriter
  {
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttention = 0x20;
    private const int PacketSize = 4096;
    // SQL_Latin1_General_CP1_CI_AS (code page 1252)
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    private readonly MemoryStream _buffer = new MemoryStream();
    private readonly BinaryWriter _w;

    public TokenWriter()
    {
      _w = new BinaryWriter(_buffer, Encoding.Unicode);
    }

    public void Raw(byte[] bytes) => _w.Write(bytes);

    private void BVarChar(string s)
    {
      _w.Write((byte)s.Length);
      _w.Write(Encoding.Unicode.GetBytes(s));
    }

    private void UsVarChar(string s)
    {
      _w.Write((ushort)s.Length);
      _w.Write(Encoding.Unicode.GetBytes(s));
    }

    /// <summary>ENVCHANGE with B_VARBYTE values (collation, transactions); the string form writes B_VARCHAR values.</summary>
    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
      _w.Write((byte)0xE3);
      _w.Write((ushort)(3 + newValue.Length + oldValue.Length));
      _w.Write(type);
      _w.Write((byte)newValue.Length);
      _w.Write(newValue);
      _w.Write((byte)oldValue.Length);
      _w.Write(oldValue);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
      _w.Write((byte)0xE3);
      _w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
      _w.Write(type);
      BVarChar(newValue);
      BVarChar(oldValue);
    }

    public void LoginAck(string database)
    {
      EnvChange(1, database, "");
      EnvChange(7, Collation, new byte[0]);
      EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
      const string program = "Microsoft SQL Server";
      _w.Write((byte)0xAD);
      _w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
      _w.Write((byte)1);
      _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
      BVarChar(program);
      _w.Write(new byte[] { 15, 0, 0x07, 0xD0 });       // 15.0.2000
      Done(DONE, 0, 0, 0);
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
      _w.Write(token);
      _w.Write(status);
      _w.Write(curCmd);
      _w.Write(count);
    }

    public void Error(SqlError e)
    {
      const string server = "SqlServerStandIn";
      _w.Write((byte)0xAA);
      _w.Write((ushort)(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + server.Length * 2 + 1 + e.Procedure.Length * 2 + 4));
      _w.Write(e.Number);
      _w.Write(e.State);
      _w.Write((byte)16);
      UsVarChar(e.Message);
      BVarChar(server);
      BVarChar(e.Procedure);
      _w.Write(1);
    }

    public void ReturnStatus(int value)
    {
      _w.Write((byte)0x79);
      _w.Write(value);
    }

    /// <summary>RETURNVALUE: status 1 for an output parameter, 2 for the value of a function called by RPC.</summary>
    public void ReturnValue(ushort ordinal, string name, byte status, Column column, object value)
    {
      _w.Write((byte)0xAC);
      _w.Write(ordinal);
      BVarChar(name);
      _w.Write(status);
      _w.Write(0);            // user type
      _w.Write((ushort)1);    // nullable
      TypeInfo(column);
      Value(column, value);
    }

    public void ResultSet(IList<Column> columns, IEnumerable<object[]> rows)
    {
      long mark = _buffer.Position;
      try
      {
        ColumnsAndRows(columns, rows);
      }
      catch
      {
        // a value that does not convert: drop the half-written result set, the caller sends the error
        _buffer.SetLength(mark);
        throw;
      }
    }

    private void ColumnsAndRows(IList<Column> columns, IEnumerable<object[]> rows)
    {
      _w.Write((byte)0x81);
      _w.Write((ushort)columns.Count);
      foreach (var c in columns)
      {
        _w.Write(0);
        _w.Write((ushort)1);
        TypeInfo(c);
        BVarChar(c.Name);
      }

      foreach (var row in rows)
      {
        _w.Write((byte)0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
          Value(columns[i], row[i]);
        }
      }
    }

    private void TypeInfo(Column c)
    {
      switch (c.Type)
      {
        case SqlType.Int: _w.Write(new byte[] { 0x26, 4 }); break;
        case SqlType.BigInt: _w.Write(new byte[] { 0x26, 8 }); break;
        case SqlType.SmallInt: _w.Write(new byte[] { 0x26, 2 }); break;
        case SqlType.TinyInt: _w.Write(new byte[] { 0x26, 1 }); break;
        case SqlType.Bit: _w.Write(new byte[] { 0x68, 1 }); break;
        case SqlType.Real: _w.Write(new byte[] { 0x6D, 4 }); break;
        case SqlType.Float: _w.Write(new byte[] { 0x6D, 8 }); break;
        case SqlType.Money: _w.Write(new byte[] { 0x6E, 8 }); break;
        case SqlType.Decimal: _w.Write(new byte[] { 0x6A, 17, 38, c.Scale }); break;
        case SqlType.DateTime: _w.Write(new byte[] { 0x6F, 8 }); break;
        case SqlType.Guid: _w.Write(new byte[] { 0x24, 16 }); break;
        case SqlType.NVarChar: _w.Write((byte)0xE7); _w.Write((ushort)8000); _w.Write(Collation); break;
        case SqlType.NVarCharMax: _w.Write((byte)0xE7); _w.Write((ushort)0xFFFF); _w.Write(Collation); break;
        case SqlType.VarBinaryMax: _w.Write((byte)0xA5); _w.Write((ushort)0xFFFF); break;
      }
    }

    private void Value(Column c, object value)
    {
      object v = Coerce(value, c.Type);
      if (v == null)
      {
        if (c.Type == SqlType.NVarChar) _w.Write((ushort)0xFFFF);
        else if (c.Type == SqlType.NVarCharMax || c.Type == SqlType.VarBinaryMax) _w.Write(ulong.MaxValue);
        else _w.Write((byte)0);
        return;
      }

      switch (c.Type)
      {
        case SqlType.Int: _w.Write((byte)4); _w.Write((int)(long)v); break;
        case SqlType.BigInt: _w.Write((byte)8); _w.Write((long)v); break;
        case SqlType.SmallInt: _w.Write((byte)2); _w.Write((short)(long)v); break;
        case SqlType.TinyInt: _w.Write((byte)1); _w.Write((byte)(long)v); break;
        case SqlType.Bit: _w.Write((byte)1); _w.Write((bool)v ? (byte)1 : (byte)0); break;
        case SqlType.Real: _w.Write((byte)4); _w.Write((float)(double)v); break;
        case SqlType.Float: _w.Write((byte)8); _w.Write((double)v); break;
        case SqlType.Money:
          long money = (long)Math.Round((decimal)v * 10000m);
          _w.Write((byte)8);
          _w.Write((int)(money >> 32));
          _w.Write((uint)money);
          break;
        case SqlType.Decimal:
          var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Math.Round((decimal)v, c.Scale)), 38, c.Scale);
          _w.Write((byte)17);
          _w.Write(d.IsPositive ? (byte)1 : (byte)0);
          foreach (int part in d.Data) _w.Write(part);
          break;
        case SqlType.DateTime:
          var dt = (DateTime)v;
          long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
          int days = (int)(dt.Date - SqlEpoch).TotalDays;
          if (ticks >= 300L * 86400) { days++; ticks = 0; }
          _w.Write((byte)8);
          _w.Write(days);
          _w.Write((uint)ticks);
          break;
        case SqlType.Guid: _w.Write((byte)16); _w.Write(((Guid)v).ToByteArray()); break;
        case SqlType.NVarChar:
          var s = (string)v;
          if (s.Length > 4000) s = s.Substring(0, 4000);
          _w.Write((ushort)(s.Length * 2));
          _w.Write(Encoding.Unicode.GetBytes(s));
          break;
        default:
          var bytes = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
          _w.Write((ulong)bytes.Length);
          if (bytes.Length > 0)
          {
            _w.Write(bytes.Length);
            _w.Write(bytes);
          }
          _w.Write(0);
          break;
      }
    }

    /// <summary>Brings a value read from SQLite (or a parameter) to the CLR type the TDS type is written from.</summary>
    public static object Coerce(object v, SqlType type)
    {
      if (v == null || v is DBNull) return null;
      var inv = CultureInfo.InvariantCulture;
      switch (type)
      {
        case SqlType.Int:
        case SqlType.BigInt:
        case SqlType.SmallInt:
        case SqlType.TinyInt:
          return v is string si ? long.Parse(si, NumberStyles.Any, inv) : Convert.ToInt64(v, inv);
        case SqlType.Bit:
          return v is string sb ? sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, inv);
        case SqlType.Real:
        case SqlType.Float:
          return Convert.ToDouble(v, inv);
        case SqlType.Money:
        case SqlType.Decimal:
          return v is string sd ? decimal.Parse(sd, NumberStyles.Float, inv) : Convert.ToDecimal(v, inv);
        case SqlType.DateTime:
          return v is DateTime dt ? dt : DateTime.Parse(Convert.ToString(v, inv), inv);
        case SqlType.Guid:
          return v is Guid g ? g : v is byte[] gb ? new Guid(gb) : Guid.Parse(Convert.ToString(v, inv));
        case SqlType.VarBinaryMax:
          return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
        default:
          if (v is DateTime ds) return ds.ToString("yyyy-MM-dd HH:mm:ss.fff", inv);
          if (v is byte[] bs) return Encoding.UTF8.GetString(bs);
          if (v is bool bo) return bo ? "1" : "0";
          return Convert.ToString(v, inv);
      }
    }

    /// <summary>Sends the collected tokens as packets of type 4 (tabular result) and empties the buffer.</summary>
    public void Send(Stream stream)
    {
      _w.Flush();
      var data = _buffer.ToArray();
      _buffer.SetLength(0);
      int offset = 0;
      byte packetId = 1;
      do
      {
        int n = Math.Min(PacketSize - 8, data.Length - offset);
        var header = new byte[] { 0x04, (byte)(offset + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 };
        stream.Write(header, 0, 8);
        stream.Write(data, offset, n);
        offset += n;
      } while (offset < data.Length);
      stream.Flush();
    }
  }

  /// <summary>A parameter of an RPC request: its name, whether it is an output, its type and value.</summary>
  internal sealed class RpcParam
  {
    public string Name;
    public bool IsOutput;
    public Column Type;
    public object Value;
  }

  /// <summary>Reads the little-endian fields of a request payload.</summary>
  internal sealed class PayloadReader
  {
    private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
    private readonly byte[] _data;
    public int Position;

    public PayloadReader(byte[] data, int position)
    {
      _data = data;
      Position = position;
    }

    public bool AtEnd => Position >= _data.Length;
    public byte Peek() => _data[Position];
    public byte Byte() => _data[Position++];
    public ushort UShort() { var v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(_data, Position); Position += 4; return v; }
    public long Long() { var v = BitConverter.ToInt64(_data, Position); Position += 8; return v; }
    public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(_data, Position, b, 0, n); Position += n; return b; }
    public string Unicode(int chars) { var s = Encoding.Unicode.GetString(_data, Position, chars * 2); Position += chars * 2; return s; }

    /// <summary>Skips ALL_HEADERS (its first DWORD is its total length).</summary>
    public void SkipAllHeaders() => Position += BitConverter.ToInt32(_data, Position);

    /// <summary>Reads one RPC parameter: B_VARCHAR name, status flags, TYPE_INFO, value.</summary>
    public RpcParam Param()
    {
      var p = new RpcParam { Name = Unicode(Byte()) };
      p.IsOutput = (Byte() & 1) != 0;
      byte type = Byte();
      var inv = CultureInfo.InvariantCulture;
      switch (type)
      {
        case 0x26: // INTN
        {
          byte max = Byte(), len = Byte();
          p.Type = new Column(p.Name, max == 8 ? SqlType.BigInt : max == 2 ? SqlType.SmallInt : max == 1 ? SqlType.TinyInt : SqlType.Int);
          if (len > 0) p.Value = len == 1 ? Byte() : len == 2 ? (short)UShort() : len == 4 ? Int() : Long();
          break;
        }
        case 0x68: // BITN
          Byte();
          p.Type = new Column(p.Name, SqlType.Bit);
          if (Byte() > 0) p.Value = Byte() != 0;
          break;
        case 0x6D: // FLTN
        {
          byte max = Byte(), len = Byte();
          p.Type = new Column(p.Name, max == 4 ? SqlType.Real : SqlType.Float);
          if (len == 4) p.Value = (double)BitConverter.ToSingle(Bytes(4), 0);
          else if (len == 8) p.Value = BitConverter.ToDouble(Bytes(8), 0);
          break;
        }
        case 0x6E: // MONEYN
        {
          Byte();
          byte len = Byte();
          p.Type = new Column(p.Name, SqlType.Money);
          if (len == 4) p.Value = Int() / 10000m;
          else if (len == 8) { long hi = Int(); uint lo = (uint)Int(); p.Value = ((hi << 32) | lo) / 10000m; }
          break;
        }
        case 0x6A: // DECIMALN
        case 0x6C: // NUMERICN
        {
          Byte();
          byte precision = Byte(), scale = Byte(), len = Byte();
          p.Type = new Column(p.Name, SqlType.Decimal, scale);
          if (len > 0)
          {
            bool positive = Byte() == 1;
            var bytes = new byte[16];
            Array.Copy(Bytes(len - 1), bytes, len - 1);
            var parts = new int[4];
            for (int i = 0; i < 4; i++) parts[i] = BitConverter.ToInt32(bytes, i * 4);
            p.Value = new SqlDecimal(precision, scale, positive, parts).Value;
          }
          break;
        }
        case 0x6F: // DATETIMN
        {
          Byte();
          byte len = Byte();
          p.Type = new Column(p.Name, SqlType.DateTime);
          if (len == 8) { int days = Int(); long t = (uint)Int(); p.Value = SqlEpoch.AddDays(days).AddTicks(t * TimeSpan.TicksPerSecond / 300); }
          else if (len == 4) { int days = UShort(); int minutes = UShort(); p.Value = SqlEpoch.AddDays(days).AddMinutes(minutes); }
          break;
        }
        case 0x28: // DATEN
          p.Type = new Column(p.Name, SqlType.DateTime);
          if (Byte() == 3) p.Value = new DateTime(1, 1, 1).AddDays(Int24());
          break;
        case 0x29: // TIMEN
        case 0x2A: // DATETIME2N
        case 0x2B: // DATETIMEOFFSETN
        {
          byte scale = Byte(), len = Byte();
          p.Type = new Column(p.Name, SqlType.DateTime);
          if (len == 0) break;
          int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
          var tb = new byte[8];
          Array.Copy(Bytes(timeLen), tb, timeLen);
          var time = TimeSpan.FromTicks(BitConverter.ToInt64(tb, 0) * (long)Math.Pow(10, 7 - scale));
          var value = type == 0x29 ? new DateTime(1900, 1, 1) : new DateTime(1, 1, 1).AddDays(Int24());
          value = value.Add(time);
          if (type == 0x2B) value = value.AddMinutes((short)UShort());
          p.Value = value;
          break;
        }
        case 0x24: // GUID
          Byte();
          p.Type = new Column(p.Name, SqlType.Guid);
          if (Byte() == 16) p.Value = new Guid(Bytes(16));
          break;
        case 0xE7: // NVARCHAR
        case 0xEF: // NCHAR
        case 0xA7: // BIGVARCHAR
        case 0xAF: // BIGCHAR
        case 0xA5: // BIGVARBINARY
        case 0xAD: // BIGBINARY
        {
          ushort max = UShort();
          bool binary = type == 0xA5 || type == 0xAD, unicode = type == 0xE7 || type == 0xEF;
          if (!binary) Bytes(5);
          p.Type = new Column(p.Name, binary ? SqlType.VarBinaryMax : max == 0xFFFF ? SqlType.NVarCharMax : SqlType.NVarChar);
          byte[] raw;
          if (max == 0xFFFF) raw = Plp();
          else { ushort len = UShort(); raw = len == 0xFFFF ? null : Bytes(len); }
          p.Value = raw == null || binary ? (object)raw : Decode(raw, unicode);
          break;
        }
        case 0x23: // TEXT
        case 0x63: // NTEXT
        case 0x22: // IMAGE
        {
          Int();
          if (type != 0x22) Bytes(5);
          p.Type = new Column(p.Name, type == 0x22 ? SqlType.VarBinaryMax : SqlType.NVarCharMax);
          int len = Int();
          if (len >= 0) p.Value = type == 0x22 ? (object)Bytes(len) : Decode(Bytes(len), type == 0x63);
          break;
        }
        case 0xF1: // XML
          if (Byte() != 0) { Unicode(Byte()); Unicode(Byte()); Unicode(UShort()); }
          p.Type = new Column(p.Name, SqlType.NVarCharMax);
          var xml = Plp();
          if (xml != null) p.Value = Decode(xml, true);
          break;
        default:
          throw new SqlError(0, string.Format(inv, "The stand-in does not take parameters of TDS type 0x{0:X2} ({1}).", type, p.Name));
      }

      if (p.Value is byte || p.Value is short || p.Value is int) p.Value = Convert.ToInt64(p.Value);
      return p;
    }

    private int Int24()
    {
      var b = Bytes(3);
      return b[0] | (b[1] << 8) | (b[2] << 16);
    }

    private byte[] Plp()
    {
      if (BitConverter.ToUInt64(_data, Position) == ulong.MaxValue)
      {
        Position += 8;
        return null;
      }

      Position += 8;
      var ms = new MemoryStream();
      for (int len = Int(); len > 0; len = Int())
      {
        ms.Write(_data, Position, len);
        Position += len;
      }
      return ms.ToArray();
    }

    private static string Decode(byte[] raw, bool unicode)
    {
      return unicode ? Encoding.Unicode.GetString(raw) : Encoding.GetEncoding(1252).GetString(raw);
    }
  }
}
