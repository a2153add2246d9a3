/*
 * Reads and writes contractor (kontrahent) records and the tables around them in PostgreSQL, using
 * the Devart PgSql provider and Dapper: PESEL entries, the recipient row, change history,
 * central/branch links, EDI partners and transmissions, and the s_pna postal-code dictionary. Most
 * public methods open a connection with GetConnectionPostG and dispose of it. Helpers that accept
 * a PgSqlConnection run on the caller's connection; those that open their own when given null
 * close only that one. The credit-block checks and ZwrocLimityKupieckie all call
 * ZwrocAktualnePrzeterminowanie and read its '|'-separated result by position. Insert, update,
 * copy, deletion and PESEL replacement each run in one transaction, and many list results are
 * '|'-joined strings rather than typed objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using SelroTro.MotoCls;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.MotoDB.Dtos;
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.MotoDB.Kontrahent.Repositories;
using SelroTro.MotoDB.RODO;
using SelroTro.Ogolne.Extensions;
using GALBEVIA.Enova.Repository.DTOs;
using static SelroTro.Ogolne.PBExtensions;
using SelroTro.MotoDB.GrupyRabatowe.Services;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Connections from GetConnectionPostG are used for commands straight away with no Open call,
    /// so they come back already open. The methods below release them through using blocks, an
    /// explicit Close, or a finally block that closes only a connection the method opened itself.
    /// </summary>
    public class SVKontrahent : SVDBManager
    {
        public enum StatusySpolek
        {
            Brak = 0,
            SpolkaZoo = 1,
            SpolkaJawna = 2,
            SpolkaCywilna = 3,
            SpolkaKomandytowa = 4,
            OsobaFizyczna = 5,
            SpolkaAkcyjna = 6,
            SpolkaInnaKlienciZagraniczni = 7
        }

        /// <summary>
        /// Usuwa wpis z historii kontrahenta o wskazanej dacie końcowej.
        /// </summary>
        private const string def_Usun_Z_historii_kontrahenta = @"DELETE FROM 
				kontrahent_hist 
			  WHERE
				kontr_id = :kontr_id AND 
				date_trunc('second', data_do) = :data_do";

        /// <summary>
        /// Zwraca aktualną listę spółek.
        /// </summary>
        private const string DefZwrocStatusSpolek =
            @"SELECT spolkaid, nazwa, peselwymagany FROM s_spolki";

        /// <summary>
        /// Zwraca aktualną listę spółek w odwróconej kolejności.
        /// </summary>
        private const string DefZwrocStatusSpolekOdwrocony =
            @"SELECT nazwa, spolkaid, peselwymagany FROM s_spolki where spolkaid <> 0";

        /// <summary>
        /// Usunięcie wszystkich numerów pesel, dla przekazanego w parametrze kontrahenta.
        /// </summary>
        private const string DefUsunNumeryPesel =
            @"DELETE FROM kontr_pesel WHERE kontr_id = :kontrid";

        /// <summary>
        /// Wyznaczenie kolejnego dostępnego identyfikatora peselId.
        /// </summary>
        private const string DefWyznaczNowyPeselId = @"SELECT nextval('kontr_pesel_peselid_seq')";

        /// <summary>
        /// Zapisanie informacji o danychpesel w bazie danych.
        /// </summary>
        private const string DefWstawNumeryPesel =
            @"INSERT INTO kontr_pesel(peselid, pesel, imie, nazwisko, kontr_id)
			  VALUES (:peselid, :pesel, :imie, :nazwisko, :kontr_id )";

        /// <summary>
        /// Zwraca aktualnie zapisane w bazie danych numery pesel dla wskazanego kontrahenta.
        /// </summary>
        private const string DefZwocNumeryPeselPrzedZmiana = @"SELECT peselid, pesel, imie, nazwisko FROM kontr_pesel WHERE kontr_id = :kontr_id";

        /// <summary>
        /// Delegates with kontr_id 0. The lookup therefore goes by fiks and nr_cyvedor only when
        /// both strings are non-empty. If either is empty, ZaladujKontrahenta falls back to the
        /// kontr_id branch and queries kontr_id = 0.
        /// </summary>
        public DataRow ZwrocKontrahenta(string fiks, string nr_kl_cyvedor)
        {
            return ZwrocKontrahenta(fiks, nr_kl_cyvedor, 0, null);
        }

        /// <summary>
        /// Delegates with empty fiks and nr_cyvedor, which makes ZaladujKontrahenta select by
        /// kontr_id alone, with no activity filter.
        /// </summary>
        public DataRow ZwrocKontrahenta(int id_kontrahenta)
        {
            return ZwrocKontrahenta("", "", id_kontrahenta, null);
        }

        /// <summary>
        /// Returns the first row of the table built by ZaladujKontrahenta, or null when no
        /// contractor matches. If several rows share the fiks and nr_cyvedor pair, only the first
        /// one returned by the database is kept.
        /// </summary>
        public DataRow ZwrocKontrahenta(string fiks, string nr_kl_cyvedor, int id_kontrahenta, PgSqlConnection conn_source)
        {
            DataTable dt = ZaladujKontrahenta(id_kontrahenta, fiks, nr_kl_cyvedor);

            if (dt.Rows.Count > 0){
		        return dt.Rows[0];
            }
		    else{
		        return null;
            }
        }

        /// <summary>
        /// Runs on the caller's connection and leaves it open. Returns -1 when no row or a NULL
        /// comes back, -2 when the scalar does not parse as an int, and otherwise the id. Example:
        /// a stored 42 returns 42, and an unknown pair returns -1.
        /// </summary>
        public int ZwrocKontrahentId(string fiks, string nr_kl_cyvedor, PgSqlConnection conn)
        {
            int int_val = 0;
            string sql = @"SELECT KONTR_ID 
						FROM KONTRAHENT
						WHERE FIKS = :FIKS
						AND NR_CYVEDOR = :NR_CYVEDOR ";

            PgSqlCommand pcom = new PgSqlCommand(sql, conn);
            pcom.Parameters.AddWithValue("FIKS", fiks);
            pcom.Parameters.AddWithValue("NR_CYVEDOR", nr_kl_cyvedor);

            var ret = pcom.ExecuteScalar();

            if (ret == null || ret == DBNull.Value) return -1;

            if(!int.TryParse(ret.ToString(), out int_val))
            {
                return -2;
            }
            else
            {
                return int_val;
            }
        }

        /// <summary>
        /// Określa czy kontrahent jest zablokowany i dlaczego.
        /// </summary>
        /// <returns>Metoda zwraca "A" dla nieaktywnego kontrahenta, "D" dla natychmiastowej blokady sprzedaży,
        /// "Z" dla kontrahenta zablokowanego lub z przekroczonymi limitami lub "" dla kontrahenta bez blokad</returns>
        /// <param name="dr_kontr">Wiersz kontrahenta</param>
        public string ZwrocBlokadeKontrahenta(DataRow dr_kontr, out bool czasowo_odblokowany)
        {
            // Public entry point. Passing null makes the internal overload open a private
            // connection and close it in its finally block.
            return ZwrocBlokadeKontrahenta(dr_kontr, out czasowo_odblokowany, null);
        }

        /// <summary>
        /// Decides the block code in a fixed order: inactive ('A'), immediate sales block ('D'), a
        /// stored rodzaj_blokady ('Z' blocks, 'O' never blocks), a one-day manual unlock, the debt
        /// and overdue limits, and finally a dated unlock that can cancel them. The row must carry
        /// every column read below. A missing column or a failed parse lands in the catch, which
        /// logs and reports no block.
        /// </summary>
        internal string ZwrocBlokadeKontrahenta(DataRow dr_kontr, out bool czasowo_odblokowany, PgSqlConnection conn_source)
        {
            // Clones the installed UI culture's number format, which gives a writable copy, and
            // forces '.' as the decimal separator. The amount field from
            // ZwrocAktualnePrzeterminowanie is written with '.', so it parses the same way
            // whatever the machine's culture.
            NumberFormatInfo enUS = null;
            enUS = (NumberFormatInfo) CultureInfo.InstalledUICulture.NumberFormat.Clone();
            enUS.NumberDecimalSeparator=".";

            string rodzaj_blokady;
            decimal kwota_pl, opoznienie;
            decimal max_przeterminowanie_faktury=0, max_kwota_niesplacona=0;

            kwota_pl = 0;
		    czasowo_odblokowany=false;
		    string str_blokada="";

            // Reuses the caller's connection when one is given, so the debt queries see the
            // caller's transaction. Otherwise a private connection is opened, and only that one is
            // closed in finally.
            PgSqlConnection conn = conn_source;
            if(conn == null){
                conn = GetConnectionPostG();
            }

		    try{
                //jeżeli nieaktywny to A
                if (dr_kontr["aktywny"].ToString()=="N"){
				    return "A";
                }
			    //jeżeli blokada natychmiastowa to D
			    else if (dr_kontr["blokada_sprzedazy"].ToString()[0]=='T'){
				    return "D";
                }

                //określam co mam sprawdzać
                if (!dr_kontr.IsNull("max_przeterminowanie_faktury")){
				    max_przeterminowanie_faktury=Decimal.Parse(dr_kontr["max_przeterminowanie_faktury"].ToString());
                }

			    if (!dr_kontr.IsNull("max_kwota_niesplacona")){
				    max_kwota_niesplacona=Decimal.Parse(dr_kontr["max_kwota_niesplacona"].ToString());
                }

                // With blokada_nip = 'T', the contractor's nipx is passed on, so the debts of
                // every contractor sharing that nipx are summed together. Otherwise an empty NIP
                // limits the queries to this kontr_id.
                bool lsprawdzaj_nip =  dr_kontr["blokada_nip"].ToString()=="T"?true:false;

                rodzaj_blokady = dr_kontr["rodzaj_blokady"].ToString();

                // A stored 'Z' blocks and 'O' unblocks outright, before any debt is computed. Any
                // other value, such as 'U', falls through to the calculated checks.
                if (rodzaj_blokady=="Z"){
                    return "Z";
                }
                else if (rodzaj_blokady=="O"){
                    return "";
                }

                //wyliczam czy czas przeterminowania wystąpił, jak nie to bez wnikania w kwotę zadłużenia
                decimal wzkwota=0;

                // Passes filia 0, meaning all branches, together with the flag from wz_do_blokady.
                // When that flag is 'T', the gross value of the WZ positions counted there is
                // added to the debt. The result string is split on '|' and read by position.
                string[] s1 = ZwrocAktualnePrzeterminowanie(int.Parse(dr_kontr["kontr_id"].ToString()), 
                    dr_kontr, lsprawdzaj_nip ? dr_kontr["nipx"].ToString() : "", dr_kontr["wz_do_blokady"].ToString() == "T"?true:false, 0, out wzkwota, false, conn).Split('|');

                //reagowanie na nieprzekroczony czas blokady
                opoznienie = Decimal.Parse(s1[0],enUS);
                kwota_pl = Decimal.Parse(s1[1],enUS);

                string rodzKas = dr_kontr["rodzaj_odblokowania"].ToString();
                //logika dotycząca odblokowania ręcznego na jeden dzień
                if (rodzKas == "G" && rodzaj_blokady == "U" && !dr_kontr.IsNull("data_odblokowania"))
                {
                    if (DateTime.Parse(dr_kontr["data_odblokowania"].ToString()).Date == DateTime.Now.Date)
                    {
                        //zakładam możliwe przekroczenie, wszystko zależy od ustawień pulpitu
                        czasowo_odblokowany = true;
                        return "";
                    }
                }

                // Debt limit. With max_kwota_niesplacona 5000 and an outstanding 6200, 6200 > 5000
                // sets 'Z'. An outstanding 0 or a limit of 0 never blocks here.
                if (kwota_pl != 0 && max_kwota_niesplacona != 0 && kwota_pl > max_kwota_niesplacona ){
				    str_blokada = "Z";
                }

                // Overdue limit in days. With max_przeterminowanie_faktury 14 and the oldest
                // receivable 20 days late, 20 > 14 sets 'Z'. Either test can set the block on its
                // own.
                if (opoznienie!=0 && max_przeterminowanie_faktury!=0 && opoznienie > max_przeterminowanie_faktury){
				    str_blokada = "Z";
                }

                //logika dotycząca czasowego odblokowania
                if(rodzKas=="T" && rodzaj_blokady == "U" && !dr_kontr.IsNull("data_odblokowania"))
                {
                    if (DateTime.Parse(dr_kontr["data_odblokowania"].ToString()).Date>= DateTime.Now.Date)
                    {//zakładam możliwe przekroczenie, wszystko zależy od ustawień pulpitu
                        return "";
                    }
                }

			    // An empty string when no limit was exceeded, otherwise 'Z'.
			    return str_blokada;
            }
		    catch(Exception x){
                SVLog log = new SVLog();
                log.ZapiszBlad("ZwrocBlokadeKontrahenta", "kontr_id="+dr_kontr["kontr_id"].ToString(),x);
			    return "";
            }
            finally {
                // Closes only a connection this method opened. A caller's connection and its
                // transaction stay usable afterwards.
                if(conn_source == null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Zwraca id kontrahentów pasujących do wskazanego NIP
        /// </summary>
        /// <param name="nip"></param>
        /// <param name="conn_source"></param>
        /// <returns></returns>
        internal List<int> ZwrocOddzialyPoNIP(string nip, PgSqlConnection conn_source)
        {
            // Collects the kontr_id of every contractor whose nipx equals the argument, using the
            // caller's connection or a private one closed in finally. An unmatched NIP gives an
            // empty list, which ZwrocAktualnePrzeterminowanie replaces with the single kontr_id.
            List<int> list = new List<int>();
            PgSqlConnection conn = conn_source;
            if(conn == null){
                conn = GetConnectionPostG();
            }

            try {
                PgSqlCommand pcom = new PgSqlCommand("select kontr_id from kontrahent where nipx=:np", conn);
                pcom.Parameters.Add("np", PgSqlType.VarChar).Value=nip;
                PgSqlDataReader odr = pcom.ExecuteReader();
                while(odr.Read()){
                    list.Add(int.Parse(odr.GetValue(odr.GetOrdinal("kontr_id")).ToString()));
                }
                odr.Close();

                return list;
            }
            finally {
                if (conn_source == null) { 
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Buduje wiersz listy kontrahentów na podstawie bieżącego rekordu.
        /// </summary>
        /// <param name="dr">DataReader ustawiony na rekordzie kontrahenta</param>
        private string UtworzWierszKontrahent(PgSqlDataReader dr)
        {
            // Turns the reader's current row into one list entry. The reader must already be
            // positioned by Read and must expose every column read here; the
            // kolumny_kontrahent_nowe list supplies them.
            int kontr_id = int.Parse(dr.GetValue(dr.GetOrdinal("kontr_id")).ToString());
            string fiks = dr.GetValue(dr.GetOrdinal("fiks")).ToString();
            string nazwa = dr.GetValue(dr.GetOrdinal("nazwa")).ToString();
            // A '|' in the name is replaced with a space, since '|' is the field separator in the
            // list strings this class builds.
            nazwa = nazwa.Replace('|', ' ');
            string skrot = dr.GetValue(dr.GetOrdinal("skrot")).ToString();
            string aktywny = dr.GetValue(dr.GetOrdinal("aktywny")).ToString();
            string miejscowosc = dr.GetValue(dr.GetOrdinal("miejscowosc")).ToString();
            string trasa_kod = dr.GetValue(dr.GetOrdinal("trasa_kod")).ToString();
            string region = dr.GetValue(dr.GetOrdinal("region")).ToString();
            string rodzaj_blokady = dr.GetValue(dr.GetOrdinal("rodzaj_blokady")).ToString();
            string nr_waluty = dr.GetValue(dr.GetOrdinal("nr_waluty")).ToString();
            string kod = dr.GetValue(dr.GetOrdinal("kod")).ToString();
            string nip = dr.GetValue(dr.GetOrdinal("nip")).ToString();
            string telefon = dr.GetValue(dr.GetOrdinal("telefon")).ToString();

            // NULL defaults: nr_faktora becomes "0", data_odblokowania 0 ticks, nr_cyvedor empty,
            // and nie_istnieje and tylko_doksp "N". Other columns go through ToString, which turns
            // a database NULL into an empty string.
            string nr_faktora = "0";
            if (!dr.IsDBNull(dr.GetOrdinal("nr_faktora")))
            {
                nr_faktora = dr.GetValue(dr.GetOrdinal("nr_faktora")).ToString();
            }

            string filia_id = dr.GetValue(dr.GetOrdinal("filia_id")).ToString();
            string rodzaj_odblokowania = dr.GetValue(dr.GetOrdinal("rodzaj_odblokowania")).ToString();

            long data_odblokowania = 0;
            if (!dr.IsDBNull(dr.GetOrdinal("data_odblokowania")))
            {
                // The unlock date is sent as DateTime.Ticks, so the row carries a plain number
                // rather than a culture-formatted date string.
                data_odblokowania = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_odblokowania")).ToString()).Ticks;
            }

            string nr_cyvedor = string.Empty;
            if (!dr.IsDBNull(dr.GetOrdinal("nr_cyvedor")))
            {
                nr_cyvedor = dr.GetValue(dr.GetOrdinal("nr_cyvedor")).ToString();
            }

            string nie_istnieje = "N";
            int ordNieIstnieje = dr.GetOrdinal("nie_istnieje");
            if (!dr.IsDBNull(ordNieIstnieje))
            {
                nie_istnieje = dr.GetString(ordNieIstnieje);
            }

            string tylko_doksp = "N";
            if (!dr.IsDBNull(dr.GetOrdinal("tylko_doksp")))
            {
                tylko_doksp = dr.GetValue(dr.GetOrdinal("tylko_doksp")).ToString();
            }

            string motoProfit = dr.GetString("motoProfit");
            string kolor_id = dr.GetValue(dr.GetOrdinal("kolor_id")).ToString();

            // Positions are fixed for whatever reads the list: id, fiks, nazwa, skrot and aktywny,
            // then a constant "0" in the sixth slot, then location, block and currency data, with
            // telefon last. Inserting a field anywhere but the end shifts every later index.
            return ZbudujStringDoListy(new string[] {
                kontr_id.ToString(), fiks, nazwa, skrot, aktywny, "0", miejscowosc, trasa_kod, region,
                rodzaj_blokady, nr_waluty, kod, nip, nr_faktora, filia_id, rodzaj_odblokowania,
                data_odblokowania.ToString(), nr_cyvedor, nie_istnieje, tylko_doksp, motoProfit, kolor_id, telefon
            });
        }

        /// <summary>
        /// Kolumny tabeli potrzebne przy pobieraniu kontrahentów na stronę. W przypadku dodania kolumny należy ją dodać do zmiennej.
        /// </summary>
        private static string kolumny_kontrahent_nowe = @" g.kontr_id,
							 g.skrot, g.nazwa, 
							g.fiks, g.aktywny, g.miejscowosc, g.trasa_kod,
							g.region, g.rodzaj_blokady, g.nr_waluty,
							g.kod, g.nip, g.nr_faktora, 
							g.trasa_m, g.filia_id, g.rodzaj_odblokowania, g.data_odblokowania,  
							g.numer_konta, g.nr_profilu_rabat,
							g.gp, g.nr_cyvedor,  g.tylko_doksp,
							g.nie_istnieje,  g.odbior_osobisty, g.domyslny_dokument, g.nipx, g.motoProfit, g.kolor_id, g.telefon";

        /// <summary>
        /// Zwraca stronę kontrahentów wg zadanych parametrów.
        /// </summary>
        /// <param name="sort">Nazwa wybranej kolumny do sortowania</param>
        /// <param name="wartosc_sortu">Wartość danej kolumny do sortowania</param>
        /// <param name="kontr_id">Wartość ID kontrahenta do sortowania</param>
        /// <param name="ile">Ilość rekordów do pobrania</param>
        /// <param name="dol_gora">Kierunek zaciągania strony (true - w dół, false - w górę)</param>
        /// <param name="aktywni_wszyscy">konfiguracja (all - wszyscy, tylko aktywni)</param>
        /// <param name="typ">konfiguracja (typ kontrahenta: wyszarzenie - wszyscy, 1 - dostawcy, 2 - odbiorcy, dostawcy i odbiorcy</param>
        /// <param name="nr_obslugi">konfiguracja (nr_obslugi=0 - wszyscy)</param>
        /// <param name="ostatnia">Czy to ostatnia strona</param>
        /// <param name="filtr">Filtr od razu po rozpoczęciu sortowania (filtr w ctrl.szybki filtr)</param>
        /// <returns>Tablica stringów będąca wynikiem metody zbudujStringDoListy</returns>
        public string[] ZaladujKontrahentowStrona(string sort, string wartosc_sortu, int kontr_id, int ile, bool dol_gora, 
            bool aktywni_wszyscy, int typ, int nr_obslugi, bool ostatnia, string filtr, ContractorSearchCriteria criteria)
        {
            // The sort name is spliced into the SQL text, so it must first match a column of
            // kolumny_kontrahent_nowe. An unknown or empty name throws ArgumentException before
            // any query is built.
            if (!CzyKolumnaListyKontrahentow(sort))
            {
                throw new ArgumentException("Nieznana kolumna sortowania: " + sort, "sort");
            }

            //warunki filtru konfiguracji 
            string cond_akt = "", cond_nro = "", cond_typ = "", cond = "";

                //aktywność 
            if (aktywni_wszyscy) {
                // aktywni_wszyscy true keeps only active rows. False adds no activity filter at
                // all.
                cond_akt = " and aktywny='T' ";
            }

                //nr obsługi
            if (nr_obslugi != 0) {
                // nr_obslugi is an int, so only digits reach the SQL text. A value of 0 means
                // contractors of every handler.
                cond_nro = " and nr_obslugi=" + nr_obslugi.ToString();
            }

                //typ
            if (typ != 0)
            {
                // typ is a bit mask. typ 2 keeps rows whose TYP has bit 2 set, so TYP 2 and TYP 3
                // both match while TYP 1 does not. A typ of 0 adds no filter.
                cond_typ = " and (TYP & " + typ.ToString() + ") <> 0 ";
            }

            //warunki filtru dla klasycznego sortowania po danej kolumnie

            //sortowanie zawsze po dużych literach - biorę nazwę sortowania
            string sort_nazwa_kolumny = "upper(" + sort + ")";
            //wartość id
            cond = " and (" + sort_nazwa_kolumny + ", kontr_id) > (:warunek, " + kontr_id.ToString() + ") ";
            //sortowanie tej części wg nazwy sortowania + kontr_id
            string sort_nazwa = " order by " + sort_nazwa_kolumny + ", kontr_id ";

            //gdy sortowanie od końca (kursor w gmb) - zaciąganie strony wyżej
            if (!dol_gora)
            {
                // Paging upward flips both the comparison and the sort direction. Rows come back
                // nearest to the boundary first, in descending order, and the list keeps that
                // order.
                cond = " and (" + sort_nazwa_kolumny + ", kontr_id) < (:warunek, " + kontr_id.ToString() + ") ";
                sort_nazwa = " order by " + sort_nazwa_kolumny + " desc, kontr_id desc ";
            }
            //bez filtru if ostatnia
            if (ostatnia)
            {
                // For the last page the boundary condition is dropped, so the query returns the
                // first ile rows of the chosen ordering. With dol_gora false those are the final
                // rows of the whole list.
                cond = "";
            }

            //gdy mamy wpisany tekst w polu szybki filtr - dodatkowy warunek na konfigurację
            string szybki_filtr = "";
            if (filtr != "")
            {
                // The quick filter starts the range at the typed text, keeping rows whose
                // upper-cased sort value is greater than or equal to it.
                szybki_filtr = " and " + sort_nazwa_kolumny + " >= :filtr ";
            }

            var parametryKryteriow = new Dictionary<string, string>();

            // criteria must not be null, because NoFilter is read unconditionally. The criteria
            // are ORed with each other and the group is ANDed with the other filters. Each value
            // is wrapped in % for a substring ILIKE match and bound by name. Example: Nazwa "kow"
            // and Fiks "12" give AND(g.nazwa ILIKE :kryt_nazwa or g.fiks ILIKE :kryt_fiks ).
            if (!criteria.NoFilter)
            {
                bool ustawionoPierwszeKryterium = false;

                cond += " AND(";
                
                if (!string.IsNullOrEmpty(criteria.Nazwa))
                {
                    parametryKryteriow["kryt_nazwa"] = "%" + criteria.Nazwa + "%";

                    cond += "g.nazwa ILIKE :kryt_nazwa";
                    ustawionoPierwszeKryterium = true;
                }
                
                if (!string.IsNullOrEmpty(criteria.Skrot))
                {
                    parametryKryteriow["kryt_skrot"] = "%" + criteria.Skrot + "%";
                    cond += (ustawionoPierwszeKryterium ? " or " : "") + "g.skrot ILIKE :kryt_skrot";
                    ustawionoPierwszeKryterium = true;
                }

                if (!string.IsNullOrEmpty(criteria.Miejscowosc))
                {
                    parametryKryteriow["kryt_miejscowosc"] = "%" + criteria.Miejscowosc + "%";
                    cond += (ustawionoPierwszeKryterium ? " or " : "") + "g.miejscowosc ILIKE :kryt_miejscowosc";
                    ustawionoPierwszeKryterium = true;
                }

                if (!string.IsNullOrEmpty(criteria.Fiks))
                {
                    parametryKryteriow["kryt_fiks"] = "%" + criteria.Fiks + "%";
                    cond += (ustawionoPierwszeKryterium ? " or " : "") + "g.fiks ILIKE :kryt_fiks";
                    ustawionoPierwszeKryterium = true;
                }

                if (!string.IsNullOrEmpty(criteria.NrTelefonu))
                {
                    parametryKryteriow["kryt_telefon"] = "%" + criteria.NrTelefonu + "%";
                    // The phone test is the last one, so it prepends " or " when needed but has no
                    // later test that reads the flag.
                    cond += (ustawionoPierwszeKryterium ? " or " : "") + "g.telefon ILIKE :kryt_telefon";
                }

                cond += " )";
            }

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The clauses follow "where 1=1", so each condition can begin with and. The source
                // is RodoDataSources.Contractors aliased as g, and LIMIT takes ile directly.
                string sql = @"select "+ kolumny_kontrahent_nowe + @" from " + RodoDataSources.Contractors + @" g where 1=1 " + cond + cond_akt + @" " + cond_nro + @" " + cond_typ + @" " + szybki_filtr + sort_nazwa + @" limit "+ile.ToString();

                PgSqlCommand pcom;
                pcom= new PgSqlCommand(sql, conn);
                
			    // Parameters are added only for placeholders that can appear: :filtr with a quick
			    // filter, :warunek whenever cond holds text, and one entry per filled search
			    // criterion.
			    if (filtr!=""){
                    pcom.Parameters.AddWithValue("filtr", filtr);
                }
			    if (cond!=""){
                    pcom.Parameters.AddWithValue("warunek", wartosc_sortu);
                }
                foreach (var parametr in parametryKryteriow)
                {
                    pcom.Parameters.AddWithValue(parametr.Key, parametr.Value);
                }
               PgSqlDataReader odr = pcom.ExecuteReader();
                //obsługa pierwszego zaciągania
                List<string> lista = new List<string>();
                bool pierwszy=true;

                while (odr.Read())
                {
                    //filtr przy wpisywaniu i pierwszym zaciąganiu strony
                    if (filtr != "" & pierwszy && !odr[sort].ToString().ToUpper().Contains(filtr))
                    {
                        break;
                    }
                    else
                    {
                        pierwszy = false;
                    }
                    lista.Add(UtworzWierszKontrahent(odr));
                }

                odr.Close();

                // Each entry comes from UtworzWierszKontrahent, so every string has the same field
                // positions.
                return lista.ToArray();
            }
        }

        /// <summary>
        /// Sprawdza, czy podana nazwa jest jedną z kolumn listy kontrahentów (kolumny_kontrahent_nowe).
        /// </summary>
        private static bool CzyKolumnaListyKontrahentow(string kolumna)
        {
            // Splits the column list on commas, trims the spaces and line breaks around each
            // entry, keeps entries that start with "g.", and compares the rest case-insensitively.
            // Example: "Nazwa" matches "g.nazwa" and passes, while "nazwa desc" and "k.nazwa" do
            // not. Any edit to kolumny_kontrahent_nowe changes which sort names are accepted.
            return !string.IsNullOrEmpty(kolumna) && kolumny_kontrahent_nowe.Split(',')
                .Select(k => k.Trim())
                .Any(k => k.StartsWith("g.") && string.Equals(k.Substring(2), kolumna, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Wczytuje wszystkich kontrahentów z bazy danych.
        /// </summary>
        /// <param name="tylko_aktywni">Wczytywać tylko aktywnych czy wszystkich kontrahentów</param>
        /// <param name="nr_obslugi">Numer obsługi (wczytywać tylko jej kontrahentów) zero oznacza, że wczytywać wszystkich kontrahentów.</param>
        public DataTable ZaladujWszystkichKontrahentow(bool tylko_aktywni, int nr_obslugi)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Filters with aktywny <> :akt. When only active rows are wanted, :akt is 'N', so
                // 'N' rows drop out. Otherwise it is a single space, which excludes only rows
                // whose aktywny is a space.
                string st = @"select * from " + RodoDataSources.Contractors + @" where aktywny <> :akt";
                if (nr_obslugi != 0)
                {
                    st += " and nr_obslugi = :nro";
                }

                PgSqlCommand pcom = new PgSqlCommand(st, conn);
                pcom.Parameters.AddWithValue("akt", tylko_aktywni?'N':' ');
                if (nr_obslugi != 0) pcom.Parameters.AddWithValue("nro", nr_obslugi);

                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();

                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Wczytuje nazwy wszystkich kontrahentów do comboboxa w oknie rejestracji dostawców.
        /// </summary>
        /// <returns>Zwraca tablealę w postaci DataTable z dwiema kolumnami skrot i nazwa (zawierające nazwy odpowiednio skrótów i pełnych nazw bez znaku "|"</returns>
        public DataTable ZaladujNazwyWszystkichKontrahentow(int nr_obslugi)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The left join keeps contractors with no handler user; skrot_obs is then NULL for
                // them.
                string st = @"select k.skrot, k.nazwa, 
									u.skrot as skrot_obs, k.potencjal, k.aktywny 
									from " +
                            RodoDataSources.Contractors + @" k left outer join uzytkownik u on k.nr_obslugi=u.uzyt_id ";

                // nr_obslugi 0 returns all contractors. Any other value keeps only that handler's
                // contractors; it is an int, so only digits are concatenated.
                if (nr_obslugi != 0)
                {
                    st = st + " where k.nr_obslugi = " + nr_obslugi.ToString();
                }

                PgSqlCommand pcom = new PgSqlCommand(st, conn);

                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public DataTable ZaladujKontrahenta(int kontr_id)
        {
            return ZaladujKontrahenta(kontr_id, "", "", null);
        }

        /// <summary>
        /// Zwraca załadowanego w pamięci kontrahenta.
        /// </summary>
        /// <param name="skrot">Kontrahent</param>
        public DataTable ZaladujKontrahenta(string skrot)
        {
            // Selects by exact skrot. It adds id_kontrahenta as a copy of kontr_id and an empty
            // posrednik column, giving the same table shape as the other ZaladujKontrahenta
            // overloads.
            var sql = @"SELECT k.*, kontr_id AS id_kontrahenta, '' AS posrednik FROM " + RodoDataSources.Contractors +
                      @" k WHERE skrot = :skrot ";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter(sql, conn);

                da.SelectCommand.Parameters.Add("skrot", PgSqlType.VarChar).Value = skrot;

                DataSet ds = new DataSet();

                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca załadowanego w pamięci kontrahenta.
        /// </summary>
        /// <param name="kontr_id">ID kontrahenta.</param>
        public DataTable ZaladujKontrahenta(int kontr_id, PgSqlConnection polaczenie)
        {
            return ZaladujKontrahenta(kontr_id, "", "", polaczenie);
        }

        ///<summary>
        /// Zwraca załadowanego w pamięci aktywnego kontrahenta
        /// id_kontrahenta = fiks+nr_kl_cyvedor w przypadku danych z bazy lub pola tekstowe hidden odpowiednio id_kontrahenta, fiks, nr_kl_cyvedor w przypadku danych z dokumentu
        /// </summary>
        /// <param name="fiks">Zawartość pola tekstowego fiks</param>
        /// <param name="cyvedor">Zawartość pola tekstowego nr_kl_cyvedor</param>
        public DataTable ZaladujKontrahentaAktywny(string fiks, string cyvedor){
            // The same lookup with the aktywny = 'T' filter. kontr_id 0 is passed, so an empty
            // fiks or cyvedor leads to a query for kontr_id = 0.
            return ZaladujKontrahenta(0, fiks, cyvedor, true, null);
        }

        /// <summary>
        /// Zwraca załadowanego w pamięci kontrahenta.
        /// </summary>
        /// <param name="fiks">Zawartość pola tekstowego fiks</param>
        /// <param name="cyvedor">Zawartość pola tekstowego nr_kl_cyvedor</param>
        /// <param name="kontr_id">ID kontrahenta</param>
        public DataTable ZaladujKontrahenta(int kontr_id, string fiks, string cyvedor)
        {
            return ZaladujKontrahenta(kontr_id, fiks, cyvedor, null);
        }

        /// <summary>
        /// Zwraca załadowanego w pamięci kontrahenta.
        /// </summary>
        /// <param name="fiks">Zawartość pola tekstowego fiks</param>
        /// <param name="cyvedor">Zawartość pola tekstowego nr_kl_cyvedor</param>
        /// <param name="kontr_id">ID kontrahenta</param>
        public DataTable ZaladujKontrahenta(int kontr_id, string fiks, string cyvedor, PgSqlConnection conn_source)
        {
            return ZaladujKontrahenta(kontr_id, fiks, cyvedor, false, conn_source);
        }

        /// <summary>
        /// Common implementation: fiks plus nr_cyvedor select the row when both are non-empty,
        /// otherwise kontr_id does, and tylko_aktywny adds aktywny = 'T'. The result always has the
        /// extra id_kontrahenta and posrednik columns.
        /// </summary>
        public DataTable ZaladujKontrahenta(int kontr_id, string fiks, string cyvedor, bool tylko_aktywny, PgSqlConnection conn_source)
        {
            PgSqlConnection conn = conn_source;
            if(conn == null){
                conn = GetConnectionPostG();
            }

            string filtr_aktywny = "";
            if (tylko_aktywny)
            {
                filtr_aktywny = " and k.aktywny='T' ";
            }

            try {
                string st = @"select k.*, kontr_id as id_kontrahenta, '' as posrednik from "+RodoDataSources.Contractors+" k where ";
                if (fiks != "" && cyvedor != "") {
                    st = st + " fiks=:fiks and nr_cyvedor=:nr";
                } else {
                    // kontr_id is an int concatenated into the text. The fiks branch binds both
                    // values as VarChar parameters instead.
                    st = st + " kontr_id=" + kontr_id.ToString();
                }

                st += filtr_aktywny;

                PgSqlDataAdapter da = new PgSqlDataAdapter(st, conn);
                if (fiks != "" && cyvedor != "") {
                    da.SelectCommand.Parameters.Add("fiks", PgSqlType.VarChar).Value = fiks;
                    da.SelectCommand.Parameters.Add("nr", PgSqlType.VarChar).Value = cyvedor;
                }

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            } 
		    finally {
                // Closes only a connection opened here. A passed connection, with any transaction
                // on it, stays open for the caller.
                if(conn_source == null){
                    conn.Close();
                }
            }
		}

        public decimal? ZwrocMotoProfitMnoznik(int kontr_id)
        {
            string sql = "select motoprofitmnoznik from kontrahent where kontr_id = :kid";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(sql, conn);
                pcom.Parameters.AddWithValue("kid", kontr_id);

                var val = pcom.ExecuteScalar();

                // Returns the decimal, or null when the row is missing, the column is NULL, or the
                // text is not a number. A NULL column fails because DBNull converts to an empty
                // string, which does not parse.
                if (decimal.TryParse(val?.ToString(), out decimal v))
                {
                    return v;
                }
                else
                {
                    return null;
                }
            }
        }

        public string ZwrocMotoProfitSegment(int kontr_id)
        {
            string sql = "select motoprofitsegment from kontrahent where kontr_id = :kid";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(sql, conn);
                pcom.Parameters.AddWithValue("kid", kontr_id);

                var val = pcom.ExecuteScalar();

                // DBNull.ToString() gives an empty string, so a NULL segment comes back as "". The
                // method returns null only when no row matches.
                return val?.ToString() ?? null;
            }
        }

        public string LoadFiksForMotoProfit()
        {
            string sql = @"select dostn.fiks from mbiz.dostawca_online dosto 
							join mbiz.dost_online_numery dostn on dostn.dos_id = dosto.dos_id
							join mbiz.kontrahent k on k.kontr_id = dosto.kontr_id
							join mbiz.s_filia sf on sf.filia_id = dosto.filia_id
							where k.mpf = 'T' and dostn.glowne = 'T' and sf.centrala = 'T'";
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                using (PgSqlCommand pcom = new PgSqlCommand(sql, conn))
                {
                    PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    // ExecuteScalar yields the fiks from the first row found, or null when no
                    // contractor with mpf 'T' has a main number (glowne 'T') at the head-office
                    // branch (centrala 'T'). Errors are logged and also yield null.
                    var val = pcom.ExecuteScalar();

                    if (val != null)
                    {
                        return val.ToString();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch(Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("LoadFiksForMotoProfit", "Błąd przy pobieraniu fixu dla MotoProfitu", ex);
                return null;
            }
        }

        /// <summary>
        /// Zapisuje kontrahenta do bazy danych
        /// </summary>
        /// <param name="values">Tablica wartości [pole, wartość] zaczynając od pierwszej wartości.</param>
        /// <param name="kontr_id">Zwraca kontr_id zapisanego kontrahenta</param>
        /// <returns>Zwraca 'o' jeżeli poprawnie zapisano do bazy danych, 's' jeżeli skrót już istnieje, w przeciwnym razie 'b'</returns>
        public char ZapiszKontrahenta(ContractorInsertParameterDto[] values, string skrot, Dictionary<int, string> rabaty, 
            int[] brak_bezpiecznika, string[] min_marza, int uzytid, MotoCls.Kontrahent.DcKontrOdbiorca odbiorca ,out int kontr_id)
		{
		    // kontr_id stays -1 unless the insert runs. It is assigned before the discount and
		    // recipient writes, so after a later failure it can hold an id whose insert was never
		    // committed. Only the returned code tells whether the save succeeded.
		    kontr_id=-1;

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            using (PgSqlTransaction transakcja = polaczenie.BeginTransaction())
		    {
                try
                {
                    //sprawdzianie czy nie istnieje już kontrahent o takim skrócie
                    int? sprIstKontr = polaczenie.QuerySingleOrDefault<int?>("select kontr_id from kontrahent where skrot=:abbreviation", new { abbreviation = skrot });

                    if (sprIstKontr != null)
                        return 's';

                    //pola, dla których sprawdzamy istnienie kontrahenta w bazie
                    MakeSureSelrotroAndGepartsContractorsAreUnique(values, polaczenie);

                    //tworzę wyrażenie sql
                    string sqlCommandParametrsString = string.Join(",", values.Select(x => x.Field));
                    string sqlCommandValuesString = string.Join(",", values.Select(x => ":" + x.Field));

                    var zapytanie_insert = new Devart.Data.PostgreSql.PgSqlCommand();
                    zapytanie_insert.Connection = polaczenie;

                    zapytanie_insert.CommandText = "INSERT INTO kontrahent (kontr_id, " + sqlCommandParametrsString +
                                                   ") VALUES (nextval('KONTRAHENT_kontr_id_seq'), " +
                                                   sqlCommandValuesString + ") RETURNING kontr_id";

                    foreach (var parameter in values)
                    {
                        // Each field name is also passed to SprawdzSQLInjection. Names go into the
                        // SQL text, while only the values are bound as parameters.
                        SprawdzSQLInjection(parameter.Field);

                        // DateTime.MinValue stands for an unset date and is bound as NULL. Every
                        // other value is bound as given.
                        if (parameter.NewValue is DateTime
                            && (DateTime)parameter.NewValue == DateTime.MinValue)
                        {
                            zapytanie_insert.Parameters.AddWithValue(":" + parameter.Field, null);
                        }
                        else
                        {
                            zapytanie_insert.Parameters.AddWithValue(":" + parameter.Field, parameter.NewValue);
                        }
                    }

                    // RETURNING kontr_id gives back the sequence value just used, read here as an
                    // int.
                    kontr_id = (int)zapytanie_insert.ExecuteScalar();

                    var svRabat = new SVRabaty();

                    // Discounts, minimum margins and the optional recipient are written on the
                    // same connection before commit. A failure in any of them leaves no committed
                    // contractor.
                    svRabat.ZapiszRabatyKontrahenta(kontr_id, rabaty, brak_bezpiecznika, min_marza, polaczenie);

                    if(odbiorca!= null)
                    {
                        // zapis odbiorcy
                        ZapiszOdbiorce(polaczenie, kontr_id, uzytid, odbiorca);
                    }

                    transakcja.Commit();
                    return 'o';
                }
                catch (Exception x)
                {
                    new SVLog().ZapiszBlad("ZapiszKontrahenta", "", x);
                }

                // Returns 'b' after any exception, which was logged; the transaction is never
                // committed on this path.
                return 'b';
            }
		}

        /// <summary>
        /// Jeżeli zapisywany kontrahent ma ustawioną flagę mpf lub gp, zdejmuje ją z pozostałych kontrahentów
        /// </summary>
        /// <param name="values"></param>
        /// <param name="dbConnection"></param>
        private void MakeSureSelrotroAndGepartsContractorsAreUnique(IParameter[] values, PgSqlConnection dbConnection)
        {
            // Field names are matched case-insensitively, and the new value is compared with
            // true.ToDbBool(). When a contractor is being set to mpf or gp, the flag is cleared on
            // all rows first. This runs on the caller's connection inside the caller's
            // transaction, so a rollback restores the old flags.
            if (values.Any(x => x.Field.Equals("mpf", StringComparison.InvariantCultureIgnoreCase) && (x.NewValue.Equals(true.ToDbBool()))))
                dbConnection.Execute(@"update kontrahent set mpf='N' where mpf='T'");

            if (values.Any(x => x.Field.Equals("gp", StringComparison.InvariantCultureIgnoreCase) && (x.NewValue.Equals(true.ToDbBool()))))
                dbConnection.Execute(@"update kontrahent set gp='N' where gp='T'");
        }

        /// <summary>
        /// Wczytuje słownik sposobów płatności.
        /// </summary>
        public DataTable ZaladujSlownikSposobPlatnosci()
        {
            DataSet ds = new DataSet();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Every column of s_sposob_platnosci, ordered by nazwa.
                PgSqlDataAdapter da = new PgSqlDataAdapter(
                    "select * from s_sposob_platnosci order by nazwa",
                    conn);

                da.Fill(ds);
                return ds.Tables[0];
            }
        }

	    /// <summary>
	    /// Wczytuje słownik sposobów płatności w formacie KSEF dla klasy SposobPlatnosci.
	    /// </summary>
	    internal List<KSeF.Structures.SposobPlatnosci> ZaladujPlatnosciGotowkaPrzelewPolcard()
	    {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var sql = @"select nr_sposobu_platnosci as NrSposobuPlatnosci,
							gotowka as Gotowka,	
							polcard as Polcard,						
							nazwa as Nazwa,
							rozliczenia as Rozliczenia
					 from s_sposob_platnosci order by nazwa";

                // Dapper maps each column alias to the property of SposobPlatnosci with the same
                // name, so renaming an alias breaks the mapping.
                return conn.Query<KSeF.Structures.SposobPlatnosci>(sql).ToList();
            }
        }

        /// <summary>
        /// Wczytuje słownik użytkowników, wykorzystywany do określania obsługi klienta.
        /// </summary>
        public DataTable ZaladujSlownikObsluga()
        {
            DataSet ds = new DataSet();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Only users flagged obsluga_kontrahenta = 'T'. initcap capitalises the first
                // letter of each word of the name.
                string sql = @"select u.uzyt_id, initcap(u.nazwisko_imie) nazwisko_imie
								from uzytkownik u where u.obsluga_kontrahenta = 'T' 
								order by nazwisko_imie";

                PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand(sql, conn));

                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Wczytuje słownik faktor.
        /// </summary>
        public List<string> ZaladujSlownikFaktor()
        {
            List<string> lista = new List<string>();
            string sql = @"select nr_faktora, nazwa from s_faktor where aktywny='T' order by nazwa";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(sql, conn);

                PgSqlDataReader odr = pcom.ExecuteReader();

                while (odr.Read())
                {
                    // Entries are "nr_faktora|nazwa" for active factors only, ordered by name.
                    lista.Add(odr.GetValue(0).ToString() + "|" + odr.GetValue(1).ToString());
                }
                odr.Close();
                return lista;
            }
        }

        /// <summary>
        /// Usuwa kontrahenta z bazy danych.
        /// </summary>
        public bool UsunKontrahenta(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Builds three deletes, for rabat, kontr_dostawy and kontrahent, each bound to the
                // same kontr_id.
                string st = @"delete from rabat where kontr_id=:kid";
                PgSqlCommand pcom = new PgSqlCommand(st, conn);
                pcom.Parameters.Add("kid", PgSqlType.Int).Value = kontr_id;
                string st1 = @"delete from kontrahent where kontr_id=:kid";
                PgSqlCommand pcom1 = new PgSqlCommand(st1, conn);
                string st2 = @"delete from kontr_dostawy where kontr_id=:kid";
                PgSqlCommand pcom2 = new PgSqlCommand(st2, conn);
                pcom2.Parameters.Add("kid", PgSqlType.Int).Value = kontr_id;
                pcom1.Parameters.Add("kid", PgSqlType.Int).Value = kontr_id;

                // The three deletes run in that order in one transaction, so the discount and
                // delivery rows go before the contractor row. Any failure rolls all three back, is
                // logged, and returns false.
                PgSqlTransaction tr = conn.BeginTransaction();

                try
                {
                    pcom.ExecuteNonQuery();
                    pcom2.ExecuteNonQuery();
                    pcom1.ExecuteNonQuery();
                    tr.Commit();
                    return true;
                }
                catch (Exception err)
                {
                    tr.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunKontrahenta", "kontr_id=" + kontr_id.ToString(), err);
                }

                return false;
            }
        }

        /// <summary>
        /// Określa czy kontrahent jest zablokowany i dlaczego.
        /// </summary>
        /// <param name="dr_kontr">Wiersz kontrahenta</param>
        public string ZwrocBlokadeKontrahentaPH(DataRow dr_kontr, out bool czasowo_odblokowany)
        {
            // A variant of the block check that skips the inactive and sales-block tests, applies
            // both unlock rules before computing any debt, and adds a third limit on field 3. It
            // returns only "Z" or an empty string, and it opens its own connection for the debt
            // queries.
            NumberFormatInfo enUS = null;
            enUS = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            enUS.NumberDecimalSeparator = ".";

            decimal kwota_pl, wartosc_przefakt, opoznienie,  max_przeterminowanie_wz;

            kwota_pl = 0;
            max_przeterminowanie_wz = 0;
        
            czasowo_odblokowany = false;
            string blokada = "";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    // A stored 'Z' blocks and 'O' clears before anything is computed.
                    string rodzajBlokady = dr_kontr["rodzaj_blokady"].ToString();

                    //jeżeli zablokowany to Z
                    if (rodzajBlokady == "Z")
                    {
                        return "Z";
                    }
                    else if (rodzajBlokady == "O")
                    {
                        return "";
                    }

                    //logika dotycząca odblokowania ręcznego na jeden dzień
                    string rodzajOdblokowania = dr_kontr["rodzaj_odblokowania"].ToString();
                    // Both unlock rules return before the database is queried. Only the one-day
                    // 'G' unlock dated today sets czasowo_odblokowany; a 'T' unlock lifts the
                    // block through data_odblokowania without setting it.
                    if (rodzajOdblokowania == "G" && rodzajBlokady == "U" && !dr_kontr.IsNull("data_odblokowania"))
                    {
                        if (DateTime.Parse(dr_kontr["data_odblokowania"].ToString()).Date == DateTime.Now.Date)
                        {
                            //zakładam odblokowanie, wszystko zależy od ustawień pulpitu
                            czasowo_odblokowany = true;
                            return "";
                        }
                    }

                    //logika dotycząca czasowego odblokowania
                    if (rodzajOdblokowania == "T" && rodzajBlokady == "U" && !dr_kontr.IsNull("data_odblokowania"))
                    {
                        if (DateTime.Parse(dr_kontr["data_odblokowania"].ToString()).Date >= DateTime.Now.Date)
                        {//zakładam odblokowanie, wszystko zależy od ustawień pulpitu
                            return "";
                        }
                    }

                    //określam co mam sprawdzać
                    decimal max_przeterminowanie_faktury = decimal.Parse(dr_kontr["max_przeterminowanie_faktury"].ToString());
                    max_przeterminowanie_wz = decimal.Parse(dr_kontr["max_przeterminowanie_wz"].ToString());
                    decimal max_kwota_niesplacona = decimal.Parse(dr_kontr["max_kwota_niesplacona"].ToString());
                    bool lsprawdzaj_nip = dr_kontr["blokada_nip"].ToString() == "T" ? true : false;
                    decimal wzkwota;
                    wzkwota = 0;

                    //wyliczam czy czas przeterminowania wystąpił, jak nie to bez wnikania w kwotę zadłużenia
                    string[] tmpArrayPrzeterminowanie = ZwrocAktualnePrzeterminowanie(int.Parse(dr_kontr["kontr_id"].ToString()),
                        dr_kontr, lsprawdzaj_nip ? dr_kontr["nipx"].ToString() : "", dr_kontr["wz_do_blokady"].ToString() == "T" ?
                        true : false, 0, out wzkwota, false, conn).Split('|');

                    //reagowanie na nieprzekroczony czas blokady
                    opoznienie = decimal.Parse(tmpArrayPrzeterminowanie[0], enUS);
                    kwota_pl = decimal.Parse(tmpArrayPrzeterminowanie[1], enUS);
                    // Field 3 is the largest age in days of the rodzaj 'W' documents counted in
                    // ZwrocAktualnePrzeterminowanie. It is compared with max_przeterminowanie_wz.
                    wartosc_przefakt = decimal.Parse(tmpArrayPrzeterminowanie[3], enUS);

                    //ustawiam blokadę wg liczonych parametrów
                    if (kwota_pl != 0 && max_kwota_niesplacona != 0 && kwota_pl > max_kwota_niesplacona)
                    {
                        blokada = "Z";
                    }

                    if (opoznienie != 0 && max_przeterminowanie_faktury != 0 && opoznienie > max_przeterminowanie_faktury)
                    {
                        blokada = "Z";
                    }

                    // Example: max_przeterminowanie_wz 30 and the oldest such document 45 days old
                    // give 45 > 30 and 'Z'. If either value is 0, the test is skipped.
                    if (wartosc_przefakt != 0 && max_przeterminowanie_wz != 0 && wartosc_przefakt > max_przeterminowanie_wz)
                    {
                        blokada = "Z";
                    }

                    return blokada;
                }
                catch (Exception x)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocBlokadeKontrahentaPH", "kontr_id=" + dr_kontr["kontr_id"].ToString(), x);
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns true with the debt limit and the current debt. On any error it logs and returns
        /// false, with both outputs still at 0, or with only the limit filled if the failure came
        /// after reading it.
        /// </summary>
        public bool ZwrocLimityKupieckie(DataRow drKontrahent, out decimal maxKwotaPrzeterminowana, out decimal zadluzenie)
        {
            maxKwotaPrzeterminowana = default(decimal);
            zadluzenie = default(decimal);

            NumberFormatInfo enUS = null;
            enUS = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            enUS.NumberDecimalSeparator = ".";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    maxKwotaPrzeterminowana = decimal.Parse(drKontrahent["max_kwota_niesplacona"].ToString());
                    bool lsprawdzaj_nip = drKontrahent["blokada_nip"].ToString() == "T";

                    //wyliczam czy czas przeterminowania wystąpił, jak nie to bez wnikania w kwotę zadłużenia
                    string[] tmpArrayPrzeterminowanie = ZwrocAktualnePrzeterminowanie(int.Parse(drKontrahent["kontr_id"].ToString()),
                            drKontrahent, lsprawdzaj_nip ? drKontrahent["nipx"].ToString() : "",
                            drKontrahent["wz_do_blokady"].ToString() == "T",
                            0, out decimal _, false, conn).Split('|');
                    
                    // Field 1 is the outstanding amount, written with '.' and parsed with the '.'
                    // format above. It includes the WZ gross value when wz_do_blokady is 'T'.
                    zadluzenie = decimal.Parse(tmpArrayPrzeterminowanie[1], enUS);

                    return true;
                }
                catch(Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocBlokadeKontrahentaPH", "kontr_id=" + drKontrahent["kontr_id"]?.ToString(), ex);
                    return false;
                }

            }
        }

        /// <summary>
        /// Zwraca informację o przeterminowaniu dla danego kontrahenta
        /// </summary>
        /// <param name="kontr_id">Numer kontrahenta</param>
        /// <param name="nip">NIP kontrahenta - jeżeli podany, liczone są wszystkie oddziały o tym NIP</param>
        /// <param name="filia">Filia która ma być wzięta pod uwagę. Jeżeli ma być sprawdzana całość należy podać 0</param>
        public string ZwrocAktualnePrzeterminowanie(int kontr_id, string nip, bool wz_jako_wierzytelnosc, int filia, out decimal wz_kwota)
        {
            // Public entry point. It opens a connection, keeps it for all the queries, and
            // disposes of it afterwards; dr_kontr is passed as null.
            using (var conn = GetConnectionPostG())
            {
                return ZwrocAktualnePrzeterminowanie(kontr_id, null, nip, wz_jako_wierzytelnosc, filia, out wz_kwota, true, conn);
            }
        }

        /// <summary>
        /// Zwraca informację o przeterminowaniu dla danego kontrahenta
        /// </summary>
        /// <param name="kontr_id">Numer kontrahenta</param>
        /// <param name="nip">NIP kontrahenta - jeżeli podany, liczone są wszystkie oddziały o tym NIP</param>
        /// <param name="filia">Filia która ma być wzięta pod uwagę. Jeżeli ma być sprawdzana całość należy podać 0</param>
        internal string ZwrocAktualnePrzeterminowanie(int kontr_id, DataRow dr_kontr, string nip, bool wz_jako_wierzytelnosc, int filia, out decimal wz_kwota, bool oblicz_ilosc_niepotw, PgSqlConnection conn)
        {
            // Computes the overdue figures with up to four queries on the caller's connection,
            // which is never closed here. The figures are packed as "days|amount|0|wzDays".
            // Example: 12 days late, 3450.50 owed and the oldest WZ document 40 days old give
            // "12|3450.50|0|40".
            decimal kwota, wartosc_przefakt;

            wartosc_przefakt = 0;
            kwota = 0;
            int ile_npotw = 0;
            wz_kwota = 0;

            string where = "";
            string oddzialy = "";
            string filparam = "";
            string filparam2 = "";

            // filia 0 counts every branch. Any other id adds a branch filter to both the
            // receivable query and the document queries.
            if (filia != 0)
            {
                filparam = " and wie.filia_id=" + filia.ToString();
                filparam2 = " and dm.filia_id=" + filia.ToString();
            }

            PgSqlDataReader odr;
            string where2;
            object ret;
            int i;

            // With a NIP, all contractors sharing that nipx are counted together. Example: if
            // ZwrocOddzialyPoNIP returns 4 and 9, the filter becomes wie.kontr_id in (4,9). An
            // empty result falls back to this kontr_id alone.
            if (nip != "")
            {
                var oddNIP = ZwrocOddzialyPoNIP(nip, conn);
                foreach (int value in oddNIP)
                {
                    oddzialy += value.ToString() + ",";
                }

                if (oddzialy.Length > 0)
                {
                    oddzialy = oddzialy.Substring(0, oddzialy.Length - 1);
                }
                else
                {
                    oddzialy = kontr_id.ToString();
                }

                where = " wie.kontr_id in (" + oddzialy + ")" + filparam;
            }
            else
            {
                where = " wie.kontr_id = " + kontr_id.ToString() + filparam;
            }

            // Sums the unpaid remainder (wartoscpln - splacona_kwota_pln) of unsettled receivables
            // on blocking sales documents with an indebting payment method, excluding typ 'Z' and
            // 'K'. Days late are current_date minus (termin_platnosci + odroczenie), taken only
            // for rows with positive wartosc, and the max is kept. Example: due on day 1 with
            // odroczenie 5, checked on day 20, gives 14.
            string sqlZadluzenie = @"SELECT SUM ( wie.wartoscpln - wie.splacona_kwota_pln) as suma,
									max(case when wie.wartosc > 0 then current_date - (date(wie.termin_platnosci) + odroczenie::integer)
										else 0 end) as dni
										FROM 
											wierzytelnosc wie, dokument_sp d, s_sposob_platnosci s
										WHERE 
											wie.splacona <> 'T' 
											and d.blokujacy = 'T'
											AND wie.typ not in ('Z','K')
											AND wie.doksp_id=d.doksp_id
											and d.nr_sposobu_platnosci=s.nr_sposobu_platnosci		
											and s.zadluzajacy='T'
											AND " + where;
            odr = new PgSqlCommand(sqlZadluzenie, conn).ExecuteReader();

            // An aggregate query without GROUP BY returns one row even when nothing matches, with
            // NULL values. The IsDBNull checks then leave both figures at 0.
            if (odr.HasRows)
            {
                odr.Read();
                if (!odr.IsDBNull(0)){
                   kwota = odr.GetDecimal(0);
                }

                if (!odr.IsDBNull(1)){
                    wartosc_przefakt = odr.GetDecimal(1);
                }

                // A negative max, which happens when every counted receivable is still before its
                // due date, is clamped to 0 days.
                if (wartosc_przefakt < 0){
                  wartosc_przefakt = 0;
                }
            }

            odr.Close();

            // Optionally counts WZ positions as debt. Their summed gross value is returned in
            // wz_kwota and added to the amount.
            if (wz_jako_wierzytelnosc)
            {
                string t = "";
                string where3 = "";

                if (nip != "")
                {
                    where3 = " and dm.kontr_id in (" + oddzialy + ") " + filparam2;
                }
                else
                {
                    where3 = where3 + " and dm.kontr_id =" + kontr_id.ToString() + filparam2;
                }

                // Gross per position is price × quantity × (1 − skonto/100) × (1 + VAT/100) ×
                // kurs, rounded to 2 places. The second branch, for positions with no sales
                // document, skips skonto. Example: 100 × 2 × 0.95 × 1.23 × 1 = 233.70. UNION ALL
                // keeps equal amounts from different positions instead of merging them.
                string sqlWZka = @"select sum(z.brutto) as suma_brutto from
										(select round(p.cena* p.ilosc* (1-dsp.skonto/100) * (1+sv.procent_vat/100) * dm.kurs,2) as brutto  
													from pozycja p, dokument_mag dm, dokument_sp dsp, s_stawka_vat sv
													 where dm.status='Z' and p.status='O' and	((dm.uwagi <> 'Uznana reklamacja' and dm.uwagi not like 'FK PRZYGOTOWANIE%') or dm.uwagi is null) and
														dm.rodzaj='W' and dm.dokmag_id=p.dokmag_id and p.doksp_id is not null and p.nr_stawki_vat=sv.nr_stawki_vat
														and p.doksp_id=dsp.doksp_id and dsp.status='Z'  " + t + where3 + @" 
										union all                                                   
										select round(p.cena* p.ilosc * (1+sv.procent_vat/100) * dm.kurs,2) as brutto 
													from pozycja p, dokument_mag dm, s_stawka_vat sv 
													where dm.status='Z' and p.status='O' and	((dm.uwagi <> 'Uznana reklamacja' and dm.uwagi not like 'FK PRZYGOTOWANIE%') or dm.uwagi is null) and
														dm.rodzaj='W' and dm.dokmag_id=p.dokmag_id and p.doksp_id is null and p.nr_stawki_vat=sv.nr_stawki_vat
														 " + t + where3 + ") z ";

                odr = new PgSqlCommand(sqlWZka, conn).ExecuteReader();
                if (odr.HasRows)
                {
                    odr.Read();
                    if (!odr.IsDBNull(0))
                    {
                        wz_kwota = odr.GetDecimal(0);
                        kwota += wz_kwota;
                    }
                }
                odr.Close();
            }

            where2 = "";

            if (nip != "")
            {
                where2 = " dm.kontr_id in (" + oddzialy + ") " + filparam2;
            }
            else
            {
                where2 = where2 + " dm.kontr_id =" + kontr_id.ToString() + filparam2;
            }

            // The largest age in days of the contractor's rodzaj 'W' documents whose status is not
            // 'S' and whose znacznik_mag has bit 2 clear. It becomes field 3 of the result.
            string sql2 = @"select max(current_date - date(data_wystawienia)) as dni
											from dokument_mag dm where rodzaj='W' and status<>'S' and (znacznik_mag & 2) = 0 " +
                                            " and " + where2;

            ret = new PgSqlCommand(sql2, conn).ExecuteScalar();

            // A NULL max, when no such document exists, comes back as DBNull, whose string is
            // empty, so ile_npotw stays 0.
            if (ret!=null && ret.ToString() != "")
            {
                ile_npotw = Convert.ToInt32(ret);
            }

            i = 0;

            // Only the amount has ',' replaced by '.'. Callers parse fields 0, 1 and 3 with a '.'
            // separator, and field 2 is always 0.
            return wartosc_przefakt.ToString()+"|"+kwota.ToString().Replace(',','.')+"|"+i.ToString() +"|"+ile_npotw.ToString();
        }


        /// <summary>
        /// Aktualizuje kontrahenta w bazie danych.
        /// </summary>
        /// <returns>Zwraca 'o' jeżeli poprawnie zapisano do bazy danych, 's' jeżeli skrót już istnieje, 'z' jeżeli rekord został zmieniony w międzyczasie, w przeciwnym razie 'b'</returns>
        public char AktualizujKontrahenta(int kontr_id, List<ContractorUpdateParameterDto> updateParametersList, string skrot, 
            string stary_skrot, bool sprawdzaj_skrot, int record_update, int uzyt_id, string f_hist, MotoCls.Kontrahent.DcKontrOdbiorca odbiorca)
        {
            // Returns 'o' on success, 's' for a skrot already taken, 'z' when record_update no
            // longer matches, and 'b' after a logged error. The update, history, recipient,
            // reckoning and document-name changes all commit together or not at all.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand zapytanie = null;

                // The skrot check runs only when the caller asks for it, and outside the
                // transaction. Any row with that skrot returns 's', including the contractor being
                // edited.
                if (sprawdzaj_skrot)
                {
                    zapytanie = new PgSqlCommand(
                        "select kontr_id from kontrahent where skrot = :skrot", polaczenie);
                    zapytanie.Parameters.AddWithValue("skrot", skrot);

                    if (zapytanie.ExecuteScalar() != null)
                    {
                        return 's';
                    }
                }

                // A change to nip, kontr_fk or skrot, matched in lower case, triggers
                // EdytujDaneRozliczenia after the update.
                string[] reckoningFields = { "nip", "kontr_fk", "skrot" };

                bool isReckoningFields = updateParametersList.Any(l => Array.IndexOf(reckoningFields, l.Field.ToLower()) > -1);

                bool skrotChanged = updateParametersList.Any(l => l.Field.Equals("skrot", StringComparison.InvariantCultureIgnoreCase));

                // Apostrophes are stripped from a profiauto value. Its NewValue must be a string,
                // or the cast throws before the transaction starts.
                var profiauto = updateParametersList.FirstOrDefault(l => l.Field.Equals("profiauto", StringComparison.InvariantCultureIgnoreCase));
                if (profiauto != null)
                    profiauto.NewValue = ((string)profiauto.NewValue).Replace("'", string.Empty);

                // Oprócz zmienionych pól uaktualniana jest data_modyfikacji - wyliczana w bazie danych.
                string sqlUpdatePhrase = @"update kontrahent set ";
                StringBuilder temp = new StringBuilder(sqlUpdatePhrase);
                zapytanie = new PgSqlCommand("", polaczenie);

                List<string> hlist = new List<string>();

                // Each field adds "field = :field," to the SQL and one history entry. Dates are
                // logged as "field|new|old" in short-date form, and their OldValue must then also
                // be a DateTime. Other values are logged as "field='new'|old". Example: nazwa
                // changed from ABC to XYZ logs "nazwa='XYZ'|ABC".
                foreach (var parameter in updateParametersList)
                {
                    temp.AppendFormat("{0} = :{0},", parameter.Field);
                    zapytanie.Parameters.AddWithValue(parameter.Field, parameter.NewValue);
                    if (parameter.NewValue is DateTime)
                    {
                        DateTime value = (DateTime)parameter.NewValue;
                        hlist.Add(parameter.Field + "|" + value.ToShortDateString() + "|" +
                                  ((DateTime)parameter.OldValue).ToShortDateString());
                    }
                    else
                    {
                        hlist.Add(string.Format("{0}='{1}'|{2}", parameter.Field, parameter.NewValue,
                              parameter.OldValue));
                    }

                }

                // Optimistic locking. With record_update 7, the statement sets 8 and matches only
                // while the row still holds 7. If another save has already raised it, no row
                // matches. data_modyfikacji is set by the database.
                temp.Append("data_modyfikacji = current_timestamp, record_update = :new_record_update_value where kontr_id = :kontr_id" +
                            " and record_update = :old_record_update_value");
                zapytanie.Parameters.AddWithValue("new_record_update_value", record_update + 1);
                zapytanie.Parameters.AddWithValue("kontr_id", kontr_id);
                zapytanie.Parameters.AddWithValue("old_record_update_value", record_update);

                zapytanie.CommandText = temp.ToString();

                PgSqlTransaction transakcja = polaczenie.BeginTransaction();

                try
                {
                    var values = updateParametersList.ToArray();
                    // Clears mpf or gp on the other rows inside the transaction, before the update
                    // sets the flag on this row.
                    MakeSureSelrotroAndGepartsContractorsAreUnique(values, polaczenie);
                    // Zero rows means the row was changed by someone else or no longer exists. 'z'
                    // is returned and nothing is committed.
                    if (zapytanie.ExecuteNonQuery() == 0)
                    {
                        return 'z';
                    }

                    if (!string.IsNullOrWhiteSpace(f_hist))
                    {
                        // f_hist holds the seven previous values as SQL literals ('tekst' with '' for a quote, or NULL);
                        // each is bound as a parameter.
                        var pola = System.Text.RegularExpressions.Regex.Matches(f_hist, @"\G\s*(?:'((?:[^']|'')*)'|(\w+))\s*(?:,|$)");
                        // Exactly seven items reaching the end of the string are required.
                        // Anything else throws, which rolls the whole update back and returns 'b'.
                        if (pola.Count != 7 || pola[6].Index + pola[6].Length != f_hist.Length)
                            throw new ArgumentException("Niepoprawna lista wartości historii: " + f_hist);
                        // kontr_id is an int, so interpolating it puts only digits into the text.
                        // DATA_DO records the moment of this change.
                        zapytanie = new PgSqlCommand(
                            $"insert into kontrahent_hist(KONTR_ID, DATA_DO,  F_NAZWA, F_MIEJSCOWOSC, F_KOD, F_ULICA_NR, F_PANSTWO, NIP, FIKS) values ({kontr_id}, current_timestamp, :f_nazwa, :f_miejscowosc, :f_kod, :f_ulica_nr, :f_panstwo, :nip, :fiks)",
                            polaczenie);
                        string[] kolumnyHist = { "f_nazwa", "f_miejscowosc", "f_kod", "f_ulica_nr", "f_panstwo", "nip", "fiks" };
                        // Quoted items are unescaped ('' becomes '). A bare NULL, in any letter
                        // case, becomes DBNull, and any other bare word is bound as its own text.
                        for (int k = 0; k < kolumnyHist.Length; k++)
                            zapytanie.Parameters.AddWithValue(kolumnyHist[k], pola[k].Groups[1].Success ? pola[k].Groups[1].Value.Replace("''", "'")
                                : pola[k].Groups[2].Value.Equals("null", StringComparison.OrdinalIgnoreCase) ? (object)DBNull.Value : pola[k].Groups[2].Value);
                        zapytanie.ExecuteNonQuery();
                    }

                    // A false result from the history write is turned into an exception, so the
                    // catch rolls everything back.
                    SVHistoria hist = new SVHistoria();
                    if (!hist.ZapiszWHistorii(uzyt_id, "KONTRAHENT", kontr_id, hlist, polaczenie))
                    {
                        throw new Exception("Błąd zapisu historii");
                    }

                    // A null recipient deletes the stored one after logging its values as cleared.
                    // A given recipient is upserted, with its changes logged.
                    if(odbiorca != null)
                    {
                        ZapiszOdbiorce(polaczenie, kontr_id, uzyt_id, odbiorca); // overwrite odbiorcy
                    }
                    else
                    {
                        UsunOdbiorce(polaczenie, kontr_id, uzyt_id);
                    }

                    if (isReckoningFields)
                    {
                        SVWierzytelnosc w = new SVWierzytelnosc();
                        w.EdytujDaneRozliczenia(kontr_id, 0, 0, polaczenie);
                    }

                    // Copies the new skrot into kontr_skrot of both document tables. The second
                    // run rewrites the same statement from dokument_mag to dokument_sp.
                    if (skrotChanged)
                    {
                        PgSqlCommand pcom = new PgSqlCommand("update dokument_mag set kontr_skrot=:nowy where kontr_id=:kid", polaczenie);
                        pcom.Parameters.AddWithValue("nowy", skrot);
                        pcom.Parameters.AddWithValue("kid", kontr_id);
                        pcom.ExecuteNonQuery();
                        pcom.CommandText = pcom.CommandText.Replace("_mag", "_sp");
                        pcom.ExecuteNonQuery();
                    }

                    transakcja.Commit();
                    return 'o';
                }
                catch (Exception x)
                {
                    // Rolls back every step above, so a failed save leaves no partial change.
                    transakcja.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("AktualizujKontrahenta", "kontr_id=" + kontr_id.ToString(), x);
                }

                return 'b';
            }
		}

        /// <summary>
        /// Zwraca tablicę In zawierającą skróty kontrahentów oraz ich kontr_id (byłaby to tablica Int lecz ten zwracany string
        /// wykorzystywany jest także w funkcji javascript i dla prostoty został pozostawiony jako string)
        /// </summary>
        /// <param name="kontr_id"></param>
        /// <returns></returns>
        public string[] ZwrocFilieKontrahentaNIP(decimal kontr_id)
        {
            // Lists "kontr_id|skrot" for every contractor sharing this contractor's nip, including
            // itself, ordered by skrot. An empty nip makes the subquery return nothing, so the
            // list is empty.
            PgSqlConnection polaczenie = GetConnectionPostG();
            List<string> lista = new List<string>();

            PgSqlCommand zapytanie = new PgSqlCommand(
                @"select KON.KONTR_ID,KON.SKROT from KONTRAHENT kon
								where 
								KON.NIP = 
								(select nip from KONTRAHENT where kontr_id = :idkon and nip <> '') order by kon.skrot", polaczenie);
            zapytanie.Parameters.AddWithValue("idkon", kontr_id);

            PgSqlDataReader odr = zapytanie.ExecuteReader();

            while (odr.Read())
            {
                lista.Add(odr[0].ToString() + "|" + odr[1].ToString());
            }

            odr.Close();
            polaczenie.Close();

            return lista.ToArray();
        }

        /// <summary>
        /// Zwraca tablicę In zawierającą skróty kontrahentów oraz ich kontr_id (byłaby to tablica Int lecz ten zwracany string
        /// wykorzystywany jest także w funkcji javascript i dla prostoty został pozostawiony jako string)
        /// </summary>
        /// <param name="kontr_id"></param>
        /// <returns></returns>
        public string[] ZwrocFilieKontrahentaFIKS(decimal kontr_id)
        {
            PgSqlConnection polaczenie = GetConnectionPostG();
            List<string> lista = new List<string>();

            // The same as the NIP variant but grouped by fiks, excluding a fiks of '-' and NULL.
            PgSqlCommand zapytanie = new PgSqlCommand(
                @"select KON.KONTR_ID,KON.SKROT from KONTRAHENT kon
								where 
								KON.fiks = 
								(select fiks from KONTRAHENT where kontr_id = :idkon) 
								and fiks <> '-'
                                and fiks is not null order by kon.skrot", polaczenie);
            zapytanie.Parameters.AddWithValue("idkon", kontr_id);

            PgSqlDataReader odr = zapytanie.ExecuteReader();

            while (odr.Read())
            {
                lista.Add(odr[0].ToString() + "|" + odr[1].ToString());
            }

            odr.Close();
            polaczenie.Close();

            return lista.ToArray();
        }

        /// <summary>
        /// Zwraca skrót żądanego kontrahenta.
        /// </summary>
        /// <param name="kontr_id">Id kontrahenta</param>
        public string ZwrocSkrotKontrahenta(int kontr_id)
        {
            // Reads skrot on a fresh connection and closes it before converting. The kontr_id must
            // exist, because a missing row gives a null result.
            PgSqlConnection polaczenie = GetConnectionPostG();

            PgSqlCommand zapytanie = new PgSqlCommand(
                "select skrot from kontrahent where kontr_id = :kid", polaczenie);
            zapytanie.Parameters.AddWithValue("kid", kontr_id);
            object odr = zapytanie.ExecuteScalar();
            polaczenie.Close();

            return odr.ToString();
        }

        public string[] DajListeKontrahentow(string prefiks)
        {
            // Prefixes longer than three characters return null rather than an empty array.
            if (prefiks.Length > 3)
            {
                return null;
            }

            // One entry per leading supplier of articles with that prefix. The label is "SKROT
            // (count) - NAZWA", for example "ABC (12) - Nazwa" for 12 articles.
            string sqlCommand = @"SELECT DISTINCT A.ID_DOSTAWCY_WIODACEGO, K.SKROT || ' (' || count(*) || ') - ' || K.NAZWA  AS NAZWA
							  FROM ARTYKUL A, " + RodoDataSources.Contractors + @" K
							  WHERE PREFIKS = :PREFIKS
							  AND A.ID_DOSTAWCY_WIODACEGO = K.KONTR_ID
							  GROUP BY A.ID_DOSTAWCY_WIODACEGO, K.SKROT, K.NAZWA";

            List<string> ret = new List<string>();

            using (var connection = GetConnectionPostG())
            {
                PgSqlCommand pgCmd = new PgSqlCommand(sqlCommand, connection);
                pgCmd.Parameters.AddWithValue(@"PREFIKS", prefiks);
                PgSqlDataReader reader = pgCmd.ExecuteReader();

                while (reader.Read())
                {
                    int idDostawcy = 0;
                    string nazwaDostawcy = string.Empty;

                    var dbValIdDostawcy = reader.GetValue(reader.GetOrdinal("ID_DOSTAWCY_WIODACEGO"));
                    if (dbValIdDostawcy != DBNull.Value)
                        idDostawcy = Convert.ToInt32(dbValIdDostawcy);

                    var dbValNazwaDostawcy = reader.GetValue(reader.GetOrdinal("NAZWA"));
                    if (dbValNazwaDostawcy != DBNull.Value)
                        nazwaDostawcy = Convert.ToString(dbValNazwaDostawcy);

                    // Rows with a NULL or non-positive supplier id are skipped. The rest become
                    // "id|label".
                    if (idDostawcy > 0)
                        ret.Add(idDostawcy.ToString() + "|" + nazwaDostawcy);
                }

                reader.Close();
            }

            return ret.ToArray();
        }

        public void UpdateTrasaKod(int kontr_id, string kod)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand zapytanie = new PgSqlCommand(
                    "update kontrahent set trasa_kod=:kod where kontr_id=:kid", polaczenie);
                zapytanie.Parameters.AddWithValue("kod", kod);
                zapytanie.Parameters.AddWithValue("kid", kontr_id);
                zapytanie.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Zwraca listę zablokowanych kontrahentów wraz z oznaczeniem aktualnie pracującego operatora.
        /// </summary>
        public DataTable ZaladujZablokowanychKontrahentow()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // An inner join on edycja_id, so only contractors currently held in edit by a user
                // appear, together with that user's name. OdblokujKontrahenta releases one by
                // setting edycja_id to null.
                PgSqlDataAdapter da = new PgSqlDataAdapter(@"select kontr_id, nazwa, nazwisko_imie 
										from " + RodoDataSources.Contractors +
                                         @" k, uzytkownik u	
										where k.edycja_id=u.uzyt_id", polaczenie);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public void OdblokujKontrahenta(int kontr_id)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand zapytanie = new PgSqlCommand(
                    "update kontrahent set edycja_id=null where kontr_id=:kid", polaczenie);
                zapytanie.Parameters.AddWithValue("kid", kontr_id);
                zapytanie.ExecuteNonQuery();
            }
        }

        public int[] QueryContractorIds()
        {
            using (var conn = GetConnectionPostG())
            {
                // UNION removes duplicates and adds 0 as an extra id, so the array always holds at
                // least one element.
                var result = conn.Query<int>(@"select kontr_id from kontrahent union select 0");
                return result.ToArray();
            }
        }

        public char DajWyliczanieUjemnegoRabatu(int id_kontrahenta, PgSqlConnection conn)
        {
            PgSqlCommand pcom = new PgSqlCommand(
                                        @"SELECT WYLICZANIE_UJEMNEGO_RABATU 
											FROM KONTRAHENT 
											WHERE KONTR_ID = :KONTR_ID", conn);
            pcom.Parameters.AddWithValue("KONTR_ID", id_kontrahenta);

            char zwrot = ' ';
            using (PgSqlDataReader odr = pcom.ExecuteReader())
            {
                if (odr.Read())
                {
                    // char.Parse needs exactly one character. With no row, the method returns a
                    // space.
                    zwrot = char.Parse(odr.GetValue(odr.GetOrdinal("WYLICZANIE_UJEMNEGO_RABATU")).ToString());
                }
            }
            return zwrot;
        }

        public DataTable SprawdzKontrahentaMPF()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string sql = "select skrot from kontrahent where mpf='T'";

                PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie);

                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public int ZwrocKontrahentaMpf()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string sql = "select kontr_id from kontrahent where mpf='T'";

                PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie);

                using (PgSqlDataReader odr = pcom.ExecuteReader())
                {
                    // Returns the first contractor flagged mpf = 'T', or -1 when there is none.
                    // The save paths in this class clear the flag on other rows before setting it.
                    if (odr.Read())
                        return DBExtensions.GetInt(odr, 0);
                    else
                        return -1;
                }
            }
        }

        /// <summary>
        /// The same lookup on the caller's connection, which is left open.
        /// </summary>
        public int ZwrocKontrahentaMpf(PgSqlConnection polaczenie)
        {
            string sql = @"select kontr_id from kontrahent where mpf='T'";

            using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
            using (PgSqlDataReader odr = pcom.ExecuteReader())
            {
                if (odr.Read())
                    return DBExtensions.GetInt(odr, 0);
                else
                    return -1;
            }
        }

        public DataTable SprawdzNIP(string nip)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Matches on nipx, not nip.
                PgSqlCommand pcom = new PgSqlCommand("select * from " + RodoDataSources.Contractors + " where nipx=:n", polaczenie);
                pcom.Parameters.AddWithValue("n", nip);
                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public DataTable SprawdzFiks(string fiks)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(
                    "select * from " + RodoDataSources.Contractors + " where fiks=:f", polaczenie);
                pcom.Parameters.AddWithValue("f", fiks);
                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public int GetFreeFiks()
        {
            IEnumerable<int> fiksList;

            // Reads only fiks values that are not empty and contain no letters, and maps them to
            // int.
            string sqlCommand = @"select fiks from anonimized_contractors where fiks is not null and fiks != '' and fiks !~* '[a-zA-Z]' order by fiks";

            using (var connection = SVDBManager.OpenConnection())
            {
                fiksList = connection.Query<int>(sqlCommand);
            }

            // Returns the smallest integer from 1 to 99999 not yet used. With 1, 2 and 4 taken it
            // returns 3, and when all are taken FirstOrDefault gives 0.
            return Enumerable.Range(1, 99999).Where(x => !fiksList.Contains(x)).FirstOrDefault();
        }

        public bool AddSubContrahent(int contrahentId, int subContrahentId)
        {
            // Both ids are ints, so interpolation puts only digits into the text. The method
            // returns true whenever Execute does not throw.
            string sqlCommand = $"INSERT INTO mbiz.contrahents_central (central_id, sub_contrahent_id) VALUES({contrahentId}, {subContrahentId});";

            using (var connection = SVDBManager.OpenConnection())
            {
                connection.Execute(sqlCommand);
            }

            return true;
        }

        public IEnumerable<int> GetSubContrahents(int kontr_id)
        {
            // Lists the sub-contractors linked under a central contractor. GetCentral below does
            // the reverse lookup.
            string sqlCommand = $"select sub_contrahent_id from Contrahents_Central where central_id = '{kontr_id}'";

            using (var connection = SVDBManager.OpenConnection())
            {
                return connection.Query<int>(sqlCommand);
            }
        }

        public int GetCentral(int kontr_id)
        {
            string sqlCommand = $"select central_id from Contrahents_Central where sub_contrahent_id = '{kontr_id}'";

            using (var connection = SVDBManager.OpenConnection())
            {
                return connection.ExecuteScalar<int>(sqlCommand);
            }
        }

        public IEnumerable<int> UpdateSubContrahentsFiks(IEnumerable<int> ids, string newFiks)
        {
            // Sets the new fiks on the listed ids, but only on rows with centrala = 'N', so a
            // central contractor in the list keeps its own fiks.
            string sqlCommand = $"update mbiz.kontrahent set fiks = :newFiks where kontr_id in ({string.Join(",", ids)}) and centrala = 'N'";

            using (var connection = SVDBManager.OpenConnection())
            {
                return connection.Query<int>(sqlCommand, new { newFiks });
            }
        }

        public bool DeleteSubContrahents(int centralId)
        {
            // Removes every link under one central contractor; the contractor rows themselves are
            // untouched.
            string sqlCommand = $"delete from Contrahents_Central where central_id = {centralId}";

            using (var connection = SVDBManager.OpenConnection())
            {
                connection.Execute(sqlCommand);
            }

            return true;
        }

        public bool DeleteSubContrahent(int subContrahent)
        {
            // Removes the link of one sub-contractor, whichever central contractor it was under.
            string sqlCommand = $"delete from Contrahents_Central where sub_contrahent_id = {subContrahent}";

            using (var connection = SVDBManager.OpenConnection())
            {
                connection.Execute(sqlCommand);
            }

            return true;
        }

        public DataTable ZaladujKontrahentowRodzajKraj(string rodzaj)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(
                    "select * from " + RodoDataSources.Contractors + " where rodzaj_kraj=:rk", polaczenie);
                pcom.Parameters.AddWithValue("rk", rodzaj);
                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public DataTable ZaladujDaneHistKontr(int kontr_id, DateTime data)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(
                    "select * from " + RodoDataSources.ContractorsHistory + " where kontr_id=:kid and data_do>=:ddo order by data_do", polaczenie);

                pcom.Parameters.AddWithValue("kid", kontr_id);
                pcom.Parameters.AddWithValue("ddo", data);

                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
		}

        /// <summary>
        /// Zwraca tabelę filtrowanych kontrahentów.
        /// </summary>
        /// <param name="aktywni_wszyscy">Czy wybrano filtr na wszyscy czy na aktywni</param>
        /// <param name="nr_obslugi">Przekazuje czy nie ma być zerowo ustawione nr_obslugi</param>
        public DataTable EksportKontrahentow(bool aktywni_wszyscy, int nr_obslugi, bool admin)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string dodatkoweKolumny = "";
                // nr_cyvedor is added to the export only for admin callers.
                if (admin)
                {
                    dodatkoweKolumny += @",t.nr_cyvedor ";
                }

                // Rodzaj turns rodzaj_kraj K, N and U into krajowy, nieunijny and unijny; other
                // codes give NULL. The joins are outer, so contractors without a payment method,
                // handler or factor still appear.
                string sql =
                    @"select  t.skrot,
										t.fiks,
										t.nazwa,
										t.aktywny,
										initcap(t.ulica_nr) ulica,
										initcap(t.miejscowosc) Miejscowosc,
										t.kod Kod,
										t.telefon telefon,
										t.fax Fax,
										initcap(u.nazwisko_imie) ||coalesce(u.skrot, ' (' || u.skrot || ')', null) Obsluga,
										t.region Regiony,
										case when t.rodzaj_kraj='K' then 'krajowy'
												 when	t.rodzaj_kraj='N' then 'nieunijny'
												 when	t.rodzaj_kraj='U' then 'unijny' end as Rodzaj,
										t.potencjal Potencjal,
										t.trasa_kod Nr_trasy,
										t.priorytet Priorytet,
										f.nazwa Faktor,
										t.nip NIP,
										s.nazwa Sposob_platnosci,
										t.termin_platnosci Odroczenie_platnosci,
										t.uwagi_do_faktur Uwagi_do_faktur,
										lower(t.wojewodztwo) Wojewodztwo,
										initcap(t.panstwo) Panstwo,
										t.email_1,
										t.email_2,
										t.www,
										T.RODZAJ_BLOKADY,
										t.max_przeterminowanie_faktury Dodatkowe_odroczenie,
										t.max_kwota_niesplacona Dodatkowa_kwota_zadluzenia " + dodatkoweKolumny + @"
								 from kontrahent t left outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = t.nr_sposobu_platnosci
												left outer join uzytkownik u on u.uzyt_id = t.nr_obslugi 
												left outer join s_faktor f on f.nr_faktora = t.nr_faktora ";

                sql += @"WHERE 1=1 ";

                if (aktywni_wszyscy)
                {
                    sql += @" and t.aktywny='T' ";
                }
                // nr_obslugi 0 exports the contractors of every handler.
                if (nr_obslugi!=0) 
                {
                    sql = sql + " and t.nr_obslugi=" + nr_obslugi.ToString();
                }

                sql += " order by t.skrot";
                PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand(sql, polaczenie));

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Returns only the unlock flag from ZwrocBlokadeKontrahentaPH, which is true when a
        /// one-day 'G' unlock is dated today. The row is read on the given connection and must
        /// exist, since Rows[0] is taken.
        /// </summary>
        internal bool SprawdzOdblokZablokCzas(int kontr_id, int filia_id, PgSqlConnection conn)
        {
            var row = ZaladujKontrahenta(kontr_id, conn).Rows[0];
            bool czasowo_odblokowany;
            ZwrocBlokadeKontrahentaPH(row, out czasowo_odblokowany);
            return czasowo_odblokowany;
        }

        /// <summary>
        /// Zapisuje segment i mnożnik MotoProfit dla wszystkich kontrahentów o wskazanym NIP wraz z historią zmian.
        /// </summary>
        public void SaveMotoProfit(string  nip, DateTime dateFrom, string segment, decimal multiplier)
        {
            // For each contractor with the given nipx, closes the open history row at dateFrom,
            // writes the new segment and multiplier, and opens a new history row starting at
            // dateFrom. The statements run without a transaction, so an error partway leaves the
            // earlier contractors updated. The error is only logged.
            SVLog log = new SVLog();
            List<int> insertedKontrIds = new List<int>();
            List<string> insertedSegments = new List<string>();
            List<decimal?> insertedMultiplier = new List<decimal?>();
            try
            {
                using (PgSqlConnection polaczenie = GetConnectionPostG())
                {
                        // All matching rows are loaded into memory first, so the updates below run
                        // with no reader open on this connection.
                        using (var cmd = new PgSqlCommand("select kontr_id, motoprofitsegment, motoprofitmnoznik from kontrahent where nipx = :nip", polaczenie))
                        {
                        //pobierz wszystkich kontrahentów z danym nip, aby zmienić dane MP i zamknąć dotychczasowe rekordy w historii
                            cmd.Parameters.Add("nip", nip);
                            PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                            DataSet ds = new DataSet();
                            da.Fill(ds);
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                if (!row.IsNull("kontr_id"))
                                {
                                insertedKontrIds.Add(row["kontr_id"].ToInt());
                            }
                                else
                                {
                                    insertedKontrIds.Add(-1);
                                }

                                insertedSegments.Add(row["motoprofitsegment"].ToString());
                                
                                if(!row.IsNull("motoprofitmnoznik"))
                                {
                                    insertedMultiplier.Add(row["motoprofitmnoznik"].ToDecimal());
                                }
                                else
                                {
                                    insertedMultiplier.Add(null);
                                }
                            }
                        }

                    for (int i = 0; i < insertedKontrIds.Count; i++)
                    {
                        // An empty stored segment is treated as NULL before the comparison.
                        if (insertedSegments[i] != null && insertedSegments[i].Length == 0)
                        {
                            insertedSegments[i] = null;
                        }

                        if (insertedKontrIds[i] != -1)
                        {
                            // Unchanged contractors are skipped: with the same segment and
                            // multiplier, the history is left alone. A NULL stored multiplier
                            // never equals the given decimal, so such a contractor is always
                            // updated.
                            if (insertedSegments[i] == segment && insertedMultiplier[i] == multiplier)
                                continue;

                                // Closes the open period: only the history row with data_do NULL
                                // receives dateFrom as its end.
                                using (PgSqlCommand cmd = new PgSqlCommand("update kontrahent_motoprofit_historia set data_do = :dateFrom where kontr_id = :kontrID AND data_do is null", polaczenie))
                                {
                                    cmd.Parameters.Add("kontrID", insertedKontrIds[i]);
                                    cmd.Parameters.Add("dateFrom", dateFrom);
                                    cmd.ExecuteNonQuery();
                                }

                                using (PgSqlCommand cmd = new PgSqlCommand("update kontrahent set motoprofitsegment = :segment, motoprofitmnoznik = :multiplier where kontr_id = :kontrID", polaczenie))
                                {
                                    cmd.Parameters.Add("kontrID", insertedKontrIds[i]);
                                    cmd.Parameters.Add("segment", segment);
                                    cmd.Parameters.Add("multiplier", multiplier);
                                    cmd.ExecuteNonQuery();
                                }

                                // The new period starts at dateFrom with data_do left NULL, so it
                                // becomes the open row that the next change will close.
                                using (PgSqlCommand cmd = new PgSqlCommand(@"insert into kontrahent_motoprofit_historia (kontr_id, data_od, segmentmotoprofit, mnoznikmotoprofit) values (:kontrID, :dateFrom, :segment, :multiplier) ", polaczenie))
                                {
                                    cmd.Parameters.Add("kontrID", insertedKontrIds[i]);
                                    cmd.Parameters.Add("dateFrom", dateFrom);
                                    cmd.Parameters.Add("segment", segment);
                                    cmd.Parameters.Add("multiplier", multiplier);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                log.ZapiszBlad("SaveMotoProfit", "kontr_id=" + insertedKontrIds + ", nip="+nip, ex);
            }
		}

        /// <summary>
        /// Kopiuje kontrahenta o przekazanym kontr_id ze zmianą skrótu.
        /// </summary>
        /// <param name="kontr_id">Id kontrahenta do skopiowania</param>
        /// <param name="uzyt_id">Id_użytkownika do instrukcji update</param>
        public int KopiujKontrahenta(int kontr_id, int uzyt_id)
        {
            // Copies a contractor row and its discounts under a new id and skrot through a
            // temporary table. Returns the new id, -1 when the temporary table cannot be created,
            // and 0 on other errors. All steps share one transaction.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction transakcja_uz = conn.BeginTransaction();

                SVLog log = new SVLog();

                try
                {
                    // Reads skrot and draws the next kontr_id from the sequence in one statement.
                    // The source row must exist.
                    PgSqlDataReader odr = new PgSqlCommand(
                        "select skrot, nextval('kontrahent_kontr_id_seq') from kontrahent where kontr_id=" +
                        kontr_id.ToString(), conn).ExecuteReader();
                    odr.Read();
                    string st = odr.GetString(0);
                    int new_kontr = (int) odr.GetDecimal(1);

                    // Do nazwy tabeli tymczasowej trafiają tylko duże litery skrótu
                    string skrot = "";
                    // Example: skrot "Ab-CD 12" keeps A, C and D, so the table is kt_ACD. A skrot
                    // with no upper-case ASCII letters gives kt_ alone.
                    for (int i = 0; i < st.Length; i++)
                    {
                        if (st[i] >= 'A' & st[i] <= 'Z')
                        {
                            skrot += st[i].ToString();
                        }
                    }

                    odr.Close();

                    try
                    {
                        // If a table with that name already exists, for instance from another copy
                        // whose skrot yields the same letters, this fails, rolls back and returns
                        // -1.
                        new PgSqlCommand("create table kt_" + skrot + " as (select * from kontrahent where kontr_id=" +
                                         kontr_id.ToString() + ")", conn).ExecuteNonQuery();
                    }
                    catch (Exception w)
                    {
                        transakcja_uz.Rollback();
                        log.ZapiszBlad("KopiujKontrahenta", "kontr_id=" + kontr_id.ToString() + ", uzyt_id=" + uzyt_id.ToString(), w);

                        return -1;
                    }

                    // A skrot of 25 or more characters loses its last two before "_1" is appended,
                    // so a 25-character skrot becomes 23 + "_1" = 25 characters.
                    if (st.Length >= 25)
                    {
                        st = st.Substring(0, st.Length - 2);
                    }

                    // The copy gets the new id, the new skrot, today's creation date and the
                    // calling user. fiks, nr_cyvedor, PIN, priorytet, trasa, trasa_kod and
                    // spolkaid are reset.
                    PgSqlCommand pcomUpdate = new PgSqlCommand("update kt_" + skrot + " set kontr_id=" + new_kontr.ToString() + ", skrot=:skrot, uzyt_id=" + uzyt_id.ToString() + @", data_zalozenia=current_date, fiks='', nr_cyvedor='',
						PIN=NULL, priorytet=null, trasa=null, trasa_kod='', spolkaid=0 "
                                            , conn);
                    pcomUpdate.Parameters.AddWithValue("skrot", st + "_1");
                    pcomUpdate.ExecuteNonQuery();

                    // select * depends on kt_ having kontrahent's column order, which holds
                    // because the table was created from select * on kontrahent.
                    new PgSqlCommand("insert into kontrahent select * from kt_" + skrot, conn).ExecuteNonQuery();


                    // Duplicates every rabat row of the source contractor under the new id.
                    string sql = @"insert into rabat(kontr_id, 
														nr_grupy_rabatowej, 
														rabat_procentowy, 
														kurs_specjalny)
									select " + new_kontr.ToString() + @", 
														nr_grupy_rabatowej, 
														rabat_procentowy, 
														kurs_specjalny
									from rabat where kontr_id=" + kontr_id.ToString();

                    new PgSqlCommand(sql, conn).ExecuteNonQuery();

                    // The table is dropped inside the transaction, so a rollback from a later
                    // failure also undoes its creation.
                    new PgSqlCommand("drop table kt_" + skrot, conn).ExecuteNonQuery();

                    transakcja_uz.Commit();
                    return new_kontr;
                }
                catch (Exception x)
                {
                    transakcja_uz.Rollback();
                    log.ZapiszBlad("KopiujKontrahenta", "kontr_id=" + kontr_id.ToString() + ", uzyt_id=" + uzyt_id.ToString(), x);

                    return 0;
                }
            }
        }

        public string[] DajHistorieKontrahenta(int iKontr_id)
        {
            List<string> tblResult = new List<string>();

            using (PgSqlConnection connectionMain = GetConnectionPostG())
            {
                var pgCmd = connectionMain.CreateCommand();

                pgCmd.CommandText = @"SELECT 
				  kontr_id, data_do, f_nazwa, f_miejscowosc, f_kod, f_ulica_nr, f_panstwo, nip, fiks 
				FROM 
				  " + RodoDataSources.ContractorsHistory + @"
				WHERE 
				  kontr_id = :kontr_id";
                pgCmd.Parameters.AddWithValue("kontr_id", iKontr_id);

                // Each row becomes nine '|'-joined values in column order. string.Format receives
                // the object array as its argument list.
                string fmt = "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}";

                using (var reader = pgCmd.ExecuteReader())
                {
                    object[] values = new object[reader.FieldCount];

                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        tblResult.Add(String.Format(fmt, values));
                    }

                    reader.Close();
                }
            }

            return tblResult.ToArray();
        }

        public bool UsunZHistoriiKontrahenta(int iKontr_id, DateTime iDataDo)
        {
            using (PgSqlConnection connectionMain = GetConnectionPostG())
            {
                var pgCmd = connectionMain.CreateCommand();

                // data_do is truncated to whole seconds before the comparison, so iDataDo must
                // have whole-second precision. A value with milliseconds matches nothing, yet
                // still returns true.
                pgCmd.CommandText = def_Usun_Z_historii_kontrahenta;
                pgCmd.Parameters.AddWithValue("kontr_id", iKontr_id);
                pgCmd.Parameters.AddWithValue("data_do", iDataDo);

                PgSqlTransaction ptr_Transakcja = connectionMain.BeginTransaction();

                try
                {
                    pgCmd.ExecuteNonQuery();
                    ptr_Transakcja.Commit();
                    return true;
                }
                catch (Exception x)
                {
                    ptr_Transakcja.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunZHistoriiKontrahenta", "kontr_id = " + iKontr_id + ";Data_DO = " + iDataDo, x);

                    return false;
                }
            }
        }

        /// <summary>
        /// Zmienia kontrahenta dla pozycji oczekującej.
        /// </summary>
        /// <param name="poz_id">ID pozycji</param>
        /// <param name="kontr_id_new">ID nowego kontrahenta</param>
        /// <param name="nr_waluty"></param>
        /// <param name="uzyt_id">ID zalogowanego operatora</param>
        ///<returns>Zwraca zaktualizowaną cenę (0 gdy cena nie była przeliczana, -1 w przypadku błędu)</returns>
        public decimal ZmienKontrahentaOczek(int poz_id, int kontr_id_new, int nr_waluty, int uzyt_id, bool przelicz_cene)
        {
            // Moves a pending position to another contractor's waiting document and can reprice
            // it. Returns the new price, 0 when no repricing was requested, and -1 after a logged
            // error.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                //pobiera podstawowe dane dla zmienianej pozycji
                string sql = @"select d.kontr_id, d.nr_magazynu, d.filia_id, p.art_id, p.cena from pozycja p, dokument_mag d where p.dokmag_id=d.dokmag_id and p.poz_id=" + poz_id.ToString();
                // The position must exist, because Read is not checked. The old contractor,
                // warehouse, branch, article and price come from this row. This read happens
                // before the transaction starts.
                DbDataReader odr = (DbDataReader)new PgSqlCommand(sql, conn).ExecuteReader();
                odr.Read();
                int kontr_id_old, nr_magazynu, filia_id, art_id;
                decimal cena_old;

                kontr_id_old = (int)odr.GetDecimal(0);
                nr_magazynu = (int)odr.GetDecimal(1);
                filia_id = (int)odr.GetDecimal(2);
                art_id = (int)odr.GetDecimal(3);
                cena_old = odr.GetDecimal(4);
                odr.Close();

                PgSqlTransaction transakcja_uz = conn.BeginTransaction();

                try
                {
                    SVSprzedaz spr_o = new SVSprzedaz();

                    //pobiera / tworzy id dokumentu oczekiwania na nowym kontrahencie
                    int dokmag_id_new;
                    // Finds or creates the new contractor's waiting document for the same
                    // currency, warehouse and branch, on this connection inside the transaction.
                    dokmag_id_new = spr_o.JezeliNieIstniejeDokumentOczekujacyToStworzGo(uzyt_id, kontr_id_new, nr_waluty, nr_magazynu, filia_id, conn);

                    decimal cena_jedn=0;
                    decimal procent = 0;

                    //wyliczanie nowej ceny na podstawie cen i rabatów dla nowego kontrahenta
                    //najpierw pobieramy nową cenę
                    if (przelicz_cene)
                    {
                        SVArtykul o = new SVArtykul();
                        // ZwrocArtykul returns a '|' string. Index 39 holds the price for the new
                        // contractor and index 14 the price before discount; both are parsed after
                        // ',' becomes '.'.
                        string[] wait = o.ZwrocArtykul(art_id, kontr_id_new/*kontrahent*/, nr_waluty/*waluta*/, true, nr_magazynu, false).Split('|');
                        cena_jedn = Decimal.Parse(/*cena*/wait[39].Replace(',', '.'), nfi);
                        //wyliczam rabat dla nowej ceny wg rzeczywistej ceny ( nie rabatowej)
                        decimal cena_bezrab = decimal.Parse(/*cena bez rabatu*/wait[14].Replace(',', '.'), nfi);
                        if (cena_bezrab != 0)
                        {
                            // The discount percent comes from the two prices, rounded to 2 places:
                            // 80 against 100 gives (1 − 0.8) × 100 = 20.00. A base price of 0
                            // leaves it at 0.
                            procent = Math.Round((1 - cena_jedn / cena_bezrab) * 100, 2, MidpointRounding.AwayFromZero);
                        }
                    }

                    //aktualizuje id podpiętego dokumentu i cenę
                    sql = @"update pozycja set dokmag_id=" + dokmag_id_new.ToString();

                    if (przelicz_cene)
                    {
                        // The price and discount are put into the SQL text with ',' turned into
                        // '.', the decimal point a PostgreSQL numeric literal needs.
                        sql += ", cena=" + cena_jedn.ToString().Replace(',', '.') + ", rabat_procentowy=" + procent.ToString().Replace(',', '.');
                    }

                    sql +=" where poz_id=" + poz_id.ToString();
                    new PgSqlCommand(sql, conn).ExecuteNonQuery();

                    //tworzymy historię zmian
                    SVHistoria hist = new SVHistoria();
                    List<string> lista = new List<string>();

                    // The history lists only what changed: the contractor when it differs, and the
                    // price only when repricing gave a new value.
                    if (kontr_id_new != kontr_id_old)
                    {
                        lista.Add("kontr_id=" + kontr_id_new.ToString() + "|"  + kontr_id_old.ToString());
                    }

                    if (przelicz_cene && cena_old != cena_jedn)
                    {
                        lista.Add("cena=" + cena_jedn.ToString() + "|" + cena_old.ToString());
                    }

                    hist.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, lista, conn);
                    transakcja_uz.Commit();

                    //zwraca tylko cenę
                    return cena_jedn;
                }
                catch (Exception x)
                {
                    transakcja_uz.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZmienKontrahentaOczek", "poz_id=" + poz_id.ToString(), x);

                    return -1;
                }
            }
        }

        /// <summary>
        /// Tworzy obiekt kontrahenta na podstawie bieżącego rekordu
        /// </summary>
        /// <param name="odr">DataReader po którym już przejechał pierwszy rekord</param>
        /// <param name="conn">Sesja połączenia do bazy, musi już istnieć</param>
        /// <returns>Obiekt kontrahenta</returns>
        internal CLKontrahent UtworzObjKontrahent(PgSqlDataReader odr, PgSqlConnection conn)
        {
            // Builds a CLKontrahent from the reader's current row. The caller must already have
            // called Read, and the row needs waluta, the payment columns and rodzaj_kraj.
            string sql = @"select * from " + RodoDataSources.Contractors + @" where kontr_id=:kid";
            PgSqlCommand pcom = new PgSqlCommand(sql, conn);
            pcom.Parameters.Add("kid", PgSqlType.Int);

            CLKontrahent ob = new CLKontrahent();
            ob.nr_waluty = (int)odr.GetDecimal(odr.GetOrdinal("waluta"));

            ob.kontr_id = (int)odr.GetDecimal(odr.GetOrdinal("kontr_id"));
            // The payment date is computed from now, using the first character of
            // rodzaj_terminu_platnosci plus the month, day and term counts.
            ob.termin_platnosci = WyznaczDatePlatnosci(DateTime.Now, odr.GetString(odr.GetOrdinal("rodzaj_terminu_platnosci"))[0],
                                                                (int)odr.GetDecimal(odr.GetOrdinal("miesiac_platnosci")),
                                                                (int)odr.GetDecimal(odr.GetOrdinal("dzien_platnosci")),
                                                                (int)odr.GetDecimal(odr.GetOrdinal("termin_platnosci")));
            ob.skonto = odr.GetDecimal(odr.GetOrdinal("skonto"));
            ob.nr_sposobu_platnosci = (int)odr.GetDecimal(odr.GetOrdinal("nr_sposobu_platnosci"));
            if (!odr.IsDBNull(odr.GetOrdinal("nr_faktora")))
            {
                ob.nr_faktora = (int)odr.GetDecimal(odr.GetOrdinal("nr_faktora"));
            }
            ob.rodzaj_kraj = odr.GetString(odr.GetOrdinal("rodzaj_kraj"));
            if (!odr.IsDBNull(odr.GetOrdinal("rodzaj_odblokowania")))
            {
                ob.rodzaj_odblokowania = odr.GetString(odr.GetOrdinal("rodzaj_odblokowania"));
            }
            if (!odr.IsDBNull(odr.GetOrdinal("data_odblokowania")))
            {
                ob.data_oblokowania = odr.GetDateTime(odr.GetOrdinal("data_odblokowania"));
            }
            // Invoice notes are copied only when uwagi_na_fakturze is 'T', which also sets
            // drukowanie_uwag.
            if (odr.GetString(odr.GetOrdinal("uwagi_na_fakturze")) == "T")
            {
                ob.drukowanie_uwag = 'T';
                if (!odr.IsDBNull(odr.GetOrdinal("uwagi_do_faktur")))
                {
                    ob.uwagi_do_faktur = odr.GetString(odr.GetOrdinal("uwagi_do_faktur"));
                }
            }
            return ob;
        }

        /// <summary>
        /// Zmiana profilu rabatowego dla Kontrahenta
        /// </summary>
        /// <param name="kontr_id">Nr kontr_id</param>
        /// <param name="nr_profilu">Nr nowego profilu</param>
        /// <param name="uzyt_id">ID użytkownika wprowadzającego zmianę</param>
        /// <param name="old_prof">Nr starego profilu rabatowego</param>
        public void ZmienProfilRabatKontr(int kontr_id, int nr_profilu, int uzyt_id, int old_prof)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string sql = @"update kontrahent set nr_profilu_rabat=:prof where kontr_id=:kid";
                PgSqlCommand pcom = new PgSqlCommand(sql, conn);

                pcom.Parameters.AddWithValue("kid", kontr_id);
                // Profile 0 is stored as NULL, meaning no profile, but the history entry still
                // records 0.
                if (nr_profilu == 0)
                {
                    pcom.Parameters.AddWithValue("prof", null);
                }
                else
                    pcom.Parameters.AddWithValue("prof", nr_profilu);
                List<string> lista = new List<string>();
                SVHistoria hist = new SVHistoria();
                lista.Add("nr_profilu_rabat=" + nr_profilu.ToString() + "|" + old_prof.ToString());

                // The update and the history write share a transaction. Errors roll both back and
                // are only logged.
                PgSqlTransaction tran = conn.BeginTransaction();

                try
                {
                    pcom.ExecuteNonQuery();
                    hist.ZapiszWHistorii(uzyt_id, "KONTRAHENT", kontr_id, lista, conn);
                    tran.Commit();
                }
                catch (Exception x)
                {
                    tran.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZmienProfilRabatKontr", "", x);
                }
            }
        }

        internal bool SprawdzKuriera(DataRow dr_kontr, PgSqlConnection conn)
        {
            // A null row returns false without any query.
            if (dr_kontr == null)
            {
                return false;
            }

            string sql = "";
            // On Saturdays only courier deliveries ('K') with dzien 32 count. On other days, any
            // courier delivery with a different dzien counts. The method returns true when one row
            // exists.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
            {
                sql = "select 1 from kontr_dostawy kd, s_dostawa sd where kd.dost_id=sd.dost_id and sd.dzien=32 and sd.rodzaj='K' and kontr_id=" + dr_kontr["kontr_id"].ToString();
            }
            else
            {
                sql = "select 1 from kontr_dostawy kd, s_dostawa sd where kd.dost_id=sd.dost_id and sd.dzien<>32 and sd.rodzaj='K' and kontr_id=" + dr_kontr["kontr_id"].ToString();
            }

            bool zwrot = false;

            if (new PgSqlCommand(sql, conn).ExecuteScalar() != null)
            {
                zwrot = true;
            }

            return zwrot;
        }

        /// <summary>
        /// Pobiera listę statusów spółek
        /// </summary>
        /// <param name="odwrocony">true, jeżeli kolejność statusów ma byc odwrócona</param>
        /// <returns>[nazwa],[spolkaid],[peselwymagany]</returns>
        public string[] ZwrocStatusySpolek(bool odwrocony)
        {
            List<string> lista = new List<string>();

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                var zapytanie = polaczenie.CreateCommand();
                // The reversed query puts nazwa before spolkaid and drops spolkaid 0. Entries are
                // "a|b|c" in the selected column order.
                zapytanie.CommandText = odwrocony ? DefZwrocStatusSpolekOdwrocony : DefZwrocStatusSpolek;

                using (var reader = zapytanie.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] liczby = new object[3];
                        reader.GetValues(liczby);

                        lista.Add(string.Format("{0}|{1}|{2}", liczby));
                    }
                }
            }

            return lista.ToArray();
        }

        /// <summary>
        /// Zwraca wszystkie pesele dla wskazanego kontrahenta.
        /// </summary>
        /// <param name="kontrId">Id kontrahenta.</param>
        /// <returns>Zwraca numery pesel w formacie:
        /// peselId, pesel, imie, nazwisko</returns>
        public string[] ZwrocNumeryPesel(int kontrId)
        {
            List<string> tablica = new List<string>();

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                var zapytanie = polaczenie.CreateCommand();
                zapytanie.CommandText =
                    @"SELECT peselId, pesel, imie, nazwisko from " + RodoDataSources.ContractorsPesel + @" where kontr_id = :kontrId";
                zapytanie.Parameters.AddWithValue("kontrId", kontrId);

                using (var reader = zapytanie.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        object[] wartosci = new object[4];
                        reader.GetValues(wartosci);

                        // Entries are "peselId|pesel|imie|nazwisko", the same shape that
                        // ZapiszNumeryPesel expects back.
                        tablica.Add(string.Format("{0}|{1}|{2}|{3}", wartosci));
                    }
                }
            }

            return tablica.ToArray();
        }

        /// <summary>
        /// Usuwa wszystkie pesele dla wskazanego kontrahenta (w ramach wspólnej transakcji).
        /// </summary>
        /// <param name="iPolaczenie">Otwarte połączenie z bazą danych.</param>
        /// <param name="kontrId">Id kontrahenta.</param>
        private void UsunNumeryPesel(PgSqlConnection iPolaczenie, int kontrId)
        {
            // Deletes every PESEL entry of the contractor on the caller's connection. It is called
            // inside ZapiszNumeryPesel's transaction, just before the full set is inserted again.
            var zapytanie = iPolaczenie.CreateCommand();
            zapytanie.CommandText = DefUsunNumeryPesel;
            zapytanie.Parameters.AddWithValue("kontrid", kontrId);
            zapytanie.ExecuteNonQuery();
        }

        /// <summary>
        /// Zwraca identyfikator peselId dla nowego wpisu.
        /// </summary>
        /// <param name="iPolaczenie">Otwarte połączenie z bazą danych.</param>
        /// <returns>Następny dostępny peselId.</returns>
        private int ZwrocKolejnyPeselId(PgSqlConnection iPolaczenie)
        {
            DbCommand zapytanie = iPolaczenie.CreateCommand();
            zapytanie.CommandText = DefWyznaczNowyPeselId;
            // Draws from kontr_pesel_peselid_seq. A sequence value is consumed even if the
            // transaction later rolls back.
            return Convert.ToInt32(zapytanie.ExecuteScalar());
        }

        /// <summary>
        /// Zapisuje wszystkie numery pesel dla wybranego kontrahenta.
        /// </summary>
        /// <param name="iPolaczenie">Otwarte połączenie z bazą danych.</param>
        /// <param name="kontrId">Id kontrahenta.</param>
        /// <param name="iNumeryPesel">Numery pesel do wprowadzenia.</param>
        /// <param name="uzytId">Id operatora aktualnie pracującego w systemie.</param>
        private void ZapiszNumeryPesel(PgSqlConnection iPolaczenie, int kontrId, string[] iNumeryPesel, int uzytId,
                                       Dictionary<int, string> przedZmiana)
        {
            // The command is prepared once and its four parameters are rebound for each
            // "peselId|pesel|imie|nazwisko" entry. One history batch is written at the end,
            // comparing the new set with przedZmiana.
            var zapytanie = iPolaczenie.CreateCommand();
            zapytanie.CommandText = DefWstawNumeryPesel;
            zapytanie.Parameters.AddWithValue("kontr_id", kontrId);
            zapytanie.Parameters.Add("peselid", PgSqlType.Int);
            zapytanie.Parameters.Add("pesel", PgSqlType.VarChar);
            zapytanie.Parameters.Add("imie", PgSqlType.VarChar);
            zapytanie.Parameters.Add("nazwisko", PgSqlType.VarChar);

            List<string> zmiany = new List<string>();
            Dictionary<int, string> poZmianach = new Dictionary<int, string>();

            foreach (var peselKontrahenta in iNumeryPesel)
            {
                var temp = peselKontrahenta.Split('|');
                var peselId = Convert.ToInt32(temp[0]);

                // peselId 0 marks a new entry and takes the next sequence value. A non-zero id is
                // reused, which keeps its identity across the delete and reinsert.
                if (peselId == 0) peselId = ZwrocKolejnyPeselId(iPolaczenie);

                var pesel = temp[1];
                var imie = temp[2];
                var nazwisko = temp[3];

                ((DbParameter)zapytanie.Parameters["peselid"]).Value = peselId;
                ((DbParameter)zapytanie.Parameters["pesel"]).Value = pesel;
                ((DbParameter)zapytanie.Parameters["imie"]).Value = imie;
                ((DbParameter)zapytanie.Parameters["nazwisko"]).Value = nazwisko;

                zapytanie.ExecuteNonQuery();

                string poZmianie = string.Format("{0} {1} {2}", pesel, imie, nazwisko);

                // Example: id 5 stored as "111 A B" and sent as "111 A C" logs "pesel=111 A C|111
                // A B". A new id 8 "222 D E" logs "pesel=222 D E|". Ids only in przedZmiana are
                // handled below.
                poZmianach[peselId] = poZmianie;

                if (!przedZmiana.ContainsKey(peselId))
                {
                    zmiany.Add(string.Format("pesel={0}|", poZmianie));
                }
                else if (przedZmiana[peselId] != poZmianie)
                {
                    zmiany.Add(string.Format("pesel={0}|{1}", poZmianie, przedZmiana[peselId]));
                }
            }

            foreach (var przed in przedZmiana)
            {
                // Ids present before but missing now were removed. They are logged as
                // "pesel=|old", with an empty new value.
                if (!poZmianach.ContainsKey(przed.Key))
                {
                    zmiany.Add(string.Format("pesel=|{0}", przed.Value));
                }
            }

            SVHistoria historia = new SVHistoria();
            historia.ZapiszWHistorii(uzytId, "KONTRAHENT", kontrId, zmiany, iPolaczenie);
        }

        /// <summary>
        /// Zwraca słownik par: numery pesel - opis zanim zostanię wprowadzone zmiany.
        /// </summary>
        /// <param name="polaczenie">Otwarte połączenie z bazą danych.</param>
        /// <param name="kontrId">Id kontrahenta.</param>
        public Dictionary<int, string> ZwrocPeselePrzedZmiany(PgSqlConnection polaczenie, int kontrId)
        {
            var zapytanie = polaczenie.CreateCommand();
            zapytanie.CommandText = DefZwocNumeryPeselPrzedZmiana;
            zapytanie.Parameters.AddWithValue("kontr_id", kontrId);

            Dictionary<int, string> przedZmiana = new Dictionary<int, string>();

            using (var reader = zapytanie.ExecuteReader())
            {
                while (reader.Read())
                {
                    // peselid is read as a decimal and cast. Descriptions use the same "pesel imie
                    // nazwisko" format as the write side, so they compare as plain strings.
                    var peselId = (int)reader.GetDecimal(0);
                    var pesel = reader.GetString(1);
                    var imie = reader.GetString(2);
                    var nazwisko = reader.GetString(3);

                    przedZmiana[peselId] = string.Format("{0} {1} {2}", pesel, imie, nazwisko);
                }
            }

            return przedZmiana;
        }

        /// <summary>
        /// Zapisuje w bazie danych wszystkie numery pesel dla wskazanego kontrahenta.
        /// Dane te są najpierw usuwane z bazy danych. Zapis tych danych ujęty jest w transakcje.
        /// </summary>
        /// <param name="kontrId">Id kontrahenta.</param>
        /// <param name="numeryPesel">Numery Pesel.</param>
        /// <param name="uzytId">Id operatora aktualnie pracującego w systemie.</param>
        /// <returns>Zwraca true, jeżeli udało się z powodzeniem zapisać informacje o numerach pesel.</returns>
        public bool ZapiszNumeryPesel(int kontrId, string[] numeryPesel, int uzytId)
        {
            bool czyOk = true;

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                var trans = polaczenie.BeginTransaction();

                try
                {
                    // The old set is read before the delete so the history can be compared against
                    // it. Any error rolls back and returns false without logging.
                    var przedZmiana = ZwrocPeselePrzedZmiany(polaczenie, kontrId);

                    UsunNumeryPesel(polaczenie, kontrId);
                    ZapiszNumeryPesel(polaczenie, kontrId, numeryPesel, uzytId, przedZmiana);

                    trans.Commit();
                }
                catch (Exception)
                {
                    czyOk = false;
                    trans.Rollback();
                }
            }

            return czyOk;
        }

        /// <summary>
        /// Zwraca / podstawia numer Cyvedorwork
        /// </summary>
        public string WyznaczNrCyvedor()
        {
            // Starts at ustawienia.ostatni_cyvedor and advances with WyznaczKolejnyNumerCyvedor
            // until no contractor uses the number. The free number is written back and returned.
            // Nothing reserves it, so the next call begins by testing that same number again.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand(
                    "select nr_cyvedor from kontrahent where nr_cyvedor=:nrm", conn);
                pcom.Parameters.Add("nrm", PgSqlType.VarChar);
                string nrm = new PgSqlCommand("select ostatni_cyvedor from ustawienia", conn).ExecuteScalar().ToString();

                bool isOk = false;
                while (!isOk)
                {
                    pcom.Parameters["nrm"].Value = nrm;
                    if (pcom.ExecuteScalar() == null)
                    {
                        isOk = true;
                        break;
                    }

                    nrm = WyznaczKolejnyNumerCyvedor(nrm, 3);
                }

                pcom = new PgSqlCommand("update ustawienia set ostatni_cyvedor=:nrm", conn);
                pcom.Parameters.AddWithValue("nrm", nrm);
                pcom.ExecuteNonQuery();

                return nrm;
            }
        }

        /// <summary>
        /// Increments a four-character code in base 36 (0–9, then A–Z) at position indeks, carrying
        /// to the left and resetting later positions to '0'. Examples: "A0Z9" gives "A0ZA", and
        /// "A0ZZ" carries twice and gives "A100".
        /// </summary>
        private string WyznaczKolejnyNumerCyvedor(string nowy, int indeks)
        {
            string zbior = @"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            // "ZZZZ" has no successor and yields an empty string.
            if (nowy == "ZZZZ")
            {
                return "";
            }

            // A 'Z' cannot be incremented in place, so the carry moves one position to the left.
            if (nowy[indeks] == 'Z')
            {
                nowy = WyznaczKolejnyNumerCyvedor(nowy, indeks - 1);

                return nowy;
            }

            char ch = nowy[indeks];
            nowy = nowy.Substring(0, indeks);
            nowy = nowy + zbior[zbior.IndexOf(ch) + 1];

            // Positions after the incremented one are cut off and refilled with '0' up to length
            // 4.
            nowy = nowy.PadRight(4, '0');

            return nowy;
        }

        public bool SprawdzNumerCyvedor(string cyvedor)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Runs SprawdzSQLInjection on the number before the parameterised lookup. Returns
                // true only when a contractor already has this number.
                SVDBManager.SprawdzSQLInjection(cyvedor);
                PgSqlCommand pcom = new PgSqlCommand("select 1 from kontrahent where nr_cyvedor=:cyvedor", polaczenie);
                pcom.Parameters.AddWithValue("cyvedor", cyvedor);
                var dr = pcom.ExecuteScalar();

                if (dr != null && dr.ToString() == "1")
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public string ZwrocKontrahentaGlownaFilia(string fiks)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand("select skrot from kontrahent where fiks=:fiks and filia_glowna='T'", polaczenie);
                pcom.Parameters.AddWithValue("fiks", fiks);
                object dr = pcom.ExecuteScalar();

                // Returns the skrot of the fiks group's main branch (filia_glowna 'T'), or an
                // empty string when IsNotEmpty rejects the result.
                if (dr.IsNotEmpty())
                    return dr.ToString();
                else
                    return "";
            }
        }

        public DataTable ZwrocEdiKontrahenta(int kontrId)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand pcom = new PgSqlCommand("select * from edikontrahent where kontr_id=:kontrid", polaczenie);
                pcom.Parameters.AddWithValue("kontrid", kontrId);
                PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);
                DataSet ds = new DataSet();

                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public int ZapiszEdiKontrahenta(int kontrId, string skrot, string nazwa, string ediId, string ediIdType, 
            string miejscowosc, string kod, string ulicaNr, string panstwo, string nip, bool aktywny,
            string ediIdNasze, string ediIdTypeNasze, string dodatkoweDane, string wymianaTyp, string login, string haslo, 
            string apiId, string kodUmowy, string host)
        {
            // Upserts by hand. Returns 1 after updating an existing EDI row, 2 after inserting
            // one, 0 when kontr_id is not a contractor, and -1 or -2 after a logged update or
            // insert failure.
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string sql = "select count(*) from edikontrahent where kontr_id=:kontrid";
                // aktywny is stored as 'T' or 'N'.
                string tempAktywny = aktywny ? "T" : "N";
                bool czyJestWEdiKontrahent;

                using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
                {
                    pcom.Parameters.AddWithValue("kontrid", kontrId);
                    czyJestWEdiKontrahent = pcom.ExecuteScalar().ToInt() != 0;
                }

                if (czyJestWEdiKontrahent)
                {
                    sql = @"update 
								edikontrahent 
							  set 
								skrot=:skrot, 
								nazwa=:nazwa, 
								ediId=:ediId, 
								ediIdType=:ediIdType, 
								miejscowosc=:miejscowosc, 
								kod=:kod, 
								ulicaNr=:ulicaNr, 
								panstwo=:panstwo, 
								nip=:nip,
								aktywny=:aktywny,
								ediIdNasze=:ediidnasze,
								ediIdTypeNasze=:ediidtypenasze,
								dodatkoweDane=:dodatkowedane,
								wymianaTyp=:wymianatyp,
								login=:login,
								haslo=:haslo,
								apiId=:apiid,
								kodUmowy=:kodumowy,
								host = :host 
							  where 
								kontr_id=:kontrid";

                    using (PgSqlCommand pcom2 = new PgSqlCommand(sql, polaczenie))
                    {
                        using (PgSqlTransaction transakcja = polaczenie.BeginTransaction())
                        {
                            pcom2.Parameters.AddWithValue("kontrid", kontrId);
                            pcom2.Parameters.AddWithValue("skrot", skrot);
                            pcom2.Parameters.AddWithValue("nazwa", nazwa);
                            pcom2.Parameters.AddWithValue("ediId", ediId);
                            pcom2.Parameters.AddWithValue("ediIdType", ediIdType);
                            pcom2.Parameters.AddWithValue("miejscowosc", miejscowosc);
                            pcom2.Parameters.AddWithValue("kod", kod);
                            pcom2.Parameters.AddWithValue("ulicaNr", ulicaNr);
                            pcom2.Parameters.AddWithValue("panstwo", panstwo);
                            pcom2.Parameters.AddWithValue("nip", nip);
                            pcom2.Parameters.AddWithValue("aktywny", tempAktywny);
                            pcom2.Parameters.AddWithValue("ediidnasze", ediIdNasze);
                            pcom2.Parameters.AddWithValue("ediidtypenasze", ediIdTypeNasze);
                            pcom2.Parameters.AddWithValue("dodatkowedane", dodatkoweDane);
                            pcom2.Parameters.AddWithValue("wymianatyp", wymianaTyp);
                            pcom2.Parameters.AddWithValue("login", login);
                            pcom2.Parameters.AddWithValue("haslo", haslo);
                            pcom2.Parameters.AddWithValue("apiid", apiId);
                            pcom2.Parameters.AddWithValue("kodumowy", kodUmowy);
                            pcom2.Parameters.AddWithValue("host", host);

                            try
                            {
                                pcom2.ExecuteNonQuery();
                                transakcja.Commit();
                                return 1;
                            }
                            catch (Exception x)
                            {
                                transakcja.Rollback();
                                SVLog log = new SVLog();
                                log.ZapiszBlad("ZapiszEdiKontrahenta", "Update istniejącego edikontrahenta", x);
                                return -1;
                            }
                        }
                    }
                }
                else
                {
                    using (PgSqlCommand pcom2 = new PgSqlCommand(sql, polaczenie))
                    {
                        sql = "select count(*) from kontrahent where kontr_id=:kontrid";
                        pcom2.Parameters.AddWithValue("kontrid", kontrId);
                        pcom2.CommandText = sql;
                        bool czyToKontrahent = pcom2.ExecuteScalar().ToInt() != 0;

                        if (czyToKontrahent)
                        {
                            using (PgSqlCommand pcom3 = new PgSqlCommand(sql, polaczenie))
                            {
                                // The insert lists no columns, so the 20 values must follow
                                // edikontrahent's column order exactly.
                                sql = @"insert into 
								edikontrahent 
								  values(
									:kontrid, 
									:skrot, 
									:nazwa, 
									:ediId, 
									:ediIdType, 
									:miejscowosc, 
									:kod, 
									:ulicaNr, 
									:panstwo, 
									:nip,
									:aktywny,
									:ediidnasze,
									:ediidtypenasze,
									:dodatkowedane,
									:wymianatyp,
									:login,
									:haslo,
									:apiid,
									:kodumowy,
									:host
										)";

                                using (PgSqlTransaction transakcja2 = polaczenie.BeginTransaction())
                                {
                                    pcom3.CommandText = sql;
                                    pcom3.Parameters.AddWithValue("kontrid", kontrId);
                                    pcom3.Parameters.AddWithValue("skrot", skrot);
                                    pcom3.Parameters.AddWithValue("nazwa", nazwa);
                                    pcom3.Parameters.AddWithValue("ediId", ediId);
                                    pcom3.Parameters.AddWithValue("ediIdType", ediIdType);
                                    pcom3.Parameters.AddWithValue("miejscowosc", miejscowosc);
                                    pcom3.Parameters.AddWithValue("kod", kod);
                                    pcom3.Parameters.AddWithValue("ulicaNr", ulicaNr);
                                    pcom3.Parameters.AddWithValue("panstwo", panstwo);
                                    pcom3.Parameters.AddWithValue("nip", nip);
                                    pcom3.Parameters.AddWithValue("aktywny", tempAktywny);
                                    pcom3.Parameters.AddWithValue("ediidnasze", ediIdNasze);
                                    pcom3.Parameters.AddWithValue("ediidtypenasze", ediIdTypeNasze);
                                    pcom3.Parameters.AddWithValue("dodatkowedane", dodatkoweDane);
                                    pcom3.Parameters.AddWithValue("wymianatyp", wymianaTyp);
                                    pcom3.Parameters.AddWithValue("login", login);
                                    pcom3.Parameters.AddWithValue("haslo", haslo);
                                    pcom3.Parameters.AddWithValue("apiid", apiId);
                                    pcom3.Parameters.AddWithValue("kodumowy", kodUmowy);
                                    pcom3.Parameters.AddWithValue("host", host);

                                    try
                                    {
                                        pcom3.ExecuteNonQuery();
                                        transakcja2.Commit();
                                        return 2;
                                    }
                                    catch (Exception x)
                                    {
                                        transakcja2.Rollback();
                                        SVLog log = new SVLog();
                                        log.ZapiszBlad("ZapiszEdiKontrahenta", "Insert istniejącego edikontrahenta: ", x);
                                        return -2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
        }

        public DataTable DajKontrahentowEdi()
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string sql = "select * from edikontrahent";

                using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
                {
                    using (PgSqlDataAdapter da = new PgSqlDataAdapter(pcom))
                    {
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        return ds.Tables[0];
                    }
                }
            }
        }

        public int ZapiszEdiTransmisja(string unb_0020, string dialekt, DateTime dataUtworzenia, DateTime dataTransmisji,
            int nadawcaId, int odbiorcaId, string kontekst, string transmisja, string status, int powiazana, 
            int dokId, int uzytkownikId)
        {
            bool czyToTransmisja;
            string sql;
            int zwrot = -1;

            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Looks up the transmission by unb_0020. A non-zero scalar counts as an existing
                // row and leads to an update that returns that same value. Otherwise a new row is
                // inserted and its RETURNING transmisjaid is returned.
                sql = "select coalesce(transmisjaid,-1) from editransmisja where unb_0020=:unb_0020";

                using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
                {
                    pcom.Parameters.AddWithValue("unb_0020", unb_0020);
                    zwrot = pcom.ExecuteScalar().ToInt();
                    czyToTransmisja = zwrot != 0;
                }
            }

            if (czyToTransmisja)
            {
                sql = @"update 
							editransmisja 
						  set  
							dialekt=:dialekt, 
							datautworzenia=:datautworzenia, 
							datatransmisji=:datatransmisji, 
							nadawcaid=:nadawcaid, 
							odbiorcaid=:odbiorcaid, 
							kontekst=:kontekst, 
							transmisja=:transmisja, 
							status=:status, 
							powiazana=:powiazana, 
							dokid=:dokid,
							uzytkownikid=:uzytkownikid
						  where
							unb_0020=:unb_0020";

                using (PgSqlConnection polaczenie = GetConnectionPostG())
                {
                    using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
                    {
                        pcom.Parameters.AddWithValue("unb_0020", unb_0020);
                        pcom.Parameters.AddWithValue("dialekt", dialekt);
                        pcom.Parameters.AddWithValue("datautworzenia", dataUtworzenia);
                        pcom.Parameters.AddWithValue("datatransmisji", dataTransmisji);
                        pcom.Parameters.AddWithValue("nadawcaid", nadawcaId);
                        pcom.Parameters.AddWithValue("odbiorcaid", odbiorcaId);
                        pcom.Parameters.AddWithValue("kontekst", kontekst);
                        pcom.Parameters.AddWithValue("transmisja", transmisja);
                        pcom.Parameters.AddWithValue("status", status);
                        pcom.Parameters.AddWithValue("powiazana", powiazana);
                        pcom.Parameters.AddWithValue("dokid", dokId);
                        pcom.Parameters.AddWithValue("uzytkownikid", uzytkownikId);
                        try
                        {
                            pcom.ExecuteNonQuery();
                        }
                        catch (Exception x)
                        {
                            // Update errors are logged and swallowed, while insert errors below
                            // propagate to the caller.
                            SVLog log = new SVLog();
                            log.ZapiszBlad("ZapiszEdiTransmisja", "Update istniejącej editransmisji: ", x);
                        }
                    }
                }
            }
            else
            {
                sql = @"insert into 
							editransmisja
							(
								unb_0020, 
								dialekt, 
								datautworzenia, 
								datatransmisji, 
								nadawcaid, 
								odbiorcaid, 
								kontekst, 
								transmisja, 
								status, 
								powiazana, 
								dokid,
								uzytkownikid
							) 
					  values (
								:unb0020, 
								:dialekt, 
								:datautworzenia, 
								:datatransmisji, 
								:nadawcaid, 
								:odbiorcaid, 
								:kontekst,
								:transmisja,
								:status,
								:powiazana,
								:dokid,
								:uzytkownikid
							)
					 returning
						transmisjaid 
					";

                using (PgSqlConnection polaczenie = GetConnectionPostG())
                {
                    using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
                    {
                        pcom.Parameters.AddWithValue("unb0020", unb_0020);
                        pcom.Parameters.AddWithValue("dialekt", dialekt);
                        pcom.Parameters.AddWithValue("datautworzenia", dataUtworzenia);
                        pcom.Parameters.AddWithValue("datatransmisji", dataTransmisji);
                        pcom.Parameters.AddWithValue("nadawcaid", nadawcaId);
                        pcom.Parameters.AddWithValue("odbiorcaid", odbiorcaId);
                        pcom.Parameters.AddWithValue("kontekst", kontekst);
                        pcom.Parameters.AddWithValue("transmisja", transmisja);
                        pcom.Parameters.AddWithValue("status", status);
                        pcom.Parameters.AddWithValue("powiazana", powiazana);
                        pcom.Parameters.AddWithValue("dokid", dokId);
                        pcom.Parameters.AddWithValue("uzytkownikid", uzytkownikId);
                        zwrot = pcom.ExecuteScalar().ToInt();
                    }
                }
            }

            return zwrot;
        }

        public DataTable ZwrocEdiTransmisje(int transmisjaId, string unb_0020, int nadawcaId, int odbiorcaId, 
            string kontekst, string status, int powiazana, int dokid)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select * from editransmisja");

            // czyByloWhere is true until the first condition is added. It picks " where " for that
            // condition and " and " for the rest.
            bool czyByloWhere = true;
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand())
                {
                    if (transmisjaId != 0)
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("transmisjaid", transmisjaId);
                        sql.Append("transmisjaid=:transmisjaid ");
                    }
                    if (!string.IsNullOrEmpty(unb_0020))
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("unb_0020", unb_0020);
                        sql.Append(" unb_0020=:unb_0020 ");
                    }
                    // Party filters: a sender id alone filters by nadawcaid, a receiver id alone
                    // by odbiorcaid, and both together give rows where either one matches. -1 on
                    // either side disables all three. For example, nadawcaId -1 with odbiorcaId 5
                    // adds no party filter.
                    if (nadawcaId != 0 && odbiorcaId == 0 && nadawcaId != -1)
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("nadawcaid", nadawcaId);
                        sql.Append(" nadawcaid=:nadawcaid ");
                    }
                    if (odbiorcaId != 0 && nadawcaId == 0 && odbiorcaId != -1)
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("odbiorcaid", odbiorcaId);
                        sql.Append(" odbiorcaid=:odbiorcaid ");
                    }
                    if (odbiorcaId != 0 && nadawcaId != 0 && odbiorcaId != -1 && nadawcaId != -1)
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("odbiorcaid", odbiorcaId);
                        pcom.Parameters.AddWithValue("nadawcaid", nadawcaId);
                        sql.Append(" (odbiorcaid=:odbiorcaid or nadawcaid=:nadawcaid) ");
                    }
                    if (!string.IsNullOrEmpty(kontekst))
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("kontekst", kontekst);
                        sql.Append(" kontekst=:kontekst ");
                    }
                    if (!string.IsNullOrEmpty(status))
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("status", status);
                        sql.Append(" status=:status ");
                    }
                    else
                    {
                        // With no status given, rows with status 'X' are left out. One status
                        // clause is always added, so the query always has a WHERE.
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        sql.Append(" status <> 'X' ");
                    }
                    if (powiazana != 0)
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("powiazana", powiazana);
                        sql.Append(" powiazana=:powiazana ");
                    }
                    if (dokid != 0)
                    {
                        sql.Append(czyByloWhere ? " where " : " and ");
                        czyByloWhere = false;
                        pcom.Parameters.AddWithValue("dokid", dokid);
                        sql.Append(" dokid=:dokid ");
                    }
                    sql.Append(" ORDER BY datatransmisji DESC");

                    pcom.CommandText = sql.ToString();
                    pcom.Connection = polaczenie;

                    using (PgSqlDataAdapter da = new PgSqlDataAdapter(pcom))
                    {
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        return ds.Tables[0];
                    }
                }
            }
        }

        public DataTable ZwrocEdiMapowanieJednostekMiar(int kontrId)
        {
            // kontrId 0 returns the mappings of all contractors; any other value is an int
            // concatenated into the filter.
            string sql = kontrId == 0 ? "select * from edi_s_jednostka_miary" : string.Format("select * from edi_s_jednostka_miary where kontrid={0}", kontrId.ToString());
            
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
                {
                    PgSqlDataAdapter da = new PgSqlDataAdapter(pcom);
                    da.Fill(ds);
                    return ds.Tables[0];
                }
            }
        }

        public void ZapiszEdiMapowanieJednostekMiar(int kontrId, int idJednostki, string nazwa)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // Tries the insert first. Any exception, including a duplicate key, switches to an
                // update of nazwa for the same kontrid and jednostkaid.
                try
                {
                    using (PgSqlCommand pcom = new PgSqlCommand("insert into edi_s_jednostka_miary (kontrid, jednostkaid, nazwa) values (:kontrid, :jednostkaid, :nazwa)", polaczenie))
                    {
                        pcom.Parameters.AddWithValue("kontrid", kontrId);
                        pcom.Parameters.AddWithValue("jednostkaid", idJednostki);
                        pcom.Parameters.AddWithValue("nazwa", nazwa);
                        pcom.ExecuteNonQuery();
                    }
                    return;
                }
                catch (Exception)
                {
                    using (PgSqlCommand pcom = new PgSqlCommand("update edi_s_jednostka_miary set nazwa=:nazwa where kontrid=:kontrid and jednostkaid=:jednostkaid", polaczenie))
                    {
                        pcom.Parameters.AddWithValue("kontrid", kontrId);
                        pcom.Parameters.AddWithValue("jednostkaid", idJednostki);
                        pcom.Parameters.AddWithValue("nazwa", nazwa);
                        pcom.ExecuteNonQuery();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Używane w okna rejestracji kontrahenta do sprawdzanie czy przypadkiem nie istnieje już taki skrót
        /// </summary>
        /// <param name="polaczenie">otwarte połączenie do bazy danych</param>
        /// <param name="skrot">skrót do sprawdzenie</param>
        /// <returns>true - skrót istnieje, false - w przeciwnym razie</returns>
        private bool SprawdzCzySkrotIstnieje(PgSqlConnection polaczenie, string skrot)
        {
            // Returns true when any contractor already uses the skrot. It runs on the caller's
            // connection.
            string sql = "SELECT 1 FROM kontrahent WHERE skrot = :skrot";

            using (PgSqlCommand pcom = new PgSqlCommand(sql, polaczenie))
            {
                pcom.Parameters.AddWithValue("skrot", skrot);
                
                using (PgSqlDataReader odr = pcom.ExecuteReader())
                {
                    return odr.Read();
                }
            }
        }

        public DataRow ZwrocGlownaFilia()
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                using (PgSqlCommand pcom =
                    new PgSqlCommand(
                        "SELECT filia_id, nazwa, skrot, nip, nr_telefonu, email FROM s_filia WHERE centrala = 'T'", conn))
                {
                    PgSqlDataAdapter da1 = new PgSqlDataAdapter(pcom);
                    da1.Fill(ds);

                    // Rows[0] requires at least one s_filia row with centrala 'T'. If there are
                    // several, the first one returned is used.
                    return ds.Tables[0].Rows[0];
                }
            }
        }

        public DataTable ZwrocListeMiejscowosciDlaKodu(string kodPna)
        {
            var dt = new DataTable();
            dt.TableName = "tabela";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Adds a row number ordered by miejscowosc, so callers can index the results in a
                // stable order.
                using (PgSqlCommand pcom = new PgSqlCommand("select *, row_number() over (order by miejscowosc) rn from s_pna where pna=:pna", conn))
                {
                    pcom.Parameters.AddWithValue("pna", kodPna);

                    using (PgSqlDataAdapter pda = new PgSqlDataAdapter(pcom))
                    {
                        pda.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        public DataTable ZwrocListeKodowDlaMiejscowosci(string miejscowosc)
        {
            var dt = new DataTable();
            dt.TableName = "tabela";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand("select *, row_number() over (order by pna) rn from s_pna where miejscowosc=:miejscowosc", conn))
                {
                    pcom.Parameters.AddWithValue("miejscowosc", miejscowosc);

                    using (PgSqlDataAdapter pda = new PgSqlDataAdapter(pcom))
                    {
                        pda.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        public DataTable ZwrocStronePna(int odNumeru, int rozmiar, string kolumnaSortowania, string kierunekSortowania,
            string filtr)
        {
            // The column and direction are spliced into the SQL, so both are checked against fixed
            // lists first. An empty direction is allowed and gives the default ascending order.
            string[] kolumnyPna = { "pna", "miejscowosc", "gmina", "powiat", "wojewodztwo", "import" };
            if (kolumnaSortowania == null ||
                !kolumnyPna.Any(k => string.Equals(k, kolumnaSortowania, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Nieznana kolumna sortowania: " + kolumnaSortowania, "kolumnaSortowania");
            }

            string kierunek = (kierunekSortowania ?? "").Trim();
            if (kierunek.Length > 0 &&
                !string.Equals(kierunek, "asc", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(kierunek, "desc", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nieznany kierunek sortowania: " + kierunekSortowania, "kierunekSortowania");
            }

            var dt = new DataTable();
            dt.TableName = "tabela";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The filtered form numbers only rows whose sort column starts with the filter
                // text, so rn restarts at 1 within the filtered set.
                using (PgSqlCommand pcom = new PgSqlCommand(string.IsNullOrEmpty(filtr) ?
                    string.Format(
                    @"SELECT
							*
						FROM
							(
								SELECT
										pna,
										miejscowosc,
										gmina,
										powiat,
										wojewodztwo,
										import,
										row_number() over (order by {0} {1}) rn
									FROM
									   s_pna
									{2}
							) t
						WHERE
							rn BETWEEN (:odnumeru) AND (:odnumeru+:rozmiar)
						ORDER BY
							rn", kolumnaSortowania, kierunek, "") :

                    string.Format(
                    @"SELECT
							*
						FROM
							(
								SELECT
										pna,
										miejscowosc,
										gmina,
										powiat,
										wojewodztwo,
										import,
										row_number() over (order by {0} {1}) rn
									FROM
									   s_pna
									{2}
							) t
						WHERE
							rn BETWEEN (:odnumeru) AND (:odnumeru+:rozmiar)
						ORDER BY
							rn", kolumnaSortowania, kierunek, "WHERE " + kolumnaSortowania + " like :filtr "), conn))
                {
                    // BETWEEN is inclusive: odNumeru 1 and rozmiar 20 return rn 1 through 21.
                    pcom.Parameters.AddWithValue("odnumeru", odNumeru);
                    pcom.Parameters.AddWithValue("rozmiar", rozmiar);
                    if (!string.IsNullOrEmpty(filtr))
                    {
                        pcom.Parameters.AddWithValue("filtr", filtr + "%");
                    }

                    using (PgSqlDataAdapter pda = new PgSqlDataAdapter(pcom))
                    {
                        pda.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        public DataTable ZwrocWojewodztwa()
        {
            var dt = new DataTable();
            dt.TableName = "tabela";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand("select distinct wojewodztwo from s_pna", conn))
                {
                    using (PgSqlDataAdapter pda = new PgSqlDataAdapter(pcom))
                    {
                        pda.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        public bool SprawdzUnikalnoscPna(string kod, string miejscowosc, string gmina)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand("select count(*) from s_pna where pna=:pna and miejscowosc=:miejscowosc and gmina=:gmina", conn))
                {
                    pcom.Parameters.AddWithValue("pna", kod);
                    pcom.Parameters.AddWithValue("miejscowosc", miejscowosc);
                    pcom.Parameters.AddWithValue("gmina", gmina);

                    // Returns true when no row has this exact code, town and gmina.
                    return pcom.ExecuteScalar().ToInt() == 0;
                }
            }
        }

        public bool ZapiszNowyPna(string kod, string miejscowosc, string gmina, string powiat, string wojewodztwo)
        {
            // A duplicate triple returns false. Otherwise a row is inserted with import 'N',
            // relying on s_pna's column order since no column list is given.
            if (!SprawdzUnikalnoscPna(kod, miejscowosc, gmina))
            {
                return false;
            }

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand("insert into s_pna values (:kod, :miejscowosc, :gmina, :powiat, :wojewodztwo, 'N')", conn))
                {
                    pcom.Parameters.AddWithValue("kod", kod);
                    pcom.Parameters.AddWithValue("miejscowosc", miejscowosc);
                    pcom.Parameters.AddWithValue("gmina", gmina);
                    pcom.Parameters.AddWithValue("powiat", powiat);
                    pcom.Parameters.AddWithValue("wojewodztwo", wojewodztwo);

                    return pcom.ExecuteNonQuery() == 1;
                }
            }
        }

        public bool AktualizujIstnejacyPna(string staryPna, string staraMiejscowosc, string staraGmina, 
            string nowyPna, string nowaMiejscowosc, string nowaGmina, string nowyPowiat, string noweWojewodztwo)
        {
            // Uniqueness is checked only when part of the key (code, town, gmina) changes.
            // Changing just powiat or wojewodztwo skips the check.
            bool czyNajpierwSprawdzicUnikalnosc = !(staryPna == nowyPna) || !(staraMiejscowosc == nowaMiejscowosc)
                                      || !(staraGmina == nowaGmina);

            // A code and town used by any contractor address cannot be edited.
            if (SprawdzWykorzystaniePna(staryPna, staraMiejscowosc))
            {
                return false;
            }

            if (czyNajpierwSprawdzicUnikalnosc && !SprawdzUnikalnoscPna(nowyPna, nowaMiejscowosc, nowaGmina))
            {
                return false;
            }


            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand(
                    @"update s_pna 
							set pna=:pna, miejscowosc=:miejscowosc, gmina=:gmina, powiat=:powiat, wojewodztwo=:wojewodztwo, import='N' 
							where pna=:starepna and miejscowosc=:staramiejscowosc and gmina=:staragmina", conn))
                {
                    pcom.Parameters.AddWithValue("pna", nowyPna);
                    pcom.Parameters.AddWithValue("miejscowosc", nowaMiejscowosc);
                    pcom.Parameters.AddWithValue("gmina", nowaGmina);
                    pcom.Parameters.AddWithValue("powiat", nowyPowiat);
                    pcom.Parameters.AddWithValue("wojewodztwo", noweWojewodztwo);
                    pcom.Parameters.AddWithValue("starepna", staryPna);
                    pcom.Parameters.AddWithValue("staramiejscowosc", staraMiejscowosc);
                    pcom.Parameters.AddWithValue("staragmina", staraGmina);

                    // Returns true only when exactly one row matched the old key.
                    return pcom.ExecuteNonQuery() == 1;
                }
            }
        }

        public bool SprawdzWykorzystaniePna(string kod, string miejscowosc)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Counts uses across the main (kod), f_ and d_ address pairs of contractors. A
                // non-zero total means the pair is in use.
                using (PgSqlCommand pcom = new PgSqlCommand(@"	select sum(ile) from
						(select count(*) ile from kontrahent where kod=:kod and miejscowosc=:miejscowosc 
						union all
						select count(*) ile from kontrahent where f_kod=:kod and f_miejscowosc=:miejscowosc
						union all
						select count(*) ile from kontrahent where d_kod=:kod and d_miejscowosc=:miejscowosc) t", conn))
                {
                    pcom.Parameters.AddWithValue("kod", kod);
                    pcom.Parameters.AddWithValue("miejscowosc", miejscowosc);

                    return pcom.ExecuteScalar().ToInt() != 0;
                }
            }
        }

        public bool UsunPna(string kod, string miejscowosc, string gmina)
        {
            // Deletion is refused while any contractor address uses the code and town.
            if (SprawdzWykorzystaniePna(kod, miejscowosc))
            {
                return false;
            }

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand("delete from s_pna where pna=:pna and miejscowosc=:miejscowosc and gmina=:gmina", conn))
                {
                    pcom.Parameters.AddWithValue("pna", kod);
                    pcom.Parameters.AddWithValue("miejscowosc", miejscowosc);
                    pcom.Parameters.AddWithValue("gmina", gmina);

                    return pcom.ExecuteNonQuery().ToInt() > 0;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the code and town exist together, 1 when the code is unknown, and 2 when
        /// the code exists only with other towns.
        /// </summary>
        public int SprawdzPoprawnoscKodMiejscowosc(string kod, string miejscowosc)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string sql = @"select count(*) from s_pna where pna=:pna and miejscowosc=:miejscowosc";

                using (PgSqlCommand pcom = new PgSqlCommand(sql, conn))
                {
                    pcom.Parameters.AddWithValue("pna", kod);
                    pcom.Parameters.AddWithValue("miejscowosc", miejscowosc);

                    if (pcom.ExecuteScalar().ToInt() > 0)
                    {
                        return 0;
                    }

                    sql = @"select count(*) from s_pna where pna=:pna";
                    pcom.CommandText = sql;
                    if (pcom.ExecuteScalar().ToInt() == 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }
        }

        public string ZwrocKontrahentAktywny(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // These lookups concatenate the int id and call ToString or ToInt on the scalar,
                // so the contractor must exist.
                return new PgSqlCommand("select aktywny from kontrahent where kontr_id=" + kontr_id.ToString(), conn).ExecuteScalar().ToString();
            }
        }

        public string ZwrocKontrahentKraj(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return new PgSqlCommand("select rodzaj_kraj from kontrahent where kontr_id=" + kontr_id.ToString(), conn).ExecuteScalar().ToString();
            }
        }

        public string ZwrocKontrahentNIP(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return new PgSqlCommand("select nip from kontrahent where kontr_id=" + kontr_id.ToString(), conn).ExecuteScalar().ToString();
            }
        }

        public int ZwrocWaluteKontrahenta(int kontr_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return new PgSqlCommand("select nr_waluty from kontrahent where kontr_id=" + kontr_id.ToString(), conn).ExecuteScalar().ToInt();
            }
        }

        public string[] RaportRezerwacjiZaleglych(int kontrId)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand(
                    @"select 
                        a.prefiks, a.indeks, p.zmieniona_nazwa, p.data_modyfikacji,
                        dm.numer, p.znacznik, 
                        p.ilosc, dm.dokmag_id
                      from 
                        dokument_mag dm, 
                        pozycja p, 
                        artykul a 
                      where 
                        dm.dokmag_id = p.dokmag_id and 
                        dm.rodzaj = 'X' and 
                        p.art_id = a.art_id and 
                        dm.kontr_id=:kontrId 
                      order by p.data_modyfikacji", conn))
                {
                    pcom.Parameters.AddWithValue("kontrId", kontrId);
                    using (PgSqlDataReader odr = pcom.ExecuteReader())
                    {
                        List<string> lista = new List<string>();

                        while (odr.Read())
                        {
                            // Entries hold znacznik, prefiks, indeks, nazwa, the modification time
                            // in ticks, the document number, quantity and dokmag_id, for rodzaj
                            // 'X' documents in modification order.
                            DateTime dt = DateTime.Parse(odr.GetValue(3).ToString());
                            lista.Add(ZbudujStringDoListy(new string[] {
                                /*znacznik*/
                                int.Parse(odr.GetValue(5).ToString()).ToString(),
                                /*prefiks*/
                                odr.GetValue(0).ToString(),
                                /*indeks*/
                                odr.GetValue(1).ToString(),
                                /*nazwa*/
                                odr.GetValue(2).ToString(),
                                /*datamodyfikacji*/
                                dt.Ticks.ToString(),
                                /*numerdoc*/
                                odr.GetValue(4).ToString(),
                                /*ilosc*/
                                decimal.Parse(odr.GetValue(6).ToString()).ToString(),
                                /*dokmag_id*/
                                odr.GetDecimal(7).ToString()
                            })
                            );
                        }

                        return lista.ToArray();
                    }
                }
            }
        }

        public DataTable ZwrocDostawcow(bool tylko_zagraniczni)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string dod_sql = "";
                if (tylko_zagraniczni)
                {
                    // Suppliers are active contractors with bit 1 of typ set. tylko_zagraniczni
                    // drops rows with rodzaj_kraj 'K'.
                    dod_sql = " and k.rodzaj_kraj<>'K' ";
                }

                PgSqlCommand pcom = new PgSqlCommand(@"select k.skrot, k.nazwa, k.fiks, s.symbol, k.kontr_id, k.email_1  
									from " +
                                                     RodoDataSources.Contractors +
                                                     @" k, s_waluta s where k.aktywny='T' and (k.typ & 1)=1 and k.nr_waluty=s.nr_waluty" +
                                                     dod_sql, conn);
                DataSet ds = new DataSet();
                new PgSqlDataAdapter(pcom).Fill(ds);

                return ds.Tables[0];
            }
        }

		public CLKontrGrupaMarza[] ZaladujKontrGrupaMarza(int kontr_id)
        {
            List<CLKontrGrupaMarza> tstkontr_gr_m = new List<CLKontrGrupaMarza>();

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string sql;
                // Extended mode reads the group id from a JSON field of the per-contractor table,
                // filtered by kontr_id. Otherwise the whole kontr_min_marza table is read.
                if (DiscountGroupConfig.isExtendedMode())
                    sql = @"select kontr_id, nr_grupy_rabatowej ->> 'DiscoutGroupId' as nr_grupy_rabatowej, min_marza from kontr_min_marza_ksztaltowanieceny where kontr_id = :kontr_id";
                else
                    sql = @"select * from kontr_min_marza";

                using (PgSqlConnection polaczenie = GetConnectionPostG())
                {
                    using (var zapytanie_mar = new PgSqlCommand(sql, polaczenie))
                    {
                        if (DiscountGroupConfig.isExtendedMode())
                            zapytanie_mar.Parameters.Add(":kontr_id", kontr_id);

                        zapytanie_mar.ExecuteNonQuery();
                        DataSet ds2 = new DataSet();
                        new PgSqlDataAdapter(zapytanie_mar).Fill(ds2);

                        foreach (DataRow wiersz in ds2.Tables[0].Rows)
                        {
                            var addition = new CLKontrGrupaMarza
                            {
                                KontrId = wiersz["kontr_id"].ToInt(),
                                NrGrupyRabat = wiersz["nr_grupy_rabatowej"].ToInt(),
                                Marza = wiersz["min_marza"].ToDecimal()
                            };

                            tstkontr_gr_m.Add(addition);
                        }
                    }
                }
            }

            return tstkontr_gr_m.ToArray();
        }

        public void ZaktualizujZamowienie(string guid, bool czyFaPapierowa, bool osobaPrywatna, decimal skonto, int nrPlatnosci)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand(
                    @"UPDATE dokument_mag_koszyk 
                SET 
                    czy_fa_papierowa = :czyPapierowa, 
                    osoba_prywatna = :osobaPrywatna, 
                    skonto = :skonto, 
                    nr_sposobu_platnosci = :nrPlatnosci
                WHERE
                    guid = :guid ", conn))
                {
                    // Flags are stored as 'T' or 'N', and the order is found by guid.
                    pcom.Parameters.Add(":czyPapierowa", czyFaPapierowa ? "T" : "N");
                    pcom.Parameters.Add(":osobaPrywatna", osobaPrywatna ? "T" : "N");
                    pcom.Parameters.Add(":skonto", skonto);
                    pcom.Parameters.Add(":nrPlatnosci", nrPlatnosci);
                    pcom.Parameters.Add(":guid", guid);

                    pcom.ExecuteNonQuery();
                }
            }
        }

        public void UsunOdbiorce(PgSqlConnection polaczenie, int kontrId, int uzytId)
        {
            // Logs the recipient as cleared by comparing empty values with the stored row, then
            // deletes it. It runs on the caller's connection and transaction.
            var danOdbiorcy = new MotoCls.Kontrahent.DcKontrOdbiorca
            {
                Kod = "",
                Nazwa = "",
                UlicaNr = "",
                Miejscowosc = ""
            };

            ZapiszZmianeDanychOdbiorcy(polaczenie, kontrId, uzytId, danOdbiorcy);

            using (PgSqlCommand pcom = new PgSqlCommand("DELETE FROM kontr_odbiorca where kontr_id = :kontrId", polaczenie))
            {
                pcom.Parameters.Add("kontrId", kontrId);
                pcom.ExecuteNonQuery();
            }
        }

        public void ZapiszOdbiorce(PgSqlConnection polaczenie, int kontrId, int uzytId, MotoCls.Kontrahent.DcKontrOdbiorca odbiorca)
        {
            // History is written first so it compares against the values still stored. ON CONFLICT
            // (kontr_id) then turns the insert into an update, which requires a unique constraint
            // on kontr_id.
            ZapiszZmianeDanychOdbiorcy(polaczenie, kontrId, uzytId, odbiorca);

            var instructions =
                @"insert into kontr_odbiorca(kontr_id, o_nazwa, o_miejscowosc, o_kod, o_ulica_nr, jst, nip, nrksef, inny_numer)
					values(:kontrId, :nazwa, :miejscowosc, :kod, :ulica, :jst, :nip, :nrksef, :innynumer)
					ON CONFLICT (kontr_id) DO UPDATE SET  
						o_nazwa = EXCLUDED.o_nazwa , 
						o_miejscowosc = EXCLUDED.o_miejscowosc, 
						o_kod = EXCLUDED.o_kod, 
						o_ulica_nr = EXCLUDED.o_ulica_nr,
						jst = EXCLUDED.jst,
						nip = EXCLUDED.nip,
						nrksef = EXCLUDED.nrksef,
						inny_numer = EXCLUDED.inny_numer ";

            using (var zapytanie = new PgSqlCommand(instructions, polaczenie))
            {
                zapytanie.Parameters.Add("kontrId", kontrId);
                zapytanie.Parameters.Add("nazwa", odbiorca.Nazwa);
                zapytanie.Parameters.Add("miejscowosc", odbiorca.Miejscowosc);
                zapytanie.Parameters.Add("kod", odbiorca.Kod);
                zapytanie.Parameters.Add("ulica", odbiorca.UlicaNr);
                zapytanie.Parameters.Add("jst", odbiorca.JST);
                zapytanie.Parameters.Add("nip", odbiorca.Nip);
                zapytanie.Parameters.Add("nrksef", odbiorca.IDKsef);
                zapytanie.Parameters.Add("innynumer", odbiorca.InnyNumer);

                zapytanie.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Zapisuje w historii kontrahenta informację o zmianie danych wskazanego odbiorcy.
        /// </summary>
        private void ZapiszZmianeDanychOdbiorcy(PgSqlConnection polaczenie, int kontrId, int uzytId,  MotoCls.Kontrahent.DcKontrOdbiorca odbiorca)
        {
            // With no stored row, every old value is an empty string, so each non-empty new field
            // is logged as added.
            var zapisanyoDbiorca = new List<string>();

            using (var zapytanie1 = new PgSqlCommand(
                @"SELECT  o_nazwa, o_miejscowosc, o_kod, o_ulica_nr, jst, nip, nrksef, inny_numer
					from kontr_odbiorca where kontr_id = :kontrId", polaczenie))
            {
                zapytanie1.Parameters.Add("kontrId", kontrId);
                using (PgSqlDataReader reader = zapytanie1.ExecuteReader())
                {
                    string nazwa = "";
                    string miejscowosc = "";
                    string kod = "";
                    string ulica = "";
                    string jst = "";
                    string nip = "";
                    string nrksef = "";
                    string innynumer = "";

                    if (reader.Read())
                    {
                        nazwa = reader.IsDBNull(0) ? "" : reader.GetString(0);
                        miejscowosc = reader.IsDBNull(1) ? "" : reader.GetString(1);
                        kod = reader.IsDBNull(2) ? "" : reader.GetString(2);
                        ulica = reader.IsDBNull(3) ? "" : reader.GetString(3);
                        jst = reader.IsDBNull(4) ? "" : reader.GetString(4);
                        nip = reader.IsDBNull(5) ? "" : reader.GetString(5);
                        nrksef = reader.IsDBNull(6) ? "" : reader.GetString(6);
                        innynumer = reader.IsDBNull(7) ? "" : reader.GetString(7);
                    }

                    // Example: a town changed from A to B logs "o_miejscowosc=B|A". Only fields
                    // that differ produce an entry.
                    if (odbiorca.Nazwa != nazwa) zapisanyoDbiorca.Add("o_nazwa=" + odbiorca.Nazwa + "|" + nazwa);
                    if (odbiorca.Miejscowosc != miejscowosc) zapisanyoDbiorca.Add("o_miejscowosc=" + odbiorca.Miejscowosc + "|" + miejscowosc);
                    if (odbiorca.Kod != kod) zapisanyoDbiorca.Add("o_kod=" + odbiorca.Kod + "|" + kod);
                    if (odbiorca.UlicaNr != ulica) zapisanyoDbiorca.Add("o_ulica_nr=" + odbiorca.UlicaNr + "|" + ulica);
                    if (odbiorca.JST != jst) zapisanyoDbiorca.Add("jst=" + odbiorca.JST + "|" + jst);
                    if (odbiorca.Nip != nip) zapisanyoDbiorca.Add("nip=" + odbiorca.Nip + "|" + nip);
                    if (odbiorca.IDKsef != nrksef) zapisanyoDbiorca.Add("nrksef=" + odbiorca.IDKsef + "|" + nrksef);
                    if (odbiorca.InnyNumer != innynumer) zapisanyoDbiorca.Add("inny_numer=" + odbiorca.InnyNumer + "|" + innynumer);
                }
            }

            SVHistoria historia = new SVHistoria();
            historia.ZapiszWHistorii(uzytId, "KONTRAHENT", kontrId, zapisanyoDbiorca, polaczenie);
        }

        /// <summary>
        /// Zwraca dane odbiorcy
        /// </summary>
        /// <param name="kontrId">ID kontrahenta dla którego należy ściągnąć odbiorcę</param>
        /// <returns>DcKontrOdbiorca</returns>
        public MotoCls.Kontrahent.DcKontrOdbiorca ZwrocDaneOdbiorcy(int kontrId)
        {
            string sql = @"SELECT o_nazwa, o_miejscowosc, o_kod, o_ulica_nr, jst, nip, nrksef, inny_numer 
						from " + RodoDataSources.ContractorsRecipient + @" where kontr_id = :kontrId";

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                using (PgSqlCommand pcom = new PgSqlCommand(sql, conn))
                {
                    pcom.Parameters.Add("kontrId", kontrId);

                    using (PgSqlDataReader odr = pcom.ExecuteReader())
                    {
                        // Returns null when the contractor has no recipient. The first four
                        // columns are read without a NULL check.
                        if (!odr.Read())
                            return null;

                        return new MotoCls.Kontrahent.DcKontrOdbiorca
                        {
                            Nazwa = odr.GetString(0),
                            Miejscowosc = odr.GetString(1),
                            Kod = odr.GetString(2),
                            UlicaNr = odr.GetString(3),
                            JST = odr.IsDBNull(4) ? "" : odr.GetString(4),
                            Nip = odr.IsDBNull(5) ? "" : odr.GetString(5),
                            IDKsef = odr.IsDBNull(6) ? "" : odr.GetString(6),
                            InnyNumer = odr.IsDBNull(7) ? "" : odr.GetString(7)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Sprawdza, czy wskazany kontrahent wystąpił w dokumentach handlowych.
        /// </summary>
        /// <param name="kontrahentId">Id kontrahenta</param>
        public bool SprawdzCzyIstniejaDokumentyKontrahenta(int kontrahentId)
        {
            string sqlCommand = "select (count(*) > 0) as istnieja  from dokument_sp where kontr_id = :KONTRAHENT";

            using (var pgCon = GetConnectionPostG())
            {
                return pgCon.QuerySingle<bool>(sqlCommand, new { KONTRAHENT = kontrahentId });
            }
        }

        public bool CzyBlokadaKontrahenta(int kontr_id)
        {
            // Loads the row, which must exist, and runs the PH check, which returns only "Z" or an
            // empty string.
            var row = ZaladujKontrahenta(kontr_id).Rows[0];
            bool czasowo_odblokowany;
            string blokadaPH = ZwrocBlokadeKontrahentaPH(row, out czasowo_odblokowany);
                
            return blokadaPH.ContainsAny("Z|D");
        }

        public KontrahentFilie[] ZwrocWszystkieFilie(string companyIdNumber)
        {
            // The repository receives a fresh connection that is not disposed here.
            var connection = GetConnectionPostG();

            KontrahentRepozytorium repozytorium = new KontrahentRepozytorium(connection);

            return repozytorium.ZwrocWszystkieFilie(companyIdNumber);
        }

        public int[] GetContractorsIdByNip(string nip, bool active)
        {
            string sqlCommand = @"select kontr_id from kontrahent where nipx = :NIP and aktywny = :ACTIVE";
            // active maps to 'T' or 'N', so inactive contractors are returned only when active is
            // false.
            char c_active = active ? 'T' : 'N';

            using (var connection = GetConnectionPostG())
            {
                IEnumerable<int> result = connection.Query<int>(sqlCommand, new { NIP = nip, ACTIVE = c_active });

                return result.ToArray();
            }
        }

        public DataTable ReturnContractorDiscountProfile(bool allContractors)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                string sql = @"SELECT kontr_id, skrot, nr_profilu_rabat, aktywny 
									FROM " + RodoDataSources.Contractors + " ";

                // Without allContractors, only contractors with discount-shaping rows or a
                // discount profile are returned.
                if (!allContractors)
                    sql += @"WHERE kontr_id IN (SELECT DISTINCT(kontr_id) FROM rabat_ksztaltowanieceny) OR nr_profilu_rabat IS NOT NULL";

                PgSqlDataAdapter da = new PgSqlDataAdapter(new PgSqlCommand(sql, polaczenie));

                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        public EnovaContractorDTO GetEnovaContractor(string fiks)
        {
            // Maps to EnovaContractorDTO by alias. rodzaj_kraj N, U or anything else becomes
            // NIEUNIJNY, UNIJNY or KRAJOWY. The postal code goes to the domestic or foreign field
            // depending on rodzaj_kraj 'K', the domestic country code is PL, and only
            // blokada_sprzedazy 'NN' counts as not blocked.
            var sql = @"SELECT 
								k.fiks AS Kod,
								k.nazwa AS Nazwa,
								k.nipx AS NIP,
								null AS PodatnikVAT,
								k.telefon AS KontaktTelefonKomorkowy,
								k.email_1 AS KontaktEmail,
								ssp.nazwa AS SposobZaplaty,
								k.termin_platnosci AS Termin,
								CASE 
									WHEN k.rodzaj_kraj = 'N' THEN 'NIEUNIJNY'
									WHEN k.rodzaj_kraj = 'U' THEN 'UNIJNY'
									ELSE 'KRAJOWY' 
								END AS RodzajPodmiotu,
								ss.nazwa AS FormaPrawna,
								CASE WHEN k.blokada_sprzedazy = 'NN' THEN FALSE ELSE TRUE END AS BlokadaSprzedazy,
								sw.symbol AS Waluta,
								k.regon AS REGON,
								CASE WHEN k.rodzaj_kraj = 'K' THEN k.kod ELSE '' END AS AdresKodPocztowy,
								CASE WHEN k.rodzaj_kraj <> 'K' THEN k.kod ELSE '' END AS AdresZagranicznyKodPocztowy,
								'' AS AdresPoczta,
								k.miejscowosc AS AdresMiejscowosc,
								CASE 
									WHEN k.rodzaj_kraj = 'K' THEN 'PL'
									ELSE k.panstwo
								END AS AdresKodKraju,
								k.ulica_nr AS AdresUlica,
								k.numer_konta AS NrRachunku
							FROM kontrahent k 
								LEFT JOIN s_waluta sw ON sw.nr_waluty = k.nr_waluty
								LEFT JOIN s_sposob_platnosci ssp ON ssp.nr_sposobu_platnosci = k.nr_sposobu_platnosci
								LEFT JOIN s_spolki ss ON ss.spolkaid = k.spolkaid
							WHERE k.fiks = :fiks";

            using (var connection = GetConnectionPostG())
            {
                try
                {
                    // Returns the first match for the fiks, or null. Errors are logged and also
                    // return null.
                    return connection.QueryFirstOrDefault<EnovaContractorDTO>(sql, new { fiks });
                }
                catch (Exception eskae)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("GetEnovaContractors", "kontr_id=" + fiks, eskae);

                    return null;
                }
            }
        }

        public void AssignContractorFiks(int contractorId, string fiks)
        {
            string sql = @"UPDATE kontrahent SET fiks = :fiks WHERE kontr_id = :contractorId";
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    // Errors are logged, not rethrown, so callers cannot tell a failed assignment
                    // from a successful one.
                    connection.Query(sql, new { fiks, contractorId });
                }
            }
            catch(Exception eskae)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("AssignContractorFiks", "kontr_id=" + contractorId.ToString() + ", fiks="+fiks, eskae);
            }
        }

        public string GetContractorFiks(int contractorId)
        {
            string sql = @"SELECT fiks FROM kontrahent WHERE kontr_id = :contractorId";

            using (var connection = GetConnectionPostG())
            {
                return connection.QueryFirstOrDefault<string>(sql, new { contractorId });
            }
        }

        public List<string> GetContractorsToExport(DateTime dayDate)
        {
            // Contractors created on the given day: from dayDate inclusive to the next day
            // exclusive, compared on the date part of data_zalozenia.
            string sql = @"SELECT fiks FROM kontrahent WHERE DATE(data_zalozenia) >= :dayDate AND DATE(data_zalozenia) < :dayDateEnd";

            using (var connection = GetConnectionPostG())
            {
                return connection.Query<string>(sql, new { dayDate = dayDate, dayDateEnd = dayDate.AddDays(1) }).ToList();
            }
        }
    }
}
