/*
 * Stores and reads advance payments (zaliczka rows) in PostgreSQL through Dapper, tying each one
 * to a document line by poz_id. Public methods open their own connection from the base class,
 * while the reservation helpers reuse the caller's connection. Reading by document returns only
 * unsettled rows, and settling a sales document flags its rows 'T'. When reservation lines are
 * created, waiting payments with no line for the same article and contractor are moved onto those
 * lines.
 */
using Dapper;
using SelroTro.MotoCls;
using SelroTro.Ogolne;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Zaliczka
{
	public class ZaliczkaRepository : SVDBManager
	{
		public void Add(WplaconaZaliczka wplaconaZaliczka)
		{
			using (PgSqlConnection pgSqlConnection = GetConnectionPostG())
			{
				string query = @"insert into zaliczka (poz_id, wartosc, uzyt_id, kontr_id, art_id) values
									(:poz_id, :wartosc, :uzyt_id, :kontr_id, :art_id)";
				pgSqlConnection.Execute(query, new
				{
					poz_id = wplaconaZaliczka.PozycjaId,
					wartosc = wplaconaZaliczka.Wartosc,
					uzyt_id = wplaconaZaliczka.UzytkownikId,
					kontr_id = wplaconaZaliczka.KontrahentId,
					art_id = wplaconaZaliczka.ArtykulId,
				});
				
			}
		}

		public WplaconaZaliczka GetForPosition(int pozId)
		{
			using (PgSqlConnection pgSqlConnection = GetConnectionPostG())
			{
				// Dapper's QuerySingleOrDefault returns null when no payment has this line and
				// throws if more than one does.
				return pgSqlConnection.QuerySingleOrDefault<WplaconaZaliczka>(@"select id as ID,
																						 poz_id as PozycjaId , 
																						wartosc as Wartosc,
																						uzyt_id as UzytkownikId,
																						data_utworzenia as DataUtworzenia,
																						kontr_id as KontrahentId,
																						art_id  as ArtykulId
																						from mbiz.zaliczka where poz_id = :pozId", new
				{
					pozId = pozId
				});
			}
		}

		public void Rozlicz(int dokId)
		{
			using (PgSqlConnection pgSqlConnection = GetConnectionPostG())
			{
				// Every payment on any line of the sales document is flagged, whatever its current
				// flag.
				pgSqlConnection.Execute(@"Update mbiz.zaliczka set rozliczona = 'T' where poz_id in (select poz_id from pozycja where doksp_id = :dokId)", new { dokId = dokId });
			}
		}

		public List<WplaconaZaliczka> GetForDokument(int dokId , string rodzajDok)
		{
			string warunek = "";
			// Kinds matched by "F|G" link lines through the sales document id, others through the
			// warehouse document id; only one of these two fixed strings is ever concatenated, and
			// dokId stays a bound parameter.
			if (rodzajDok.ContainsAny("F|G"))
			{
				warunek = "(select poz_id from pozycja where doksp_id = :dokId)";
			}
			else
			{
				warunek = "(select poz_id from pozycja where dokmag_id = :dokId)";
			}

			using (PgSqlConnection pgSqlConnection = GetConnectionPostG())
			{
				// The inner join with artykul drops payments whose article row is absent.
				return pgSqlConnection.Query<WplaconaZaliczka>(@"select id as ID,
																						 poz_id as PozycjaId , 
																						wartosc as Wartosc,
																						z.uzyt_id as UzytkownikId,
																						data_utworzenia as DataUtworzenia,
																						z.kontr_id as KontrahentId,
																						z.art_id as ArtykulId,
																						a.prefiks_indeks as Artykul
																				  	from mbiz.zaliczka z , mbiz.artykul a
																						where z.art_id = a.art_id
																						  and z.rozliczona = 'N'	
																						  and poz_id in " + warunek , new { dokId = dokId}).ToList();
			}
		}

        /// <summary>
        /// Works on the caller's connection, so the caller owns its lifetime and any transaction.
        /// Lines lacking an article or contractor are skipped.
        /// </summary>
        internal void AktualizujZaliczkiOczekujacych(int[] stworzoneRez, PgSqlConnection conn)
        {
            var artykulyRez = ZwrocArtykulyRezerwacji(stworzoneRez, conn);

            foreach (var item in artykulyRez)
            {
				if (item.art_id != null && item.kontr_id != null)
				{
					var zaliczkaDepOczek = SprawdzZaliczkiOczekujace(item.art_id, item.kontr_id, conn);

					if (zaliczkaDepOczek != null && zaliczkaDepOczek.poz_id == null)
					{
						PrzepiszZaliczke(zaliczkaDepOczek.id, item.poz_id, conn);
					}
				}
			}
        }

        private void PrzepiszZaliczke(dynamic id, dynamic poz_id, PgSqlConnection conn)
        {
            string zapytanie = @"update mbiz.zaliczka z set poz_id = :poz_id where id = :id";

			conn.Execute(zapytanie, new { id = id, poz_id = poz_id });
        }

        /// <summary>
        /// The left join keeps unsettled payments whose poz_id is null or names no existing line,
        /// and only the first match is returned. With two such payments and two new lines for the
        /// same pair, the first line takes one; once its poz_id names that line, the second lookup
        /// no longer sees it and gets the other.
        /// </summary>
        private dynamic SprawdzZaliczkiOczekujace(int artId, int kontrId, PgSqlConnection conn)
        {
            string zapytanie = @"select z.id, p.poz_id from mbiz.zaliczka z 
									left outer join pozycja p on p.poz_id = z.poz_id 
								where z.art_id =  :art_id 
								and z.kontr_id =  :kontr_id 
								and rozliczona = 'N'
								and p.poz_id is null";

			return conn.QueryFirstOrDefault(zapytanie , new { art_id = artId, kontr_id = kontrId});
        }

        private List<dynamic> ZwrocArtykulyRezerwacji(int[] stworzoneRez, PgSqlConnection conn)
        {
			string zapytanie = @"select p.poz_id, p.art_id, dm.kontr_id 
									from mbiz.pozycja p , mbiz.dokument_mag dm 
									where p.dokmag_id = dm.dokmag_id 
									and p.poz_id in :pozId";

			// Dapper expands the int array into the IN list, one parameter per id.
			return conn.Query(zapytanie, new { pozId = stworzoneRez }).ToList();
        }
    }
}
