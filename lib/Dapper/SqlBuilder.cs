using System.Collections.Generic;

namespace Dapper
{
    /// <summary>
    /// Small stand-in for the Dapper.SqlBuilder package (not served here): collects WHERE clauses
    /// and their parameters and puts them into a template at the /**where**/ marker.
    /// </summary>
    public class SqlBuilder
    {
        private readonly List<string> _where = new List<string>();
        private readonly DynamicParameters _parameters = new DynamicParameters();

        public Template AddTemplate(string sql, dynamic parameters = null)
        {
            return new Template(this, sql, (object)parameters);
        }

        public SqlBuilder Where(string sql, dynamic parameters = null)
        {
            _where.Add(sql);
            if ((object)parameters != null) _parameters.AddDynamicParams((object)parameters);
            return this;
        }

        public class Template
        {
            private readonly SqlBuilder _builder;
            private readonly string _sql;
            private readonly object _parameters;

            public Template(SqlBuilder builder, string sql, object parameters)
            {
                _builder = builder;
                _sql = sql;
                _parameters = parameters;
            }

            public string RawSql =>
                _sql.Replace("/**where**/", _builder._where.Count == 0 ? "" : "WHERE " + string.Join(" AND ", _builder._where.ConvertAll(w => "(" + w + ")")));

            public object Parameters
            {
                get
                {
                    var p = new DynamicParameters(_parameters);
                    p.AddDynamicParams(_builder._parameters);
                    return p;
                }
            }
        }
    }
}
