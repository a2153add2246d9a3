/*
 * A partial class over a PostgreSQL database, reached through Devart's PgSql classes, that exports
 * table data and column lists, reads payment data for invoices, and imports discount groups and
 * contractors given as pipe-separated text rows. ImportKontrahentow reads existing upper-cased
 * short names through DajIstniejaceSROTY, inserts each unknown contractor in its own transaction
 * and passes rows whose short name already exists to AktualizacjaKontrahentow when overwriting is
 * allowed. The update pass runs in one transaction with a savepoint per row and records changed
 * values for history. Column and table names spliced into SQL text go through SprawdzNazweSQL
 * first, while row texts and the export condition go to SprawdzSQLInjection. The import and update
 * methods return message strings rather than throwing for a failed row.
 */
using SelroTro.Definicje;
using SelroTro.Ogolne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;

using Devart.Data.PostgreSql;
#pragma warning disable 1591

namespace SelroTro.MotoDB
{
    /// <exclude />
    public partial class SVImportEksport : SVDBManager
    {

        #region SELECT

        /// <summary>
        /// Maps each article prefix to its price-buffer setting, one row per prefix in S_PREFIKS.
        /// </summary>
        const string DefZwrocSlownikPrefiksBuforCen = "SELECT prefiks, bufor_cen FROM S_PREFIKS";

        /// <summary>
        /// Reads the total stock of one article in one warehouse, the article being found by prefix
        /// plus index.
        /// </summary>
        const string DefZwrocStanArtykulu = "SELECT m.stan_calkowity FROM magazyn m, artykul a WHERE m.art_id = a.art_id AND a.prefiks = :prefiks AND a.indeks = :indeks AND nr_magazynu = :nrMagazynu";

        /// <summary>
        /// MERGE template keyed by prefiks_indeks: {3}{0} are the insert column lists and {4}{1}
        /// their values, {5}{2} the update assignments, so each list pair must line up in count and
        /// order with the other.
        /// </summary>
        const string DefAktualizacjaCenWBuforze = @"MERGE INTO Artykul_bufor_cen p
				USING (SELECT art_Id FROM artykul WHERE prefiks_indeks =:prefiks_indeks  ) S
				ON (p.art_id = S.art_id)
				WHEN NOT MATCHED THEN
					INSERT (p.art_id,{3} {0})
					VALUES(s.art_Id, {4} {1})
				WHEN MATCHED THEN
					UPDATE SET 
						{5} {2}";        
        #endregion

        #region DOKUMENTY

        /// <summary>
        /// Prefers the F_ address columns and falls back to the plain ones, with the country
        /// defaulting to 'POLSKA'; the plain address is also returned under K_ aliases so both can
        /// be read from one row.
        /// </summary>
        const string DefZwrocDaneTeleadresowe =
            @"select  
				skrot, coalesce(F_nazwa, nazwa) nazwa ,
				NIP, coalesce(F_PANSTWO,'POLSKA') PANSTWO, 
				WOJEWODZTWO, 
				coalesce(F_KOD, KOD) KOD, 
				coalesce(F_MIEJSCOWOSC, MIEJSCOWOSC) MIEJSCOWOSC , 
				UWAGI, 
				coalesce(F_ULICA_NR,ULICA_NR) ULICA_NR,
				NIPX,
				REGON,
				TELEFON,
				FAX,
				WWW,
				EMAIL_1,
				PANSTWO K_PANSTWO,
				MIEJSCOWOSC K_MIASTO,
				ULICA_NR K_ULICA_NR,
				KOD K_KOD,
				POWIAT
            from 
              kontrahent
            where kontr_id = :kontrId";

        /// <summary>
        /// Returns kontr_id with skrot for the value bound to :skrot.
        /// </summary>
        const string DefZwrocDaneKontrahenta = "SELECT kontr_id, skrot FROM kontrahent where skrot in (:skrot)";

        #endregion


