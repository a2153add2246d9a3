/*
 * Extension methods on IConnectionHandler that run Dapper commands and queries, each on a
 * connection opened for that call and disposed before it returns. The command and list-query
 * methods catch any exception, log it through SVLog, and then return false or an empty list. The
 * single-result methods log the same way but rethrow, wrapped in a new exception, so callers of
 * those must handle failure themselves. GenerateDynamicParameters builds the DynamicParameters
 * these methods take from a name-to-value dictionary.
 */
using Dapper;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace SelroTro.MotoDB.GrupyRabatowe
{
	internal static class QueryAndCommandHelper
	{
		/// <summary>
		/// Returns true only when Execute completes without throwing; the affected row count is not
		/// checked, so an UPDATE or DELETE matching zero rows still returns true.
		/// </summary>
		public static bool SafeCommandOperation(this IConnectionHandler conn, string command, DynamicParameters dp, string methodDescription = null)
		{
			bool result = false;
			try
			{
				using (var con = conn.Open())
				{
					con.Execute(command, dp, null, null, null);
				}
				result = true;
			}
			catch (Exception e)
			{
				// Frame 1 is the method that called this helper, so the log names the caller
				// rather than SafeCommandOperation itself.
				var methodName = new StackTrace().GetFrame(1).GetMethod().Name;
				new SVLog().ZapiszBlad(methodName, methodDescription ?? string.Empty, e);
			}
			return result;
		}
		public static bool SafeCommandOperation(this IConnectionHandler conn, string command, string methodDescription = null)
		{
			bool result = false;
			try
			{
				using (var con = conn.Open())
				{
					con.Execute(command, null, null, null, null);
				}
				result = true;
			}
			catch (Exception e)
			{
				var methodName = new StackTrace().GetFrame(1).GetMethod().Name;
				new SVLog().ZapiszBlad(methodName, methodDescription ?? string.Empty, e);
			}
			return result;
		}
		public static IEnumerable<dynamic> QueryResultWithTryCatch(this IConnectionHandler conn, string query, object parametrized, string methodDescription = null)
		{
			// Starting from an empty list means a failed query returns an empty sequence, which
			// looks the same as a query that found no rows.
			IEnumerable<dynamic> result = new List<dynamic>();
			try
			{
				using (var con = conn.Open())
				{
					// ToList materialises every row while the connection is still open, before the
					// using block disposes it.
					result = con.Query(query, parametrized).ToList();
				}
			}
			catch (Exception e)
			{
				var methodName = new StackTrace().GetFrame(1).GetMethod().Name;
				new SVLog().ZapiszBlad(methodName, methodDescription ?? string.Empty, e);
			}
			return result;
		}
		public static IEnumerable<dynamic> QueryResultWithTryCatch(this IConnectionHandler conn, string query, string methodDescription = null)
		{
			IEnumerable<dynamic> result = new List<dynamic>();
			try
			{
				using (var con = conn.Open())
				{
					result = con.Query(query).ToList();
				}
			}
			catch (Exception e)
			{
				var methodName = new StackTrace().GetFrame(1).GetMethod().Name;
				new SVLog().ZapiszBlad(methodName, methodDescription ?? string.Empty, e);
			}
			return result;
		}
		public static T SingleQueryResult<T>(this IConnectionHandler conn, string query, object parametrized, string methodDescription = null)
		{
			try
			{
				using (var con = conn.Open())
				{
					// QueryFirstOrDefault gives default(T) when there are no rows: 0 for int,
					// false for bool, null for string.
					return con.QueryFirstOrDefault<T>(query, parametrized);
				}
			}
			catch (Exception e)
			{
				var methodName = new StackTrace().GetFrame(1).GetMethod().Name;
				new SVLog().ZapiszBlad(methodName, methodDescription ?? string.Empty, e);
				// Unlike the other helpers, this rethrows after logging, so a database error
				// reaches the caller instead of becoming a default value.
				throw new Exception("Wystąpił błąd podczas pobierania danych", e);
			}
		}
		public static T SingleQueryResult<T>(this IConnectionHandler conn, string query, string methodDescription = null)
		{
			try
			{
				using (var con = conn.Open())
				{
					return con.QueryFirstOrDefault<T>(query);
				}
			}
			catch (Exception e)
			{
				var methodName = new StackTrace().GetFrame(1).GetMethod().Name;
				new SVLog().ZapiszBlad(methodName, methodDescription ?? string.Empty, e);
				throw new Exception("Wystąpił błąd podczas pobierania danych", e);
			}
		}

		/// <summary>
		/// The cast to object makes Add bind statically to its object overload instead of being
		/// dispatched at runtime on the dynamic value.
		/// </summary>
		public static DynamicParameters GenerateDynamicParameters(this IConnectionHandler conn, Dictionary<string, dynamic> parameters)
		{
			var dp = new DynamicParameters();
			foreach (var param in parameters)
			{
				dp.Add(param.Key, (object)param.Value);
			}
			return dp;
		}
	}
}
