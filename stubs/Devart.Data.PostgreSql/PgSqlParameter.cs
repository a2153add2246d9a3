// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace Devart.Data.PostgreSql
{
    public class PgSqlParameter : DbParameter
    {
        string _name = "";
        PgSqlType? _pgType;
        DbType? _dbType;

        public PgSqlParameter() { }
        public PgSqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
        public PgSqlParameter(string parameterName, PgSqlType dbType) { ParameterName = parameterName; PgSqlType = dbType; }

        public override string ParameterName { get => _name; set => _name = Devart.Common.ParameterSql.StripPrefix(value); }
        public override object Value { get; set; }
        public PgSqlType PgSqlType { get => _pgType ?? PgSqlType.VarChar; set => _pgType = value; }
        public override DbType DbType { get => _dbType ?? DbType.Object; set => _dbType = value; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override void ResetDbType() { _dbType = null; _pgType = null; }

        // The Npgsql parameter sent for this one; values are converted to the set type as Devart does.
        internal NpgsqlParameter ToNpgsql()
        {
            var p = new NpgsqlParameter { ParameterName = _name, Direction = Direction };
            object v = Value ?? DBNull.Value;
            if (v is Enum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
            if (_pgType.HasValue)
            {
                var nt = PgSqlTypeMap.ToNpgsql(_pgType.Value);
                if (nt.HasValue) p.NpgsqlDbType = nt.Value;
                var clr = PgSqlTypeMap.ClrType(_pgType.Value);
                if (clr != null && v != DBNull.Value && v.GetType() != clr && v is IConvertible)
                    v = Convert.ChangeType(v, clr, CultureInfo.InvariantCulture);
            }
            // a string without a PgSqlType (DbType String is what Dapper sets for any string) goes untyped,
            // so the server infers its type from the context (int_col = :x, varchar_col = :x), as with Devart
            else if (v is string && (!_dbType.HasValue || _dbType == DbType.Object || _dbType == DbType.String || _dbType == DbType.AnsiString
                || _dbType == DbType.StringFixedLength || _dbType == DbType.AnsiStringFixedLength)) p.NpgsqlDbType = NpgsqlDbType.Unknown;
            else if (_dbType.HasValue && _dbType.Value != DbType.Object) p.DbType = _dbType.Value;
            p.Value = v;
            return p;
        }
    }
}
