/*
 * Builds a report of document values for a date range as a DataSet, with one DataTable for each
 * kind of document requested through character codes in rodzDok and string codes in rodzZaf. Every
 * query runs on one PostgreSQL connection taken from the SVRaport, and each can be narrowed by an
 * optional branch list and an optional contractor id. One parameterised command is reused for many
 * kinds: each kind only changes its text and its rodzaj/status values. The other kinds build their
 * own commands. After the fills, koszt_sp is computed row by row by UzupelnijKoszeSprzedazy, and
 * cash documents get their za_co text from UzupelnijKPKW before the DataSet is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Keeps the SVRaport handed to the constructor and uses it for both the database connection
    /// and the branch id list.
    /// </summary>
    public class GeneratorRaportuWartosciDokumentow
    {
        /// <summary>
        /// Used only for GetConnectionPostG and ConcatBranchesIdsFor; the constructor stores it
        /// without a null check.
        /// </summary>
        private SVRaport _svRaport;
        public GeneratorRaportuWartosciDokumentow(SVRaport svRaport1)
        {
            _svRaport = svRaport1;
        }

        /// <summary>
        /// rodzDok and rodzZaf must not be null, because the List constructors below throw
        /// ArgumentNullException on a null array. A null filieIds means no branch filter, and a
        /// kontrahentId of 0 means every contractor. Tables are added in the order of the checks
        /// below, and only for codes that are present. The one exception is the table of
        /// unfiscalised receipts, which is added only when it has rows.
        /// </summary>
        public DataSet RaportWartosciDokumentow(DateTime dataOd, DateTime dataDo, char[] rodzDok, int[] filieIds, int kontrahentId, string[] rodzZaf)
        {
            List<char> lista = new List<char>(rodzDok);
            List<string> listaTZaf = new List<string> (rodzZaf);
            // The comma-joined id text is pasted straight into the "in (...)" clauses of every
            // query. It stays null when there is no branch filter, and each use is guarded by the
            // same null test.
            string branches= filieIds == null ? null : _svRaport.ConcatBranchesIdsFor(filieIds);

            // The using block closes the connection on return. All fills, the cost lookups and the
            // za_co lookups therefore have to run inside it.
            using (PgSqlConnection conn = _svRaport.GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                // Every table is created up front, even if its code was not requested, so that the
                // cost pass at the end can be handed all of them; a table that was never filled
                // has no rows and causes no query.
                DataTable dtF = new DataTable("Faktury :");
                DataTable dtK = new DataTable("Korekty :");
                DataTable dtPg = new DataTable("Paragony fiskalne:");
                DataTable dtPn = new DataTable("Paragony niezafiskalizowane:");
                DataTable dtPz = new DataTable("Paragony fiskalne zafakturowane:");
                DataTable dtT = new DataTable("Zwroty do paragonów");
                DataTable dtR = new DataTable("Rozchód wewnętrzny");
                DataTable dtM = new DataTable("Przesunięcia magazynowe");
                DataTable dtN = new DataTable("Plusy remanentowe");
                DataTable dtY = new DataTable("Braki remanentowe");
                DataTable dtZw = new DataTable("Zwroty towaru");
                DataTable dtPre = new DataTable("Przyjęcia zwrotów od klienta");
                DataTable dtZZ = new DataTable("Rozchód zewnętrzny zafakturowany");
                DataTable dtW = new DataTable("Rozchód zewnętrzny");


                DataTable dtZF = new DataTable("Faktury zafiskalizowane :");
                DataTable dtPgZ = new DataTable("Paragony fiskalne zafakturowane:");

                DataTable dtKp = new DataTable("Dokumenty kasowe KP:");
                DataTable dtKw = new DataTable("Dokumenty kasowe KW:");
                
                // Shared column list for the template query. koszt_sp starts as 0 and is filled
                // later, and dok_id is the key the cost pass looks up. The Y and W kinds replace
                // doksp_id with dokmag_id so that dok_id comes from warehouse documents.
                string selectOrders = "numer,date(data_wystawienia) as data_wystawienia,round(netto * kurs,2) as netto,\r\n                            round(vat * kurs,2) as vat,d.filia_id, k.skrot, k.nazwa, k.nip,\r\n                            concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, marza, 0::decimal as koszt_sp, d.doksp_id as dok_id";
                string dependOnTable = "";
                // This Format call writes "{0}" to "{3}" back out literally, so the result is
                // still a format string; only {4}, the contractor source, is filled now. Later
                // calls fill {0} with the columns, {1} with the table, {2} with the ordering
                // column and {3} with an extra condition. For example, the K branch passes
                // dokument_sp and doksp_id, which ends the query with "order by doksp_id desc".
                string sql = string.Format("select {0} from {1} d left outer join {4} k on d.kontr_id=k.kontr_id\r\n                where rodzaj = :rodzaj and status = :status\r\n                  and date(data_wystawienia) >= :dataOd and date(data_wystawienia) <= :dataDo {3}"
                            , "{0}", "{1}", "{2}", "{3}", RODO.RodoDataSources.Contractors);
                PgSqlDataAdapter da = new PgSqlDataAdapter();
                // The shared command. dataOd, dataDo, rodzaj, status and, when needed, kid are
                // added to it once. Each template branch then only swaps CommandText and sets the
                // rodzaj/status values, and GenerateReportForDocumentPz relies on these same
                // parameters.
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = conn;
                // .Date drops the time of day. Because the SQL also compares
                // date(data_wystawienia), both ends of the range are whole days and inclusive, so
                // a range from one day to the same day returns that day's documents.
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                cmd.Parameters.Add("rodzaj", PgSqlType.Char);
                cmd.Parameters.Add("status", PgSqlType.Char);
                // The branch and contractor filters are appended to the template before the order
                // clause, so they sit after the {3} slot in every query built from it.
                if (filieIds != null)
                {
                    sql += string.Format(" and d.filia_id in ({0})", branches);
                }
                // The template uses the kid parameter. The F, FvZ, PgZ, KP, KW and G queries
                // instead paste the id into their text, and the B and P queries use :kid from this
                // command.
                if (kontrahentId != 0)
                {
                    sql += " and k.kontr_id = :kid";
                    cmd.Parameters.AddWithValue("kid", kontrahentId);
                }
                // {2} is still a placeholder here. Each branch fills it with its id column, so
                // documents come out with the highest id first.
                sql += " order by {2} desc ";
                PgSqlCommand cmdSredni, cmdDokladny;
                // Invoices of kind F that are not in status Z, leaving out rows whose znacznik has
                // bit 32 set. The linked document dpar supplies netto_par and vat_par.
                if (lista.Contains('F'))
                {
                    // vatkol joins the item sums grouped by VAT rate designation into
                    // "oznaczenie^sum" pairs separated by '|'. For example, two rate groups A and
                    // B with sums 100 and 50 give "A^100|B^50". Each sum is cena*ilosc times the
                    // document rate, not rounded.
                    string selectFaktSql = "select d.numer,date(d.data_wystawienia) as data_wystawienia, round(d.netto * d.kurs,2) as netto,\r\n                            round(d.vat * d.kurs,2) as vat, dpar.netto as netto_par, dpar.vat as vat_par, d.znacznik,\r\n                            d.filia_id, d.nr_dok_powiazanego, k.skrot, k.nazwa, \r\n                            concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres,\r\n                            k.nip, d.status, coalesce(s.nazwa,'Brak') sposob_platnosci,\r\n                            (select array_to_string (array(select v.oznaczenie||'^'||sum((p.cena*p.ilosc)*d.kurs) as kol \r\n\t\t\t\t\t\t    from pozycja p left outer join s_stawka_vat v on p.nr_stawki_vat = v.nr_stawki_vat\r\n\t\t\t\t\t\t    where \r\n\t\t\t\t\t\t        p.doksp_id = d.doksp_id group by v.oznaczenie), '|' )) vatkol,\r\n                                '' nr_fakt_dostawcy, d.marza, 0::decimal as koszt_sp, d.doksp_id as dok_id\r\n                        from dokument_sp d\r\n\t\t\t\t\t\tleft outer join "+RODO.RodoDataSources.Contractors+" k on d.kontr_id=k.kontr_id\r\n\t\t\t\t\t\tleft outer join\tdokument_sp dpar on d.id_powiazanego=dpar.doksp_id\r\n\t\t\t\t\t\tleft outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = d.nr_sposobu_platnosci\r\n                        where d.rodzaj = 'F' and d.status <> 'Z'\r\n                            and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo \r\n\t\t\t\t            and (d.znacznik & 32) <> 32 ";
                    if (filieIds != null)
                    {
                        selectFaktSql += string.Format(" and d.filia_id in ({0})", branches);
                    }
                    if (kontrahentId != 0)
                    {
                        selectFaktSql += " and k.kontr_id = " + kontrahentId;
                    }
                    selectFaktSql += " order by d.doksp_id desc ";
                    // This command is separate from the shared one, so it needs its own date
                    // parameters; the contractor id is already in its text.
                    PgSqlCommand sqlFaktury = new PgSqlCommand(selectFaktSql, conn);
                    sqlFaktury.Parameters.AddWithValue("dataOd", dataOd.Date);
                    sqlFaktury.Parameters.AddWithValue("dataDo", dataDo.Date);
                    PgSqlDataAdapter daFaktury = new PgSqlDataAdapter(sqlFaktury);
                    daFaktury.Fill(dtF);
                    ds.Tables.Add(dtF);
                }
                // Goods returns: template query on dokument_sp with rodzaj Z and status W and no
                // extra condition.
                if (lista.Contains('Z'))
                {
                    dependOnTable = "dokument_sp";
                    // The payment method comes from a correlated subquery and falls back to 'Brak'
                    // when none matches; a null nr_fakt_dostawcy becomes an empty string.
                    cmd.CommandText = string.Format(sql, selectOrders + ",coalesce((select s.nazwa from s_sposob_platnosci s where s.nr_sposobu_platnosci = d.nr_sposobu_platnosci),'Brak') sposob_platnosci, coalesce(nr_fakt_dostawcy, '') nr_fakt_dostawcy", dependOnTable, "doksp_id", "");
                    cmd.Parameters["rodzaj"].Value = 'Z';
                    cmd.Parameters["status"].Value = 'W';
                    var daP = new PgSqlDataAdapter(cmd);
                    daP.Fill(dtZw);
                    ds.Tables.Add(dtZw);
                }
                // Corrections of kind K. Here vatkol counts only items with status K and values
                // the quantity difference. For example, cena 10, ilosc_przed 5, ilosc 3 and rate 1
                // give 20 under that item's rate.
                if (lista.Contains('K'))
                {
                    dependOnTable = "dokument_sp";
                    cmd.CommandText = string.Format(sql, selectOrders + ",coalesce((select s.nazwa from s_sposob_platnosci s where s.nr_sposobu_platnosci = d.nr_sposobu_platnosci),'Brak') sposob_platnosci,\r\n\t\t\t\t\t\t\t\t\t\t(select array_to_string(array (select v.oznaczenie||'^'||sum((p.cena*(p.ilosc_przed-p.ilosc))*d.kurs) from pozycja p \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tleft outer join s_stawka_vat v on p.nr_stawki_vat = v.nr_stawki_vat where  p.doksp_id = d.doksp_id and p.status='K' group by v.oznaczenie),'|')) vatkol, '' nr_fakt_dostawcy", dependOnTable, "doksp_id", "");
                    cmd.Parameters["rodzaj"].Value = 'K';
                    cmd.Parameters["status"].Value = 'W';
                    var daP = new PgSqlDataAdapter(cmd);
                    daP.Fill(dtK);
                    ds.Tables.Add(dtK);

                }
                // Requested through rodzZaf rather than rodzDok. These are invoices of kind F that
                // have been fiscalised. Unlike F, there is no bit-32 exclusion, and
                // nr_dok_powiazanego is the number of the linked document.
                if (listaTZaf.Contains("FvZ"))
                {
                    string selectFaktSql = "select d.numer,date(d.data_wystawienia) as data_wystawienia, round(d.netto * d.kurs,2) as netto,\r\n\t\t\t\t\t\t\tround(d.vat * d.kurs,2) as vat, dpar.netto as netto_par, dpar.vat as vat_par, d.znacznik,\r\n\t\t\t\t\t\t\td.filia_id, dpar.numer as nr_dok_powiazanego, k.skrot, k.nazwa, \r\n\t\t\t\t\t\t\tconcat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres,\r\n\t\t\t\t\t\t\tk.nip, d.status, coalesce(s.nazwa,'Brak') sposob_platnosci,\r\n\t\t\t\t\t\t\t(select array_to_string (array(select v.oznaczenie||'^'||sum((p.cena*p.ilosc)*d.kurs) as kol \r\n\t\t\t\t\t\t\tfrom pozycja p left outer join s_stawka_vat v on p.nr_stawki_vat = v.nr_stawki_vat\r\n\t\t\t\t\t\t\twhere \r\n\t\t\t\t\t\t\t\tp.doksp_id = d.doksp_id group by v.oznaczenie), '|' )) vatkol,\r\n\t\t\t\t\t\t\t    '' nr_fakt_dostawcy, d.marza, 0::decimal as koszt_sp, d.doksp_id as dok_id\r\n\t\t\t\t\t\tfrom dokument_sp d\r\n\t\t\t\t\t\tleft outer join "+RODO.RodoDataSources.Contractors+" k on d.kontr_id=k.kontr_id\r\n\t\t\t\t\t\tleft outer join dokument_sp dpar on d.id_powiazanego=dpar.doksp_id\r\n\t\t\t\t\t\tleft outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = d.nr_sposobu_platnosci\r\n\t\t\t\t\t\twhere d.rodzaj = 'F' and d.status <> 'Z' and d.zafiskalizowany='T'\r\n\t\t\t\t\t\t    and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo ";
                    if (filieIds != null)
                    {
                        selectFaktSql += string.Format(" and d.filia_id in ({0})", branches);
                    }
                    if (kontrahentId != 0)
                    {
                        selectFaktSql += " and k.kontr_id = " + kontrahentId;
                    }
                    selectFaktSql += " order by d.doksp_id desc ";
                    PgSqlCommand sqlFaktury = new PgSqlCommand(selectFaktSql, conn);
                    sqlFaktury.Parameters.AddWithValue("dataOd", dataOd.Date);
                    sqlFaktury.Parameters.AddWithValue("dataDo", dataDo.Date);
                    PgSqlDataAdapter daFaktury = new PgSqlDataAdapter(sqlFaktury);
                    daFaktury.Fill(dtZF);
                    ds.Tables.Add(dtZF);
                }
                // Fiscalised receipts of kind G with bit 2 set in znacznik. The linked document
                // dfa and the payment method are joined with inner joins, so a receipt without a
                // matching linked document or payment method is left out.
                if (listaTZaf.Contains("PgZ"))
                {
                    string select = "";
                    select = "select d.numer,date(d.data_wystawienia) as data_wystawienia, round(d.netto * d.kurs,2) as netto,\r\n                            round(d.vat * d.kurs,2) as vat, d.znacznik,\r\n                            d.filia_id, k.skrot, k.nazwa, k.nip, d.status, \r\n                            concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, coalesce(s.nazwa,'Brak') sposob_platnosci,\r\n                            (select array_to_string(array (select v.oznaczenie||'^'||sum((p.cena*p.ilosc)*d.kurs) \r\n                            from pozycja p left outer join s_stawka_vat v on p.nr_stawki_vat = v.nr_stawki_vat where p.doksp_id = d.doksp_id group by v.oznaczenie),'|')) vatkol,\r\n                            '' nr_fakt_dostawcy, dfa.numer as nr_dok_powiazanego, d.marza, 0::decimal as koszt_sp, d.doksp_id as dok_id\r\n                        from dokument_sp d\r\n\t\t\t\t\t\tleft outer join "+RODO.RodoDataSources.Contractors+" k on d.kontr_id=k.kontr_id,\r\n\t\t\t\t\t\t    s_sposob_platnosci s, \r\n\t\t\t\t\t\t    dokument_sp dfa\r\n                        where d.rodzaj = 'G' and d.status <> 'Z' and d.zafiskalizowany='T' and d.id_powiazanego=dfa.doksp_id\r\n                            and (d.znacznik & 2)=2\r\n                            and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo \r\n                            and s.nr_sposobu_platnosci = d.nr_sposobu_platnosci";

                    if (filieIds != null)
                    {
                        select += string.Format(" and d.filia_id in ({0})", branches);
                    }
                    if (kontrahentId != 0)
                    {
                        select += " and k.kontr_id = " + kontrahentId;
                    }
                    select += " order by d.doksp_id desc ";
                    PgSqlCommand sqlPgZ = new PgSqlCommand(select, conn);
                    sqlPgZ.Parameters.AddWithValue("dataOd", dataOd.Date);
                    sqlPgZ.Parameters.AddWithValue("dataDo", dataDo.Date);
                    PgSqlDataAdapter da1 = new PgSqlDataAdapter(sqlPgZ);
                    da1.Fill(dtPgZ);
                    ds.Tables.Add(dtPgZ);
                }
                // Cash receipt documents: kasa_dokument of kind P in status W, joined to
                // KASA_RAPORT. netto is the document's wartosc, and vat is fixed at 0.
                if (listaTZaf.Contains("KP"))
                {
                    string select = "";
                    // With a branch filter, s_filia is joined through kasa_id both to filter and
                    // to supply filia_id. Without one, filia_id is the constant 0.
                    if (filieIds != null)
                    {
                        select = "select kd.numer,date(kd.data_wystawienia) as data_wystawienia, wartosc as netto,\r\n                                0 as vat, 0,\r\n                                sf.filia_id, k.skrot, k.nazwa, k.nip, kd.status_dok as status, \r\n                                concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, 'Brak' as sposob_platnosci, '' as vatkol,\r\n\t\t\t\t\t\t\t\t'' as nr_dok_powiazanego, '' as nr_fakt_dostawcy, '' as za_co, kd.dok_id, 0 as marza, 0::decimal as koszt_sp, 0 as dok_id\r\n                    \r\n\t\t\t\t\t\t\tfrom KASA_RAPORT kr, kasa_dokument kd left outer join "+RODO.RodoDataSources.Contractors+" k on kd.kontr_id=k.kontr_id,\r\n\t\t\t\t\t\t\t    s_filia sf\r\n\t\t\t\t\t\t\twhere sf.kasa_id=kr.kasa_id and kr.rap_id=kd.rap_id and kd.rodzaj='P' and kd.status_dok='W'\r\n\t\t\t\t\t\t\t\tand date(kd.data_wystawienia) >= :dataOd and date(kd.data_wystawienia) <= :dataDo " + " and sf.filia_id in (" + branches + ") ";
                    }
                    else
                    {
                        select = "select kd.numer,date(kd.data_wystawienia) as data_wystawienia, wartosc as netto,\r\n                                0 as vat, 0,\r\n                                0 as filia_id, k.skrot, k.nazwa, k.nip, kd.status_dok as status, \r\n                                concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, 'Brak' as sposob_platnosci, '' as vatkol,\r\n\t\t\t\t\t\t\t\t'' as nr_dok_powiazanego, '' as nr_fakt_dostawcy, '' as za_co, kd.dok_id, 0 as marza, 0::decimal as koszt_sp, 0 as dok_id\r\n                    \r\n\t\t\t\t\t\t\tfrom KASA_RAPORT kr, kasa_dokument kd left outer join "+RODO.RodoDataSources.Contractors+" k on kd.kontr_id=k.kontr_id\r\n\t\t\t\t\t\t\twhere kr.rap_id=kd.rap_id and kd.rodzaj='P' and kd.status_dok='W'\r\n\t\t\t\t\t\t\t\tand date(kd.data_wystawienia) >= :dataOd and date(kd.data_wystawienia) <= :dataDo ";
                    }

                    // The contractor filter uses kd.kontr_id because k is an outer join.
                    if (kontrahentId != 0)
                    {
                        select += " and kd.kontr_id = " + kontrahentId;
                    }
                    select += " order by kd.dok_id desc ";
                    PgSqlCommand sqlKP = new PgSqlCommand(select, conn);
                    sqlKP.Parameters.AddWithValue("dataOd", dataOd.Date);
                    sqlKP.Parameters.AddWithValue("dataDo", dataDo.Date);
                    PgSqlDataAdapter daKP = new PgSqlDataAdapter(sqlKP);
                    daKP.Fill(dtKp);
                    ds.Tables.Add(dtKp);
                    // Runs after the fill so it can fill za_co on the rows just loaded. It works
                    // on the same table object that was already added to the DataSet.
                    UzupelnijKPKW(dtKp, conn);
                }
                // Cash payment documents: the same queries as KP, with kind W instead of P.
                if (listaTZaf.Contains("KW"))
                {
                    string select = "";
                    if (filieIds != null)
                    {
                        select = "select kd.numer,date(kd.data_wystawienia) as data_wystawienia, wartosc as netto,\r\n                                0 as vat, 0,\r\n                                sf.filia_id, k.skrot, k.nazwa, k.nip, kd.status_dok as status, \r\n                                concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, 'Brak' as sposob_platnosci, '' as vatkol,\r\n\t\t\t\t\t\t\t    '' as nr_dok_powiazanego, '' as nr_fakt_dostawcy, '' as za_co, kd.dok_id, 0 as marza, 0::decimal as koszt_sp, 0 as dok_id\r\n                    \r\n\t\t\t\t\t\t\tfrom KASA_RAPORT kr, kasa_dokument kd left outer join "+RODO.RodoDataSources.Contractors+" k on kd.kontr_id=k.kontr_id,  \r\n\t\t\t\t\t\t\t\ts_filia sf\r\n\t\t\t\t\t\t\twhere sf.kasa_id=kr.kasa_id and kr.rap_id=kd.rap_id and kd.rodzaj='W' and kd.status_dok='W'\r\n\t\t\t\t\t\t\t\tand date(kd.data_wystawienia) >= :dataOd and date(kd.data_wystawienia) <= :dataDo " + " and sf.filia_id in (" + branches + ")";
                    }
                    else
                    {
                        select = "select kd.numer,date(kd.data_wystawienia) as data_wystawienia, wartosc as netto,\r\n                                0 as vat, 0,\r\n                                0 as filia_id, k.skrot, k.nazwa, k.nip, kd.status_dok as status, \r\n                                concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, 'Brak' as sposob_platnosci, '' as vatkol,\r\n\t\t\t\t\t\t\t\t'' as nr_dok_powiazanego, '' as nr_fakt_dostawcy, '' as za_co, kd.dok_id, 0 as marza, 0::decimal as koszt_sp, 0 as dok_id\r\n                    \r\n\t\t\t\t\t\t\tfrom KASA_RAPORT kr, kasa_dokument kd left outer join "+RODO.RodoDataSources.Contractors+" k on kd.kontr_id=k.kontr_id\r\n\t\t\t\t\t\t\twhere kr.rap_id=kd.rap_id and kd.rodzaj='W' and kd.status_dok='W'\r\n\t\t\t\t\t\t\t\tand date(kd.data_wystawienia) >= :dataOd and date(kd.data_wystawienia) <= :dataDo ";
                    }
                    if (kontrahentId != 0)
                    {
                        select += " and kd.kontr_id = " + kontrahentId;
                    }
                    select += " order by kd.dok_id desc ";
                    PgSqlCommand sqlKW = new PgSqlCommand(select, conn);
                    sqlKW.Parameters.AddWithValue("dataOd", dataOd.Date);
                    sqlKW.Parameters.AddWithValue("dataDo", dataDo.Date);
                    PgSqlDataAdapter daKW = new PgSqlDataAdapter(sqlKW);
                    daKW.Fill(dtKw);
                    ds.Tables.Add(dtKw);
                    UzupelnijKPKW(dtKw, conn);
                }
                // A single G code yields up to two tables: fiscalised receipts, then unfiscalised
                // ones. Both use the same text and differ only in the zafisk parameter.
                if (lista.Contains('G'))
                {
                    // paragony fiskalne niezafakturowane
                    dependOnTable = "dokument_sp";
                    // {0} is the znacznik condition filled in below, and :zafisk is the
                    // fiscalisation flag. The payment method is joined with an inner join, so a
                    // receipt without a matching payment method is left out.
                    string selectParagony = "select d.numer,date(d.data_wystawienia) as data_wystawienia, round(d.netto * d.kurs,2) as netto,\r\n                            round(d.vat * d.kurs,2) as vat, d.znacznik,d.filia_id, k.skrot, k.nazwa, k.nip, d.status, \r\n                            concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) as adres, coalesce(s.nazwa,'Brak') sposob_platnosci,\r\n                            (select array_to_string(array (select v.oznaczenie||'^'||sum((p.cena*p.ilosc)*d.kurs) \r\n                            from pozycja p left outer join s_stawka_vat v on p.nr_stawki_vat = v.nr_stawki_vat\r\n\t\t\t\t\t\t\twhere p.doksp_id = d.doksp_id group by v.oznaczenie),'|')) vatkol,\r\n                                '' nr_fakt_dostawcy, dfa.numer as nr_dok_powiazanego, d.marza, 0::decimal as koszt_sp, d.doksp_id as dok_id\r\n                        from dokument_sp d\r\n\t\t\t\t\t\tleft outer join "+RODO.RodoDataSources.Contractors+" k on d.kontr_id=k.kontr_id\r\n\t\t\t\t\t\tleft outer join dokument_sp dfa on d.id_powiazanego=dfa.doksp_id,\r\n\t\t\t\t\t\t\ts_sposob_platnosci s\r\n\t\t\t\t\t\t\t\t\t\t\t\t\r\n                        where d.rodzaj = 'G' and d.status <> 'Z' and d.zafiskalizowany=:zafisk\r\n                            and {0} \r\n                            and date(d.data_wystawienia) >= :dataOd and date(d.data_wystawienia) <= :dataDo \r\n                            and s.nr_sposobu_platnosci = d.nr_sposobu_platnosci";

                    if (filieIds != null)
                    {
                        selectParagony += string.Format(" and d.filia_id in ({0})", branches);
                    }
                    if (kontrahentId != 0)
                    {
                        selectParagony += " and k.kontr_id = " + kontrahentId;
                    }
                    selectParagony += " order by d.doksp_id desc ";
                    // The first run uses zafisk T and keeps receipts without bit 2.
                    PgSqlCommand sqlParagony = new PgSqlCommand(string.Format(selectParagony, "(d.znacznik & 2)<>2"), conn);
                    sqlParagony.Parameters.AddWithValue("dataOd", dataOd.Date);
                    sqlParagony.Parameters.AddWithValue("dataDo", dataDo.Date);
                    sqlParagony.Parameters.AddWithValue("zafisk", 'T');
                    var daParagony = new PgSqlDataAdapter(sqlParagony);
                    daParagony.Fill(dtPg);
                    ds.Tables.Add(dtPg);

                    // paragony niezafiskalizowane niezafakturowane
                    sqlParagony.CommandText = string.Format(selectParagony, "(d.znacznik & 2)<>2");
                    // Same text, with zafisk switched to N. A fresh adapter fills dtPn, and dtPn
                    // is added only when it has at least one row.
                    sqlParagony.Parameters["zafisk"].Value = 'N';
                    var daParagony2 = new PgSqlDataAdapter(sqlParagony);
                    daParagony2.Fill(dtPn);
                    if (dtPn.Rows.Count > 0)
                    {
                        ds.Tables.Add(dtPn);
                    }
                }
                // Returns to receipts of kind T. vatkol follows the K rule: items with status K,
                // valued on ilosc_przed minus ilosc.
                if (lista.Contains('T'))
                {
                    dependOnTable = "dokument_sp";
                    cmd.CommandText = string.Format(sql, selectOrders + ",coalesce((select s.nazwa from s_sposob_platnosci s where s.nr_sposobu_platnosci = d.nr_sposobu_platnosci),'Brak') sposob_platnosci, \r\n\t\t\t\t\t\t    (select array_to_string(array \r\n                                (select v.oznaczenie||'^'||sum((p.cena*(p.ilosc_przed-p.ilosc))*d.kurs) \r\n                                from pozycja p \r\n                                left outer join s_stawka_vat v \r\n                                    on p.nr_stawki_vat = v.nr_stawki_vat\r\n\t\t\t\t\t\t\t\twhere  p.doksp_id = d.doksp_id and p.status='K' group by v.oznaczenie)\r\n                            ,'|')) vatkol, \r\n                        '' nr_fakt_dostawcy", dependOnTable, "doksp_id", "");
                    cmd.Parameters["rodzaj"].Value = 'T';
                    cmd.Parameters["status"].Value = 'W';
                    var daP = new PgSqlDataAdapter(cmd);
                    daP.Fill(dtT);
                    ds.Tables.Add(dtT);
                }
                // Internal issues of kind R. nt2 is an empty extra condition for slot {3}.
                if (lista.Contains('R'))
                {
                    dependOnTable = "dokument_sp";
                    string nt2 = "";
                    cmd.CommandText = string.Format(sql, selectOrders + ",coalesce((select s.nazwa from s_sposob_platnosci s where s.nr_sposobu_platnosci = d.nr_sposobu_platnosci),'Brak') sposob_platnosci, '' nr_fakt_dostawcy", dependOnTable, "doksp_id", nt2);
                    cmd.Parameters["rodzaj"].Value = 'R';
                    cmd.Parameters["status"].Value = 'W';
                    var daR = new PgSqlDataAdapter(cmd);
                    daR.Fill(dtR);
                    ds.Tables.Add(dtR);
                }
                // Warehouse transfers of kind M: template query on dokument_sp in status W.
                if (lista.Contains('M'))
                {
                    dependOnTable = "dokument_sp";
                    cmd.CommandText = string.Format(sql, selectOrders + ",coalesce((select s.nazwa from s_sposob_platnosci s where s.nr_sposobu_platnosci = d.nr_sposobu_platnosci),'Brak') sposob_platnosci, '' nr_fakt_dostawcy", dependOnTable, "doksp_id", "");
                    cmd.Parameters["rodzaj"].Value = 'M';
                    cmd.Parameters["status"].Value = 'W';
                    var daM = new PgSqlDataAdapter(cmd);
                    daM.Fill(dtM);
                    ds.Tables.Add(dtM);
                }
                // Kind N from dokument_sp. Because its dok_id is a doksp_id, it is later costed
                // together with the sales documents.
                if (lista.Contains('N'))
                {
                    dependOnTable = "dokument_sp";
                    cmd.CommandText = string.Format(sql, selectOrders + ",coalesce((select s.nazwa from s_sposob_platnosci s where s.nr_sposobu_platnosci = d.nr_sposobu_platnosci),'Brak') sposob_platnosci, '' nr_fakt_dostawcy", dependOnTable, "doksp_id", "");
                    cmd.Parameters["rodzaj"].Value = 'N';
                    cmd.Parameters["status"].Value = 'W';
                    var daN = new PgSqlDataAdapter(cmd);
                    daN.Fill(dtN);
                    ds.Tables.Add(dtN);
                }
                // Kind Y reads dokument_mag. The Replace turns the dok_id column into dokmag_id,
                // and {2} orders by dokmag_id.
                if (lista.Contains('Y'))
                {
                    dependOnTable = "dokument_mag";
                    cmd.CommandText = string.Format(sql,
                        selectOrders.Replace("doksp_id", "dokmag_id") + ",'Brak' sposob_platnosci, '' nr_fakt_dostawcy",
                        dependOnTable, "dokmag_id", "");
                    cmd.Parameters["rodzaj"].Value = 'Y';
                    cmd.Parameters["status"].Value = 'W';
                    var daY = new PgSqlDataAdapter(cmd);
                    daY.Fill(dtY);
                    ds.Tables.Add(dtY);
                }
                // Customer return receipts of kind B from dokument_mag with docelowo N. Documents
                // whose dokmag_id appears on items of J documents with item status O are left out.
                if (lista.Contains('B'))
                {
                    // Without the 7 code, the date column is the document's own issue date. With
                    // 7, it is the transaction date of the sales documents linked through the
                    // items, and DISTINCT removes duplicates. The date filter stays on
                    // d.data_wystawienia in both cases.
                    if (!lista.Contains('7'))
                    {
                        cmd.CommandText =
                            "SELECT \r\n                                d.numer,\r\n                                date(d.data_wystawienia) AS data_wystawienia,\r\n                                round(d.netto * d.kurs,2) AS netto,\r\n                                round(d.vat * d.kurs,2) AS vat,\r\n                                d.filia_id, \r\n                                k.skrot, \r\n                                k.nazwa, \r\n                                k.nip,\r\n                                concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) AS adres,\r\n                                'Brak' sposob_platnosci, \r\n                                '' nr_fakt_dostawcy, \r\n                                0 AS marza, \r\n                                0::decimal AS koszt_sp, \r\n                                d.dokmag_id AS dok_id\r\n                            FROM dokument_mag d \r\n                                LEFT OUTER JOIN " + RODO.RodoDataSources.Contractors + " k ON d.kontr_id=k.kontr_id\r\n                            WHERE d.rodzaj = :rodzaj \r\n                                AND d.status = :status\r\n                                AND d.docelowo = 'N'\r\n\t\t\t\t\t\t        AND dokmag_id not in (SELECT  dokmag_id  FROM dokument_sp ds , pozycja poz WHERE ds.doksp_id = poz.doksp_id AND ds.rodzaj = 'J' AND poz.status = 'O')\r\n                                AND date(d.data_wystawienia) >= :dataOd \r\n                                AND date(d.data_wystawienia) <= :dataDo";
                    }
                    else
                    {
                        cmd.CommandText =
                            "SELECT \r\n                                DISTINCT(d.numer),\r\n                                date(sp.data_transakcji) AS data_wystawienia,\r\n                                round(d.netto * d.kurs,2) AS netto,\r\n                                round(d.vat * d.kurs,2) AS vat,\r\n                                d.filia_id,\r\n                                k.skrot, \r\n                                k.nazwa, \r\n                                k.nip,\r\n                                concat_ws(' ',k.ulica_nr,k.kod,k.miejscowosc,k.panstwo) AS adres,\r\n                                'Brak' sposob_platnosci, \r\n                                '' nr_fakt_dostawcy, \r\n                                0 AS marza, \r\n                                0::decimal AS koszt_sp, \r\n                                d.dokmag_id AS dok_id\r\n                            FROM dokument_mag d \r\n                                LEFT OUTER JOIN " + RODO.RodoDataSources.Contractors + " k ON d.kontr_id=k.kontr_id\r\n                                LEFT JOIN pozycja p ON p.dokmag_id = d.dokmag_id \r\n                                LEFT OUTER JOIN dokument_sp sp ON sp.doksp_id = p.doksp_id\r\n                            WHERE d.rodzaj = :rodzaj \r\n                                AND d.status = :status\r\n                                AND d.docelowo = 'N'\r\n\t\t\t\t\t\t        AND d.dokmag_id not in (SELECT  dokmag_id  FROM dokument_sp ds , pozycja poz WHERE ds.doksp_id = poz.doksp_id AND ds.rodzaj = 'J' AND poz.status = 'O')\r\n                                AND date(d.data_wystawienia) >= :dataOd \r\n                                AND date(d.data_wystawienia) <= :dataDo";
                    }

                    if (filieIds != null)
                    {
                        cmd.CommandText += string.Format(" and d.filia_id in ({0})", branches);
                    }
                    if (kontrahentId != 0)
                    {
                        // :kid is present on cmd exactly when kontrahentId is non-zero, because it
                        // was added under the same test.
                        cmd.CommandText += " and k.kontr_id = :kid ";
                    }
                    cmd.CommandText +=" order by d.dokmag_id desc ";

                    cmd.Parameters["rodzaj"].Value = 'B';
                    cmd.Parameters["status"].Value = 'W';

                    var daP = new PgSqlDataAdapter(cmd);
                    daP.Fill(dtPre);
                    ds.Tables.Add(dtPre);
                }
                // The shared cmd is passed along so the query reuses its date, kind, status and
                // kid parameters. The 7 code switches the date column to the purchase transaction
                // date.
                if (lista.Contains('P'))
                {
                    var dt = GenerateReportForDocumentPz(kontrahentId, branches, cmd, lista.Contains('7'));
                    
                    ds.Tables.Add(dt);
                }
                // Both queries run on the same CommandText. Status W goes to dtZZ and status Z
                // goes to dtW, and both tables are added.
                if (lista.Contains('W'))
                {
                    dependOnTable = "dokument_mag";
                    cmd.CommandText =
                        string.Format(sql,
                            selectOrders.Replace("doksp_id", "dokmag_id") +
                            ",'Brak' sposob_platnosci, '' nr_fakt_dostawcy", dependOnTable, "dokmag_id", "");
                    cmd.Parameters["rodzaj"].Value = 'W';
                    cmd.Parameters["status"].Value = 'W';
                    var daZF = new PgSqlDataAdapter(cmd);
                    daZF.Fill(dtZZ);
                    ds.Tables.Add(dtZZ);
                    cmd.Parameters["rodzaj"].Value = 'W';
                    cmd.Parameters["status"].Value = 'Z';
                    var daW = new PgSqlDataAdapter(cmd);
                    daW.Fill(dtW);
                    ds.Tables.Add(dtW);
                }
                string sql1;
                // Exact cost: sums the source receipt price times the quantity taken from that
                // source, times the receipt document's rate, with each term rounded to 2 places.
                // For example, cena 10, ilosc 3 and kurs 1.5 give 45.00.
                sql1 = "select \r\n\t\t\t\t\t\t\tsum(round(coalesce((ppz.cena * pzr.ilosc) * dpz.kurs, 0),2))\r\n\t\t\t\t\t\tfrom\r\n\t\t\t\t\t\t\tpozycja p join pozycja_zrodlo pzr on pzr.poz_id = p.poz_id\r\n\t\t\t\t\t\t\tjoin pozycja ppz on pzr.pz_id = ppz.poz_id\r\n\t\t\t\t\t\t\tjoin dokument_mag dpz on dpz.dokmag_id = ppz.dokmag_id\r\n\t\t\t\t\t\twhere\r\n\t\t\t\t\t\t\tp.doksp_id =:dokspid";
                cmdDokladny = new PgSqlCommand(sql1, conn);
                cmdDokladny.Parameters.Add("dokspid", PgSqlType.Int);

                // Average cost: srednia_cena_zakupu times quantity, rounded to 2 places per item
                // and keyed by doksp_id.
                sql1 = "select sum(round(srednia_cena_zakupu*ilosc,2)) from pozycja where doksp_id=:dokspid";
                cmdSredni = new PgSqlCommand(sql1, conn);
                cmdSredni.Parameters.Add("dokspid", PgSqlType.Int);
                // This first pair of cost commands serves every table whose dok_id is a doksp_id
                // of a sales-type document. Tables that were never filled have no rows and cost
                // nothing.
                UzupelnijKoszeSprzedazy(dtF, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtPg, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtPn, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtPgZ, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtPz, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtZF, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtN, cmdSredni, cmdDokladny);

                // For corrections and returns, the average cost is taken on the quantity
                // difference. For example, price 4, ilosc_przed 5 and ilosc 2 give 12.00.
                sql1 = "select sum(round(srednia_cena_zakupu*(ilosc_przed-ilosc),2)) from pozycja where doksp_id=:dokspid";
                cmdSredni = new PgSqlCommand(sql1, conn);
                cmdSredni.Parameters.Add("dokspid", PgSqlType.Int);

                // For corrections and returns, the exact cost is the netto of the warehouse
                // document whose numer equals the document's nr_dok_powiazanego.
                sql1 = "select dm.netto from dokument_sp ds join dokument_mag dm on ds.nr_dok_powiazanego = dm.numer\r\n\t\t\t\t\t\twhere doksp_id = :dokspid";
                cmdDokladny = new PgSqlCommand(sql1, conn);
                cmdDokladny.Parameters.Add("dokspid", PgSqlType.Int);

                UzupelnijKoszeSprzedazy(dtK, cmdSredni, cmdDokladny);
                UzupelnijKoszeSprzedazy(dtT, cmdSredni, cmdDokladny);

                // Same formulas as the first pair, but keyed by dokmag_id for warehouse documents.
                // The parameter keeps the name dokspid so UzupelnijKoszeSprzedazy can set it.
                sql1 = "select \r\n\t\t\t\t\t\t\tsum(round(coalesce((ppz.cena * pzr.ilosc) * dpz.kurs, 0),2))\r\n\t\t\t\t\t\tfrom\r\n\t\t\t\t\t\t\tpozycja p join pozycja_zrodlo pzr on pzr.poz_id = p.poz_id\r\n\t\t\t\t\t\t\tjoin pozycja ppz on pzr.pz_id = ppz.poz_id\r\n\t\t\t\t\t\t\tjoin dokument_mag dpz on dpz.dokmag_id = ppz.dokmag_id\r\n\t\t\t\t\t\twhere\r\n\t\t\t\t\t\t\tp.dokmag_id =:dokspid";
                cmdDokladny = new PgSqlCommand(sql1, conn);
                cmdDokladny.Parameters.Add("dokspid", PgSqlType.Int);

                sql1 = "select sum(round(srednia_cena_zakupu*ilosc,2)) from pozycja where dokmag_id=:dokspid";
                cmdSredni = new PgSqlCommand (sql1, conn);
                cmdSredni.Parameters.Add("dokspid", PgSqlType.Int);

                // Only dtY is costed with the warehouse pair. dtR, dtM, dtZw, dtZZ, dtW, dtPre and
                // the P table keep the 0 from their queries.
                UzupelnijKoszeSprzedazy(dtY, cmdSredni, cmdDokladny);
                // Marks every row, including the koszt_sp edits, as unchanged, so callers see no
                // pending changes.
                ds.AcceptChanges();
                return ds;
            }
        }

        /// <summary>
        /// Builds the goods receipt query for kind P in status W and fills a new table with it. It
        /// rewrites the CommandText and the rodzaj/status values of the shared command and relies
        /// on the dataOd, dataDo and, when contractorId is non-zero, kid parameters already on it.
        /// DISTINCT is needed because joining items and their sales documents can repeat a receipt
        /// for each item; with poDacieZakupu, one receipt can still appear once per distinct
        /// transaction date.
        /// </summary>
        private DataTable GenerateReportForDocumentPz(int contractorId, string branches, PgSqlCommand command, bool poDacieZakupu)
        {
            string typDaty;
            // The date filter below always uses d.data_wystawienia; only the displayed column
            // changes.
            if (!poDacieZakupu)
            {
                typDaty = "DATE(d.data_wystawienia) AS data_wystawienia";
            }
            else
            {
                typDaty = "DATE(sp.data_transakcji) AS data_wystawienia";
            }

            StringBuilder queryBuilder = new StringBuilder (

                    "SELECT DISTINCT " +

                            @"
                            d.numer, 
                            " + typDaty + @", 
                            ROUND (d.netto * d.kurs, 2) AS netto,
				            ROUND (d.vat * d.kurs, 2) AS vat, 
                            d.filia_id, 
                            k.skrot, 
                            k.nazwa, 
                            k.nip,
				            CONCAT_WS (' ', k.ulica_nr, k.kod, k.miejscowosc, k.panstwo) AS adres, 
                            d.marza, 
                            0::decimal AS koszt_sp, 
                            d.dokmag_id as dok_id,
                            COALESCE ((SELECT s.nazwa FROM s_sposob_platnosci s WHERE s.nr_sposobu_platnosci = sp.nr_sposobu_platnosci), 'Brak') sposob_platnosci, 
                            d.nr_fakt_dostawcy

                        FROM

                            dokument_mag d 

                            LEFT JOIN pozycja p 
                            ON p.dokmag_id = d.dokmag_id 
                        
                            LEFT OUTER JOIN dokument_sp sp 
                            ON sp.doksp_id = p.doksp_id

                            LEFT OUTER JOIN " + RODO.RodoDataSources.Contractors + @" k 
                            ON d.kontr_id = k.kontr_id

                        WHERE

                            d.rodzaj = :rodzaj 
                            AND d.status = :status
                            AND DATE (d.data_wystawienia) >= :dataOd 
                            AND DATE (d.data_wystawienia) <= :dataDo"
            );

            // Uses the :kid parameter, which the caller added only when the id is non-zero.
            if (contractorId != 0)
            {
                queryBuilder.Append(
                    " AND k.kontr_id = :kid "
                );
            }

            // branches is null when no branch filter was requested, so this clause is skipped.
            if (branches != null)
            {
                queryBuilder.Append(
                    " AND d.filia_id IN (" + branches + ")"
                );
            }

            queryBuilder.Append(
                " ORDER BY d.dokmag_id desc "
            );

            command.CommandText = queryBuilder.ToString();
            command.Parameters["rodzaj"].Value = 'P';
            command.Parameters["status"].Value = 'W';

            var dataTable = new DataTable("Przyjęcia towaru");
            var dataAdapter = new PgSqlDataAdapter(command);
            dataAdapter.Fill(dataTable);

            return dataTable;
        }

        /// <summary>
        /// For each row, picks the exact cost query when the row's issue date is on or after
        /// CLOgolne.DataNowePrzeliczeniaPz, and the average query otherwise. It runs the chosen
        /// query with the row's dok_id and writes the result into koszt_sp. The table must have
        /// data_wystawienia and dok_id columns; an empty table runs no query.
        /// </summary>
        private static void UzupelnijKoszeSprzedazy(DataTable dt, PgSqlCommand sqlkosztSredni, PgSqlCommand sqlkosztDokladny)
        {
            foreach (System.Data.DataRow dr in dt.Rows)
            {

                // A null issue date is treated as the current time before the comparison. A
                // non-null value is cast directly to DateTime.
                PgSqlCommand sqlkosztSprzedazy = (dr.IsNull("data_wystawienia") ? DateTime.Now : (DateTime)dr["data_wystawienia"]) >= CLOgolne.DataNowePrzeliczeniaPz ? sqlkosztDokladny : sqlkosztSredni;
                sqlkosztSprzedazy.Parameters["dokspid"].Value = dr["dok_id"];
                var value = sqlkosztSprzedazy.ExecuteScalar();
                // An empty result leaves the 0 already in koszt_sp.
                if (PBExtensions.IsNotEmpty(value)) dr["koszt_sp"] = PBExtensions.ToDecimal(value);
            }
        }

        /// <summary>
        /// Fills za_co for each cash document by joining the opis texts of its kasa_pozycja rows
        /// with commas, skipping nulls. For example, "A", null and "B" give "A,B". The rows are
        /// then accepted so the edit does not show as a change.
        /// </summary>
        private void UzupelnijKPKW(DataTable dt, PgSqlConnection conn)
        {
            // przy pozycjach KASA_DOKUMENT podawać za co jest dokument
            PgSqlCommand sqlKPKW = new PgSqlCommand("select opis from kasa_pozycja where dok_id=:dokid", conn);
            sqlKPKW.Parameters.Add("dokid", PgSqlType.Int);
            foreach (DataRow drKP in dt.Rows)
            {
                sqlKPKW.Parameters["dokid"].Value = drKP["dok_id"];
                // The reader is closed at the end of each row before the next row's query runs on
                // the same connection.
                PgSqlDataReader dr = sqlKPKW.ExecuteReader();
                string strZaco = "";
                while (dr.Read())
                {
                    if (!dr.IsDBNull(0))
                        strZaco += dr.GetString(0) + ",";
                }
                dr.Close();
                // Drops the trailing comma; a document with no descriptions gets an empty string.
                if (strZaco.Length > 0)
                    strZaco = strZaco.Substring(0, strZaco.Length - 1);
                drKP["za_co"] = strZaco;                
            }
            dt.AcceptChanges();
        }
    }
}