        /// <summary>
        /// Typ "N" matches the number on a sales document and also on a combined correction, joined
        /// by UNION, the correction part reporting ZBIORCZA_ID as DOKSP_ID and a fixed kurs of 1;
        /// any other typ matches the supplier's invoice number and takes contractor data from
        /// kontrahent instead of the receivable. Both queries share the :numer parameter and the
        /// first result table is returned.
        /// </summary>
        public DataTable ZwrocDaneDoZaplatyNew(string numerFaktury, string typ)
        {
            var ds = new DataSet();
            using (var cn = GetConnectionPostG())
            {
                string sql;

                if (typ == "N")
                {
                    sql =
                    @"SELECT
                      W.WIERZ_ID,
                      w.DOKSP_ID,
                      w.DATA_WYSTAWIENIA,
                      w.TERMIN_PLATNOSCI,
                      w.NUMER,
                      d.netto,
                      d.VAT,
                      w.KONTR_ID,
                      w.KONTR_SKROT,
                      w.KONTR_NIP,
                      w.KONTR_FIKS,
											D.nr_waluty,
											d.kurs,
											w.wartoscpln wartoscPLN 

                    FROM
                        DOKUMENT_SP D,
                        WIERZYTELNOSC W
                    WHERE
                        D.NUMER = :numer AND
                        D.DOKSP_ID = W.DOKSP_ID AND 
												W.TYP in ('W','P', 'F')
    
									union

                  SELECT
                          W.WIERZ_ID,
                          D.ZBIORCZA_ID DOKSP_ID,
                          w.DATA_WYSTAWIENIA,
                          w.TERMIN_PLATNOSCI,
                          w.NUMER,
                          d.netto,
                          D.VAT,
                          w.KONTR_ID,
                          w.kONTR_SKROT,
                          w.KONTR_NIP,
                          w.KONTR_FIKS,
                          D.nr_waluty,
                          1 kurs,
													w.wartoscpln wartoscPLN 
                      FROM
                          korekta_zbiorcza D,
                          WIERZYTELNOSC W
                      WHERE
                          D.NUMER = :numer AND
                          D.zbiorcza_id = W.zbiorcza_id AND 
                          W.TYP = 'W'";
                }
                else
                {
                    sql =
                    @"SELECT
                    W.WIERZ_ID,
                    w.DOKSP_ID,
                    w.DATA_WYSTAWIENIA,
                    w.TERMIN_PLATNOSCI,
                    D.NR_FAKT_DOSTAWCY AS NUMER,
                    w.wartosc,
										d.netto,
                    D.VAT,
                    k.KONTR_ID,															  
                    k.skrot as KONTR_SKROT,
                    k.nip as KONTR_NIP,
                    k.fiks as KONTR_FIKS,
										D.nr_waluty,
										d.kurs,
										w.wartoscpln
                  FROM
                      DOKUMENT_SP D,
                      WIERZYTELNOSC W,
											kontrahent k
                  WHERE
                      D.NR_FAKT_DOSTAWCY = :numer AND
                      D.DOKSP_ID = W.DOKSP_ID and
											w.kontr_id=k.kontr_id";
                }

                var cm1 = new PgSqlCommand(sql, cn);
                cm1.Parameters.AddWithValue("numer", numerFaktury);
                new PgSqlDataAdapter(cm1).Fill(ds);
                return ds.Tables[0];
            }
        }

        public DataTable ZwrocKolumny(string tabela)
        {
            var ds = new DataSet();
            using (var cn = GetConnectionPostG())
            {

                // cena_bazowa is never listed; {0} receives an optional UNION row adding a
                // computed column that ZwrocDaneDoExportu later replaces with a subquery.
                string sql = @"(select column_name, table_name, ordinal_position from information_schema.columns where
													table_name=:tabname and table_schema=:schema and column_name <> 'cena_bazowa' )
								{0} 
								order by column_name";
                // The comparison is case-sensitive, so only "Kontrahent" and "Artykul" exactly get
                // the extra column; ordinal 999 puts it after the real ones in position terms.
                string other = tabela == "Kontrahent" ? @"union select 'rodzaj_spolki', 'kontrahent', 999" : "";
                if (tabela == "Artykul")
                {
                    other = @"union select 'nazwa_grupy_towarowej', 'artykul', 999";
                }

                var cm = new PgSqlCommand(string.Format(sql, other), cn);

                // information_schema keeps unquoted PostgreSQL names in lower case, so "Artykul"
                // must be looked up as "artykul".
                cm.Parameters.AddWithValue("tabname", tabela.ToLower());
                cm.Parameters.AddWithValue("schema", cn.Schema);
                new PgSqlDataAdapter(cm).Fill(ds);
            }

