// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using NpgsqlTypes;

namespace Devart.Data.PostgreSql
{
    public enum PgSqlType
    {
        Array, ByteA, Char, Date, Double, Float, Int, Integer, Int32, Numeric, NVarChar, Text, VarChar
    }

    internal static class PgSqlTypeMap
    {
        // Npgsql type for a Devart type; null where the element type must come from the value (Array).
        internal static NpgsqlDbType? ToNpgsql(PgSqlType t)
        {
            switch (t)
            {
                case PgSqlType.ByteA: return NpgsqlDbType.Bytea;
                case PgSqlType.Char: return NpgsqlDbType.Char;
                case PgSqlType.Date: return NpgsqlDbType.Date;
                case PgSqlType.Double: case PgSqlType.Float: return NpgsqlDbType.Double;
                case PgSqlType.Int: case PgSqlType.Integer: case PgSqlType.Int32: return NpgsqlDbType.Integer;
                case PgSqlType.Numeric: return NpgsqlDbType.Numeric;
                case PgSqlType.Text: return NpgsqlDbType.Text;
                case PgSqlType.VarChar: case PgSqlType.NVarChar: return NpgsqlDbType.Varchar;
                default: return null;
            }
        }

        // CLR type the driver converts a value to before sending it (Devart converts, Npgsql does not).
        internal static System.Type ClrType(PgSqlType t)
        {
            switch (t)
            {
                case PgSqlType.Char: case PgSqlType.Text: case PgSqlType.VarChar: case PgSqlType.NVarChar: return typeof(string);
                case PgSqlType.Date: return typeof(System.DateTime);
                case PgSqlType.Double: case PgSqlType.Float: return typeof(double);
                case PgSqlType.Int: case PgSqlType.Integer: case PgSqlType.Int32: return typeof(int);
                case PgSqlType.Numeric: return typeof(decimal);
                default: return null;
            }
        }
    }
}
