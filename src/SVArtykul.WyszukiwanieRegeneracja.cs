/*
 * Searches, reads and writes articles and their regeneration cores in PostgreSQL. Article searches
 * and kit-component lists fill a DataSet and turn each row into a string through
 * StworzWierszArtykulu. Extra article numbers travel as "rodzaj|numer" strings, and the reader and
 * the writer use the same format. A regeneration core is a separate article row of kind 'K', and
 * the source article points to it through regeneracja_id. Writes that own their connection run in
 * a transaction and return false after logging a failure, while the connection-taking overloads
 * leave commit and rollback to the caller.
 */
using System;
using System.Reflection;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using System.Text;
using Dapper;

namespace SelroTro.MotoDB
{
	/// <summary>
	/// Klasa obsługująca artykuły w bazie danych
	/// </summary>
	public partial class SVArtykul:SVDBManager
	{
		#region Artykuły

        /// <summary>
        /// Builds one SQL text from the mode, the active flag and the stock filter, then returns
        /// one formatted string per article row found in warehouse nrMag. The filter is only
        /// upper-cased before binding, so it is used as a LIKE pattern exactly as given, and any %
        /// wildcards must come from the caller.
        /// </summary>
        public string[] ZwrocArtykulySzukaj(int kontrId,string filtr, char ujemny_rabat, string pole_sort, 
            bool tylko_aktywne, 
			int waluta,
			int waluta_domyslna,
			int nrMag,
			bool zaladujCeny,			
			// tryb 0 - szukaj w indeksie, nazwie i opisie
			// tryb 1 - szukaj w numerze oryginalu
			// tryb 2 - szukaj w numerze nst
            // tryb 3 - szukaj w numerze cyvedor
			// pozostałe - szukaj we wszystkich numerach i w indeksie
			int tryb,
			Dictionary<string,decimal> przeliczniki,
			Dictionary<decimal,decimal> KursExportowy,
			Dictionary<decimal,decimal> KursDetal,
			bool zwrocStanMP,
			bool tylko_niezerowe)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				SVCeny ce = new SVCeny();
				SVKontrahent kon = new SVKontrahent();
				List<string> artyk = new List<string>();
                PgSqlCommand socQueryCmd = new PgSqlCommand();
                socQueryCmd.Connection = conn;

                string src_symbol = "";
                string src_numer_oryg = "";
                string src_numer_cyvedor = "";
                string src_numer_nst = "";
				string wyrazenie_upper = "";

                // Upper-casing the filter matches the upper() applied to every searched column, so
                // the search ignores case.
                filtr = filtr.ToUpper();

                SprawdzSQLInjection(filtr);
                SprawdzSQLInjection(pole_sort);

				// Mode 0 matches the pattern against index, name and description glued together.
				// Because of the gluing, a pattern can also match across the boundary between two
				// fields.
				if (tryb == 0)
				{
					src_symbol = filtr;
					wyrazenie_upper = " and upper(indeks || nazwa || opis) like :symbol ";
					socQueryCmd.Parameters.AddWithValue("symbol", src_symbol);
				}
				else
				{
					// In modes 1 to 3 only the chosen parameter gets the filter and the others
					// stay empty. An empty LIKE pattern matches only empty text, so the other
					// union branches add little or nothing.
					if (tryb == 1)
					{
						src_numer_oryg = filtr;						
					}
					else if (tryb == 2)
					{
						src_numer_nst = filtr;
					}
					else if (tryb == 3)
					{
						src_numer_cyvedor = filtr;
					}
					else
					{
						src_numer_oryg = filtr;
						src_numer_nst = filtr;
						src_numer_cyvedor = filtr;
						src_symbol = filtr;
					}

					// Each union branch yields art_id values. Since the result is only used inside
					// IN, duplicates from union all do not change which articles are returned. In
					// artykul_numer, rodzaj 0 is searched as an original number, 1 with the nst
					// pattern and 2 with the cyvedor pattern.
					wyrazenie_upper = @"               
						and art_id in (
								select art_id from artykul where upper(nr_oryginalu) like :oryg 
							union all                
								select art_id from artykul_numer where rodzaj = 0 and upper(numer) like :oryg
							union all
								select art_id from artykul_numer where rodzaj = 1 and upper(numer) like :nst
							union all
								select art_id from artykul_numer where rodzaj = 2 and upper(numer) like :cyvedor
							union all
								select art_id from artykul where upper(indeks) like :symbol)";
					// Every placeholder in the union is bound, even when it holds an empty
					// pattern, because the SQL text always names all four.
					socQueryCmd.Parameters.AddWithValue("oryg", src_numer_oryg);
					socQueryCmd.Parameters.AddWithValue("nst", src_numer_nst);
					socQueryCmd.Parameters.AddWithValue("cyvedor", src_numer_cyvedor);
					socQueryCmd.Parameters.AddWithValue("symbol", src_symbol);
				}