            return ds.Tables[0];
        }

        // Table and column names cannot be parameters: only plain names (letters, digits, '_', '.') pass;
        // the export also takes a table with its alias (artykul a) and '*' in its column list.
        const string NazwaSQL = @"[A-Za-z0-9_.]+";

        /// <summary>
        /// The pattern is anchored and wrapped in \s*, so surrounding spaces pass but anything else
        /// fails; e.g. " a.indeks " passes, "nazwa,nip" throws ArgumentException because ',' is
        /// outside the class, and null always throws.
        /// </summary>
        static void SprawdzNazweSQL(string nazwa, string wzor = NazwaSQL)
        {
            if (nazwa == null || !Regex.IsMatch(nazwa, @"^\s*(" + wzor + @")\s*$"))
                throw new ArgumentException("Niedozwolony fragment SQL: " + nazwa);
        }

        public DataTable ZwrocDaneDoExportu(string tabela, string kolumny, string warunek)
        {
            var ds = new DataSet();
            using (var cn = GetConnectionPostG())
            {
                // Accepts a table with an optional alias: "artykul a" passes, "artykul a b" does
                // not.
                SprawdzNazweSQL(tabela, NazwaSQL + @"(\s+[A-Za-z0-9_]+)?");
                // Each comma-separated entry is checked alone, so "a.*, a.indeks" passes as "a.*"?
                // no: "*" alone or a dotted name passes, e.g. "*", "a.indeks".
                foreach (string k in kolumny.Split(','))
                    SprawdzNazweSQL(k, @"\*|" + NazwaSQL);
                // The computed columns are swapped in only after the name checks, since the
                // subquery text with spaces and parentheses would fail them.
                if (kolumny.Contains("rodzaj_spolki"))
                {
                    // The subquery refers to kontrahent.spolkaid, so it resolves only when the
                    // table is used under the name kontrahent without another alias; every
                    // occurrence of the text is replaced.
                    kolumny = kolumny.Replace("rodzaj_spolki", "(select nazwa from s_spolki where spolkaid= kontrahent.spolkaid) rodzaj_spolki");
                }
                if (kolumny.Contains("a.nazwa_grupy_towarowej"))
                {
                    // This one refers to a.nr_grupy_rabatowej, so the article table must carry the
                    // alias a, e.g. tabela "artykul a".
                    kolumny = kolumny.Replace("a.nazwa_grupy_towarowej", "(select nazwa from s_grupa_rabatowa where nr_grupy_rabatowej = a.nr_grupy_rabatowej) nazwa_grupy_towarowej");
                }

                // warunek is appended as written after one space, e.g. "select a.indeks from
                // artykul a where a.aktywny='T'"; an empty warunek leaves only a trailing space.
                string sql = "select " + kolumny + " from " + tabela + " " + warunek;
                SprawdzSQLInjection(warunek);
                new PgSqlDataAdapter(sql, cn).Fill(ds);
            }
            return ds.Tables[0];
        }

        

