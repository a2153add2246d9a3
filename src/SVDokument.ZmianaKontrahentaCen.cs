/*
 * Creates an invoice from a receipt, changes the contractor on sales, warehouse and collective
 * documents, and recalculates item prices and VAT for the new contractor. Most public operations
 * open their own PostgreSQL connection and transaction and run every step on that connection. They
 * commit at the end; on an exception they roll back, log through SVLog and return false or an
 * empty string. ZmienKontrahentaDokumentu, PrzeliczCenyNaWZ and ZmienKontrahentaNaRZOczek route
 * price work through PrzeliczCenyNaPozycjach, which rewrites each item's price, VAT and gross
 * value and records the differences in history; the first two then re-summarise the document. Many
 * queries addressed by document id pass through SkorygujZapytanie with the document kind before
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using System.Data;
using System.Globalization;

using System.Data.SqlClient;
using Dapper;
using SelroTro.Ogolne;
using System.Xml.Serialization;
using SelroTro.MotoDB.RODO;

using System.Data.Common;


namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {



        /// <summary>
        /// Tworzy nowy dokument FV powiązany z paragonem i przypisuje nowy numer
        /// </summary>
        /// <param name="doksp_id_par"></param>
        /// <param name="uzyt_id"></param>
        /// <returns></returns>
        public string UtworzFaktureDlaParagonu(int doksp_id_par, int uzyt_id, string stacja, bool kopia)
        {
            // One transaction on this connection covers the new invoice, the link written to the
            // receipt and the print-state changes, so they are committed together.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // Yields 1 when the receipt has at least one row in dokument_tabela_vat and 0,
                    // the default of FirstOrDefault, when it has none. The summary below therefore
                    // runs only for a receipt whose VAT table is still empty.
                    int ileVatow = conn.Query<int>("select 1 from dokument_tabela_vat where doksp_id=:dsid", new { dsid = doksp_id_par }).
                        FirstOrDefault();
                    if (ileVatow != 1)
                    {
                        SVSprzedaz jamSprzedaz = new SVSprzedaz();
                        jamSprzedaz.PodsumujDokument(doksp_id_par, false, 1, uzyt_id, conn);
                    }

                    // Loads the receipt row. Every field of the new invoice below is copied from
                    // Rows[0], so a missing receipt ends in an exception and the catch returns an
                    // empty string.
                    PgSqlDataAdapter da =
                        new PgSqlDataAdapter(new PgSqlCommand("select * from dokument_sp where doksp_id=" + doksp_id_par.ToString(), conn));
                    DataSet ds = new System.Data.DataSet();
                    da.Fill(ds);

                    int filia_id = int.Parse(ds.Tables[0].Rows[0]["filia_id"].ToString());
                    // The invoice number is taken for kind 'F' and the receipt's branch before the
                    // document is created, and it is returned together with the new id.
                    string nr_faktury = PobierzNumer('F', filia_id, conn);
                    // A receipt without an exchange-rate table gets 0, and one without a payment
                    // term gets the current time as its due date.
                    int id_tabeli_kursu = ds.Tables[0].Rows[0].IsNull("id_tabeli_kursu") ? 0
                    : int.Parse(ds.Tables[0].Rows[0]["id_tabeli_kursu"].ToString());
                    DateTime termin = ds.Tables[0].Rows[0].IsNull("termin_platnosci") ?
                        DateTime.Now :
                        (DateTime)ds.Tables[0].Rows[0]["termin_platnosci"];

                    // Creates the invoice as kind 'F' with the receipt's contractor, dates,
                    // currency, rate, discount, payment method, remarks and number. It passes
                    // doksp_id_par so the invoice refers back to the receipt. The first character
                    // of 'elektroniczny' and 'drukowanie_uwag' is passed as a char, so an empty
                    // value in either field throws.
                    int new_doksp_id = UtworzNowyDokumentSp(int.Parse(ds.Tables[0].Rows[0]["kontr_id"].ToString()),
                        nr_faktury, 'F', doksp_id_par, DateTime.Parse(ds.Tables[0].Rows[0]["data_wystawienia"].ToString()),
                        int.Parse(ds.Tables[0].Rows[0]["nr_waluty"].ToString()), decimal.Parse(ds.Tables[0].Rows[0]["kurs"].ToString()),
                        decimal.Parse(ds.Tables[0].Rows[0]["skonto"].ToString()), 0, 0, int.Parse(ds.Tables[0].Rows[0]["nr_sposobu_platnosci"].ToString()),
                        termin, ds.Tables[0].Rows[0]["elektroniczny"].ToString()[0],
                        ds.Tables[0].Rows[0]["uwagi"].ToString(), ds.Tables[0].Rows[0]["drukowanie_uwag"].ToString()[0],
                        uzyt_id, ZwrocNrFaktora(ds.Tables[0].Rows[0]), 'W', ds.Tables[0].Rows[0]["numer"].ToString(), id_tabeli_kursu, -1, 0, "",
                        filia_id, conn);
                    // Links the receipt to the new invoice and sets bit 2 of znacznik without
                    // touching other bits, because (z+2)-(z&2) equals z|2. For example, 5 becomes
                    // 5+2-0=7, while 6 stays 6+2-2=6.
                    String sql = "update dokument_sp set id_powiazanego=" + new_doksp_id.ToString() + ", \n" +
                            "							znacznik=((znacznik+2)-(znacznik & 2))										\n" +
                            "							where doksp_id=" + doksp_id_par.ToString();


                    using (PgSqlCommand cmd = new PgSqlCommand(sql, conn))
                    {
                        cmd.ExecuteNonQuery();

                        // The invoice gets the same bit 2, is marked with sposob_przelicz 'G', and
                        // takes over the receipt's margin, markup and rotation flag through
                        // parameters.
                        sql = @"update dokument_sp set znacznik=((znacznik+2)-(znacznik & 2)), marza=:m, narzut=:n, pomijany_rotacja=:p, sposob_przelicz='G'									
									where doksp_id=" + new_doksp_id.ToString();
                        using (PgSqlCommand cmd1 = new PgSqlCommand(sql, conn))
                        {
                            cmd1.Parameters.AddWithValue("m", ds.Tables[0].Rows[0]["marza"]);
                            cmd1.Parameters.AddWithValue("n", ds.Tables[0].Rows[0]["narzut"]);
                            cmd1.Parameters.AddWithValue("p", ds.Tables[0].Rows[0]["pomijany_rotacja"]);
                            cmd1.ExecuteNonQuery();
                        }
                        // Records a print-state change for the new invoice; when kopia is true,
                        // the identical call is made a second time.
                        ZmienStanWydrukuDok(new_doksp_id, false, true, uzyt_id, stacja, "Z", "", filia_id, conn);
                        if (kopia) //biała kartka
                        {
                            ZmienStanWydrukuDok(new_doksp_id, false, true, uzyt_id, stacja, "Z", "", filia_id, conn);
                        }
                        // Commit comes before the KSeF call and before building the result, so the
                        // invoice and link stay saved; a KSeF error is logged and the result is
                        // still returned.
                        trans.Commit();
                        try
                        {
                            var sksef = new KSeFFactory();
                            sksef.UtworzFakture(new_doksp_id, true);
                        }
                        catch (Exception errKsef)
                        {
                            new SVLog().ZapiszBlad("UtworzFaktureDlaParagonu", "doksp_id=" + new_doksp_id.ToString(), errKsef);
                        }





                        // The result is the new id and the number joined by '|', for example
                        // "5123|N" for id 5123 and number N. An empty string is returned on
                        // failure.
                        return string.Join("|", new string[] { new_doksp_id.ToString(), nr_faktury });
                    }
                }
                catch (Exception err)
                {
                    // Any failure before the commit undoes the invoice, the link and the
                    // print-state rows. It then logs the receipt id and returns an empty string
                    // instead of throwing.
                    trans.Rollback();
                    SVLog jamLog = new SVLog();
                    jamLog.ZapiszBlad("UtworzFaktureDlaParagonu", "doksp_id_par=" + doksp_id_par.ToString(), err);
                    return "";
                }
            }
        }


        /// <summary>
        /// Pobiera listę dokumentów księgowych lub magazynowych lub listę reklamacji oznaczonych jako edytowane
        /// </summary>
        /// <returns></returns>
        public DataTable ZaladujZablokowaneDokumenty()
        {
            // Lists documents held open for editing: sales documents, warehouse documents and
            // market complaints. Each is joined to the user whose id is in edycja_id, so rows with
            // no editor do not appear.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // All three selects produce the columns dok_id, numer, rodzaj and nazwisko_imie so
                // UNION ALL can stack them. Complaints have no kind column and are tagged 'R'. Ids
                // come from three different tables and can coincide.
                String sql = "select doksp_id as dok_id, numer, rodzaj, nazwisko_imie \r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tfrom dokument_sp d, uzytkownik u\t\r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere d.edycja_id=u.uzyt_id\r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t\t\tunion all\r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t\t\tselect dokmag_id as dok_id, numer, rodzaj, nazwisko_imie \r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tfrom dokument_mag d, uzytkownik u\t\r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere d.edycja_id=u.uzyt_id" +
                    " union all\r\n" +
                    "\t\t\t\t\tselect rekl_id as dok_id, numer_reklamacji as numer, 'R' as rodzaj, nazwisko_imie\r\n" +
                    "\t\t\t\t\t\tfrom reklamacje_rynek r, uzytkownik u\r\n" +
                    "\t\t\t\t\t\t\twhere r.edycja_id=u.uzyt_id";
                Devart.Data.PostgreSql.PgSqlDataAdapter dap =
                    new Devart.Data.PostgreSql.PgSqlDataAdapter(sql, conn);
                DataSet ds = new DataSet();
                dap.Fill(ds);
                // Returns the single result table; the DataTable stays usable after the using
                // block closes the connection.
                return ds.Tables[0];
            }

        }


        /// <summary>
        /// Zmiana kontrahenta na dokumencie lub na dokumentach zbiorczych
        /// </summary>
        /// <param name="dok_id"></param>
        /// <param name="rodzaj"></param>
        /// <param name="przelicz_ceny"></param>
        /// <param name="kontr_id"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <param name="kontrKasaPG"></param>
        /// <returns></returns>
        public bool ZmienKontrahentaDokumentu(int dok_id, String rodzaj, bool przelicz_ceny, int kontr_id, int uzyt_id, int sposob_podsumowania, bool kontrKasaPG)
        {
            // RodoFeature is deactivated for the whole change, and the switch is disposed when the
            // block ends, including after an exception.
            using (SelroTro.Ogolne.FeatureSwitch.FeatureSwitch.Temporarily<RodoFeature>().Deactivate())
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    PgSqlTransaction trans = conn.BeginTransaction();
                    try
                    {


                        // Reads the current contractor, currency, discount, country type, payment
                        // method, priority and fiscal flag. The country type is coalesced to 'K'
                        // when no contractor is linked. The text passes through SkorygujZapytanie
                        // with the document kind before it runs.
                        string sqlText = @"select d.kontr_id, d.nr_waluty, d.skonto, coalesce(k.rodzaj_kraj, 'K') as rodzaj_kraj, <d.nr_sposobu_platnosci>, k.priorytet_id, d.zafiskalizowany
									from dokument_sp d left outer join kontrahent k on d.kontr_id=k.kontr_id
									where doksp_id=" + dok_id.ToString();
                        sqlText = SkorygujZapytanie(rodzaj, sqlText);
                        PgSqlCommand cmd = new PgSqlCommand(sqlText, conn);
                        // The country type is read by position 3, so it depends on the column
                        // order in the select above; the other fields are read by name.
                        var reader = cmd.ExecuteReader(); reader.Read();
                        int kontr_id_aktualny = 0;
                        // A document without a contractor yields 0, which is later written to
                        // history as the old value.
                        if (!reader.IsDBNull(reader.GetOrdinal("kontr_id")))
                        { kontr_id_aktualny = int.Parse(reader.GetValue(reader.GetOrdinal("kontr_id")).ToString()); }
                        int nr_waluty = int.Parse(reader.GetValue(reader.GetOrdinal("nr_waluty")).ToString());
                        // Only the exact text "T" counts as fiscalised, and that flag blocks the
                        // VAT-rate switch below.
                        bool czyZfiskalizowany = (reader["zafiskalizowany"].ToString().CompareTo("T") == 0);


                        decimal skonto = decimal.Parse(reader.GetValue(reader.GetOrdinal("skonto")).ToString());
                        string rodzaj_kraj_stamtad = reader.GetString(3);
                        int nrSposPlat = (int)reader.GetDecimal("nr_sposobu_platnosci");
                        // -1 means no priority. It stays -1 when kontr_id is not positive or when
                        // the new contractor has none.
                        int priorytetId = -1;
                        reader.Close();

                        SVSprzedaz jamSprzedaz = new SVSprzedaz();
                        // Prices are recalculated only when przelicz_ceny is set and the kind
                        // matches the listed letters, using the new contractor's id.
                        // SprawdzMagSp(rodzaj) is then passed as the warehouse flag for the
                        // summary; the same test picks DOKUMENT_MAG for the history row below.
                        if (rodzaj.ContainsAny("F|G|W|X|6") & przelicz_ceny)
                        {
                            PrzeliczCenyNaPozycjach(dok_id, null, rodzaj, kontr_id, uzyt_id, conn, nr_waluty,skonto, false);
                            jamSprzedaz.PodsumujDokument(dok_id, SprawdzMagSp(rodzaj), sposob_podsumowania, uzyt_id, conn);
                            // For invoice kinds, every WZ returned by PobierzListeWZPoNumerzeFA is
                            // also re-summarised as a warehouse document. The przelicz_ceny test
                            // here is always true, because the outer condition already required
                            // it.
                            if (rodzaj.ContainsAny ("F|G") & przelicz_ceny)
                            {
                                bool mag=true;
                                foreach (int k in jamSprzedaz.PobierzListeWZPoNumerzeFA(dok_id))
                                {
                                    jamSprzedaz.PodsumujDokument(k, mag, sposob_podsumowania, uzyt_id, conn);    
                                }
                            }
                        }
                        // Only a positive id loads a contractor. Its priority is kept for the WZ
                        // update, and its country type is compared with the old one.
                        if (kontr_id > 0)
                        {
                            System.Data.DataRow dr = new SVKontrahent().ZaladujKontrahenta(kontr_id, "", "", conn).Rows[0];
                            priorytetId = dr.IsNull("priorytet_id") ? -1 : dr["priorytet_id"].ToInt();
                            // VAT rates change only when the country type differs and the document
                            // is not fiscalised. The document is re-summarised in every such case,
                            // including a change between two non-'K' types, where no rate is
                            // rewritten.
                            if (rodzaj_kraj_stamtad != dr["rodzaj_kraj"].ToString() && !czyZfiskalizowany)
                            {
                                if (rodzaj_kraj_stamtad == "K" && dr["rodzaj_kraj"].ToString() != "K")
                                {
                                    // Moving from 'K' to any other type gives every item the rate
                                    // marked '0%'.
                                    sqlText = @"update pozycja set nr_stawki_vat=(select nr_stawki_vat from s_stawka_vat where oznaczenie='0%') where doksp_id=" + dok_id.ToString();
                                    sqlText = SkorygujZapytanie(rodzaj, sqlText);
                                    PgSqlCommand cmdt = new PgSqlCommand(sqlText, conn);
                                    cmdt.ExecuteNonQuery();
                                }
                                if (rodzaj_kraj_stamtad != "K" && dr["rodzaj_kraj"].ToString() == "K")
                                {
                                    // Moving back to 'K' gives each item its article's own rate
                                    // again.
                                    sqlText = @"update pozycja p set nr_stawki_vat=(select nr_stawki_vat from artykul where art_id=p.art_id) where doksp_id=" + dok_id.ToString();
                                    sqlText = SkorygujZapytanie(rodzaj, sqlText);
                                    PgSqlCommand cmdt = new PgSqlCommand(sqlText, conn);
                                    cmdt.ExecuteNonQuery();
                                }
                                jamSprzedaz.PodsumujDokument(dok_id, SprawdzMagSp(rodzaj), sposob_podsumowania, uzyt_id, conn);
                            }
                        }
                        // For kinds X and W with a contractor, the new contractor's
                        // dokument_sprzedazy decides the items' destination.
                        if (rodzaj.ContainsAny("X|W") && kontr_id > 0) //dla GW i dla X
                        {
                            sqlText = "select dokument_sprzedazy from kontrahent where kontr_id=" + kontr_id.ToString();
                            String jakaRez = new PgSqlCommand(sqlText, conn).ExecuteScalar().ToString();
                            // Any value other than 'A' is copied into docelowo for items of this
                            // warehouse document that have no sales document and are not marked
                            // 'N'. The item links are then analysed again.
                            if (jakaRez != "A") //jezeli rezerwacja fiz.
                            {
                                sqlText = "update pozycja set docelowo=:docel where docelowo <> 'N' and dokmag_id=:dmid and doksp_id is null";

                                PgSqlCommand cmdr = new PgSqlCommand(sqlText, conn);
                                cmdr.Parameters.AddWithValue("docel", jakaRez);
                                cmdr.Parameters.AddWithValue("dmid", dok_id);
                                cmdr.ExecuteNonQuery();
                                SVPozycje sp = new SVPozycje();
                                sp.AnalizujPodpieciePozycji(dok_id, 0, conn);

                            }

                            // The WZ gets the new contractor's priority, or null when priorytetId
                            // is -1.
                            AktualizujPrioryrtetIdWz(conn, dok_id, priorytetId);

                        }

                        string dopNumeruSql = "";

                        // A positive kontr_id sets the id and copies the short name from
                        // kontrahent in the same statement; 0 or a negative id clears both.
                        if (kontr_id > 0)
                        {
                            sqlText = @"update dokument_sp set kontr_id=" + kontr_id.ToString() +
                                                    ", kontr_skrot=(select skrot from kontrahent where kontr_id=" + kontr_id.ToString() + ")" + dopNumeruSql +
                                                    " where doksp_id=" + dok_id.ToString();
                        }
                        else
                        {
                            sqlText = @"update dokument_sp set kontr_id=null, kontr_skrot=null where doksp_id=" + dok_id.ToString();
                        }
                        sqlText = SkorygujZapytanie(rodzaj, sqlText);
                        PgSqlCommand cmd2 = new Devart.Data.PostgreSql.PgSqlCommand(sqlText, conn);
                        cmd2.ExecuteNonQuery();

                        // Removing the contractor from X or W turns items destined 'F' into 'G',
                        // after which the item links are analysed again.
                        if (rodzaj.IndexOfAny(new char[2] { 'X', 'W' }) != -1 && kontr_id == 0) //dla GW i dla X
                        {
                            sqlText = "update pozycja set docelowo='G' where docelowo='F' and dokmag_id=" + dok_id.ToString();
                            new Devart.Data.PostgreSql.PgSqlCommand(sqlText, conn).ExecuteNonQuery();
                            SVPozycje sp = new SVPozycje();
                            sp.AnalizujPodpieciePozycji(dok_id, 0, conn);
                        }

                        List<String> listaZmian = new List<String>();
                        // History stores the new and old id as "kontr_id=new|old". Switching from
                        // 12 to 40 gives "kontr_id=40|12", and clearing gives "kontr_id=0|12".
                        listaZmian.Add("kontr_id=" + kontr_id.ToString() + "|" + kontr_id_aktualny.ToString());

                        // Warehouse kinds log DOKUMENT_MAG, '@' logs KOREKTA_ZBIORCZA, and
                        // everything else logs DOKUMENT_SP.
                        String typWiersz = "DOKUMENT_SP";
                        if (SprawdzMagSp(rodzaj)) { typWiersz = "DOKUMENT_MAG"; }
                        if (rodzaj == "@") { typWiersz = "KOREKTA_ZBIORCZA"; }




                        // "@" is included in these letters, so the collective branch inside runs
                        // for collective corrections.
                        if (rodzaj.IndexOfAny(new char[6] { 'F', 'K', 'D', 'G', 'Z', '@' }) != -1)
                        {
                            SVWierzytelnosc wierz = new SVWierzytelnosc();
                            int doksp_id = 0;
                            int dokzbior_id = 0;
                            // EdytujDaneRozliczenia receives either the sales document id or the
                            // collective document id, with the other one set to 0.
                            if (rodzaj == "@") 
                            { 
                                doksp_id = 0; 
                                dokzbior_id = dok_id; 
                            }
                            else
                            {
                                doksp_id = dok_id;
                                dokzbior_id = 0;
                            }
                            wierz.EdytujDaneRozliczenia(kontr_id, doksp_id,dokzbior_id , conn);
                            if (przelicz_ceny)
                            {
                                //w wierzytelnosciach  zmiana tylko typu rozliczanego dla polaczonych wierzytelnosci - wz do paragonu
                                wierz.EdytujDaneRozliczenia(0, doksp_id, dokzbior_id, conn);
                            }

                        }
                        // Cash documents take the new contractor for every kind except 'G', where
                        // kontrKasaPG must also be true.
                        if (rodzaj != "G" || (rodzaj == "G" & kontrKasaPG))
                        {
                            // knid stays the SQL literal null when there is no contractor.
                            string knid = "null ";
                            if (kontr_id > 0)
                            {
                                knid = kontr_id.ToString();
                            }

                            // Updates every cash document that has a cash item pointing at this
                            // document id.
                            sqlText = "update kasa_dokument d set kontr_id=" + knid + " where exists (select * from kasa_pozycja where doksp_id=" + dok_id.ToString() + " and dok_id=d.dok_id)";
                            new Devart.Data.PostgreSql.PgSqlCommand(sqlText, conn).ExecuteNonQuery();

                        }
                        SVHistoria jamHistoria = new SVHistoria();
                        // History is written on the same connection before the commit, so it is
                        // rolled back together with the change.
                        jamHistoria.ZapiszWHistorii(uzyt_id, typWiersz, dok_id, listaZmian, conn);

                        trans.Commit();
                        return true;
                    }
                    catch (Exception err)
                    {
                        // The logged text names the id by kind, for example "dokmag_id=12
                        // kontr_id=40" for warehouse kinds and "zbiorcza_id=12 kontr_id=40" for
                        // '@' instead of "doksp_id=12 kontr_id=40".
                        trans.Rollback();
                        SVLog jamLog = new SVLog();
                        String txt = "doksp_id=" + dok_id.ToString() + " kontr_id=" + kontr_id.ToString();
                        if (rodzaj == "@")
                        {
                            txt = txt.Replace("doksp", "zbiorcza");
                        }
                        else if (SprawdzMagSp(rodzaj))
                        {
                            txt = txt.Replace("doksp", "dokmag");
                        }
                        jamLog.ZapiszBlad("ZmienKontrahentaDokumentu", txt, err);
                        return false;
                    }
                }
            }
        }



        /// <summary>
        /// Overload that opens its own connection and runs the update without an explicit
        /// transaction.
        /// </summary>
        public void AktualizujPrioryrtetIdWz(int dokmagId, int priorytetId)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                AktualizujPrioryrtetIdWz(conn, dokmagId, priorytetId);
            }
        }

        /// <summary>
        /// Writes the priority directly into the SQL text. Any value above 0 is stored, and 0 or
        /// below stores null, so 3 gives priorytet_id = 3 and -1 gives null. It runs on the
        /// caller's connection, inside whatever transaction is open on it.
        /// </summary>
        public void AktualizujPrioryrtetIdWz(PgSqlConnection polaczenie, int dokmagId, int priorytetId)
        {
            var sql = new StringBuilder();
            sql.AppendLine("UPDATE dokument_mag ");
            sql.AppendLine("    SET priorytet_id = " + (priorytetId > 0 ? priorytetId.ToString() : "null") + " ");
            sql.AppendLine(string.Format("    WHERE dokmag_id = {0} ", dokmagId));
            using (var cmd = new PgSqlCommand(sql.ToString(), polaczenie))
            {
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Przelicza ceny na pozycjach WZ nieprzypisanych do dokumentu sprzedaży i podsumowuje dokument.
        /// </summary>
        /// <param name="dok_id"></param>
        /// <param name="kontr_id"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <returns></returns>
        public bool PrzeliczCenyNaWZ(int dok_id, int kontr_id, int uzyt_id, int sposob_podsumowania)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    int nr_waluty = 0;
                    // With no contractor, the default currency is used. With a contractor,
                    // nr_waluty stays 0 here and PrzeliczCenyNaPozycjach reads the contractor's
                    // own currency.
                    if (kontr_id == 0)
                    {
                        SVKursyWalut jamKursy = new SVKursyWalut();
                        nr_waluty = jamKursy.ZwrocWaluteDomyslna(conn);
                    }


                    // The kind is fixed to 'W' and skonto to 0, and tylko_nieprzypisane limits the
                    // work to items of this WZ that have no sales document.
                    PrzeliczCenyNaPozycjach(dok_id, null, "W", kontr_id, uzyt_id, conn,nr_waluty,0, true);
                    SVSprzedaz jamSprzedaz = new SVSprzedaz();
                    // The document is summarised as a warehouse document; any exception before the
                    // commit rolls everything back and returns false.
                    jamSprzedaz.PodsumujDokument(dok_id, true, sposob_podsumowania, uzyt_id, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    SVLog jamLog = new SVLog();
                    jamLog.ZapiszBlad("PrzeliczCenyNaWZ", "dokmag_id=" + dok_id.ToString(), err);
                    return false;

                }
            }


        }


        /// <summary>
        /// Rewrites price, VAT, discount, gross and sale fields for a set of items and returns the
        /// warehouse number of the last item processed, or 0 when there are none. With dok_id &gt;
        /// 0 the items are read from that document and listapozid is replaced; with dok_id 0 the
        /// passed list is used. Nothing is committed here, because the caller's transaction covers
        /// every update.
        /// </summary>
        private int PrzeliczCenyNaPozycjach(int dok_id, int[] listapozid, String rodzaj, int kontr_id, int uzyt_id, PgSqlConnection conn, int nr_waluty, decimal skonto, bool tylko_nieprzypisane)
        {
            System.Globalization.NumberFormatInfo nfi = null;

            // Copies the installed culture's number format with '.' as the decimal separator.
            // Strings parsed below have ',' replaced by '.', so they parse the same under any
            // culture.
            nfi = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();


            nfi.NumberDecimalSeparator = ".";
            int filia_id_ret = 0;
            SVArtykul jamArt = new SVArtykul();
            SVCeny jamCeny = new SVCeny();
            SVInne jamInne = new SVInne();
            SVKontrahent jamKontr = new SVKontrahent();
            SVSprzedaz jamSprzedaz = new SVSprzedaz();
            SVHistoria jamHistoria = new SVHistoria();

            Dictionary<int, List<string>> histDict = new Dictionary<int, List<string>>();

            int nrStawkiKraj = 0;
            decimal kursExport = 1;
            // For a contractor, its currency replaces the nr_waluty argument. A country type other
            // than 'K' makes every item use the 0% rate and sets the export exchange rate;
            // otherwise kursExport stays 1.
            if (kontr_id > 0)
            {
                System.Data.DataRow kp = jamKontr.ZwrocKontrahenta("", "", kontr_id, conn);
                nr_waluty = int.Parse(kp["nr_waluty"].ToString());
                if (kp["rodzaj_kraj"].ToString() != "K")
                {
                    nrStawkiKraj = int.Parse(new PgSqlCommand(@"select nr_stawki_vat from s_stawka_vat where procent_vat=0 and oznaczenie='0%'", conn)
                        .ExecuteScalar().ToString());
                    kursExport = jamCeny.ZwrocKursEksportowyDlaWaluty(nr_waluty, conn);
                }
            }
            // The header gets the currency and rate only for a real document and a known currency.
            // The ',' to '.' swap keeps the rate valid in the SQL text.
            if (dok_id > 0 && nr_waluty > 0)
            {
                String sql = "update dokument_sp set nr_waluty=" + nr_waluty.ToString() + ", kurs=" + kursExport.ToString().Replace(",", ".") + " where doksp_id=" + dok_id.ToString();
                sql = SkorygujZapytanie(rodzaj, sql);
                new PgSqlCommand(sql, conn).ExecuteNonQuery();
            }

            // Export rates are keyed by currency number. The int nr_waluty converts to decimal for
            // the lookup, and a currency missing from the dictionary throws KeyNotFoundException
            // below.
            Dictionary<decimal, decimal> kursy = jamCeny.ZwrocKursyExportoweDlaWalutySl(conn);
            // The minimal margin setting is a percentage used in the price floor below.
            decimal marzaMin = decimal.Parse(jamInne.OdczytajWartoscUstawienia("marza_minimalna", conn).Replace(',', '.'), nfi);
            Dictionary<int, int> stawki_vat = jamCeny.ZwrocStawkiVATSl();
            string znacznik = "";
            // znacznik appends "doksp_id is null" to both the update and the item select. With
            // tylko_nieprzypisane, items already on a sales document are therefore neither read
            // nor changed.
            if (tylko_nieprzypisane) { znacznik = " and doksp_id is null "; }
            string sql1 = @"update pozycja set cena=:cena, wartosc_vat=:vat, rabat_procentowy=:rab, wartosc_brutto=:wb, nr_stawki_vat=:nrvat, wyprzedaz_poz=:wyppoz, cena_bez_wyp=:cenbezwyp
									 where poz_id=:pid" + znacznik;


            // One command is reused for every item, with only the parameter values changed on each
            // pass.
            PgSqlCommand cmdUp = new PgSqlCommand(sql1, conn);
            cmdUp.Parameters.Add("cena", Devart.Data.PostgreSql.PgSqlType.Float);
            cmdUp.Parameters.Add("vat", Devart.Data.PostgreSql.PgSqlType.Float);
            cmdUp.Parameters.Add("rab", Devart.Data.PostgreSql.PgSqlType.Float);
            cmdUp.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);
            cmdUp.Parameters.Add("wb", Devart.Data.PostgreSql.PgSqlType.Float);
            cmdUp.Parameters.Add("nrvat", Devart.Data.PostgreSql.PgSqlType.Int);
            cmdUp.Parameters.Add("wyppoz", Devart.Data.PostgreSql.PgSqlType.VarChar);
            cmdUp.Parameters.Add("cenbezwyp", Devart.Data.PostgreSql.PgSqlType.Float);
            if (dok_id > 0)
            {
                // Collects the ids of the document's items, corrected for the kind and filtered by
                // znacznik, and these replace the passed list.
                sql1 = "select * from pozycja where doksp_id=" + dok_id.ToString();
                sql1 = SkorygujZapytanie(rodzaj, sql1);
                sql1 += znacznik;
                PgSqlDataAdapter pozDA = new PgSqlDataAdapter(sql1,
                    conn);
                DataSet pozDS = new System.Data.DataSet();
                pozDA.Fill(pozDS);
                List<int> ldodl = new List<int>();
                foreach (DataRow dr in pozDS.Tables[0].Rows)
                {
                    int dodl_poz_id = int.Parse(dr["poz_id"].ToString());
                    ldodl.Add(dodl_poz_id);
                }
                listapozid = ldodl.ToArray();
            }

            sql1 = "select art_id, nr_magazynu_poz, ilosc, cena, rabat_procentowy, wartosc_vat from pozycja where poz_id=:pid";
            PgSqlCommand cmdP = new PgSqlCommand(sql1, conn);
            cmdP.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);
            // For each item, the current price, discount and VAT are read first so that changes
            // can be compared for history.
            foreach (int poz_id in listapozid)
            {
                cmdP.Parameters["pid"].Value = poz_id;
                var reader = cmdP.ExecuteReader();
                reader.Read();
                // Numeric columns come back as decimal and are cast to int for ids and warehouse
                // numbers.
                int art_id = (int)reader.GetDecimal(0);
                int nr_mag = (int)reader.GetDecimal(1);
                decimal ilosc = reader.GetDecimal(2);
                decimal cena_stara = reader.GetDecimal(3);
                decimal rab_stary = reader.GetDecimal(4);
                decimal vat_stary = reader.GetDecimal(5);
                reader.Close();
                // Overwritten on every pass, so the method returns the warehouse of the last item.
                filia_id_ret = nr_mag;
                // ZwrocArtykul returns records separated by '$', each made of fields separated by
                // '|'. Only the first record is used, and fields 39, 14, 27 and 68 are read from
                // it.
                String[] linia = jamArt.ZwrocArtykul(art_id, kontr_id, nr_waluty, true, nr_mag, false).Split(new char[1] { '$' })[0].Split(new char[1] { '|' });
                decimal cenaBrutto = decimal.Parse(linia[39].Replace(',', '.'), nfi); //cena
                decimal cenaBrutto0 = decimal.Parse(linia[14].Replace(',', '.'), nfi); //cena
                decimal cenabezWyp = SelroTro.Ogolne.PBExtensions.ToDecimal(linia[68]);
                // A zero in field 39 falls back to field 14. The discount is the percentage gap
                // between them, so 85 against 100 gives (1 - 0.85) * 100 = 15.00; it is 0 when
                // field 14 is not positive.
                if (cenaBrutto == 0) cenaBrutto = cenaBrutto0;
                decimal rabat = 0;
                if (cenaBrutto0 > 0)
                    rabat = Math.Round((1 - cenaBrutto / cenaBrutto0) * 100, 2, MidpointRounding.AwayFromZero);

                // Field 27 is the VAT-rate number, looked up for its percent; for a foreign
                // contractor the percent is forced to 0.
                decimal vat = stawki_vat[int.Parse(linia[27])];
                if (nrStawkiKraj > 0)
                {
                    vat = 0;
                }
                // Price floor: the FIFO cost is converted by the currency's export rate and
                // grossed up for the minimal margin. Cost 80, rate 1 and margin 20 give 80 / 0.8 =
                // 100.00, so a price of 85 is raised to 100. The discount was computed before this
                // step and is not recomputed.
                decimal fifa = Math.Round(jamCeny.ZwrocCeneFIFOArt((decimal)art_id, nr_mag, conn) / kursy[nr_waluty] / (1 - marzaMin / 100), 2, MidpointRounding.AwayFromZero);
                if (cenaBrutto < fifa) cenaBrutto = fifa;


                decimal vat_nowy = 0;
                decimal rabat_nowy = 0;
                // Kind 'G' rounds per unit and then multiplies by the quantity, while other kinds
                // round the total once. Price 0.33, VAT 23 and quantity 3 give 0.08 * 3 = 0.24 for
                // 'G' and round(0.2277) = 0.23 otherwise.
                if (rodzaj == "G")
                {
                    vat_nowy = Math.Round(Math.Round(cenaBrutto * vat / 100, 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero);
                    rabat_nowy = Math.Round(Math.Round(cenaBrutto * (1 - skonto / 100) * (1 + vat / 100), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero);

                }
                else
                {
                    vat_nowy = Math.Round(ilosc * cenaBrutto * vat / 100, 2, MidpointRounding.AwayFromZero);
                    // The gross value applies skonto and VAT to the price; 100 with skonto 5 and
                    // VAT 23 gives 100 * 0.95 * 1.23 = 116.85 per unit.
                    rabat_nowy = Math.Round(cenaBrutto * (1 - skonto / 100) * (1 + vat / 100) * ilosc, 2, MidpointRounding.AwayFromZero);
                }
                // The percent held in rabat goes to 'rab', and the gross value held in rabat_nowy
                // goes to 'wb' (wartosc_brutto).
                cmdUp.Parameters["cena"].Value = cenaBrutto;
                cmdUp.Parameters["vat"].Value = vat_nowy;
                cmdUp.Parameters["rab"].Value = rabat;
                cmdUp.Parameters["pid"].Value = poz_id;
                cmdUp.Parameters["wb"].Value = rabat_nowy;
                // Foreign contractors get the 0% rate id; otherwise the article's rate number from
                // field 27 is stored.
                if (nrStawkiKraj > 0)
                {
                    cmdUp.Parameters["nrvat"].Value = nrStawkiKraj;
                }
                else
                {
                    cmdUp.Parameters["nrvat"].Value = int.Parse(linia[27]);
                }
                // A positive field 68 marks the item as on sale with 'T' and stores that price;
                // otherwise 'N' and 0 are stored.
                if (cenabezWyp > 0)
                {
                    cmdUp.Parameters["wyppoz"].Value = "T";
                    cmdUp.Parameters["cenbezwyp"].Value = cenabezWyp;
                }
                else
                {
                    cmdUp.Parameters["wyppoz"].Value = "N";
                    cmdUp.Parameters["cenbezwyp"].Value = 0;
                }
                cmdUp.ExecuteNonQuery();
                List<string> zmiany;
                // Every processed item gets a history list, even when nothing differs. Each change
                // is written as "field=new|old", so a price of 85 replacing 80 gives "cena=85|80".
                if (!histDict.TryGetValue(poz_id, out zmiany))
                {
                    zmiany = new List<string>();
                    histDict[poz_id] = zmiany;
                }
                if (cenaBrutto != cena_stara)
                {
                    zmiany.Add("cena=" + cenaBrutto.ToString() + "|" + cena_stara.ToString());
                }
                if (vat_nowy != vat_stary)
                {
                    zmiany.Add("wartosc_vat=" + vat_nowy.ToString() + "|" + vat_stary.ToString());
                }
                if (rabat != rab_stary)
                {
                    zmiany.Add("rabat_procentowy=" + rabat.ToString() + "|" + rab_stary.ToString());
                }

            }
            // History for all items is written in one call after the loop.
            jamHistoria.ZapiszWHistoriiGrupe(uzyt_id, "POZYCJA", histDict);

            return filia_id_ret;
        }

        /// <summary>
        /// Tworzy dokument oczekujący i ustawia kontrahenta na pozycjach
        /// </summary>
        /// <param name="lista"></param>
        /// <param name="kontr_id_new"></param>
        /// <param name="nr_waluty"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_mag"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="przelicz_ceny"></param>
        /// <returns></returns>
        public bool ZmienKontrahentaNaRZOczek(int[] lista, int kontr_id_new, int nr_waluty, int filia_id, int nr_mag, int uzyt_id, bool przelicz_ceny)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                SVSprzedaz jamSprzedaz = new SVSprzedaz();
                SVArtykul jamArt = new SVArtykul();
                SVKursyWalut jamKursy = new SVKursyWalut();
                SVCeny jamCeny = new SVCeny();
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {

                    if (przelicz_ceny)
                    {
                        // Recalculating with dok_id 0 makes the explicit list the item set. The
                        // returned warehouse of the last item replaces nr_mag, so the pending
                        // document is looked up for that warehouse, and an empty list makes it 0.
                        nr_mag = PrzeliczCenyNaPozycjach(0, lista, "X", kontr_id_new, uzyt_id, conn, nr_waluty, 0, false);
                    }



                    // Finds or creates the pending document for this user, contractor, currency,
                    // warehouse and branch, then moves each listed item onto it by setting
                    // dokmag_id.
                    int dok_id = jamSprzedaz.JezeliNieIstniejeDokumentOczekujacyToStworzGo(uzyt_id, kontr_id_new, nr_waluty, nr_mag, filia_id, conn);
                    string sql = "update pozycja set dokmag_id=:dmid where poz_id=:pid";
                    PgSqlCommand cmd = new PgSqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("dmid", dok_id);
                    cmd.Parameters.Add("pid", Devart.Data.PostgreSql.PgSqlType.Int);
                    foreach (int i in lista)
                    {
                        cmd.Parameters["pid"].Value = i;
                        cmd.ExecuteNonQuery();
                    }
                    // The price changes and the item moves are committed together, and any failure
                    // rolls both back.
                    trans.Commit();
                    return true;
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    SVLog jamLog = new SVLog();
                    jamLog.ZapiszBlad("ZmienKontrahentaNaRZOczek", "", err);
                    return false;
                }
            }
        }



        /// <summary>
        /// Zmiana kontrahent na dokumencie PZ
        /// </summary>
        /// <param name="dok_id"></param>
        /// <param name="kontr_id"></param>
        /// <param name="kontr_skrot"></param>
        /// <param name="fiks"></param>
        /// <param name="uzyt_id"></param>
        /// <returns></returns>
        public bool ZmienKontrahentaDokumentuPZ(int dok_id, int kontr_id, String kontr_skrot, String fiks, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // The previous contractor, or 0 when there is none, is kept for the history
                    // entry.
                    int kontr_id_aktualny = int.Parse(new PgSqlCommand(@"select coalesce(kontr_id,0) as kontr_id from dokument_mag where dokmag_id=" + dok_id.ToString(), conn).
                        ExecuteScalar().ToString());
                    // The id goes into the SQL text and the short name into a parameter, and a
                    // null kontr_skrot is stored as an empty string.
                    string sql = "update dokument_mag set kontr_id=" + kontr_id.ToString() + ", kontr_skrot=:skrot where dokmag_id=" + dok_id.ToString();
                    PgSqlCommand cmdMag = new PgSqlCommand(sql, conn);
                    cmdMag.Parameters.AddWithValue("skrot", kontr_skrot ?? "");
                    cmdMag.ExecuteNonQuery();
                    int dok_sp_id = 0;

                    // Looks for a sales document that holds items from this PZ. ExecuteScalar
                    // gives the first row's id, and when no row exists dok_sp_id stays 0.
                    sql = "select d.doksp_id from dokument_sp d, pozycja p where d.doksp_id=p.doksp_id and p.dokmag_id = " + dok_id.ToString(); ;

                    object o = new PgSqlCommand(sql, conn).ExecuteScalar();
                    if (o != null)
                        int.TryParse(o.ToString(), out dok_sp_id);

                    // The sales document gets the same contractor and short name, and its
                    // settlement data is then updated with that contractor.
                    sql = "update  dokument_sp set kontr_id=" + kontr_id.ToString() + ", kontr_skrot=:skrot where doksp_id=" + dok_sp_id.ToString();
                    PgSqlCommand cmdSp = new PgSqlCommand(sql, conn);
                    cmdSp.Parameters.AddWithValue("skrot", kontr_skrot ?? "");
                    cmdSp.ExecuteNonQuery();
                    SVWierzytelnosc wierz = new SVWierzytelnosc();
                    wierz.EdytujDaneRozliczenia(kontr_id, dok_sp_id, 0, conn);


                    List<String> listaZmian = new List<String>();
                    listaZmian.Add("kontr_id=" + kontr_id.ToString() + "|" + kontr_id_aktualny.ToString());
                    SVHistoria jamHistoria = new SVHistoria();
                    // History is recorded against the warehouse document with the
                    // "kontr_id=new|old" entry before the commit.
                    jamHistoria.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dok_id, listaZmian, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception err)
                {
                    trans.Rollback();
                    SVLog jamLog = new SVLog();
                    String txt = "dokmag=" + dok_id.ToString() + " kontr_id=" + kontr_id.ToString();
                    jamLog.ZapiszBlad("ZmienKontrahentaDokumentuPZ", txt, err);
                    return false;
                }
            }
        }

    }
}