				string dodatkowy_warunek = "";
				// Available stock is total minus issued minus reserved. For example, 10 - 3 - 7 =
				// 0 drops the row, while 10 - 3 - 5 = 2 keeps it.
				if (tylko_niezerowe)
				{
					dodatkowy_warunek = " and (m.stan_calkowity - m.stan_wz - m.stan_rezerwacji) > 0 ";					
				}

				// The inner query sorts articles by the requested column and adds the summed stock
				// of alternative suppliers, which is NULL when the article has no such rows. The
				// outer query joins warehouse rows for one warehouse and numbers the rows with an
				// empty window.
				string socQueryTxt = @"select t.*,"+kolumnyMagazyn+@",
											row_number() over () rownum from (
											select " + kolumnyArtykul + @"
                            , (select SUM(assap.stock) from alternative_suppliers_stock_and_prices assap where assap.art_id = a.art_id) AS stan_dost_alternatywnych
											from artykul a
											WHERE  aktywny <> :aktywny " + wyrazenie_upper + @" order by " + pole_sort +
											@")t ,magazyn m where t.art_id = m.art_id and m.nr_magazynu = :nrMag " + dodatkowy_warunek;

								socQueryCmd.Parameters.AddWithValue("nrMag",nrMag);
		        // With only active articles requested, rows flagged 'N' are excluded. Otherwise
		        // only rows whose flag is a single space are excluded.
		        if (tylko_aktywne)
		        {
                    socQueryCmd.Parameters.AddWithValue("aktywny", "N");
		        }
				else
				{
                    socQueryCmd.Parameters.AddWithValue("aktywny", " ");
				}
                socQueryCmd.CommandText = socQueryTxt;
                DataSet ds = new DataSet();
                new PgSqlDataAdapter(socQueryCmd).Fill(ds);
				// The consignment check is done once per call and shared by every row, as are the
				// price and contractor helpers created above.
				bool czyKomis = SprawdzCzyKomis(nrMag, conn);

				foreach (DataRow dRow in ds.Tables[0].Rows)
				{
					artyk.Add(StworzWierszArtykulu(kontrId, ujemny_rabat, KursExportowy, KursDetal, przeliczniki, waluta, waluta_domyslna, zaladujCeny, nrMag, ce, kon, zwrocStanMP, czyKomis, dRow, conn));
				}
				
				return artyk.ToArray();
			}			
		}

