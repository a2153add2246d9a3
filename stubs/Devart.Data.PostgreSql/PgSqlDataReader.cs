// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    // Like Devart, fetches all rows of all result sets at once and frees the connection,
    // so other commands can run on it while this reader is still open.
    public class PgSqlDataReader : DbDataReader
    {
        sealed class Set { public string[] Names, TypeNames; public Type[] Types; public List<object[]> Rows = new List<object[]>(); }

        readonly List<Set> _sets = new List<Set>();
        readonly int _affected;
        readonly PgSqlConnection _closeWith; // CommandBehavior.CloseConnection: closed with this reader
        int _set, _row = -1;
        bool _closed;

        internal PgSqlDataReader(NpgsqlDataReader r, PgSqlConnection closeWith)
        {
            _closeWith = closeWith;
            using (r)
            {
                do
                {
                    int n = r.FieldCount;
                    var s = new Set { Names = new string[n], TypeNames = new string[n], Types = new Type[n] };
                    for (int i = 0; i < n; i++) { s.Names[i] = r.GetName(i); s.TypeNames[i] = r.GetDataTypeName(i); s.Types[i] = r.GetFieldType(i); }
                    while (r.Read()) { var v = new object[n]; try { r.GetValues(v); } catch (OverflowException) { ReadOneByOne(r, v); } s.Rows.Add(v); }
                    _sets.Add(s);
                } while (r.NextResult());
                r.Close();
                _affected = r.RecordsAffected;
            }
        }

        // A numeric whose scale exceeds what System.Decimal holds (e.g. a product of several
        // numeric columns and a division) is read as the nearest decimal, as Devart does.
        static void ReadOneByOne(NpgsqlDataReader r, object[] v)
        {
            for (int i = 0; i < v.Length; i++)
            {
                try { v[i] = r.GetValue(i); }
                catch (OverflowException) { v[i] = NumericFromBinary(r.GetStream(i)); }
            }
        }

        // PostgreSQL's binary numeric: ndigits, weight, sign, dscale, then base-10000 digits.
        static decimal NumericFromBinary(System.IO.Stream st)
        {
            var b = new System.IO.BinaryReader(st);
            Func<int> i16 = () => (b.ReadByte() << 8) | b.ReadByte();
            int n = i16(), weight = (short)i16(), sign = i16(), dscale = i16();
            decimal v = 0, scale = 1;
            for (int k = 0; k < weight; k++) scale *= 10000;
            for (int k = weight; k < 0; k++) scale /= 10000;
            for (int k = 0; k < n; k++, scale /= 10000) v += i16() * scale;
            v = Math.Round(v, Math.Min(dscale, 20));
            return sign == 0x4000 ? -v : v;
        }

        Set S => _sets[_set];
        object[] Cur => _row >= 0 && _row < S.Rows.Count ? S.Rows[_row] : throw new InvalidOperationException("No row is available.");

        // Typed getters convert as Devart does where the value has another type (e.g. GetInt32 on a numeric column).
        T Get<T>(int i)
        {
            object v = Cur[i];
            if (v is T t) return t;
            if (typeof(T) == typeof(char) && v is string s && s.Length > 0) return (T)(object)s[0];
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        static long Chunk<E>(E[] src, long o, E[] dst, int bo, int len)
        {
            if (dst == null) return src.Length;
            int n = (int)Math.Max(0, Math.Min(len, src.Length - o));
            Array.Copy(src, o, dst, bo, n);
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => 0;
        public override int FieldCount => S.Names.Length;
        public override bool HasRows => S.Rows.Count > 0;
        public override bool IsClosed => _closed;
        public override int RecordsAffected => _affected;

        public override bool GetBoolean(int i) => Get<bool>(i);
        public override byte GetByte(int i) => Get<byte>(i);
        public override long GetBytes(int i, long o, byte[] b, int bo, int len) => Chunk((byte[])Cur[i], o, b, bo, len);
        public override char GetChar(int i) => Get<char>(i);
        public override long GetChars(int i, long o, char[] b, int bo, int len) => Chunk(GetString(i).ToCharArray(), o, b, bo, len);
        public override string GetDataTypeName(int i) => S.TypeNames[i];
        public override DateTime GetDateTime(int i) => Get<DateTime>(i);
        public override decimal GetDecimal(int i) => Get<decimal>(i);
        public override double GetDouble(int i) => Get<double>(i);
        public override Type GetFieldType(int i) => S.Types[i];
        public override float GetFloat(int i) => Get<float>(i);
        public override Guid GetGuid(int i) => Get<Guid>(i);
        public override short GetInt16(int i) => Get<short>(i);
        public override int GetInt32(int i) => Get<int>(i);
        public int GetInt32(string name) => GetInt32(GetOrdinal(name));
        public decimal GetDecimal(string name) => GetDecimal(GetOrdinal(name));
        public string GetString(string name) => GetString(GetOrdinal(name));
        public int GetInt(int i) => GetInt32(i);
        public override long GetInt64(int i) => Get<long>(i);
        public override string GetName(int i) => S.Names[i];
        public override int GetOrdinal(string name)
        {
            var n = S.Names;
            int i = Array.IndexOf(n, name);
            if (i < 0) i = Array.FindIndex(n, x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException("Field not found in row: " + name);
        }
        public override string GetString(int i) => Get<string>(i);
        public override object GetValue(int i) => Cur[i];
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Cur, values, n);
            return n;
        }
        public override bool IsDBNull(int i) => Cur[i] is DBNull;
        public bool IsDBNull(string name) => IsDBNull(GetOrdinal(name));

        // The standard schema columns (what DataTable.Load reads); only name, ordinal and types are known.
        public override DataTable GetSchemaTable()
        {
            if (FieldCount == 0) return null;
            var t = new DataTable("SchemaTable");
            t.Columns.Add("ColumnName", typeof(string)); t.Columns.Add("ColumnOrdinal", typeof(int)); t.Columns.Add("ColumnSize", typeof(int));
            t.Columns.Add("DataType", typeof(Type)); t.Columns.Add("DataTypeName", typeof(string)); t.Columns.Add("AllowDBNull", typeof(bool));
            foreach (var c in new[] { "NumericPrecision", "NumericScale", "ProviderType" }) t.Columns.Add(c, typeof(int));
            foreach (var c in new[] { "IsKey", "IsUnique", "IsReadOnly", "IsAutoIncrement", "IsLong", "IsRowVersion", "IsExpression", "IsHidden", "IsAliased", "IsIdentity" }) t.Columns.Add(c, typeof(bool));
            foreach (var c in new[] { "BaseColumnName", "BaseTableName", "BaseSchemaName", "BaseCatalogName", "BaseServerName" }) t.Columns.Add(c, typeof(string));
            for (int i = 0; i < FieldCount; i++) t.Rows.Add(S.Names[i], i, -1, S.Types[i], S.TypeNames[i], true);
            return t;
        }

        public override bool NextResult()
        {
            if (_closed || _set + 1 >= _sets.Count) return false;
            _set++; _row = -1;
            return true;
        }
        public override bool Read() => !_closed && _row < S.Rows.Count && ++_row < S.Rows.Count;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override void Close()
        {
            if (_closed) return;
            _closed = true;
            _closeWith?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
