/*
 * Keeps the set of deliveries chosen for bulk scanning in table zbiorcze_skanowanie_dostaw. One
 * method adds and removes delivery ids, another returns the ids still flagged 'N' for the
 * terminal, and a third sets one id to 'T'. Each method opens its own connection through the base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using SelroTro.Ogolne;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
	public partial class SVDostawa : SVDBManager
	{
		public void ZapiszDostawyDoSkanowania(int[] addItems, int[] removeItems)
		{
			using (var conn = GetConnectionPostG())
			{
				// Inserts run before deletes, so an id in both arrays ends up removed; on conflict
				// do nothing skips an insert that would violate a constraint instead of failing.
				using (var cmm = new PgSqlCommand($@"insert into  zbiorcze_skanowanie_dostaw (dostid) values (:dostid) on conflict do nothing", conn))
				{
					cmm.Parameters.Add($@"dostid", PgSqlType.Int);
					foreach (var i in addItems)
					{
						cmm.Parameters[$@"dostid"].Value = i;
						cmm.ExecuteNonQuery();
					}
				}

				using (var cmm = new PgSqlCommand($@"delete from zbiorcze_skanowanie_dostaw where dostid = :dostid", conn))
				{
					cmm.Parameters.Add($@"dostid", PgSqlType.Int);
					foreach (var i in removeItems)
					{
						cmm.Parameters[$@"dostid"].Value = i;
						cmm.ExecuteNonQuery();
					}
				}
			}
		}

		public int[] ZwrocAktualneDostawyDoSkanowaniaTerminal()
		{
			var list = new List<int>();
			using (var conn = GetConnectionPostG())
			{
				using (var cmm = new PgSqlCommand("select dostid from zbiorcze_skanowanie_dostaw where czyzeskanowana = 'N'", conn))
				using (var rdr = cmm.ExecuteReader())
				{
					while (rdr.Read())
						list.Add(rdr.GetInt(0));
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Setting czyzeskanowana to 'T' drops the delivery from the list returned by
		/// ZwrocAktualneDostawyDoSkanowaniaTerminal.
		/// </summary>
		public void UstawStatusSkanowanieZbiorczeDostaw(int dokstId)
		{
			using (var conn = GetConnectionPostG())
			{
				using (var cmm = new PgSqlCommand("update mbiz.zbiorcze_skanowanie_dostaw  set  czyzeskanowana = 'T' where dostid = :dostid", conn))
				{
					cmm.Parameters.Add("dostid", dokstId);
					cmm.ExecuteNonQuery();
				}
			}
		}
	}
}