		/// <summary>
		/// Returns each extra number of the article as "rodzaj|numer", ordered by kind. This is the
		/// same format ZapiszDodatkoweNumeryArtykulu parses, so the output can be edited and
		/// written back. An article without numbers gives an empty array.
		/// </summary>
		public string[] WczytajNumeryArtykulu(int art_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				List<string> tre = new List<string>();
				PgSqlCommand socQueryCmd = new PgSqlCommand("select * from artykul_numer where art_id = :aid order by rodzaj",conn);
				socQueryCmd.Parameters.AddWithValue("aid",art_id);
				PgSqlDataReader reader = socQueryCmd.ExecuteReader();

				while (reader.Read())
				{
					tre.Add(
						reader.GetValue(reader.GetOrdinal("rodzaj")).ToString()+"|"+
						reader.GetValue(reader.GetOrdinal("numer")).ToString()
						);
				}
				
				reader.Close();
				
				return tre.ToArray();
			}
		}

		/// <summary>
		/// Replaces the whole set of extra numbers: it deletes every number of the article first,
		/// then inserts the given ones inside one transaction. An empty array therefore removes all
		/// numbers.
		/// </summary>
		public bool ZapiszDodatkoweNumeryArtykulu(int art_id,string[] numery)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				string sql = "";
				string insertsql = "";

				sql = "delete from artykul_numer where art_id = :aid";
				insertsql = @"insert into artykul_numer (art_id,numer,rodzaj)
										   values (:aid,:numer,:rodz)";

				PgSqlTransaction transaction = conn.BeginTransaction();
				
				try
				{
					PgSqlCommand socQueryCmd = new PgSqlCommand();
					socQueryCmd.Connection = conn;
					// The aid parameter is shared by the delete and the insert, so it is bound
					// once before both statements run.
					socQueryCmd.Parameters.AddWithValue("aid",art_id);
					
					
					socQueryCmd.CommandText = sql;
					socQueryCmd.ExecuteNonQuery();

					socQueryCmd.CommandText = insertsql;

					socQueryCmd.Parameters.Add("numer",PgSqlType.VarChar);
					socQueryCmd.Parameters.Add("rodz",PgSqlType.Int32);
					
					string[] num;

					// Each entry must be "kind|number" with an integer kind. Only the part after
					// the first '|' is stored, so "1|AB|C" saves "AB". A missing '|' or a
					// non-integer kind throws, which rolls back the delete as well and returns
					// false.
					foreach (string numer in numery)
					{
						num = numer.Split('|');

						socQueryCmd.Parameters["rodz"].Value = int.Parse(num[0]);
						socQueryCmd.Parameters["numer"].Value = num[1];
						socQueryCmd.ExecuteNonQuery();						
					}
				
					transaction.Commit();
					return true;
				}
				catch (Exception ex)
				{
					transaction.Rollback();  // jeżeli jest potrzeba cofania zmian
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszEdytujNumerArtykulu", "Art_id = "+art_id.ToString(), ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Lists the components of kit zestaw_id with their warehouse data, each entry written as
		/// "quantity$row". For example, a quantity of 2 gives "2$" followed by the article string.
		/// Rows are built with contractor 0, discount flag 'N' and prices always loaded.
		/// </summary>
		public string[] ZwrocListeSkladowychZestawu(int zestaw_id,
			int waluta,
			int waluta_domyslna,
			int nrMag,
			Dictionary<string,decimal> przeliczniki,
			Dictionary<decimal,decimal> KursExportowy,
			Dictionary<decimal,decimal> KursDetal,
			bool zwrocStanMP
		)
		{			
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				SVCeny ce = new SVCeny();
				SVKontrahent kon = new SVKontrahent();
				bool czyKomis = SprawdzCzyKomis(nrMag, conn);
				List<string> artyk = new List<string>();
				PgSqlCommand socQueryCmd = new PgSqlCommand();
				socQueryCmd.Connection = conn;
				
				// The inner joins keep only components that have a warehouse row in nrMag, so a
				// component missing from that warehouse is left out of the list.
				String socQueryTxt = @"select z.ilosc, " + kolumnyArtykul + @","+kolumnyMagazyn+@"
                                    , (select SUM(assap.stock) from alternative_suppliers_stock_and_prices assap where assap.art_id = a.art_id) AS stan_dost_alternatywnych
									from artykul a,magazyn m,artykul_zestaw z where 
									a.art_id = m.art_id and a.art_id = z.art_id and
									m.nr_magazynu = :nrMag                                
									and Z.ZEST_ID = :zest_id";

				socQueryCmd.CommandText = socQueryTxt;
				socQueryCmd.Parameters.AddWithValue("nrMag", nrMag);
				socQueryCmd.Parameters.AddWithValue("zest_id", zestaw_id);
				DataSet ds = new DataSet();
				new PgSqlDataAdapter(socQueryCmd).Fill(ds);

				foreach (DataRow dRow in ds.Tables[0].Rows)
				{
					// The quantity is formatted with decimal.ToString, which uses the current
					// culture, and is separated from the article string by '$'.
					artyk.Add(dRow["ilosc"].ToDecimal().ToString()+"$"+StworzWierszArtykulu(0,'N',
						KursExportowy,KursDetal,przeliczniki,
						waluta,waluta_domyslna,
						true,nrMag,ce,kon,false,czyKomis,dRow,conn));
				}
				
				return artyk.ToArray();
			}
		}
		#endregion

		#region Regeneracja

        /// <summary>
        /// Runs the core-creating overload in its own transaction. It returns true after commit, or
        /// logs the error with the source id, rolls back and returns false.
        /// </summary>
        public bool ZapiszArtykulRegeneracja(int artzr_id, decimal cenaZbytu, int nrWalZbytu, int nr_jm, int nrStawkiVat, int uzyt_id, int manager_id, string opis, string aktywny)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction transaction = conn.BeginTransaction();
				
				try
				{
                    ZapiszArtykulRegeneracja(artzr_id, cenaZbytu, nrWalZbytu,nr_jm, nrStawkiVat, uzyt_id, manager_id, opis, aktywny, conn);
					transaction.Commit();
					return true;
				}
				catch (Exception ex)
				{
					transaction.Rollback();  // jeżeli jest potrzeba cofania zmian
					SVLog log = new SVLog();
					log.ZapiszBlad(System.Reflection.MethodInfo.GetCurrentMethod().Name, "Art_id = "+artzr_id.ToString(), ex);
					return false;
				}
			}
		}


        /// <summary>
        /// Creates the regeneration core for article artzr_id and links the source to it, on the
        /// caller's connection and without committing. Steps run in a fixed order: read the
        /// source's prefix and index, insert the core, call ZapiszArtykulWMagazynie for the new id,
        /// then set the source's regeneracja_id.
        /// </summary>
        internal void ZapiszArtykulRegeneracja(int artzr_id, decimal cenaZbytu, int nrWalZbytu, int nr_jm, int nrStavkiVat, int uzyt_id, int manager_id, string opis, string aktywny, PgSqlConnection conn)
		{
			PgSqlCommand cmd = new PgSqlCommand("select prefiks,indeks from artykul where art_id = :artid",conn);
			cmd.Parameters.AddWithValue("artid",artzr_id);

			string pref = "";
			string ind = "";
			
			PgSqlDataReader reader = cmd.ExecuteReader();
			// If the source article does not exist, prefix and index stay empty and the core is
			// still inserted with the bare "_REG" index.
			if (reader.Read())
			{
				pref = reader.GetValue(reader.GetOrdinal("prefiks")).ToString();
				ind = reader.GetValue(reader.GetOrdinal("indeks")).ToString();
			}
			
			reader.Close();

			// The core is a kind 'K' article. It gets the fixed original-number text, a zero base
			// price in currency 1, discount group 1, pallet quantity 0 and today as both creation
			// and modification date. Its prefixed index is reused as the cyvedor number.
			// "returning art_id" lets ExecuteScalar hand back the new key.
			cmd = new PgSqlCommand(@"Insert into ARTYKUL (
										AKTYWNY,
										RODZAJ,
										PREFIKS,
										INDEKS,
										PREFIKS_INDEKS,
										NR_ORYGINALU,
										NR_CYVEDOR,
										NAZWA,
										CENA_BAZOWA,
										NR_WALUTY_BAZOWEJ,
										NR_STAWKI_VAT,
										NR_GRUPY_RABATOWEJ,
										DATA_ZALOZENIA,
										ILOSC_SPRZEDAZNA,
										CENA_WLASNA_CC,
										PODSTAWOWA_CENA_ZBYTU,
										NR_WALUTY_ZBYTU,
										UZYT_ID,
										manager_uzyt_id,
										ILOSC_Z_PALETY,
										OFEROWANY,
										DATA_MODYFIKACJI,
										opis,
										NR_JEDNOSTKI_MIARY) 
										values (
										:aktywny,
										'K',
										:prefiks,
										:indeks,
										:prefind,
										'WKLAD REGENERAC.',
										:prefind,
										:nazwa,
										0,
										1,
										:stVat,
										1,
										current_date,
										1,
										'N',
										:cenaZb,
										:walutaZb,
										:uzyt_id,
										:men_id,
										0,
										'T',
										current_date,
										:opis,
										:jm)

										returning art_id ",conn);
			cmd.Parameters.AddWithValue("prefiks",pref);
			cmd.Parameters.AddWithValue("aktywny",aktywny);
			// Worked example: prefix "AB" and index "123" give index "123_REG" and prefixed index
			// "AB123_REG".
			cmd.Parameters.AddWithValue("indeks",ind+"_REG");
			cmd.Parameters.AddWithValue("prefind",pref+ind+"_REG");
			cmd.Parameters.AddWithValue("nazwa","WKŁAD REGENERACYJNY");
			cmd.Parameters.AddWithValue("stVat",nrStavkiVat);
			cmd.Parameters.AddWithValue("cenaZb",cenaZbytu);
			cmd.Parameters.AddWithValue("walutaZb",nrWalZbytu);
			cmd.Parameters.AddWithValue("uzyt_id",uzyt_id);
			// A manager id of 0 stands for no manager and is stored as NULL, both here and in the
			// edit method.
			if (manager_id == 0)
			{
				cmd.Parameters.AddWithValue("men_id",null);
			}
			else
			{
				cmd.Parameters.AddWithValue("men_id",manager_id);
			}
			cmd.Parameters.AddWithValue("opis",opis);
            cmd.Parameters.AddWithValue("jm", nr_jm);
			
			int newartid = cmd.ExecuteScalar().ToInt();

            ZapiszArtykulWMagazynie(newartid, conn);

			// This link can only be written after the insert has returned the core's id, and it is
			// what EdytujArtykulRegeneracja follows to find the source again.
			cmd = new PgSqlCommand("update artykul set regeneracja_id = :regid where art_id = :artid",conn);
			cmd.Parameters.AddWithValue("regid",newartid);
			cmd.Parameters.AddWithValue("artid",artzr_id);
			cmd.ExecuteNonQuery();
		}

        /// <summary>
        /// Updates the core article regeneracja_id and logs every changed column to history, all in
        /// one transaction. The prefix and index are not taken from the arguments. They are rebuilt
        /// from the source article that links to this core, so the core follows renames of its
        /// source.
        /// </summary>
        public bool EdytujArtykulRegeneracja(int regeneracja_id, decimal cenaZbytu, int nrWalZbytu, int nrJM, int nrStawkiVat, int uzyt_id, int manager_id, string opis, string aktywny, string tylko_fa)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction transaction = conn.BeginTransaction();
				
				try
				{
					string szukaj = "select * from artykul where art_id = :artid";
					string prefikssym = "", indeks = "";
						decimal cenaZbyt = 0;
						string swaluta = "";
						int waluta = 0, stawkavat = 0, jm = 0, manager = 0;
						string tylkofa = "";
						string aktywnyInDB = "";

					PgSqlCommand cmd = new PgSqlCommand(szukaj,conn);
					cmd.Parameters.AddWithValue("artid",regeneracja_id);
					PgSqlDataReader reader = cmd.ExecuteReader();

					// The current values are read before the update only so they can be compared
					// for history. If the row is missing, they keep their defaults of 0 and empty
					// text.
					if (reader.Read())
					{
                        cenaZbyt = decimal.Parse(reader.GetValue(reader.GetOrdinal("podstawowa_cena_zbytu")).ToString());
                        waluta = int.Parse(reader.GetValue(reader.GetOrdinal("nr_waluty_zbytu")).ToString());
                        stawkavat = int.Parse(reader.GetValue(reader.GetOrdinal("nr_stawki_vat")).ToString());
                        jm = int.Parse(reader.GetValue(reader.GetOrdinal("nr_jednostki_miary")).ToString());
                        // A NULL manager is read as 0, the same encoding used for the manager_id
                        // argument, so "no manager" on both sides does not count as a change.
                        manager = reader.IsDBNull(reader.GetOrdinal("manager_uzyt_id")) ? 0 : int.Parse(reader.GetValue(reader.GetOrdinal("manager_uzyt_id")).ToString());
                        prefikssym = reader.GetValue(reader.GetOrdinal("prefiks")).ToString();
                        indeks = reader.GetValue(reader.GetOrdinal("indeks")).ToString();
						aktywnyInDB = reader.GetString(reader.GetOrdinal("aktywny"));
						tylkofa = reader["tylko_faktura"].ToString();
					}
					reader.Close();

					string pref = "";
					string ind = "";

					// Looks up the source article through its regeneracja_id link. Its prefix and
					// index produce the core's "_REG" index the same way as at creation.
					cmd = new PgSqlCommand("select prefiks, indeks from artykul where regeneracja_id = :artid",conn);
					cmd.Parameters.AddWithValue("artid",regeneracja_id);
					reader = cmd.ExecuteReader();
					reader.Read();

					pref = reader.GetValue(reader.GetOrdinal("prefiks")).ToString();
					ind = reader.GetValue(reader.GetOrdinal("indeks")).ToString();
					reader.Close();

					cmd = new PgSqlCommand(@"update artykul set podstawowa_cena_zbytu = :cenaZb,
																  nr_waluty_zbytu = :nrWalZb,
																  nr_stawki_vat = :nrVat,
																  nr_jednostki_miary = :jm,
																  manager_uzyt_id = :men_id,
																  opis = :opis,
																  prefiks = :pref,
																  indeks = :ind, 
																  prefiks_indeks = :prefind,
                                                                  aktywny = :aktywny,
																	tylko_faktura=:tfa
																where art_id = :artid",conn);
					cmd.Parameters.AddWithValue("cenaZb",cenaZbytu);
					cmd.Parameters.AddWithValue("nrWalZb",nrWalZbytu);
					cmd.Parameters.AddWithValue("nrVat",nrStawkiVat);
					cmd.Parameters.AddWithValue("artid",regeneracja_id);
					cmd.Parameters.AddWithValue("opis",opis);
					cmd.Parameters.AddWithValue("pref",pref);
					cmd.Parameters.AddWithValue("ind",ind+"_REG");
					cmd.Parameters.AddWithValue("prefind",pref+ind+"_REG");
                    cmd.Parameters.AddWithValue("aktywny", aktywny);
					cmd.Parameters.AddWithValue("tfa",tylko_fa);
					// The manager is bound as NULL for 0, matching how the old value was read
					// above.
					if (manager_id == 0)
					{
						cmd.Parameters.AddWithValue("men_id",null);
					}
					else
					{
						cmd.Parameters.AddWithValue("men_id",manager_id);
					}
					cmd.Parameters.AddWithValue("jm",nrJM);
					cmd.ExecuteNonQuery();

					SVHistoria hist = new SVHistoria(); //zapis do histori
					// Each history entry is "column=new|old". For example, a price going from 10
					// to 12 is logged as "podstawowa_cena_zbytu=12|10". Decimals compare by value,
					// so 10.0 and 10.00 are not a change.
					List<string> lista = new List<string>();

					if (cenaZbyt != cenaZbytu)
						lista.Add( "podstawowa_cena_zbytu="+cenaZbytu.ToString()+"|"+cenaZbyt.ToString());
					if (waluta != nrWalZbytu)
						lista.Add( "nr_waluty_zbytu="+nrWalZbytu.ToString()+"|"+waluta.ToString());
					if (stawkavat != nrStawkiVat)
						lista.Add( "nr_stawki_vat="+nrStawkiVat.ToString()+"|"+stawkavat.ToString());
					if (manager != manager_id)
						lista.Add( "manager_uzyt_id="+manager_id.ToString()+"|"+manager.ToString());
					if (jm != nrJM)
						lista.Add( "nr_jednostki_miary="+nrJM.ToString()+"|"+jm.ToString());
					if (prefikssym != pref)
						lista.Add( "prefiks="+pref+"|"+prefikssym);
					if (indeks != ind)
						lista.Add( "indeks="+ind+"|"+indeks);
                    if (aktywny != aktywnyInDB) 
						lista.Add(String.Format("aktywny={0}|{1}", aktywny, aktywnyInDB));
					if( tylko_fa != tylkofa )
						lista.Add("tylko_faktura="+tylko_fa+"|"+tylkofa);
        
					// History is written only when something changed, and on the same connection,
					// so it commits or rolls back together with the update.
					if (lista.Count != 0)
						hist.ZapiszWHistorii(uzyt_id, "ARTYKUL", regeneracja_id, lista, conn);

					transaction.Commit();
					return true;
				}
				catch (Exception ex)
				{
					transaction.Rollback();  // jeżeli jest potrzeba cofania zmian
					SVLog log = new SVLog();
					log.ZapiszBlad(System.Reflection.MethodInfo.GetCurrentMethod().Name, "Regeneracja_id = "+regeneracja_id.ToString(), ex);
					return false;
				}
			}
		}

        /// <summary>
        /// Copies an active flag to the regeneration core of the article with this prefix and
        /// index, using the caller's connection. It opens no transaction and never rolls back, so
        /// atomicity is up to the caller.
        /// </summary>
        public bool EdytujArtykulRegeneracjaAktywnosc(PgSqlConnection polaczenie, string prefiks, string indeks, int uzytId, string aktywny)
        {
            int regeneracjaId = 0;

            try
            {
                using (PgSqlCommand cmd = new PgSqlCommand("SELECT regeneracja_id from artykul where prefiks = :prefiks and indeks = :indeks",polaczenie))
                {
                    cmd.Parameters.AddWithValue("prefiks", prefiks);
                    cmd.Parameters.AddWithValue("indeks", indeks);

                    using (PgSqlDataReader reader = cmd.ExecuteReader())
                    {
                        // An unknown article, or one without a core, is not an error: the method
                        // returns true and changes nothing. When several articles share the prefix
                        // and index, only the first row read is used.
                        if (!reader.Read() || reader.IsDBNull(0))
                        {
                            return true;
                        }

                        regeneracjaId = reader.GetInt(0);
                    }
                }

                // The old flag is read before the update so a history entry can be written only on
                // a real change.
                string aktywnyInDB = "";
                using (PgSqlCommand cmd = new PgSqlCommand("select aktywny from artykul where art_id = :regeneracjaId", polaczenie))
                {
                    cmd.Parameters.AddWithValue("regeneracjaId", regeneracjaId);

                    using (PgSqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            aktywnyInDB = reader.GetString(reader.GetOrdinal("aktywny"));
                        }
                    }
                }

                using (PgSqlCommand cmd = new PgSqlCommand(@"update artykul set aktywny = :aktywny
                                                                where art_id = :regeneracjaId", polaczenie))
                {
                    cmd.Parameters.AddWithValue("aktywny", aktywny);
                    cmd.Parameters.AddWithValue("regeneracjaId", regeneracjaId);
                    cmd.ExecuteNonQuery();
                }


                SVHistoria hist = new SVHistoria(); //zapis do histori
                List<string> lista = new List<string>();

                if (aktywny != aktywnyInDB)
                    lista.Add(String.Format("aktywny={0}|{1}", aktywny, aktywnyInDB));
                if (lista.Count != 0)
                    hist.ZapiszWHistorii(uzytId, "ARTYKUL", regeneracjaId, lista, polaczenie);

                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                // If the failure happens before the core is found, the logged id is still 0.
                log.ZapiszBlad(System.Reflection.MethodInfo.GetCurrentMethod().Name, "Regeneracja_id = " + regeneracjaId.ToString(), ex);
                return false;
            }
        }

		/// Specjalna funkcja - jak przypiąć artyukły do regeneracji na podstawie artid i regid z tablicy. 
		/// Format: artid|regid   ( dwa id rozdzielone znakiem '|' )
		public bool ZapiszMapowanieRegeneracji(string[] lista_artid_regid)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand pgedCmd = new PgSqlCommand("update artykul set regeneracja_id=:rid where art_id=:aid",conn);
				pgedCmd.Parameters.Add("rid",PgSqlType.Int32);
				pgedCmd.Parameters.Add("aid",PgSqlType.Int32);

				PgSqlTransaction transaction = conn.BeginTransaction();
				
				try
				{
					
					// A pair without '|' or with non-integer ids throws, and everything done so
					// far in this call is rolled back.
					foreach (string s in lista_artid_regid)
					{
						string[] liczby = s.Split('|');
						pgedCmd.Parameters["aid"].Value = int.Parse(liczby[0]); // parametry są dodane w odwrotnej kolejności niż poniżej - mam nadzieję, że to nie namiesza...
						pgedCmd.Parameters["rid"].Value = int.Parse(liczby[1]);
						pgedCmd.ExecuteNonQuery();
					}

					// a teraz przypnij do regeneracji wszystko co uda się dopasować po prefiks_indeksie
					pgedCmd = new PgSqlCommand(@"select art_id, prefiks_indeks from artykul reg where rodzaj='K'
						and not exists (select * from artykul art where art.regeneracja_id=reg.art_id)",conn);
					DataSet ds = new DataSet();
					new PgSqlDataAdapter(pgedCmd).Fill(ds);

					pgedCmd = new PgSqlCommand("update artykul set regeneracja_id=:regid where prefiks_indeks=:prefind",conn);
					pgedCmd.Parameters.Add("regid",PgSqlType.Int32);
					pgedCmd.Parameters.Add("prefind",PgSqlType.VarChar);
					
					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						pgedCmd.Parameters["regid"].Value = dr["art_id"];
						// Replace removes every "_REG" occurrence. For example, a core "AB123_REG"
						// links all articles whose prefixed index is "AB123".
						pgedCmd.Parameters["prefind"].Value = dr["prefiks_indeks"].ToString().Replace("_REG","");
						pgedCmd.ExecuteNonQuery();
					}
				
					transaction.Commit();
					return true;
				}
				catch (Exception ex)
				{
					transaction.Rollback();  // jeżeli jest potrzeba cofania zmian
					SVLog log = new SVLog();
					log.ZapiszBlad(System.Reflection.MethodInfo.GetCurrentMethod().Name, "", ex);
					return false;
				}
			}
		}
		#endregion
	}
}
