// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
    public class PgSqlParameterCollection : DbParameterCollection
    {
        readonly List<PgSqlParameter> _items = new List<PgSqlParameter>();
        internal IList<PgSqlParameter> Items => _items;

        public PgSqlParameter Add(PgSqlParameter value) { _items.Add(value); return value; }
        public PgSqlParameter Add(string parameterName, PgSqlType dbType) => Add(new PgSqlParameter(parameterName, dbType));
        public PgSqlParameter Add(string parameterName, PgSqlType dbType, int size) { var p = Add(parameterName, dbType); p.Size = size; return p; }
        public PgSqlParameter Add(string parameterName, object value) => Add(new PgSqlParameter(parameterName, value));
        public PgSqlParameter AddWithValue(string parameterName, object value) => Add(new PgSqlParameter(parameterName, value));

        public new PgSqlParameter this[int index] { get => _items[index]; set => _items[index] = value; }
        public new PgSqlParameter this[string parameterName] { get => _items[IndexOf(parameterName)]; set => _items[IndexOf(parameterName)] = value; }

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;
        public override int Add(object value) { _items.Add((PgSqlParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as PgSqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as PgSqlParameter);
        public override int IndexOf(string parameterName)
        {
            string n = Devart.Common.ParameterSql.StripPrefix(parameterName);
            return _items.FindIndex(p => string.Equals(p.ParameterName, n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) => _items.Insert(index, (PgSqlParameter)value);
        public override void Remove(object value) => _items.Remove((PgSqlParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (PgSqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => this[parameterName] = (PgSqlParameter)value;
    }
}
