// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlCommand : DbCommand
    {
        readonly PgSqlParameterCollection _parameters = new PgSqlParameterCollection();
        NpgsqlCommand _running;

        public PgSqlCommand() { }
        public PgSqlCommand(string commandText) { CommandText = commandText; }
        public PgSqlCommand(string commandText, PgSqlConnection connection) { CommandText = commandText; Connection = connection; }
        public PgSqlCommand(string commandText, PgSqlConnection connection, PgSqlTransaction transaction)
        { CommandText = commandText; Connection = connection; Transaction = transaction; }

        public override string CommandText { get; set; } = "";
        int? _timeout;
        public override int CommandTimeout { get => _timeout ?? Connection?.Inner.CommandTimeout ?? 30; set => _timeout = value; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;
        public new PgSqlConnection Connection { get; set; }
        PgSqlTransaction _transaction;
        // As with Devart, a command on a connection with an open transaction takes part in it and reports it.
        public new PgSqlTransaction Transaction { get => _transaction ?? Connection?.OpenTransaction; set => _transaction = value; }
        public new PgSqlParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection { get => Connection; set => Connection = (PgSqlConnection)value; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (PgSqlTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbParameter CreateDbParameter() => new PgSqlParameter();

        // The Npgsql command for one run: ":name" placeholders become "@name", parameters are copied.
        NpgsqlCommand Build()
        {
            if (Connection == null) throw new InvalidOperationException("Connection property has not been initialized.");
            var names = new List<string>();
            foreach (var p in _parameters.Items) names.Add(p.ParameterName);
            string sql = CommandType == CommandType.Text ? Devart.Common.ParameterSql.Rewrite(CommandText, names) : CommandText;
            var cmd = new NpgsqlCommand(sql, Connection.Inner) { CommandType = CommandType };
            if (_timeout.HasValue) cmd.CommandTimeout = _timeout.Value;
            if (Transaction != null && Transaction.Connection != null) cmd.Transaction = Transaction.Inner;
            foreach (var p in _parameters.Items) cmd.Parameters.Add(p.ToNpgsql());
            return _running = cmd;
        }

        void CopyBack(NpgsqlCommand cmd)
        {
            for (int i = 0; i < _parameters.Count; i++)
                if (_parameters[i].Direction != ParameterDirection.Input) _parameters[i].Value = cmd.Parameters[i].Value;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build()) { int r = cmd.ExecuteNonQuery(); CopyBack(cmd); return r; }
        }

        public override object ExecuteScalar()
        {
            using (var cmd = Build()) { object r = cmd.ExecuteScalar(); CopyBack(cmd); return r; }
        }

        public new PgSqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new PgSqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            using (var cmd = Build())
            {
                var r = new PgSqlDataReader(cmd.ExecuteReader(behavior & ~CommandBehavior.CloseConnection),
                    (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
                CopyBack(cmd);
                return r;
            }
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        /// <summary>
        /// Prepare does nothing in this stub, unlike Devart's PgSqlCommand, which prepares the
        /// statement on the server before it runs.
        /// </summary>
        public override void Prepare() { }
        public override void Cancel() => _running?.Cancel();
    }
}
