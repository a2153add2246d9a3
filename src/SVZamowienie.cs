/*
 * Reads and writes purchase orders (zamowienie), their lines (pozycja_zamowienia), online supplier
 * settings and min/max reorder proposals in PostgreSQL through Devart's PgSql classes. Public
 * methods take a connection from GetConnectionPostG. The private helpers and the internal
 * AktualizujZamowienia use the caller's open connection, so they run inside the caller's
 * transaction. After a line changes, several things are recomputed before commit: the order worth,
 * the article's stan_zamawiany/stan_zamowiony counters in magazyn and, on several paths,
 * realizacja_procentowo and status_realizacji. Most write methods catch exceptions, roll back, log
 * through SVLog and report failure as false or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Devart.Data.PostgreSql;
using Devart.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Exceptions;
using SelroTro.MotoDB.Orders.Services;
using SelroTro.MotoDB.Orders.Repositories;
using SelroTro.MotoDB.Orders.Entities;
using SelroTro.MotoDB.Orders.Models;
using SelroTro.MotoDB.Dtos;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// GetConnectionPostG, PobierzNumer, ZbudujListeDatyTick, SprawdzSQLInjection and kejparts are
    /// used unqualified and are not declared in this class, so they come from SVDBManager or its
    /// bases.
    /// </summary>
    public class SVZamowienie : SVDBManager
    {
        /// <summary>
        /// Inserts one response row per execution. ZapiszSzczegolyOdpowiedziPozycji binds all seven
        /// parameters and runs it once per list element. Rows stored with centrala 'N' and 'T' are
        /// the ones ZwrocPozycjeZamowienia later joins as the stanLokalny and stanCentralny
        /// columns.
        /// </summary>
        private const string defZapiszOdpowiedzDoPozycjiZamowienia = "insert into pozycja_zamowienia_odp(zam_id, pozycja_id, magazyn_zrodlowy_nazwa, centrala, czy_aktywny, czy_istnieje, ilosc)" +
        "\r\n\t\tvalues (:zam_id, :pozycja_id, :magazyn_zrodlowy_nazwa, :centrala, :czy_aktywny, :czy_istnieje, :ilosc)";


        /// <summary>
        /// Counts one branch's orders with the given status_realizacji. The left joins add no
        /// filter, so the count matches the rows ZwrocListeZamowien pages through for the same
        /// status, branch and flag, provided each joined key is unique. When iSpecjalne is false,
        /// only orders with specjalne = 'N' are counted.
        /// </summary>
        public int ZwrocIloscZamowien(char status, int filia_id, bool iSpecjalne)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                string szukaj = @"select count(1)
								from zamowienie zam left outer join kontrahent kontr on zam.kontr_id = kontr.kontr_id
																								left outer join uzytkownik uzyt on zam.uzyt_id = uzyt.uzyt_id
																								left outer join kontrahent kzam on zam.kontr_id_zam=kzam.kontr_id
								where 
								  status_realizacji = :stat 
								  and zam.filia_id = :fid 
								  @typZamowienia";
                // @typZamowienia is a text placeholder, not a bound parameter. It is replaced
                // before the command is built, either with nothing (all orders) or with the
                // specjalne = 'N' filter.
                if (iSpecjalne)
                    szukaj = szukaj.Replace("@typZamowienia", "");
                else
                    szukaj = szukaj.Replace("@typZamowienia", " AND zam.specjalne = 'N' ");

                PgSqlCommand cmd = new PgSqlCommand(szukaj, conn_source);
                cmd.Parameters.AddWithValue("stat", status);
                cmd.Parameters.AddWithValue("fid", filia_id);
                // count() comes back as a 64-bit value; Convert.ToInt32 narrows it and would throw
                // above int.MaxValue.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns one page of a branch's orders as strings built by ZbudujListeDatyTick. There are
        /// two paging modes. The first is a row-number window: rows wskaznikOd to wskaznikDo of the
        /// sorted list. The second is a seek: when a sort column other than zam_id and a start
        /// value are given, only rows whose sort column reaches idOdKtoregoZaczac are kept. The
        /// sorted query is wrapped in row_number(), and the outer query returns rows ordered by rn.
        /// </summary>
        public string[] ZwrocListeZamowien(char status, int filia_id, bool iSpecjalne, object idOdKtoregoZaczac, bool kierunekSortowaniaGora,
                                                    string kolumnaSortowania,
                                                    int wskaznikOd,
                                                    int wskaznikDo,
                                                    int zamId)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                List<string> lista = new List<string>();
                // Left joins keep orders with no supplier, user or second contractor, and a NULL
                // kontr_id_zam becomes 0. The {0} slot receives the ORDER BY text built below.
                string szukaj = @"select zam.zam_id,
										zam.numer,
										zam.data_utworzenia,
										zam.netto,
										zam.realizacja_procentowo,
										zam.data_wyslania,
										zam.status_realizacji,
										zam.status_zamowienia, 
										zam.wartosc,
										zam.eksport,
										zam.guid,
										kontr.kontr_id,
										kontr.skrot, 
										uzyt.nazwisko_imie uzytkownik,
										uzyt.uzyt_id, 									   
										zam.filia_id,
										zam.specjalne,
										coalesce(zam.kontr_id_zam,0) as kontr_id_zam,
										kzam.skrot as kontr_skrot_zam,
										dostnumery_id,
                                        zam.uwagi										
								from zamowienie zam left outer join kontrahent kontr on zam.kontr_id = kontr.kontr_id
																								left outer join uzytkownik uzyt on zam.uzyt_id = uzyt.uzyt_id
																								left outer join kontrahent kzam on zam.kontr_id_zam=kzam.kontr_id
								where 
								  status_realizacji = :stat 
								  and zam.filia_id = :fid 
								  @typZamowienia ORDER BY {0}";
                //stronnicowanie
                string szukajPaginacja = @"
											SELECT * from (
											SELECT 
				                             	zam_id, numer, data_utworzenia, netto, 
												realizacja_procentowo, data_wyslania, status_realizacji, 
												status_zamowienia, wartosc, eksport, guid, kontr_id, 
												skrot, uzytkownik, uzyt_id, filia_id, specjalne, 
												kontr_id_zam, kontr_skrot_zam, dostnumery_id, uwagi ,rn
											FROM ( 
													SELECT  
														zam_id, numer, data_utworzenia, netto, 
														realizacja_procentowo, data_wyslania, status_realizacji, 
														status_zamowienia, wartosc, eksport, guid, kontr_id, 
														skrot, uzytkownik, uzyt_id, filia_id, specjalne, 
														kontr_id_zam, kontr_skrot_zam, dostnumery_id, uwagi , row_number() OVER () as rn 
													FROM ({0}) k 											
												 ) f
												{1}
												) h										
											ORDER BY rn ASC ";
                // The sort column text is spliced into ORDER BY and into the seek condition, so it
                // must look like an identifier or alias.identifier. "kontr.skrot" passes; "skrot
                // desc" or "a.b.c" throws ArgumentException. Null or empty skips the check.
                if (!string.IsNullOrEmpty(kolumnaSortowania)
                    && !Regex.IsMatch(kolumnaSortowania, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
                    throw new ArgumentException("Niepoprawna kolumna sortowania.", "kolumnaSortowania");
                string warunek = "";
                // sortujDatami2 marks a date sort. It decides both the seek comparison and whether
                // the start value is bound as a Date.
                bool sortujDatami2 = kolumnaSortowania == "data_utworzenia" ? true : false;
                // szukajFidelio switches from the rn window to the seek condition. daty turns
                // false when a date start value can't be converted.
                bool szukajFidelio = false;
                bool daty = true;
                // Seek mode needs all three: a sort column, a column other than zam_id, and a
                // non-null start value. Sorting by zam_id always uses the rn window, even when a
                // start value is given.
                if (!string.IsNullOrEmpty(kolumnaSortowania)
                     && kolumnaSortowania != "zam_id"
                     && idOdKtoregoZaczac != null)
                {
                    szukajFidelio = true;
                    if (kolumnaSortowania == "data_utworzenia")
                    {
                        sortujDatami2 = true;
                        try
                        {
                            // Convert.ToDateTime accepts a DateTime or a parsable string. On
                            // failure daty becomes false, no condition is built, and further down
                            // the page loses its row filter entirely. Example: start value "abc"
                            // with sort column data_utworzenia returns the whole sorted list.
                            idOdKtoregoZaczac = Convert.ToDateTime(idOdKtoregoZaczac);
                        }
                        catch (Exception ex)
                        {
                            daty = false;
                        }
                        // The comparison follows the sort direction so the seek moves forward in
                        // the list. Ascending keeps dates on or after the start value; descending
                        // keeps dates on or before it. Example: descending from a start value D
                        // keeps D and everything earlier.
                        if (daty)
                            warunek = kierunekSortowaniaGora ? "  (data_utworzenia >= :wartosc) " : "  (data_utworzenia <= :wartosc) ";
                    }
                    else
                    {
                        // The outer query sees the projected column name (e.g. "skrot"), not the
                        // join alias (e.g. "kontr.skrot"), so the alias is stripped here; the two
                        // renamed columns take the names they are projected under.
                        var nazwaKolumny = kolumnaSortowania == "kzam.skrot" ? "kontr_skrot_zam"
                            : kolumnaSortowania == "uzyt.nazwisko_imie" ? "uzytkownik"
                            : kolumnaSortowania.Substring(kolumnaSortowania.IndexOf('.') + 1);
                        // Text columns use >= whatever the direction, compared against the trimmed
                        // column. The start value is bound upper-cased further down. Example:
                        // sorting by kontr.skrot from "ab" gives TRIM(skrot) >= 'AB'.
                        warunek = string.Format(" TRIM({0}) >= :wartosc ", nazwaKolumny);
                    }
                }
                // Builds the ORDER BY text. Sorting by zam_id uses it alone. Any other column is
                // followed by zam_id in the same direction as a tie-breaker, e.g. "data_utworzenia
                // DESC, zam_id DESC", so rows with equal sort values keep a fixed relative order.
                string kierunekSortowania = kierunekSortowaniaGora ? "ASC" : "DESC";
                string sortowanie = string.Empty;
                if (kolumnaSortowania == "zam_id")
                    sortowanie = string.Format("{0} {1}", kolumnaSortowania, kierunekSortowania);
                else if (sortujDatami2)
                    sortowanie = string.Format("{0} {1}, zam_id {1} ", kolumnaSortowania, kierunekSortowania);
                else
                    sortowanie = string.Format("{0} {1}, zam_id {1} ", kolumnaSortowania, kierunekSortowania);

                // The rn bounds are inclusive: wskaznikOd 1 and wskaznikDo 50 return the first 50
                // rows of the sorted list. The {2} slot is filled with an empty string.
                string paginacja = " WHERE ( rn >= {0} and rn <= {1} ) {2}";
                // The first else pairs with the inner if and the last else with the outer one.
                // Seek mode with a usable condition gets WHERE plus that condition. Seek mode with
                // an unconvertible date gets no WHERE at all. Every other call gets the rn window.
                if (idOdKtoregoZaczac != null && szukajFidelio)
                    if (daty || !sortujDatami2)
                    {
                        paginacja = " WHERE {0} ";
                        paginacja = string.Format(paginacja, warunek);
                    }
                    else
                        paginacja = string.Empty;
                else
                    paginacja = string.Format(paginacja, wskaznikOd, wskaznikDo, string.Empty);

                if (iSpecjalne)
                    szukaj = szukaj.Replace("@typZamowienia", "");
                else
                    szukaj = szukaj.Replace("@typZamowienia", " AND zam.specjalne = 'N' ");
                // szukaj is formatted first so its {0} becomes the ORDER BY text. The whole query
                // is then inserted as {0} of the paging wrapper, with paginacja as {1}. Both
                // strings pass through string.Format, so any literal brace added to their SQL must
                // be doubled.
                szukaj = string.Format(szukaj, sortowanie);
                szukajPaginacja = string.Format(szukajPaginacja, szukaj, paginacja);
                PgSqlCommand cmd = new PgSqlCommand(szukajPaginacja, conn_source);
                cmd.Parameters.AddWithValue("stat", status);
                cmd.Parameters.AddWithValue("fid", filia_id);
                // wartosc is bound only when the text above references it. A converted date start
                // is bound as a Date; for text columns the start value's ToString() is bound
                // upper-cased. An unconverted date leaves it unbound, which matches the empty
                // paging clause.
                if (szukajFidelio && sortujDatami2 && daty)
                    cmd.Parameters.Add("wartosc", PgSqlType.Date).Value = idOdKtoregoZaczac;
                else if (szukajFidelio && !sortujDatami2)
                    cmd.Parameters.AddWithValue("wartosc", idOdKtoregoZaczac.ToString().ToUpper());
                // ZbudujListeDatyTick turns the reader's rows into strings. The reader is closed
                // before the connection is disposed at the end of the using block.
                PgSqlDataReader reader = cmd.ExecuteReader();
                List<string> lista2 = ZbudujListeDatyTick(reader);
                reader.Close();
                return lista2.ToArray();
            }
        }

        /// <summary>
        /// Zwraca zamowienie ze wszystkimi pozycjami
        /// </summary>
        /// <param name="zam_id">id zamówienia</param>
        /// <param name="numer">numer zamówienia</param>
        /// <returns></returns>
        public string[] ZwrocZamowienie(int zam_id, string numer)
        {
            // numer is passed to SprawdzSQLInjection before the connection is opened.
            SprawdzSQLInjection(numer);
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                List<string> lista = new List<string>();
                // The column list mirrors the paged list in ZwrocListeZamowien. The trailing "0 as
                // rownum" stands where that query returns rn, so ZbudujListeDatyTick sees the same
                // 22 columns in the same order and callers can read both results by the same field
                // positions. "where 1=1" lets each optional filter be appended with "and".
                string szukaj = @"select zam.zam_id,
										zam.numer,
										zam.data_utworzenia,
										zam.netto,
										zam.realizacja_procentowo,
										zam.data_wyslania,
										zam.status_realizacji,
										zam.status_zamowienia, 
										zam.wartosc,
										zam.eksport,
										zam.guid,
										kontr.kontr_id,
										kontr.skrot, 
										uzyt.nazwisko_imie uzytkownik,
										uzyt.uzyt_id,
										zam.filia_id,
										zam.specjalne,
										coalesce(zam.kontr_id_zam,0) as kontr_id_zam,
										kzam.skrot as kontr_skrot_zam,
										zam.dostnumery_id,
										zam.uwagi,
										0 as rownum
								from zamowienie zam left outer join kontrahent kontr on zam.kontr_id = kontr.kontr_id
																								left outer join uzytkownik uzyt on zam.uzyt_id = uzyt.uzyt_id
																								left outer join kontrahent kzam on zam.kontr_id_zam=kzam.kontr_id where 1=1 ";
                // Both filters are optional and combine with AND. A zam_id of 0 or less and an
                // empty numer add nothing, leaving every order as a candidate, and only the first
                // row returned is used. zam_id is an int, so concatenating it adds only digits.
                if (zam_id > 0)
                {
                    szukaj += "  and zam_id = " + zam_id.ToString();
                }
                if (numer != "")
                {
                    // The number is compared trimmed on both sides: trim() on the column here, and
                    // Trim() on the bound value below.
                    szukaj += " and trim(zam.numer)=:numer";
                }
                PgSqlCommand cmd = new PgSqlCommand(szukaj, conn_source);
                if (numer != "")
                    cmd.Parameters.AddWithValue("numer", numer.Trim());
                PgSqlDataReader reader = cmd.ExecuteReader();
                List<string> lista2 = ZbudujListeDatyTick(reader);
                reader.Close();
                // Only the first row is returned, split on '|' into its fields. When nothing
                // matches, lista2 is empty and indexing it throws ArgumentOutOfRangeException.
                return lista2[0].Split('|');
            }
        }

        /// <summary>
        /// Returns every line of one order together with article data, the replacement article,
        /// stock from the branch's main warehouse, the VAT rate, the two response rows and the
        /// article's latest 'P' document date. magazyn, s_magazyn and s_stawka_vat are
        /// inner-joined, so a line is left out when its article has no magazyn row in the
        /// glowny_dla_filii warehouse or has no VAT rate. stan_aktualny is total minus reserved
        /// minus WZ, e.g. 10 - 2 - 3 = 5. A line repeats if pozycja_zamowienia_odp holds more than
        /// one 'N' or 'T' row for it.
        /// </summary>
        public DataTable ZwrocPozycjeZamowienia(int zam_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"select 
	poz.zam_id,
	poz.id, 
	poz.art_id, 
	poz.ilosc,
	poz.ilosc_zamowiona,
	poz.ilosc_zrealizowana,
	poz.cena,
	poz.cena_zakupu,
	poz.status,
	art.prefiks,
	art.indeks,
	art.nazwa,
	art.nr_dostawcy,
    art.waga,
	zast_art.art_id zastepnik_id,
	zast_art.prefiks zast_prefiks,
	zast_art.indeks zast_indeks,
	m.stan_calkowity-m.stan_rezerwacji-m.stan_wz as stan_aktualny,
	poz.ilosc_zamowiona_mp,
	m.stan_dostawy,
    m.stan_minimalny,
	poz.uwagi,
	poz.uzyt_id_rzo,
	u.nazwisko_imie as uzyt_nazwa_rzo,
	art.ilosc_sprzedazna,
	sv.procent_vat,	
	sl.ilosc stanLokalny,
	sc.ilosc stanCentralny,
    art.rotacja
    ,(select mm.data_wystawienia from dokument_mag mm 
	    left join pozycja ppp on ppp.dokmag_id = mm.dokmag_id
        -- rodzaj 'P' zwraca nam tylko dokumenty PZ
	    where mm.rodzaj = 'P' 
	    and ppp.art_id = m.art_id
	    order by mm.data_wystawienia desc
	    limit 1 ) as dataOstatniejPZ
from 
	pozycja_zamowienia poz left outer join artykul zast_art on poz.zastepnik_id = zast_art.art_id
	left outer join uzytkownik u  on poz.uzyt_id_rzo=u.uzyt_id		
	left outer join pozycja_zamowienia_odp sl on sl.zam_id = poz.zam_id and sl.pozycja_id = poz.id and sl.centrala = 'N'
	left outer join pozycja_zamowienia_odp sc on sc.zam_id = poz.zam_id and sc.pozycja_id = poz.id and sc.centrala = 'T',
	artykul art, 
	magazyn m, 
	s_magazyn sm,
	zamowienie z,
	s_stawka_vat sv	
where 
	poz.art_id = art.art_id	
	and z.zam_id = :zid
	and m.art_id=poz.art_id 
	and m.nr_magazynu=sm.nr_magazynu
	and sm.filia_id=z.filia_id
	and sm.glowny_dla_filii='T'
	and z.zam_id=poz.zam_id
	and sv.nr_stawki_vat=art.nr_stawki_vat", conn_source);
                cmd.Parameters.AddWithValue("zid", zam_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(ds);
                // The adapter fills one table, so Tables[0] is the query result. The DataTable
                // stays usable after the connection is disposed.
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Creates an order header and returns its new zam_id, or -1 after rollback and logging
        /// when the insert fails. The number comes from PobierzNumer on the same connection after
        /// the transaction has begun. It is handed back through numer even when the insert fails.
        /// An exception from PobierzNumer itself is thrown before the try block and goes straight
        /// to the caller.
        /// </summary>
        public int ZapiszZamowienia(int kontr_id, DateTime dataUtworzenia, int uzyt_id, string guid, int status, int filia_id, bool specjalne, int kontridzam, out string numer)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                PgSqlCommand objCommand = new PgSqlCommand();
                objCommand.Connection = conn_source;
                numer = PobierzNumer('E', filia_id, conn_source);
                string szukaj = @"insert into zamowienie (kontr_id,numer,data_utworzenia,uzyt_id,guid,status_zamowienia,filia_id, specjalne, kontr_id_zam)	
									values (:kontrid,:numer,:data,:uzytid,:guid,:stat,:fid, :specjalne, :kontridzam)
									returning zam_id";
                objCommand.CommandText = szukaj;
                objCommand.Parameters.Clear();

                // A kontr_id of 0 stores NULL as the supplier. kontridzam is stored as given, so 0
                // stays 0, which is also what the list queries produce for NULL through coalesce.
                if (kontr_id != 0)
                    objCommand.Parameters.AddWithValue("kontrid", kontr_id);
                else
                    objCommand.Parameters.AddWithValue("kontrid", DBNull.Value);
                objCommand.Parameters.AddWithValue("numer", numer);
                objCommand.Parameters.AddWithValue("data", dataUtworzenia);
                objCommand.Parameters.AddWithValue("uzytid", uzyt_id);
                objCommand.Parameters.AddWithValue("guid", guid);
                objCommand.Parameters.AddWithValue("stat", status);
                objCommand.Parameters.AddWithValue("fid", filia_id);
                // specjalne is stored as 'T' or 'N', the same values the list and count queries
                // filter on.
                objCommand.Parameters.AddWithValue("specjalne", specjalne ? "T" : "N");
                objCommand.Parameters.AddWithValue("kontridzam", kontridzam);
                try
                {
                    // "returning zam_id" makes ExecuteScalar yield the generated key, which ToInt
                    // converts.
                    int nowy_id = (objCommand.ExecuteScalar()).ToInt();
                    myTransaction.Commit();
                    return nowy_id;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLogi = new SVLog();
                    myLogi.ZapiszBlad("ZapiszZamowienie", "numer = " + numer, ex);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Sets specjalne to 'T' or 'N' without recomputing stock counters. The next
        /// AktualizujIloscZamowieniaArtykulu run for an affected article reflects the new flag,
        /// since it sums only lines of orders with specjalne = 'N'.
        /// </summary>
        public void AktualizujStatusZamowienieSpecjalne(int zam_id, bool spec)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("update zamowienie set specjalne = :spec where zam_id = :zamid", conn_source);
                cmd.Parameters.AddWithValue("spec", (spec ? 'T' : 'N'));
                cmd.Parameters.AddWithValue("zamid", zam_id);
                cmd.ExecuteNonQuery();
            }
        }
        

        public void ZapiszZastepnikArtykulNaPozycji(int art_id, int poz_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                // Both ids are ints, so concatenating them adds only digits. Only zastepnik_id
                // changes; the order worth and stock counters are left as they are.
                PgSqlCommand cmd_update = new PgSqlCommand("update pozycja_zamowienia set zastepnik_id=" + art_id.ToString() + " where id=" + poz_id.ToString(), conn_source);
                cmd_update.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Adds a line and, in the same transaction, recomputes the order worth and the article's
        /// ordering counters for nr_magazynu. On any exception the insert and both recomputations
        /// are rolled back, the error is logged, and false is returned.
        /// </summary>
        public bool ZapiszPozycjeZamowienia(int art_id, int nr_magazynu, int zam_id, decimal ilosc, decimal cena, int status, string zrodlo, int uzyt_id, string uwagi, int uzyt_id_rzo)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand objCommand = new PgSqlCommand();
                objCommand.Connection = conn_source;
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    string szukaj = @"insert into pozycja_zamowienia (art_id,zam_id,ilosc,cena,status, zrodlo, uzyt_id, uwagi, uzyt_id_rzo)
										values(:artid,:zamid,:ilosc,:cena,:stat, :zr, :uzid, :uwagi, :uzyt_id_rzo)";
                    objCommand.CommandText = szukaj;
                    objCommand.Parameters.AddWithValue("artid", art_id);
                    objCommand.Parameters.AddWithValue("zamid", zam_id);
                    objCommand.Parameters.AddWithValue("ilosc", ilosc);
                    objCommand.Parameters.AddWithValue("cena", cena);
                    objCommand.Parameters.AddWithValue("stat", status);
                    // A null zrodlo is stored as NULL. uzyt_id_rzo uses -1 as its "none" value,
                    // which is stored as NULL, so the left join in ZwrocPozycjeZamowienia yields a
                    // NULL uzyt_nazwa_rzo.
                    if (zrodlo == null)
                        objCommand.Parameters.AddWithValue("zr", DBNull.Value);
                    else
                        objCommand.Parameters.AddWithValue("zr", zrodlo);
                    objCommand.Parameters.AddWithValue("uzid", uzyt_id);
                    objCommand.Parameters.AddWithValue("uwagi", uwagi);
                    if (uzyt_id_rzo == -1)
                        objCommand.Parameters.AddWithValue("uzyt_id_rzo", DBNull.Value);
                    else
                        objCommand.Parameters.AddWithValue("uzyt_id_rzo", uzyt_id_rzo);
                    objCommand.ExecuteNonQuery();
                    // The recomputations run after the insert on the same connection and
                    // transaction, so they see the uncommitted new line. hasRemoveEmpty is false,
                    // so the order is never deleted on this path.
                    AktualizujWartoscZamowienia(zam_id, false, conn_source);
                    AktualizujIloscZamowieniaArtykulu(art_id, nr_magazynu, conn_source);
                    // Commit comes only after both recomputations succeed; a failure in either
                    // also rolls back the inserted line.
                    myTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLogi = new SVLog();
                    myLogi.ZapiszBlad("ZapiszPozycjeZamowienia", "zam_id = " + zam_id.ToString() + " art_id = " + art_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Recomputes an order's worth, or deletes the order when hasRemoveEmpty is true and the
        /// repository's CanCancelOrder agrees. CanCancelOrder is evaluated first and runs on every
        /// call, even when hasRemoveEmpty is false. Otherwise LoadOrderWorth supplies TotalWorth
        /// and TotalCost, which UpdateOrderWorth writes back for orderId. The repository is built
        /// on the caller's connection.
        /// </summary>
        private void AktualizujWartoscZamowienia(int orderId, bool hasRemoveEmpty, PgSqlConnection connection)
        {
            OrderRepository orderRepository = new OrderRepository(connection);

            if (orderRepository.CanCancelOrder(orderId) && hasRemoveEmpty)
            {
                orderRepository.DeleteOrder(orderId);
            }
            else
            {
                var result = orderRepository.LoadOrderWorth(orderId);
                var entity = new OrderWorthEntity()
                {
                    TotalWorth = result.TotalWorth,
                    TotalCost = result.TotalCost,
                    OrderId = orderId
                };
                orderRepository.UpdateOrderWorth(entity);
            }
        }

        /// <summary>
        /// Recomputes two counters for one article in one warehouse. The source is open,
        /// non-special orders (status_realizacji 'N', specjalne 'N') of the branch that owns the
        /// warehouse. ilosc1 sums ilosc of lines with status '1'. ilosc2 sums ilosc_zamowiona minus
        /// ilosc_zrealizowana of lines with status '0'. Example: status-1 lines totalling 4 plus
        /// status-0 lines with 10 ordered and 3 received give STAN_ZAMAWIANY 11 and STAN_ZAMOWIONY
        /// 7. Lines with any other status count toward neither counter.
        /// </summary>
        private void AktualizujIloscZamowieniaArtykulu(int art_id, int nr_magazynu, PgSqlConnection conn)
        {
            try
            {
                decimal ilosc1 = 0;
                decimal ilosc2 = 0;
                string szukaj = @"select sum(ilosc) from pozycja_zamowienia a JOIN zamowienie b ON a.zam_id = b.zam_id 
																						JOIN s_magazyn sm ON sm.filia_id = b.filia_id
																					where a.status = '1' and a.art_id = :aid AND b.specjalne = 'N' and status_realizacji = 'N' and sm.nr_magazynu=:nrmag";
                string szukaj2 = @"select sum(ilosc_zamowiona - ilosc_zrealizowana) from pozycja_zamowienia a JOIN zamowienie b ON a.zam_id = b.zam_id 
																									 JOIN s_magazyn sm ON sm.filia_id = b.filia_id	
																								where status = '0' and art_id = :aid AND b.specjalne = 'N' and status_realizacji = 'N' and sm.nr_magazynu=:nrmag";
                PgSqlCommand objCommand = new PgSqlCommand();
                objCommand.Connection = conn;
                // One parameter set serves both queries; only CommandText changes between them.
                objCommand.Parameters.AddWithValue("aid", art_id);
                objCommand.Parameters.AddWithValue("nrmag", nr_magazynu);
                objCommand.CommandText = szukaj;
                // sum() over no rows is NULL, which ExecuteScalar returns as DBNull. Its
                // ToString() is empty, so TryParse fails and the quantity stays 0. An article with
                // no open lines therefore gets both counters set to 0.
                decimal.TryParse(objCommand.ExecuteScalar().ToString(), out ilosc1);
                objCommand.CommandText = szukaj2;
                decimal.TryParse(objCommand.ExecuteScalar().ToString(), out ilosc2);
                // Both counters are written in one update of the article's row for this warehouse.
                // If no magazyn row exists, nothing is stored.
                PgSqlCommand cmd = new PgSqlCommand(@"update magazyn 
					  set 
						STAN_ZAMAWIANY = :stan_zamawiany,
						STAN_ZAMOWIONY = :stan_zamowiony
					  where 
						art_id = :aid and 
						nr_magazynu = :nrm", conn);
                cmd.Parameters.AddWithValue("aid", art_id);
                cmd.Parameters.AddWithValue("nrm", nr_magazynu);
                cmd.Parameters.AddWithValue("stan_zamawiany", ilosc1 + ilosc2);
                cmd.Parameters.AddWithValue("stan_zamowiony", ilosc2);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so the caller's catch rolls its transaction back
                // instead of committing partial counters.
                SVLog myLogi = new SVLog();
                myLogi.ZapiszBlad("AktualizujZamowienia", "art_id = " + art_id.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Cancels a whole order: status_realizacji becomes 'S', every line gets status -1, and
        /// then the counters of each article on the order are recomputed. Both states drop the
        /// order out of AktualizujIloscZamowieniaArtykulu's sums, which need status_realizacji 'N'
        /// and line status '0' or '1'.
        /// </summary>
        public bool UsunZamowienie(int zam_id, int nr_magazynu, int filia_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    string szukaj = @"update zamowienie set status_realizacji  = 'S' where zam_id = :zid";
                    string szukaj2 = @"update pozycja_zamowienia set status = -1 where zam_id = :zid";
                    PgSqlCommand cmd = new PgSqlCommand(szukaj, conn_source);
                    cmd.Parameters.AddWithValue("zid", zam_id);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = szukaj2;
                    cmd.ExecuteNonQuery();
                    // This must follow both updates, because only then does the recount, reading
                    // through this transaction, see the lines as cancelled.
                    AktualizujIloscUsunietaDlaArtykulu(zam_id, nr_magazynu, conn_source);
                    myTransaction.Commit();
                    SVSprzedaz logika = new SVSprzedaz();
                    // Called after Commit and outside the transaction; its return value is
                    // ignored.
                    logika.AnalizujStatusOczekujacych(filia_id);
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLogi = new SVLog();
                    myLogi.ZapiszBlad("UsunZamowienie", "zam_id = " + zam_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Usuwa dopisuje ilości zarezerwowane niezrealizowane
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="canReorder"></param>
        /// <param name="depotId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool UsunNiezrealizowanaCzescZamownienia(int orderId, bool canReorder, int depotId, int userId)
        {
            // Splits an order. A cancellation order is created from the original's snapshot. Lines
            // for which NotYetReleased() is true are moved to it whole. Lines for which
            // IsIncompletedRelease() is true are cut back to their accomplished quantity, and a
            // new line for the rest is added to the cancellation order. canReorder gives moved and
            // new lines status 1 or -1. Counters, worths and realisation are then recomputed, all
            // in one transaction; any failure rolls back, logs and returns false.
            using (PgSqlConnection connection = GetConnectionPostG())
            {
                OrderRepository orderRepository = new OrderRepository(connection);
                // The order and its lines are read before BeginTransaction, so the loop works from
                // that snapshot of quantities rather than re-reading rows inside the transaction.
                Order order = orderRepository.LoadOrder(orderId);
                List<OrderLine> lines = orderRepository.LoadLines(orderId);
                PgSqlTransaction myTransaction = connection.BeginTransaction();
                try
                {
                    // CreateCancellationOrder receives the connection as well as the snapshot. The
                    // id returned by InsertOrder becomes the target of every moved and new line.
                    var cancellationOrder = OrderService.CreateCancellationOrder(order.Snapshot(), userId, canReorder, connection);
                    var cancellationOrderId = orderRepository.InsertOrder(cancellationOrder);
                    foreach (OrderLine orderLine in lines)
                    {
                        // Whole-line move: OrderId, status and quantities are updated,
                        // OrderedQuantity drops to zero and TargetedQuantity is kept, so the line
                        // now belongs to the cancellation order. Lines matching neither check stay
                        // untouched but still get their counters recomputed below.
                        if (orderLine.NotYetReleased())
                        {
                            var orderLineEntity = new OrderLineEntity
                            {
                                OrderId = cancellationOrderId,
                                OrderLineStatus = canReorder ? 1 : -1,
                                TargetedQuantity = orderLine.TargetedQuantity,
                                OrderedQuantity = decimal.Zero,
                                OrderLineId = orderLine.OrderLineId
                            };
                            orderRepository.UpdateLine(orderLineEntity);
                        }
                        else if (orderLine.IsIncompletedRelease())
                        {
                            // Partial line: the cancellation order gets a new line for
                            // QuantityToDeliver() with the same article and price. The original
                            // line below keeps its status and has both TargetedQuantity and
                            // OrderedQuantity set to AccomplishedQuantity.
                            var cancellationOrderLineEntity = new OrderLineEntity
                            {
                                OrderId = cancellationOrderId,
                                OrderLineStatus = canReorder ? 1 : -1,
                                TargetedQuantity = orderLine.QuantityToDeliver(),
                                ArticleId = orderLine.ArticleId,
                                ArticlePrice = orderLine.ArticlePrice
                            };
                            orderRepository.InsertLine(cancellationOrderLineEntity);

                            var orderLineEntity = new OrderLineEntity
                            {
                                OrderId = orderId,
                                OrderLineStatus = orderLine.Status,
                                TargetedQuantity = orderLine.AccomplishedQuantity,
                                OrderedQuantity = orderLine.AccomplishedQuantity,
                                OrderLineId = orderLine.OrderLineId
                            };
                            orderRepository.UpdateLine(orderLineEntity);
                        }
                        // Runs for every loaded line after that line's update, using the depotId
                        // warehouse, so the counters reflect moved and trimmed quantities inside
                        // the same transaction.
                        AktualizujIloscZamowieniaArtykulu(orderLine.ArticleId, depotId, connection);
                    }

                    // przelicza wartość zamówienia
                    AktualizujWartoscZamowienia(orderId, true, connection);
                    // The original order was recomputed with hasRemoveEmpty true and may have been
                    // deleted if CanCancelOrder allowed it; the cancellation order is only
                    // recomputed. If the original was deleted, the realisation update on the next
                    // line matches no row.
                    AktualizujWartoscZamowienia(cancellationOrderId, false, connection);
                    AktualizujRealizacjeZamowienia(orderId, connection);

                    // The cancellation order's realisation is refreshed only when its lines got
                    // status 1. Lines with status -1 are excluded from that percentage.
                    if (canReorder) // przelicza realizację zamowienia
                    {
                        AktualizujRealizacjeZamowienia(cancellationOrderId, connection);
                    }

                    // Commit comes only after every line update and recomputation. A failure
                    // anywhere in the split, including deletion of the original, rolls all of it
                    // back.
                    myTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLogi = new SVLog();
                    myLogi.ZapiszBlad("UsunNiezrealizowanaCzescZamownienia", "zam_id = " + orderId + "nowe_zam = " + canReorder, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Recomputes counters for every article that has a line on the order, all in warehouse
        /// na_magazynu. An article on several lines is recomputed once per line, with the same
        /// result each time.
        /// </summary>
        private void AktualizujIloscUsunietaDlaArtykulu(int zam_id, int na_magazynu, PgSqlConnection conn)
        {
            PgSqlCommand cmd = new PgSqlCommand("select art_id,ilosc_zamowiona,ilosc from pozycja_zamowienia where zam_id = :zid", conn);
            cmd.Parameters.AddWithValue("zid", zam_id);
            PgSqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                AktualizujIloscZamowieniaArtykulu(int.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString()), na_magazynu, conn);
            }
            reader.Close();
        }

        /// <summary>
        /// Changes a line's quantities and remark, then recomputes worth, stock counters and
        /// realisation in one transaction. ilosc_zam is written to ilosc, and ilosc_potw to
        /// ilosc_zamowiona, which is the column used by the realisation percentage and the status-0
        /// counter. On failure the transaction rolls back, the error is logged and false is
        /// returned.
        /// </summary>
        public bool EdytujPozycjeZamowienia(int art_id, int nr_magazynu, int poz_id, int zam_id, decimal ilosc_zam, decimal ilosc_potw, int status_old, string uwagi)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    decimal iloscSTotalr = 0;
                    decimal iloscZTotalr = 0;
                    PgSqlCommand cmdTmp = new PgSqlCommand("select ilosc_zamowiona, ilosc, status from pozycja_zamowienia where id = :pid", conn_source);
                    cmdTmp.Parameters.AddWithValue("pid", poz_id);
                    PgSqlDataReader readerTmp = cmdTmp.ExecuteReader();
                    if (readerTmp.Read())
                    {
                        iloscSTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc_zamowiona")).ToString());
                        if (status_old != 2)
                            iloscZTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc")).ToString());
                    }
                    readerTmp.Close();

                    PgSqlCommand cmdZmien = new PgSqlCommand(@"update pozycja_zamowienia 
											set ilosc = :ilzam,
												ilosc_zamowiona = :ilpotw,
												uwagi = :uwagi
												where id = :pid", conn_source);
                    cmdZmien.Parameters.AddWithValue("ilzam", ilosc_zam);
                    cmdZmien.Parameters.AddWithValue("ilpotw", ilosc_potw);
                    cmdZmien.Parameters.AddWithValue("pid", poz_id);
                    cmdZmien.Parameters.AddWithValue("uwagi", uwagi);
                    cmdZmien.ExecuteNonQuery();
                    // Worth, counters and realisation all run after the update, so they read the
                    // new quantities within the transaction.
                    AktualizujWartoscZamowienia(zam_id, false, conn_source);
                    AktualizujIloscZamowieniaArtykulu(art_id, nr_magazynu, conn_source);
                    AktualizujRealizacjeZamowienia(zam_id, conn_source);
                    myTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLogi = new SVLog();
                    myLogi.ZapiszBlad("EdytujPozycjeZamowienia", "id = " + poz_id.ToString(), ex);

                    return false;
                }
            }
        }
        /// <summary>
        /// Deletes one line and recomputes the worth and the article's counters in one transaction.
        /// Realisation is not recomputed on this path, so realizacja_procentowo keeps its previous
        /// value until another path refreshes it.
        /// </summary>
        public bool UsunPozycjeZamowienia(int art_id, int nr_magazynu, int poz_id, int zam_id, decimal ilosc, decimal cena)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand objCommand = new PgSqlCommand();
                objCommand.Connection = conn_source;
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    objCommand.CommandText = "delete from pozycja_zamowienia where id = :pid";
                    objCommand.Parameters.AddWithValue("pid", poz_id);
                    objCommand.ExecuteNonQuery();
                    AktualizujWartoscZamowienia(zam_id, false, conn_source);
                    AktualizujIloscZamowieniaArtykulu(art_id, nr_magazynu, conn_source);
                    myTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLogi = new SVLog();
                    myLogi.ZapiszBlad("UsunPozycjeZamowienia", "id = " + poz_id.ToString() + " zam_id = " + zam_id.ToString(), ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Sets status_zamowienia and data_wyslania together in one statement; nothing else is
        /// recomputed.
        /// </summary>
        public void AktualizujStatusZamowienia(int zam_id, int status, DateTime data)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("update zamowienie set status_zamowienia = :status,data_wyslania  = :data where zam_id = :zid", conn_source);
                cmd.Parameters.AddWithValue("status", status);
                cmd.Parameters.AddWithValue("zid", zam_id);
                cmd.Parameters.AddWithValue("data", data);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores kontr_id_zam exactly as given. Unlike AktualizujDostawceZamowienia, a 0 is
        /// written as 0 rather than NULL.
        /// </summary>
        public void AktualizujKontrZam(int zam_id, int kontr_id_zam)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("update zamowienie set kontr_id_zam=:kid where zam_id = :zid", conn_source);
                cmd.Parameters.AddWithValue("zid", zam_id);
                cmd.Parameters.AddWithValue("kid", kontr_id_zam);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Edits a line's purchase data (cena_zakupu, ilosc_zamowiona, ilosc_zamowiona_mp, uwagi),
        /// then recomputes the article's counters and the order worth in one transaction. Any
        /// exception is rolled back and swallowed: no log entry is written, and the caller gets no
        /// result either way.
        /// </summary>
        public void EdytujZamowionePozycje(int poz_id, int art_id, int nr_magazynu, int zam_id, decimal cenaZakupu, decimal iloscZamowiona,
                                                    decimal iloscZamawiana, int status_old, int iloscZamowionaMP, string uwagi)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                PgSqlCommand objCommand = new PgSqlCommand();
                objCommand.Connection = conn_source;
                string szukaj = "";
                try
                {
                    decimal iloscSTotalr = 0;
                    decimal iloscZTotalr = 0;
                    szukaj = "select ilosc_zamowiona, ilosc, status from pozycja_zamowienia where id = :pid";
                    PgSqlCommand cmdTmp = new PgSqlCommand(szukaj, conn_source);
                    cmdTmp.Parameters.AddWithValue("pid", poz_id);
                    PgSqlDataReader readerTmp = cmdTmp.ExecuteReader();
                    if (readerTmp.Read())
                    {
                        iloscSTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc_zamowiona")).ToString());
                        if (readerTmp.GetValue(readerTmp.GetOrdinal("status")).ToString() == "2" && status_old == 0)
                        {
                            iloscZamawiana = 0;
                            iloscZTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc")).ToString());
                        }

                        if (readerTmp.GetValue(readerTmp.GetOrdinal("status")).ToString() == "0" && status_old == 1) //wstrzymane
                            iloscZTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc")).ToString());
                        if (readerTmp.GetValue(readerTmp.GetOrdinal("status")).ToString() == "1" && status_old == 0)
                            iloscZTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc")).ToString());
                        if (readerTmp.GetValue(readerTmp.GetOrdinal("status")).ToString() == "2" && status_old == 1) //wstrzymane
                        {
                            iloscZamawiana = 0;
                            iloscZTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc")).ToString());
                        }
                        if (readerTmp.GetValue(readerTmp.GetOrdinal("status")).ToString() == status_old.ToString())
                            iloscZTotalr = decimal.Parse(readerTmp.GetValue(readerTmp.GetOrdinal("ilosc")).ToString());
                    }
                    readerTmp.Close();
                    szukaj = @"update pozycja_zamowienia set cena_zakupu = :cz, ilosc_zamowiona = :il, ilosc_zamowiona_mp=:ilmp, uwagi = :uwagi where id = :pid";
                    objCommand.CommandText = szukaj;
                    objCommand.Parameters.AddWithValue("pid", poz_id);
                    objCommand.Parameters.AddWithValue("cz", cenaZakupu);
                    objCommand.Parameters.AddWithValue("il", iloscZamowiona);
                    objCommand.Parameters.AddWithValue("ilmp", iloscZamowionaMP);
                    objCommand.Parameters.AddWithValue("uwagi", uwagi);
                    objCommand.ExecuteNonQuery();
                    AktualizujIloscZamowieniaArtykulu(art_id, nr_magazynu, conn_source);
                    AktualizujWartoscZamowienia(zam_id, false, conn_source);
                    myTransaction.Commit();
                }
                catch
                {
                    myTransaction.Rollback();
                }
            }
        }


        /// <summary>
        /// Zwraca dane dostawcy on line
        /// </summary>
        /// <param name="dost_id">Id kontrahenta</param>
        /// <param name="filia_id">Id filii</param>
        /// <returns></returns>
        public DataTable ZwrocDaneDostawcyOnline(int dost_id, int filia_id)
        {
            // Returns the supplier's online rows plus the contractor's mpf and gp flags. A row
            // qualifies when it belongs to filia_id, or, for any branch, when the contractor's mpf
            // is 'N' and the row has an interfejs_id. One call can therefore return rows from
            // several branches.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"select dd.*,k.mpf, k.gp from dostawca_online dd, kontrahent k
								where dd.kontr_id = :did  and dd.kontr_id=k.kontr_id 
                                and ((k.mpf = 'N' and dd.interfejs_id is not null) or dd.filia_id = :fid)", conn_source);
                cmd.Parameters.AddWithValue("fid", filia_id);
                cmd.Parameters.AddWithValue("did", dost_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca tabelę z listą numerów katalogowych dostawcy on line
        /// </summary>
        /// <param name="dos_id">identyfikator dostawcy online</param>
        /// <returns></returns>
        public DataTable ZwrocNumeryDostawcyOnline(int dos_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                // Returns all catalogue number rows of one online supplier, unfiltered and
                // unsorted.
                PgSqlCommand cmd = new PgSqlCommand(@"select * from dost_online_numery where dos_id=:dosid", conn_source);
                cmd.Parameters.AddWithValue("dosid", dos_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        public int ZwrocKontrIdDlaInterfejsu(int nr_interfejsu)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"select * from dostawca_online where interfejs_id=:nr_interfejsu", conn_source);
                cmd.Parameters.AddWithValue("nr_interfejsu", nr_interfejsu);
                int result = 0;
                // ExecuteScalar returns the first column of the first row of "select *", so the
                // result is whatever column comes first in dostawca_online, taken from the first
                // row with this interfejs_id. No row gives null, and result stays 0. A NULL value
                // gives DBNull, whose empty ToString() fails TryParse and also leaves 0.
                object search = cmd.ExecuteScalar();
                if (search != null)
                    int.TryParse(search.ToString(), out result);

                return result;
            }
        }

        /// <summary>
        /// Wywołuje procedurę oznaczania numeru katalogowego jako domyślny
        /// </summary>
        /// <param name="dos_id"></param>
        /// <param name="dostnumery_id"></param>
        /// <returns></returns>
        public bool UstawGlowneNumery(int dos_id, int dostnumery_id)
        {
            // Makes dostnumery_id the supplier's only main number. First every number of dos_id is
            // set to 'N', then the chosen one to 'T'; running them the other way round would clear
            // the new flag again. Both statements share one transaction, so a failure rolls back
            // to the previous flags and returns false. Both ids are ints concatenated into the
            // SQL.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand("update dost_online_numery set glowne='N' where dos_id=" + dos_id.ToString(), conn_source);
                    cmd.ExecuteNonQuery();
                    cmd = new PgSqlCommand("update dost_online_numery set glowne='T' where dostnumery_id=" + dostnumery_id.ToString(), conn_source);
                    cmd.ExecuteNonQuery();
                    myTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLog = new SVLog();
                    myLog.ZapiszBlad("UstawGlowneNumery", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Zapisuje listę numerów katalogowych powiązanych z dostawca on line
        /// </summary>
        /// <param name="dos_id"></param>
        /// <param name="dtNumery"></param>
        /// <returns></returns>
        public bool ZapiszNumeryDostawcyOnLine(int dos_id, DataTable dtNumery)
        {
            // Synchronises one supplier's stored numbers with dtNumery in one transaction. Stored
            // ids missing from the table are deleted, rows with a positive dostnumery_id are
            // updated, and all other rows are inserted as new. Example: stored 1, 2, 3 and a table
            // holding 2, 3 and a row with id 0 deletes 1, updates 2 and 3, and inserts one row. An
            // update that matches no row is not reported.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    // Current ids are loaded before any insert, so deletions are decided only
                    // against rows that already existed. Newly inserted ids, absent from dtNumery,
                    // would otherwise be deleted.
                    PgSqlCommand cmd = new PgSqlCommand("select dostnumery_id from dost_online_numery where dos_id=:dosid", conn_source);
                    cmd.Parameters.AddWithValue("dosid", dos_id);
                    DataSet dsTmp = new DataSet();
                    new PgSqlDataAdapter(cmd).Fill(dsTmp);
                    PgSqlCommand cmdDel = new PgSqlCommand("delete from dost_online_numery where dostnumery_id=:dnumid", conn_source);
                    // Each command is prepared once with typed parameters and reused; only the
                    // values change per row.
                    cmdDel.Parameters.Add("dnumid", PgSqlType.Int);
                    foreach (DataRow rTmp in dsTmp.Tables[0].Rows)
                    {
                        // DataTable.Select uses its own filter syntax; the stored id is an
                        // integer, so the filter reads like dostnumery_id=5. A stored row is kept
                        // when at least one table row matches it.
                        if (dtNumery.Select("dostnumery_id=" + rTmp["dostnumery_id"].ToString()).Length == 0)
                        {
                            cmdDel.Parameters["dnumid"].Value = rTmp["dostnumery_id"];
                            cmdDel.ExecuteNonQuery();
                        }
                    }

                    PgSqlCommand cmdUpd = new PgSqlCommand("update dost_online_numery set fiks=:fiks, cyvedor=:cyvedor, pin=:pin, nazwa=:nazwa, glowne=:glowne where dostnumery_id=:dnumid", conn_source);
                    cmdUpd.Parameters.Add("fiks", PgSqlType.VarChar);
                    cmdUpd.Parameters.Add("cyvedor", PgSqlType.VarChar);
                    cmdUpd.Parameters.Add("pin", PgSqlType.VarChar);
                    cmdUpd.Parameters.Add("nazwa", PgSqlType.VarChar);
                    cmdUpd.Parameters.Add("glowne", PgSqlType.VarChar);
                    cmdUpd.Parameters.Add("dnumid", PgSqlType.Int);
                    PgSqlCommand cmdIns = new PgSqlCommand(@"insert into dost_online_numery(dos_id, fiks, cyvedor, pin, nazwa, glowne)
									    	values (:dosid, :fiks, :cyvedor, :pin, :nazwa, :glowne)", conn_source);
                    // dos_id is bound once for all inserts, so every new row belongs to the
                    // supplier being saved.
                    cmdIns.Parameters.AddWithValue("dosid", dos_id);
                    cmdIns.Parameters.Add("fiks", PgSqlType.VarChar);
                    cmdIns.Parameters.Add("cyvedor", PgSqlType.VarChar);
                    cmdIns.Parameters.Add("pin", PgSqlType.VarChar);
                    cmdIns.Parameters.Add("nazwa", PgSqlType.VarChar);
                    cmdIns.Parameters.Add("glowne", PgSqlType.VarChar);
                    foreach (DataRow r in dtNumery.Rows)
                    {
                        // ToInt on the cell decides between update and insert, so new rows in
                        // dtNumery need an id of 0 or less.
                        if (r["dostnumery_id"].ToInt() > 0)
                        {
                            cmdUpd.Parameters["fiks"].Value = r["fiks"];
                            cmdUpd.Parameters["cyvedor"].Value = r["cyvedor"];
                            cmdUpd.Parameters["pin"].Value = r["pin"];
                            cmdUpd.Parameters["nazwa"].Value = r["nazwa"];
                            cmdUpd.Parameters["glowne"].Value = r["glowne"];
                            cmdUpd.Parameters["dnumid"].Value = r["dostnumery_id"];
                            cmdUpd.ExecuteNonQuery();
                        }
                        else
                        {
                            cmdIns.Parameters["fiks"].Value = r["fiks"];
                            cmdIns.Parameters["cyvedor"].Value = r["cyvedor"];
                            cmdIns.Parameters["pin"].Value = r["pin"];
                            cmdIns.Parameters["nazwa"].Value = r["nazwa"];
                            cmdIns.Parameters["glowne"].Value = r["glowne"];
                            cmdIns.ExecuteNonQuery();
                        }
                    }

                    myTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLog = new SVLog();
                    myLog.ZapiszBlad("ZapiszNumeryDostawcyOnLine", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Sprawdza czy numer dostawcy wykorzystany jest na dowolnym zamówieniu
        /// </summary>
        /// <param name="dostnumery_id"></param>
        /// <returns></returns>
        public bool SprawdzUzycieNumerowDostawcyOnLine(int dostnumery_id)
        {
            // Returns true only when the scalar is "1", meaning at least one order references
            // dostnumery_id. ExecuteScalar reads only the first row, so several referencing orders
            // still give a single 1.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("select 1 from zamowienie where dostnumery_id=" + dostnumery_id.ToString(), conn_source);
                object result = cmd.ExecuteScalar();
                if (result.IsNotEmpty() && result.ToString() == "1")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Zwraca dane dostawcy on line na potrzeby obsługi zamówień przez MPF
        /// </summary>
        /// <param name="filia_id">Id filii</param>
        /// <returns></returns>
        public DataTable ZwrocDostawceMPF(int filia_id)
        {
            // Returns the branch's online suppliers where both the supplier row and its contractor
            // have AKTYWNY 'T' and the contractor has mpf = 'T'. ZwrocDostawceMPFGlownaFilia
            // reuses this for the main branch.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"select dod.*,k.mpf, k.gp from dostawca_online dod, kontrahent k
								where dod.kontr_id=k.kontr_id and dod.AKTYWNY='T'and k.AKTYWNY='T' and k.mpf='T' and dod.filia_id=:fid",
                    conn_source);
                cmd.Parameters.AddWithValue("fid", filia_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca dostawce online z główną filią MPF wraz z głównym numerem katalogowym
        /// </summary>
        /// <param name="filia_id">Id filii</param>
        /// <returns></returns>
        public DataTable ZwrocDostawceMPFGlowneNumery(int filia_id)
        {
            // Uses the same branch and mpf filter, joined to numbers with glowne = 'T'. A supplier
            // without a main number is left out, and one with several main numbers appears once
            // per number.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"select dod.*, don.fiks, don.cyvedor, don.pin from dostawca_online dod, dost_online_numery don, kontrahent k
								where k.kontr_id=dod.kontr_id and dod.dos_id=don.dos_id and dod.AKTYWNY='T'and k.mpf='T' and dod.filia_id=:fid and don.glowne='T'",
                    conn_source);
                cmd.Parameters.AddWithValue("fid", filia_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca dane dostawcy on line na potrzeby obsługi zamówień przez GP
        /// </summary>
        /// <param name="filia_id">Id filii</param>
        /// <returns></returns>
        public DataTable ZwrocDostawceGP(int filia_id)
        {
            // Same as ZwrocDostawceMPF, with gp = 'T' in place of mpf = 'T'.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"select dod.*,k.mpf,k.gp from dostawca_online dod, kontrahent k
								where dod.kontr_id=k.kontr_id and dod.AKTYWNY='T'and k.AKTYWNY='T' and k.gp='T' and dod.filia_id=:fid",
                    conn_source);
                cmd.Parameters.AddWithValue("fid", filia_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca dane dostawcy on line na potrzeby obsługi zamówień przez MPF, ale dla głównej filii
        /// </summary>
        /// <returns></returns>
        public DataTable ZwrocDostawceMPFGlownaFilia()
        {
            // Looks up the branch flagged centrala = 'T' and delegates to ZwrocDostawceMPF, which
            // opens a second connection while this one is still open. If no branch is flagged,
            // ExecuteScalar returns null and MainBranchNotConfiguredException is raised. If
            // several are flagged, the first row returned is used. The (int) cast is an unboxing
            // conversion, so filia_id must come back as a 32-bit integer.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("select filia_id from s_filia where centrala='T'", conn_source);
                object result = cmd.ExecuteScalar();
                if (result == null)
                    throw new MainBranchNotConfiguredException();
                return ZwrocDostawceMPF((int)result);
            }
        }
        /// <summary>
        /// Sets a line's status and recomputes the article's counters. The status decides which sum
        /// the line falls into: '1' counts only toward STAN_ZAMAWIANY, '0' toward both counters,
        /// and any other value toward neither.
        /// </summary>
        public void AktualizujStatusPozycji(int poz_id, int art_id, int nr_magazynu, int status)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"update pozycja_zamowienia set status = :stat where id = :pid", conn_source);
                cmd.Parameters.AddWithValue("pid", poz_id);
                cmd.Parameters.AddWithValue("stat", status);
                cmd.ExecuteNonQuery();
                AktualizujIloscZamowieniaArtykulu(art_id, nr_magazynu, conn_source);
            }
        }

        /// <summary>
        /// Updates the supplier's online settings for one branch, matched by kontr_id and filia_id.
        /// When no row matched and aktywny is 'T', it inserts one instead. Example: an inactive
        /// supplier ('N') with no row for the branch is not created, and true is still returned.
        /// The insert reuses the same command and its already bound parameters, so both statements
        /// store identical values. Any exception returns false without logging.
        /// </summary>
        public bool ZapiszDostawceOnline(int dost_id, string ws1, string ws2, char aktywny, char pobierzDok, int filia_id, string ediMpRef, string ediStd, char sprawdzStanCene, string k_fiks, string k_cyvedor, string k_pin)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"update dostawca_online set
									adres_ws1 = :ws1,
									adres_ws2 = :ws2,
									aktywny = :akt,
									pobierz_dokumenty = :dok,
									edi_mp_ref = :edimpref,
									edi_std = :edistd,
									k_fiks = :fiks,
									k_cyvedor = :cyvedor,
									k_pin = :pin,
									sprawdzaj_stan_cene = :sprsc
					where kontr_id = :did and filia_id=:fid", conn_source);
                cmd.Parameters.AddWithValue("ws1", ws1);
                cmd.Parameters.AddWithValue("ws2", ws2);
                cmd.Parameters.AddWithValue("akt", aktywny);
                cmd.Parameters.AddWithValue("dok", pobierzDok);
                cmd.Parameters.AddWithValue("did", dost_id);
                cmd.Parameters.AddWithValue("fid", filia_id);
                cmd.Parameters.AddWithValue("edimpref", ediMpRef);
                cmd.Parameters.AddWithValue("edistd", ediStd);
                cmd.Parameters.AddWithValue("sprsc", sprawdzStanCene);
                cmd.Parameters.AddWithValue("fiks", k_fiks);
                cmd.Parameters.AddWithValue("cyvedor", k_cyvedor);
                cmd.Parameters.AddWithValue("pin", k_pin);

                try
                {
                    if (cmd.ExecuteNonQuery() == 0 && aktywny == 'T')
                    {
                        cmd.CommandText = @"insert into dostawca_online
											(kontr_id, adres_ws1, adres_ws2, aktywny,pobierz_dokumenty, filia_id, edi_mp_ref, edi_std, k_fiks, k_cyvedor, k_pin, sprawdzaj_stan_cene)
										 values
											(:did,:ws1,:ws2,:akt,:dok,:fid,:edimpref, :edistd, :fiks, :cyvedor, :pin, :sprsc)";
                        cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Returns 0 without deleting when any order refers to one of the supplier's numbers.
        /// Returns 1 after deleting the numbers and then the supplier row in one transaction.
        /// Returns -1 after rollback and logging on an error. The numbers are deleted before the
        /// supplier row they point to through dos_id.
        /// </summary>
        public int UsunDostawceOnline(int dos_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlTransaction myTransaction = conn_source.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand("select 1 from zamowienie z where exists (select * from dost_online_numery where z.dostnumery_id=dostnumery_id and dos_id=" + dos_id.ToString() + ")", conn_source);
                    object result = cmd.ExecuteScalar();
                    // A single referencing order is enough to block deletion; the transaction is
                    // rolled back before returning 0, so nothing changes.
                    if (result.IsNotEmpty() && result.ToString() == "1")
                    {
                        myTransaction.Rollback();
                        return 0;
                    }

                    cmd = new PgSqlCommand("delete from dost_online_numery where dos_id=" + dos_id.ToString(), conn_source);
                    cmd.ExecuteNonQuery();
                    cmd = new PgSqlCommand("delete from dostawca_online where dos_id=" + dos_id.ToString(), conn_source);
                    cmd.ExecuteNonQuery();

                    myTransaction.Commit();
                    return 1;
                }
                catch (Exception ex)
                {
                    myTransaction.Rollback();
                    SVLog myLog = new SVLog();
                    myLog.ZapiszBlad("UsunDostawceOnline", "", ex);
                    return -1;
                }
            }
        }
        /// <summary>
        /// aktualizuje zamowienia
        /// </summary>
        /// <param name="pozpz_id">pozycja poczatkowa</param>
        /// <param name="art_id">id artykulu</param>
        /// <param name="nr_magazynu">nr mag ag</param>
        /// <param name="ilosc">ilosc</param>
        /// <param name="kontr_id">id kontrahenta</param>
        /// <param name="conn_source">polaczenie</param>
        /// <param name="iAktualizacja_zamowien">znacznik czy aktualizowac zamowienia</param>
        internal void AktualizujZamowienia(int pozpz_id, int art_id, int nr_magazynu, decimal ilosc, int kontr_id, PgSqlConnection conn_source, char iAktualizacja_zamowien)
        {
            // Spreads a received quantity (ilosc, from receipt line pozpz_id) over open lines of
            // the article ordered from kontr_id, lowest zam_id and line id first. Each line takes
            // at most its outstanding ilosc_zamowiona minus ilosc_zrealizowana. Each touched line
            // gets a poz_zrodlo_zam row linking it to pozpz_id and has its order's realisation
            // recomputed. The method runs on the caller's connection and transaction, and errors
            // are logged and rethrown.
            string szukaj = @"select poz.id,ilosc_zamowiona,ilosc_zrealizowana,zam.zam_id
							   from zamowienie zam,pozycja_zamowienia poz 
							  where poz.zam_id = zam.zam_id 
								and art_id = :aid 
								and kontr_id =:kid 
								and ilosc_zamowiona > ilosc_zrealizowana
								and status <> '-1' 
							  order by zam.zam_id, poz.id ";

            try
            {
                #region Sprawdzanie dostawcy
                // With kejparts set, contractor 5 is matched as 1. The substitution happens before
                // binding, so the line query uses the replaced id.
                if (kejparts && kontr_id == 5)
                    kontr_id = 1;
                #endregion //Sprawdzanie dostawcy
                PgSqlCommand cmd = new PgSqlCommand(szukaj, conn_source);
                cmd.Parameters.AddWithValue("aid", art_id);
                cmd.Parameters.AddWithValue("kid", kontr_id);
                PgSqlDataReader reader = cmd.ExecuteReader();
                decimal ilosc1 = 0;
                decimal ilosc2 = 0;
                while (reader.Read())
                {
                    ilosc2 = reader.GetDecimal(1) - reader.GetDecimal(2);
                    if (ilosc2 >= ilosc)
                        ilosc1 = ilosc;
                    else
                        ilosc1 = ilosc2;
                    ilosc -= ilosc1;
                    // aktualizuj ilosc zrealizowana
                    PgSqlCommand cmdUpd = new PgSqlCommand(
                        "update pozycja_zamowienia set ilosc_zrealizowana = ilosc_zrealizowana + :ilZr where id = :pid",
                        conn_source);
                    cmdUpd.Parameters.AddWithValue("ilZr", ilosc1);
                    cmdUpd.Parameters.AddWithValue("pid", reader.GetDecimal(0));
                    cmdUpd.ExecuteNonQuery();
                    // zapisz zrodlo
                    PgSqlCommand cmdIns = new PgSqlCommand(
                        "insert into poz_zrodlo_zam (pozzam_id,pozpz_id) values (:pozzam_id,:pozpz_id)", conn_source);
                    cmdIns.Parameters.AddWithValue("pozzam_id", reader.GetDecimal(0));
                    cmdIns.Parameters.AddWithValue("pozpz_id", pozpz_id);
                    cmdIns.ExecuteNonQuery();
                    // aktualizuj zrealizowane
                    AktualizujRealizacjeZamowienia(int.Parse(reader["zam_id"].ToString()), conn_source);
                    if (ilosc == 0)
                        break;
                }
                reader.Close();
                // Counters are refreshed only when the last allocation was non-zero. With no
                // matching lines, or a zero quantity, ilosc1 stays 0 and the counters are left as
                // they are.
                if (ilosc1 != 0)
                    AktualizujIloscZamowieniaArtykulu(art_id, nr_magazynu, conn_source);

            }
            catch (Exception ex)
            {
                var myLogi = new SVLog();
                myLogi.ZapiszBlad("AktualizujZamowienia", "pozpz_id = " + pozpz_id + "art_id = " + art_id, ex);
                throw;
            }
        }

        /// <summary>
        /// Sets realizacja_procentowo to round(sum received / sum ordered * 100, 2) over lines with
        /// a status other than -1 and a positive ilosc_zamowiona; with no such lines, coalesce
        /// stores 0. Example: 10 and 10 ordered with 10 and 5 received gives 75.00. The percentage
        /// must be written first because the next two statements read it: 100 or more sets
        /// status_realizacji to 'Z', anything less sets 'N'. An order marked 'S' therefore leaves
        /// that state whenever this runs.
        /// </summary>
        private void AktualizujRealizacjeZamowienia(int zam_id, PgSqlConnection conn_source)
        {
            PgSqlCommand cmdZam = new PgSqlCommand();
            cmdZam.Connection = conn_source;
            cmdZam.Parameters.AddWithValue("zid", zam_id);
            cmdZam.CommandText = @"update zamowienie z set realizacja_procentowo  = 
									coalesce((select round(sum(ilosc_zrealizowana)/sum(ilosc_zamowiona) * 100,2) 
									from pozycja_zamowienia poz where poz.status <> '-1' and z.zam_id = poz.zam_id and ilosc_zamowiona > 0),0)
									where zam_id = :zid";
            cmdZam.ExecuteNonQuery();
            cmdZam.CommandText = "update zamowienie set status_realizacji = 'Z' where zam_id = :zid and realizacja_procentowo >= 100";
            cmdZam.ExecuteNonQuery();
            cmdZam.CommandText = "update zamowienie set status_realizacji = 'N' where zam_id = :zid and realizacja_procentowo < 100";
            cmdZam.ExecuteNonQuery();
        }

        /// <summary>
        /// Zwraca listę artykułów oczekujących do zamówienia
        /// </summary>
        /// <param name="filia_id">Id filii</param>
        /// <returns></returns>
        public DataTable ZwrocListeOczekujacychDoZamowienia(int filia_id)
        {
            // AnalizujStatusOczekujacych runs first for the branch. When it returns false, the
            // method returns null instead of a table, so callers must handle null.
            SVSprzedaz logika = new SVSprzedaz();
            if (!logika.AnalizujStatusOczekujacych(filia_id)) return null;
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                // Sums line quantities of documents with rodzaj 'O' in the branch whose znacznik
                // has neither bit value 2 nor 4 set; e.g. 1 passes and 6 does not. Rows are
                // grouped per article and also per uzyt_id, cena_zakupu_srednia and
                // ilosc_sprzedazna, so one article can yield several rows. Articles without a
                // leading supplier get id 0 and skrot 'brak dostawcy'. filia_id is an int
                // concatenated into the SQL.
                PgSqlDataAdapter da = new PgSqlDataAdapter(@"select 
                                    coalesce(art.ID_DOSTAWCY_WIODACEGO, 0) id_dostawcy_wiodacego,
                                    coalesce(K.SKROT, 'brak dostawcy') skrot, 
                                    art.art_id,sum(p.ilosc) as ilosc,
                                    mag.cena_zakupu_srednia, 
                                    p.uzyt_id, 
                                    art.ilosc_sprzedazna
								from dokument_mag dm, 
                                    pozycja p,
                                    artykul art 
                                    left outer join kontrahent k on art.Id_Dostawcy_Wiodacego = k.kontr_id, 
                                    magazyn mag
								where dm.dokmag_id=p.dokmag_id					    
    							and art.art_id = mag.art_id
  									and mag.nr_magazynu = dm.nr_magazynu
									and p.art_id = art.art_id
									and dm.rodzaj='O' 
									and (p.znacznik & 2)=0  " + @"
                                    and (p.znacznik & 4)=0" + @"
									and dm.filia_id = " + filia_id.ToString() +
                                    " group by art.art_id,art.id_dostawcy_wiodacego,k.skrot,mag.cena_zakupu_srednia,p.uzyt_id, art.ilosc_sprzedazna"

                                    , conn_source);
                da.Fill(ds);
                return ds.Tables[0];
            }
        }
        public void AktualizujDostawceZamowienia(int zam_id, int kontr_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                // A kontr_id of 0 clears the supplier by storing NULL.
                PgSqlCommand cmd = new PgSqlCommand("update zamowienie set kontr_id = :kid where zam_id = :zid", conn_source);
                if (kontr_id != 0)
                    cmd.Parameters.AddWithValue("kid", kontr_id);
                else
                    cmd.Parameters.AddWithValue("kid", DBNull.Value);
                cmd.Parameters.AddWithValue("zid", zam_id);
                cmd.ExecuteNonQuery();
            }
        }
        public void AktualizujDostNumery(int zam_id, int dostnumery_id)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                // dostnumery_id is stored as given; 0 is not mapped to NULL.
                PgSqlCommand cmd = new PgSqlCommand("update zamowienie set dostnumery_id = :dnid where zam_id = :zid", conn_source);
                cmd.Parameters.AddWithValue("dnid", dostnumery_id);
                cmd.Parameters.AddWithValue("zid", zam_id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the stock condition for the min/max list when no date range is used. Without
        /// zam_do_max_bez_min, it selects articles at or below a positive minimum. With it, it
        /// selects articles at or below the maximum, with no positivity check. uwzgledniaj_WZ
        /// subtracts STAN_WZ first. Example: total 5, WZ 2 and minimum 4 qualifies with WZ (3 ≤ 4)
        /// but not without it (5 &gt; 4). Each fragment starts with "and" so it can follow the
        /// existing conditions.
        /// </summary>
        private string ZwrocQueryDlaStanuMinimalnego(bool zam_do_max_bez_min, bool uwzgledniaj_WZ)
        {
            string szukaj = null;

            if (!zam_do_max_bez_min)
            {
                if (uwzgledniaj_WZ)
                    szukaj = "and M.STAN_CALKOWITY - M.STAN_WZ <= M.STAN_MINIMALNY AND STAN_MINIMALNY > 0";
                else
                    szukaj = "and M.STAN_CALKOWITY <= M.STAN_MINIMALNY AND STAN_MINIMALNY > 0";
            }
            else
            {
                if (uwzgledniaj_WZ)
                    szukaj = " and M.STAN_CALKOWITY - M.STAN_WZ <= M.STAN_MAKSYMALNY";
                else
                    szukaj = "and M.STAN_CALKOWITY <= M.STAN_MAKSYMALNY";
            }

            return szukaj;
        }

        /// <summary>
        /// Proposes order quantities per article for warehouse nr_mag. The SQL picks active
        /// articles without a replacement that meet the stock condition, optionally narrowed to one
        /// leading supplier, one prefix and a rotation list. The loop then computes ILOSC and keeps
        /// only rows above 0. prefiks must not be null; empty means no prefix filter. filiaId
        /// drives the outstanding-order deduction, and nr_mag drives the stock.
        /// </summary>
        public DataTable ZwrocListeZamowieniaMinMax(int dost_id, int nr_mag, string prefiks,
            bool uwzglednij_zam, bool uwzglednij_opakowanie, bool zam_do_max, bool uwzgledniaj_WZ, bool zam_do_max_bez_min,
            DateTime dataOd, DateTime dataDo, int filiaId, string rotacja)
        {
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                // This fragment is used only by the plain query; the date-range query below
                // replaces szukaj and builds its own condition.
                string sqlsetsearch = ZwrocQueryDlaStanuMinimalnego(zam_do_max_bez_min, uwzgledniaj_WZ);
                string szukaj = @"select A.ART_ID,coalesce(A.ID_DOSTAWCY_WIODACEGO, 0) id_dostawcy_wiodacego ,coalesce(K.SKROT, 'brak dostawcy') skrot, M.STAN_MINIMALNY ILOSC ,M.STAN_MAKSYMALNY, A.ILOSC_W_OPAKOWANIU_A,M.STAN_CALKOWITY, M.STAN_WZ , m.cena_zakupu_srednia, a.ilosc_sprzedazna
										from ARTYKUL A left outer join kontrahent K on A.Id_Dostawcy_Wiodacego = k.kontr_id, MAGAZYN M
										where A.ART_ID = M.ART_ID and a.aktywny = 'T' and a.id_zastepnika is null 										
										" + sqlsetsearch + @"
										and M.NR_MAGAZYNU = :nrm ";
                // With a date range (dataOd given), STAN_WZ is replaced by the sum of 'W' document
                // lines in that range for this warehouse; :dataOd and :dataDo are bound below.
                if (dataOd != DateTime.MinValue)
                {
                    // With a date range, the stock condition is built inline and always subtracts
                    // the range's sum, whatever uwzgledniaj_WZ says; its maximum variant also
                    // needs STAN_MAKSYMALNY > 0. Only 'W' lines with a status other than 'S'
                    // count, and only when their sales document is missing or has status 'Z'.
                    szukaj = @"select 
                          A.ART_ID,
                          coalesce(A.ID_DOSTAWCY_WIODACEGO, 0) id_dostawcy_wiodacego ,
                          coalesce(K.SKROT, 'brak dostawcy') skrot, 
                          M.STAN_MINIMALNY ILOSC ,
                          M.STAN_MAKSYMALNY, 
                          A.ILOSC_W_OPAKOWANIU_A,
                          M.STAN_CALKOWITY,
                          coalesce(stanWz.STAN_WZ,0) STAN_WZ , 
                          m.cena_zakupu_srednia,
										a.ilosc_sprzedazna
                        from  MAGAZYN M,
                          ARTYKUL A left outer join kontrahent K on A.Id_Dostawcy_Wiodacego = k.kontr_id
										left outer join
                          (SELECT 
                              p.art_id, Sum(p.ilosc) STAN_WZ  
                            FROM 
                              dokument_mag dm JOIN pozycja p ON 
                                dm.dokmag_id = p.dokmag_id 
                              LEFT OUTER JOIN dokument_sp ds ON 
                                ds.doksp_id = p.doksp_id     
                            WHERE  
                              dm.data_wystawienia >= :dataOd AND 
                              dm.data_wystawienia <= :dataDo AND 
                              dm.rodzaj = 'W' AND
                              coalesce(ds.status, 'Z') = 'Z' and
										p.status<>'S'
                              AND dm.nr_magazynu = :nrm  
                            GROUP BY p.art_id) stanWz on stanWz.art_id = a.art_id
                        where 
                          A.ART_ID = M.ART_ID
										and a.aktywny = 'T' 
										and a.id_zastepnika is null                                                   
                          and M.NR_MAGAZYNU = :nrm ";
                    if (!zam_do_max_bez_min)
                        szukaj += @" and M.STAN_CALKOWITY - coalesce(stanWz.STAN_WZ,0) <= M.STAN_MINIMALNY AND M.STAN_MINIMALNY > 0 ";
                    else
                        szukaj += @" and M.STAN_CALKOWITY - coalesce(stanWz.STAN_WZ,0) <= M.STAN_MAKSYMALNY AND M.STAN_MAKSYMALNY > 0 ";
                }

                // Each optional filter is appended here, and its parameter is bound further down
                // under the same condition. The two blocks must stay in step, or a referenced
                // parameter goes unbound.
                if (dost_id != 0)
                    szukaj += " and A.ID_DOSTAWCY_WIODACEGO = :did ";

                if (prefiks.Length != 0)
                    szukaj += " and a.prefiks = :prefiks ";

                if (!string.IsNullOrEmpty(rotacja))
                {
                    // rotacja is spliced into IN (...), so it must be a comma list of integers or
                    // single-quoted texts without quotes or backslashes, e.g. "1, 2" or "'A','B'".
                    // Anything else throws ArgumentException.
                    if (!Regex.IsMatch(rotacja, @"^\s*('[^'\\]*'|\d+)(\s*,\s*('[^'\\]*'|\d+))*\s*$"))
                        throw new ArgumentException("Niepoprawna lista rotacji.", "rotacja");
                    szukaj += " and a.rotacja in (" + rotacja + ") ";
                }

                PgSqlCommand cmd = new PgSqlCommand(szukaj, conn_source);
                cmd.Parameters.AddWithValue("nrm", nr_mag);
                if (dost_id != 0)
                    cmd.Parameters.AddWithValue("did", dost_id);
                if (prefiks.Length != 0)
                    cmd.Parameters.AddWithValue("prefiks", prefiks);
                if (dataOd != DateTime.MinValue)
                {
                    cmd.Parameters.AddWithValue("dataOd", dataOd);
                    cmd.Parameters.AddWithValue("dataDo", dataDo);
                }
                PgSqlDataAdapter adap = new PgSqlDataAdapter(cmd);
                adap.Fill(ds);
                DataTable tt = ds.Tables[0];
                // Clone copies only the schema; ImportRow below copies each kept row with its
                // adjusted ILOSC.
                DataTable temp = tt.Clone();
                foreach (DataRow r in tt.Rows)
                {
                    int dost = 0;
                    int.TryParse(r["ID_DOSTAWCY_WIODACEGO"].ToString(), out dost);
                    // ILOSC starts as STAN_MINIMALNY (aliased in the SQL) or, with zam_do_max, as
                    // STAN_MAKSYMALNY. Example: maximum 20, 3 outstanding, total 6 and WZ 1 with
                    // uwzgledniaj_WZ gives 20 - 3 = 17, then stock 5 leaves 12. With packages of
                    // 5, the remainder 2 rounds 12 up to 15. A result of 0 or less drops the row.
                    if (zam_do_max)
                        r["ILOSC"] = r["STAN_MAKSYMALNY"];
                    if (uwzglednij_zam)
                    {
                        // Runs one extra query per row on the open connection. It sums outstanding
                        // quantities across the whole branch, not just this warehouse.
                        decimal ilosciNaZam = ZwrocIloscNaZam(filiaId, int.Parse(r["ART_ID"].ToString()), conn_source);
                        r["ILOSC"] = decimal.Parse(r["ILOSC"].ToString()) - ilosciNaZam;
                    }

                    decimal stanu = 0;
                    // The stock subtracted follows uwzgledniaj_WZ. With a date range, STAN_WZ
                    // holds the range sum rather than the stored counter.
                    if (uwzgledniaj_WZ)
                        stanu = decimal.Parse(r["STAN_CALKOWITY"].ToString()) - decimal.Parse(r["STAN_WZ"].ToString());
                    else
                        stanu = decimal.Parse(r["STAN_CALKOWITY"].ToString());
                    r["ILOSC"] = decimal.Parse(r["ILOSC"].ToString()) - stanu;
                    if (uwzglednij_opakowanie)
                    {
                        // Rounds up to a whole package only for a positive quantity and a non-zero
                        // package size. An exact multiple is left alone, e.g. 10 with packages of
                        // 5 stays 10.
                        if (decimal.Parse(r["ILOSC_W_OPAKOWANIU_A"].ToString()) != 0)
                            if (decimal.Parse(r["ILOSC"].ToString()) > 0)
                                if (decimal.Parse(r["ILOSC"].ToString()) % decimal.Parse(r["ILOSC_W_OPAKOWANIU_A"].ToString()) != 0)
                                    r["ILOSC"] = decimal.Parse(r["ILOSC"].ToString()) + (decimal.Parse(r["ILOSC_W_OPAKOWANIU_A"].ToString()) - (decimal.Parse(r["ILOSC"].ToString()) % decimal.Parse(r["ILOSC_W_OPAKOWANIU_A"].ToString())));
                    }
                    if (decimal.Parse(r["ILOSC"].ToString()) > 0)
                        temp.ImportRow(r);
                }
                return temp;
            }
        }

        private decimal ZwrocIloscNaZam(int filia_id, int art_id, PgSqlConnection conn)
        {
            // Sums ilosc_zamowiona minus ilosc_zrealizowana of lines with status '0' or '1' on
            // every order of the branch, whatever its status_realizacji or specjalne flag. The
            // parameter named nrm carries filia_id. No lines gives NULL, returned as DBNull, whose
            // empty ToString() fails TryParse and leaves 0.
            PgSqlCommand cmd = new PgSqlCommand(@"select sum(PZ.ILOSC_ZAMOWIONA - PZ.ILOSC_ZREALIZOWANA) 
														from POZYCJA_ZAMOWIENIA pz, zamowienie z 
														where pz.zam_id = z.zam_id
														and z.filia_id = :nrm						
														and pz.art_id = :aid
														and PZ.STATUS in ('0','1')", conn);
            cmd.Parameters.AddWithValue("nrm", filia_id);
            cmd.Parameters.AddWithValue("aid", art_id);
            decimal iloscZam = 0;
            object search = cmd.ExecuteScalar();
            if (search != null)
                decimal.TryParse(search.ToString(), out iloscZam);
            return iloscZam;
        }

        /// <summary>
        /// Zwraca listę zamownien na dany artykuł
        /// </summary>
        /// <param name="art_id">identyfikator artykułu</param>
        /// <returns></returns>
        public DataTable ZwrocHistorieZamownienArtykulu(int art_id)
        {
            // Returns one row per line of the article on orders not marked 'S', with the
            // supplier's skrot when one is set. The table is named "zam".
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"select zam.data_utworzenia, zam.numer,poz.ilosc, poz.ilosc_zamowiona, poz.ilosc_zrealizowana, zam.status_zamowienia,k.skrot 
														from zamowienie zam left outer join kontrahent k on zam.kontr_id = k.kontr_id, pozycja_zamowienia poz
														where zam.zam_id = poz.zam_id
														and art_id = :aid
														and zam.status_realizacji <> 'S'", conn_source);
                cmd.Parameters.AddWithValue("aid", art_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                DataTable dt = new DataTable("zam");
                da.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Blokuje zamowienie do edycji
        /// </summary>
        /// <param name="zam_id">identyfikator zamowienia</param>
        /// <param name="uzyt_id">uzytkownik blokujący</param>
        /// <returns>puste jesli ok, nazwa użytkownika, który zablokował</returns>
        public string ZablokujZamowienieDoEdycji(int zam_id, int uzyt_id)
        {
            // Claims the order for editing. If edycja_id already points at a user with a non-empty
            // name, that name is returned and nothing changes, even when it is the caller's own
            // user. Otherwise edycja_id becomes uzyt_id and an empty string signals success.
            // "ADMINISTRATOR" is returned when no row has zam_id, since the update then affects
            // nothing.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"select nazwisko_imie from uzytkownik u, zamowienie z 
															where u.uzyt_id=z.edycja_id and zam_id =:zid for update", conn_source);
                cmd.Parameters.AddWithValue("zid", zam_id);
                object result = cmd.ExecuteScalar();
                if (result != null && result.ToString() != "")
                {
                    return result.ToString();
                }
                else
                {
                    cmd = new PgSqlCommand("update zamowienie set edycja_id= :uzytid where zam_id= :zid", conn_source);
                    cmd.Parameters.AddWithValue("uzytid", uzyt_id);
                    cmd.Parameters.AddWithValue("zid", zam_id);
                    if (cmd.ExecuteNonQuery() == 0)
                        return "ADMINISTRATOR";
                    else return "";
                }
            }

        }

        /// <summary>
        /// Odblokowuje zamowienie do edycji
        /// </summary>
        /// <param name="zam_id">identyfikator zamowienia</param>
        public void OdblokujZamowienieDoEdycji(int zam_id, int uzyt_id, bool zaloguj)
        {
            // Clears edycja_id regardless of who holds it; uzyt_id is used only in the log text.
            // With zaloguj, the order's numer and data_wystawienia are read and written as an
            // "INFO:" entry through ZapiszBlad, with no exception passed.
            using (PgSqlConnection conn_source = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("update zamowienie set edycja_id=null where zam_id=:zid", conn_source);
                cmd.Parameters.AddWithValue("zid", zam_id);
                cmd.ExecuteNonQuery();
                if (zaloguj)
                {
                    var reader = new PgSqlCommand("select numer, data_wystawienia from zamowienie where zam_id=" + zam_id.ToString(), conn_source).ExecuteReader();
                    reader.Read();
                    var numer = reader.GetValue(reader.GetOrdinal("numer")).ToString();
                    var dataWystawienia = reader.GetValue(reader.GetOrdinal("data_wystawienia")).ToString();
                    reader.Close();
                    var log = new SVLog();
                    log.ZapiszBlad("INFO: ZwolnijDokumentDoEdycji", "zamowienie id = " + zam_id + ", uzyt_id=" + uzyt_id + ", numer=" + numer + ", data_wystawienia=" + dataWystawienia, null);
                }
            }
        }

        public bool ZapiszUwagiZamowienia(int zamId, string uwagi)
        {
            // Returns true once the update runs, even when no order has zamId; exceptions are
            // logged and give false.
            try
            {
                using (PgSqlConnection connection = GetConnectionPostG())
                {
                    using (var command = new PgSqlCommand(@"UPDATE zamowienie set uwagi = :uwagi where zam_id = :zamId", connection))
                    {
                        command.Parameters.Add("uwagi", PgSqlType.VarChar).Value = uwagi;
                        command.Parameters.Add("zamId", PgSqlType.Int).Value = zamId;
                        command.ExecuteNonQuery();
                        return true;
                    }
                }  
            }
            catch (Exception ex)
            {
                SVLog myLog = new SVLog();
                myLog.ZapiszBlad("ZapiszUwagiZamowienia", "zamId = " + zamId, ex);
                return false;
            }
        }

        public bool ZapiszSzczegolyOdpowiedziPozycji(List<ZamowienieSzczegolyOdpowiedziDto> odpowiedzi)
        {
            // null means there is nothing to store, and true is returned without opening a
            // connection. An empty list opens one, inserts nothing, and also returns true.
            if (odpowiedzi == null)
                return true;
            // No transaction is begun here. If one insert fails, rows inserted before it are not
            // rolled back by this method; the error is logged with the first element's ZamId and
            // false is returned.
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    using (var command = new PgSqlCommand(defZapiszOdpowiedzDoPozycjiZamowienia, connection))
                    {
                        command.Parameters.Add(":zam_id", PgSqlType.Int);
                        command.Parameters.Add(":pozycja_id", PgSqlType.Int);
                        command.Parameters.Add(":magazyn_zrodlowy_nazwa", PgSqlType.VarChar);
                        command.Parameters.Add(":centrala", PgSqlType.Char);
                        command.Parameters.Add(":czy_aktywny", PgSqlType.Char);
                        command.Parameters.Add(":czy_istnieje", PgSqlType.Char);
                        command.Parameters.Add(":ilosc", PgSqlType.Double);

                        foreach (var odpowiedz in odpowiedzi)
                        {
                            // Flags are stored as 'T' or 'N', and Ilosc is bound as Double.
                            command.Parameters["zam_id"].Value = odpowiedz.ZamId;
                            command.Parameters["pozycja_id"].Value = odpowiedz.PozycjaId;
                            command.Parameters["magazyn_zrodlowy_nazwa"].Value = odpowiedz.MagazynZrodlowyNazwa;
                            command.Parameters["centrala"].Value = odpowiedz.Centrala ? "T" : "N";
                            command.Parameters["czy_aktywny"].Value = odpowiedz.CzyAktywny ? "T" : "N";
                            command.Parameters["czy_istnieje"].Value = odpowiedz.CzyIstnieje ? "T" : "N";
                            command.Parameters["ilosc"].Value = odpowiedz.Ilosc;

                            command.ExecuteNonQuery();
                        }
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                var myLog = new SVLog();
                myLog.ZapiszBlad("ZapiszSzczegolyOdpowiedziPozycji", "ZamId = " + odpowiedzi.FirstOrDefault()?.ZamId, ex);
                return false;
            }
        }
    }
}