        /// <summary>
        /// Names are upper-cased and compared with the list read once at the start; a new name is
        /// saved with a discount of 0 and only failed saves produce messages. The list is not
        /// extended as groups are added, so a name repeated in the input reaches
        /// ZapiszGrupeRabatowa again.
        /// </summary>
        public string[] ImportGrupRabatowych(string[] listaGrupRabatowych, bool nadpiszIstniejace, int uzytId)
        {
            List<string> wyniki = new List<string>();
            
            SVRabaty rabaty= new SVRabaty();
            List<string> istniejaceGrupy = rabaty.ZwrocNazwyGrupyRabatowe();
            foreach (string grupa in listaGrupRabatowych)
            {
                string grupaw = grupa.ToUpper();
                if (!istniejaceGrupy.Contains(grupaw))
                {
                    decimal rabatGrupy = 0;
                    if (!rabaty.ZapiszGrupeRabatowa(grupaw, rabatGrupy))
                    {
                        wyniki.Add("Wystąpił problem z dodaniem grupy rabatowej: " + grupaw);
                    }
                }
            }

            return wyniki.ToArray();
        }
        /// <summary>
        /// Each row is "SKROT|v1|v2|…" where vN belongs to pola[N-1] with type typy[N-1]; e.g. pola
        /// ["nazwa","nip"] and row "abc|Firma|12-34" insert skrot "ABC", nazwa "FIRMA", nip "12-34"
        /// and nipx "1234".
        /// </summary>
        public string[] ImportKontrahentow(string[] pola, string[] typy, string[] kontrahenci, bool nadpiszIstniejace, int uzytId)
        {
            NumberFormatInfo provider = null;
            // The culture copy with '.' as decimal separator, together with replacing ',' by '.',
            // makes both "12,5" and "12.5" parse to 12.5.
            provider = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            provider.NumberDecimalSeparator = ".";

            List<string> wyniki = new List<string>();
            using (PgSqlConnection cn = GetConnectionPostG())
            {
                // null means the names could not be read; the import stops with that single
                // message.
                MotoCls.SortLista<string> kontrahentySROT = DajIstniejaceSROTY(cn);
                if (kontrahentySROT == null)
                {
                    wyniki.Add("Nie udało się pobrać listy identyfikatorów kontrahentow");
                    return wyniki.ToArray();
                }
                List<string> kontrahenciDoAktualizacji = new List<string>();
                // For the example pola this builds "insert into kontrahent
                // (skrot,data_modyfikacji,uzyt_id,aktywny,nazwa,nip,nipx) values
                // (:skrot,current_timestamp,:uzyt_id,'T',:nazwa,:nip,:nipx)".
                string sql = "insert into kontrahent (skrot,data_modyfikacji,uzyt_id,aktywny,";
                foreach (string k in pola)
                {
                    SprawdzNazweSQL(k);
                    sql += k + ",";
                    if (k.ToLower() == "nip")
                        sql += "nipx,";
                }
                // Drops the trailing comma; with an empty pola it removes the one after aktywny,
                // so the statement stays valid.
                sql = sql.Substring(0, sql.Length - 1);
                sql += ") values (:skrot,current_timestamp,:uzyt_id,'T',";
                foreach (string k in pola)
                {
                    sql += ":" + k + ",";
                    if (k.ToLower() == "nip")
                        sql += ":nipx,";
                }

                sql = sql.Substring(0, sql.Length - 1);
                sql += ")";
                // One command serves every row; its parameters are cleared and rebound per row.
                PgSqlCommand cm = new PgSqlCommand(sql, cn);

                string NS = "";
                SVLog log = new SVLog();
                foreach (string k in kontrahenci)
                {
                    // A transaction per row means a failed row is undone without touching rows
                    // already committed.
                    PgSqlTransaction transakcja = cn.BeginTransaction();
                    try
                    {
                        SprawdzSQLInjection(k);
                        string[] zest = k.Split('|');
                        // Upper-casing matches the upper(skrot) list, so "abc" and "ABC" count as
                        // the same contractor; such rows are queued for update unchanged.
                        NS = zest[0].ToUpper();
                        if (kontrahentySROT.Zawiera(NS))
                        {
                            kontrahenciDoAktualizacji.Add(k);
                            transakcja.Rollback();
                            continue;
                        }

                        cm.Parameters.Clear();
                        cm.Parameters.AddWithValue("skrot", NS);
                        cm.Parameters.AddWithValue("uzyt_id", uzytId);
                        // Index 0 is the short name, so field i is described by pola[i-1] and
                        // typy[i-1].
                        for (int i = 1; i < zest.Length; i++)
                        {
                            if (zest[i] != "")
                            {
                                if (typy[i - 1] == "int")
                                    cm.Parameters.Add(pola[i - 1], PgSqlType.Int).Value = int.Parse(zest[i]);
                                else if (typy[i - 1] == "decimal")
                                    cm.Parameters.Add(pola[i - 1], PgSqlType.Double).Value = decimal.Parse(zest[i].Replace(',', '.'), provider);
                                else
                                {
                                    string zserwerNazwa = zest[i];
                                    if (pola[i - 1].ToUpper() == "NAZWA")
                                        zserwerNazwa = zserwerNazwa.ToUpper();
                                    // nipx holds the NIP without hyphens, e.g. "123-456-78-90"
                                    // gives "1234567890".
                                    if (pola[i - 1].ToUpper() == "NIP")
                                    {
                                        cm.Parameters.AddWithValue(pola[i - 1], zserwerNazwa);
                                        cm.Parameters.AddWithValue(@"nipx", zserwerNazwa.Replace(@"-", ""));
                                    }
                                    else
                                    {
                                        cm.Parameters.AddWithValue(pola[i - 1], zserwerNazwa);
                                    }
                                }
                            }
                            else if (pola[i - 1].ToUpper() == "NIP")
                            {
                                cm.Parameters.AddWithValue(pola[i - 1], "");
                                cm.Parameters.AddWithValue(@"nipx", "");
                            }
                            else
                                cm.Parameters.Add(pola[i - 1], PgSqlType.Text).Value = "";
                        }

                        cm.ExecuteNonQuery();
                        transakcja.Commit();
                    }
                    catch (Exception ex)
                    {
                        transakcja.Rollback();
                        // The error is logged with the current short name and reported as "SKROT -
                        // message".
                        log.ZapiszBlad("ImportKontrahentow", "skrot=" + NS, ex);
                        wyniki.Add(NS + " - Wystąpił błąd podczas dodawania kontrahenta " + ex.Message);
                    }
                }
                if (kontrahenciDoAktualizacji.Count > 0 & nadpiszIstniejace)
                    wyniki.AddRange(AktualizacjaKontrahentow(pola, typy, kontrahenciDoAktualizacji.ToArray(), uzytId, "skrot"));
                return wyniki.ToArray();
            }


        }

