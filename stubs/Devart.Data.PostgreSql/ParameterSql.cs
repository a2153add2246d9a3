// Stand-in for the Devart dotConnect for PostgreSQL driver: hands on to Npgsql.
using System;
using System.Collections.Generic;
using System.Text;

namespace Devart.Common
{
    // Rewrites Devart's ":name" placeholders to Npgsql's "@name", outside literals, quoted names,
    // comments, dollar-quoted bodies and "::" casts; only names that are in the parameter list.
    internal static class ParameterSql
    {
        internal static string StripPrefix(string name)
        {
            if (string.IsNullOrEmpty(name)) return name ?? "";
            return name[0] == ':' || name[0] == '@' || name[0] == '?' ? name.Substring(1) : name;
        }

        static bool IdStart(char c) => char.IsLetter(c) || c == '_';
        static bool IdPart(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$';

        internal static string Rewrite(string sql, ICollection<string> names)
        {
            if (string.IsNullOrEmpty(sql) || names.Count == 0 || sql.IndexOf(':') < 0) return sql;
            var sb = new StringBuilder(sql.Length);
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    bool esc = i > 0 && (sql[i - 1] == 'E' || sql[i - 1] == 'e') && (i < 2 || !IdPart(sql[i - 2]));
                    int j = i + 1;
                    while (j < n)
                    {
                        if (esc && sql[j] == '\\') { j += 2; continue; }
                        if (sql[j] == '\'') { if (j + 1 < n && sql[j + 1] == '\'') { j += 2; continue; } break; }
                        j++;
                    }
                    j = Math.Min(j + 1, n); sb.Append(sql, i, j - i); i = j;
                }
                else if (c == '"')
                {
                    int j = sql.IndexOf('"', i + 1); j = j < 0 ? n : j + 1;
                    sb.Append(sql, i, j - i); i = j;
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    int j = sql.IndexOf('\n', i); j = j < 0 ? n : j;
                    sb.Append(sql, i, j - i); i = j;
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); j = j < 0 ? n : j + 2;
                    sb.Append(sql, i, j - i); i = j;
                }
                else if (c == '$' && (i == 0 || !IdPart(sql[i - 1])))
                {
                    int k = i + 1;
                    while (k < n && IdPart(sql[k]) && sql[k] != '$') k++;
                    if (k < n && sql[k] == '$' && (k == i + 1 || IdStart(sql[i + 1])))
                    {
                        string tag = sql.Substring(i, k - i + 1);
                        int j = sql.IndexOf(tag, k + 1, StringComparison.Ordinal); j = j < 0 ? n : j + tag.Length;
                        sb.Append(sql, i, j - i); i = j;
                    }
                    else { sb.Append(c); i++; }
                }
                else if (c == ':' && i + 1 < n && sql[i + 1] == ':')
                {
                    sb.Append("::"); i += 2;
                }
                else if (c == ':' && i + 1 < n && IdStart(sql[i + 1]))
                {
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
                    string name = sql.Substring(i + 1, j - i - 1);
                    sb.Append(Contains(names, name) ? '@' : ':').Append(name); i = j;
                }
                else { sb.Append(c); i++; }
            }
            return sb.ToString();
        }

        static bool Contains(ICollection<string> names, string name)
        {
            foreach (var s in names) if (string.Equals(s, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }
}