        /// <summary>Existing contractor short names (skrot, upper case), sorted; null when they cannot be read.</summary>
        private MotoCls.SortLista<string> DajIstniejaceSROTY(PgSqlConnection cn)
        {
            try
            {
                // Ordinal comparison is enough because the SQL already upper-cases every name.
                var lista = new MotoCls.SortLista<string>(StringComparer.Ordinal);
                using (var cm = new PgSqlCommand("select upper(skrot) from kontrahent where skrot is not null", cn))
                using (var rd = cm.ExecuteReader())
                    while (rd.Read()) lista.Dodaj(rd.GetString(0));
                return lista;
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("DajIstniejaceSROTY", "", ex);
                return null;
            }
        }

        /// <summary>
        /// Row format matches the import; a blank field leaves its column unchanged, "NULL" in any
        /// case sets it to null and other values are bound as parameters. E.g. pola ["nazwa","nip"]
        /// and row "ABC|Nowa|12-34" give "nazwa=:nazwa, nip=:nip,nipx=:nipx", while "ABC||" yields
        /// "ABC;Brak danych do aktualizacji".
        /// </summary>
        public string[] AktualizacjaKontrahentow(string[] pola, string[] typy, string[] listaKontr, int uzytId, string nazwaKlucza)
        {
            NumberFormatInfo provider = null;
            provider = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            provider.NumberDecimalSeparator = ".";

            List<string> wyniki = new List<string>();
            // Key and column names are spliced into the SELECT, SET and WHERE texts, hence checked
            // before any SQL is built.
            SprawdzNazweSQL(nazwaKlucza);
            foreach (string k in pola)
                SprawdzNazweSQL(k);
            string replacedName = string.Format(":{0}", nazwaKlucza);
            using (PgSqlConnection cn = GetConnectionPostG())
            {
                // One transaction spans all rows and the history write; per-row savepoints undo a
                // failed row only.
                PgSqlTransaction transakcja = cn.BeginTransaction();
                // The current row is read before each update so old values can be compared for
                // history.
                PgSqlDataAdapter adp = new PgSqlDataAdapter(string.Format("select * from kontrahent where {0}={1}", nazwaKlucza, replacedName), cn);
                adp.SelectCommand.Parameters.Add(replacedName, PgSqlType.VarChar);
                DataSet ds = null;
                SVHistoria historia = new SVHistoria();
                // Maps kontr_id to "column=new|old" entries for ZapiszWHistoriiGrupe.
                Dictionary<int, List<string>> wartosciHistoria = new Dictionary<int, List<string>>();
                foreach (string kontr in listaKontr)
                {
                    SprawdzSQLInjection(kontr);
                    string[] zest = kontr.Split('|');
                    string zmiany = "";
                    string cos = zest[0];
                    List<PgSqlParameter> parameters = new List<PgSqlParameter>();
                    Dictionary<string, string> zestaw = new Dictionary<string, string>();
                    for (int i = 1; i < zest.Length; i++)
                    {
                        if (zest[i].Trim() != "")
                        {
                            if (zmiany != "") zmiany += ", ";
                            if (zest[i].ToUpper() == "NULL") zmiany += pola[i - 1] + "=null";
                            else
                            {
                                zmiany += pola[i - 1] + "=:" + pola[i - 1];
                                if (pola[i - 1].ToUpper() == "NIP")
                                    zmiany += ",nipx=:nipx";
                                if (typy[i - 1] == "int")
                                    parameters.Add(new PgSqlParameter(pola[i - 1], zest[i].ToInt()));
                                else if (typy[i - 1] == "decimal")
                                    parameters.Add(new PgSqlParameter(pola[i - 1], decimal.Parse(zest[i].Replace(',', '.'), provider)));
                                else
                                {
                                    string zserwerNazwa = zest[i];
                                    if (pola[i - 1].ToUpper() == "NAZWA")
                                        zserwerNazwa = zserwerNazwa.ToUpper();
                                    if (pola[i - 1].ToUpper() == "NIP")
                                    {
                                        parameters.Add(new PgSqlParameter(pola[i - 1], zserwerNazwa));
                                        parameters.Add(new PgSqlParameter(@"nipx", zserwerNazwa.Replace(@"-", "")));

                                    }
                                    else
                                        parameters.Add(new PgSqlParameter(pola[i - 1], zserwerNazwa));
                                }
                            }
                            // The raw text is kept, including "NULL" and the name before
                            // upper-casing, and this is what the history compares.
                            zestaw[pola[i - 1]] = zest[i];
                        }
                    }
                    if (zmiany == "")
                    {
                        wyniki.Add(cos + ";Brak danych do aktualizacji");
                        continue;
                    }
                    // Filling here, before the update runs, keeps the old values in ds.
                    adp.SelectCommand.Parameters[nazwaKlucza].Value = cos;
                    ds = new DataSet();
                    adp.Fill(ds);

                    // A new command per row, as the SET list differs with the fields given.
                    PgSqlCommand cm = new PgSqlCommand(string.Format("update kontrahent set {0} where {1}=:wartosc_klucza", zmiany, nazwaKlucza), cn);
                    cm.Parameters.AddRange(parameters.ToArray());
                    cm.Parameters.AddWithValue("wartosc_klucza", cos);
                    try
                    {
                        // a failed row is undone alone, so the transaction goes on for the other rows
                        new PgSqlCommand("SAVEPOINT aktualizacja_kontrahenta", cn).ExecuteNonQuery();
                        // Zero affected rows reports the key as not found and skips the history
                        // for that row.
                        if (cm.ExecuteNonQuery() == 0)
                        {
                            wyniki.Add(cos + ";" + string.Format("Nie znaleziono klucza {0}",nazwaKlucza));
                            continue;
                        }
                        // kontr_id and old values come from the first row the key selected.
                        int kontrId = int.Parse(ds.Tables[0].Rows[0]["kontr_id"].ToString());
                        List<string> listaZmian;
                        if (!wartosciHistoria.TryGetValue(kontrId, out listaZmian))
                        {
                            listaZmian = new List<string>();
                            wartosciHistoria[kontrId] = listaZmian;
                        }
                        // '.' is turned into ',' on both sides, so "12.5" against a stored 12,5
                        // counts as unchanged; otherwise the entry keeps both raw texts, e.g.
                        // "nazwa=Nowa|STARA".
                        foreach (string key in zestaw.Keys)
                        {
                            string newVal = zestaw[key].Replace('.', ',');
                            string curVal = ds.Tables[0].Rows[0][key].ToString().Replace('.',',');
                            if (newVal != curVal)
                            {
                                listaZmian.Add(key + @"=" + zestaw[key] + @"|" + ds.Tables[0].Rows[0][key].ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Undoes only this row's work so the transaction can still commit; the
                        // message uses "|" as separator.
                        new PgSqlCommand("ROLLBACK TO SAVEPOINT aktualizacja_kontrahenta", cn).ExecuteNonQuery();
                        wyniki.Add(cos + "|" + ex.Message.ToString());
                    }

                }
                // Every successfully updated contractor has an entry, possibly an empty list, and
                // history is written inside the same transaction before the commit.
                historia.ZapiszWHistoriiGrupe(uzytId, "KONTRAHENT", wartosciHistoria);
                transakcja.Commit();
                return wyniki.ToArray();
            }
        }

        #region Zastepniki

        /// <summary>
        /// Inner join lists only articles that have a replacement, ordered by prefix and index.
        /// </summary>
        const string DefZwrocZastepniki =
        @"SELECT 
			 	a.prefiks , a.indeks, coalesce(a.nazwa,' ') nazwa, z.prefiks prefiks_zastepnika, z.indeks indeks_zastepnika, z.nazwa nazwa_zastepnika   
			  FROM 
				artykul a JOIN artykul z ON a.id_zastepnika = z.art_id
			  Order by a.prefiks, a.indeks";

        /// <summary>
        /// Lists changes recorded today; the left join keeps rows whose replacement was removed,
        /// their replacement columns then null, coalesce to 0 matching no article.
        /// </summary>
        const string DefZwrocZastepnikiPrzyrost =
        @"SELECT 
				a.prefiks , a.indeks, coalesce(a.nazwa,' ') nazwa, z.prefiks prefiks_zastepnika, z.indeks indeks_zastepnika, z.nazwa nazwa_zastepnika, zp.datazmiany    
			FROM 
				zastepniki_przyrost zp JOIN artykul a ON a.art_id = zp.art_id
					LEFT OUTER JOIN artykul z ON z.art_id = coalesce(zp.id_zastepnika, 0)
			WHERE 
				date(datazmiany) = date(current_timestamp) 
			Order by 
				a.prefiks, a.indeks";

        /// <summary>
        /// Deletes removal records (null replacement) not changed today, so removals are reported
        /// on their own day only.
        /// </summary>
        const string DefUsunPoprzednioUsunieteZastepniki =
        @"DELETE FROM zastepniki_przyrost WHERE id_zastepnika IS null and date(datazmiany) <> date(current_timestamp) ";

        /// <summary>
        /// Adds new article–replacement links and refreshes changed ones with the current time;
        /// coalesce makes a row previously set to null count as changed when a link returns.
        /// </summary>
        const string DefZapiszListeZastepnikowPrzyrost =
                    @"MERGE INTO zastepniki_przyrost p
				USING (SELECT a.art_id, a.id_zastepnika FROM artykul a JOIN artykul z ON a.id_zastepnika = z.art_id  ) S
				ON (p.art_id = S.art_id)
				WHEN NOT MATCHED THEN
					INSERT (art_id, id_zastepnika, datazmiany)
					VALUES(S.art_id, S.id_Zastepnika, current_timestamp)
				WHEN MATCHED AND coalesce(p.id_zastepnika,0) <> s.id_zastepnika THEN
					UPDATE SET id_zastepnika = s.id_zastepnika, datazmiany = current_timestamp";

        /// <summary>
        /// Marks every recorded article that now has no replacement as removed, refreshing
        /// datazmiany to now even for rows already null.
        /// </summary>
        const string DefAktualizujZastepnikiOdpiete = @"UPDATE zastepniki_przyrost 
			  SET 
			    id_zastepnika = NULL ,
			    datazmiany = current_timestamp
			  WHERE art_id IN (SELECT art_id FROM artykul WHERE id_zastepnika IS null)";
        #endregion

    }




}
