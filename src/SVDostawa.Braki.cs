/*
 * Books prepared returns as new sales documents and maintains shortage ("braki") positions.
 * Shortage positions sit on warehouse documents of rodzaj 'C' and are linked through
 * pozycja_zrodlo rows to source positions. Each public method opens its own connection with
 * GetConnectionPostG and starts a transaction. It passes that connection to helper classes
 * (SVDokument, SVPozycje, SVSprzedaz and others) and its own internal methods, then commits at the
 * end or rolls back in its catch, returning a status value instead of throwing. Quantity changes
 * follow one pattern. The old pozycja_zrodlo link and its magazyn.stan_wz amount are removed, the
 * new ones are written, and then the warehouse document and, when present, the sales document are
 * summarised again. SprawdzPrzypisanieDokumentuBrakow clears the shortage flag on a sales document
 * once no 'C' document links to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;


namespace SelroTro.MotoDB
{
  /// <summary>
  /// Obsługa pozycji na dokumencie dostawy
  /// </summary>
  public partial class SVDostawa: SVDBManager
  {   
    /// <summary>
    /// Zaksięgowanie zwrotu jako wz
    /// </summary>
    /// <returns>id dokumentu - wszystko OK; 0 - błąd</returns>
    public int ZapiszDokumentZwrotu(int doksp_id_przyg, int uzyt_id, string stacja, int sposob_pods , bool wydruk_fiz)
    {
      // The connection lives only for this call. Every step below runs on it, so each one falls
      // under the single transaction started next.
      using (PgSqlConnection conn = GetConnectionPostG())
      {
        // The transaction is started before the first read. Numbering, creating the new header,
        // moving positions and deleting the prepared header then commit or roll back together.
        PgSqlTransaction tr = conn.BeginTransaction();

        try
        {
          // If no row has this id, Rows[0] on the next line throws. The catch then rolls back and
          // returns 0.
          PgSqlDataAdapter da = new PgSqlDataAdapter("select * from dokument_sp where doksp_id=" + doksp_id_przyg.ToString(), conn);
          DataSet dsDok = new DataSet();
          da.Fill(dsDok);

          DataRow dokPrzyg = dsDok.Tables[0].Rows[0];
          // The branch id from the prepared row is reused for numbering, for the new header and
          // for the print-state update.
          int filia_id = int.Parse(dokPrzyg["filia_id"].ToString());

          SVDokument svd = new SVDokument();
          SVSprzedaz svsp = new SVSprzedaz();
          //data zakupu

          DateTime dt = DateTime.Now;
          // When data_transakcji is null, the new document keeps the current time taken just
          // above.
          if (!dokPrzyg.IsNull("data_transakcji"))
          {
            dt = (DateTime)dokPrzyg["data_transakcji"];
          }

          // Only the first character of rodzaj is used. An empty value throws and ends in the
          // catch. PobierzNumer then draws a new number for that rodzaj and branch on the same
          // connection.
          char rodzaj = dokPrzyg["rodzaj"].ToString()[0];
          string nr_ksef = dokPrzyg["numerksef"].ToString();
          string numer = PobierzNumer(rodzaj, filia_id, conn);

          // -1 is passed on when the prepared row has no payment method.
          int nr_sp = -1;
          if (!dokPrzyg.IsNull("nr_sposobu_platnosci"))
          {
            nr_sp = int.Parse(dokPrzyg["nr_sposobu_platnosci"].ToString());
          }

          // When termin_platnosci is null, DateTime.MinValue is passed as the due date.
          DateTime termin_atu = DateTime.MinValue;
          if (!dokPrzyg.IsNull("termin_platnosci"))
          {
            termin_atu = (DateTime)dokPrzyg["termin_platnosci"];
          }

          // Creates the new dokument_sp header. It copies contractor, currency, rate, discount,
          // payment data, remarks, invoice value and supplier invoice number from the prepared
          // row, and adds the fixed arguments written inline. The id returned here is the method's
          // result on success.
          int doksp_id = svd.UtworzNowyDokumentSp(
                              int.Parse(dokPrzyg["kontr_id"].ToString()),
                              numer,
                              rodzaj,
                              -1,
                              dt,
                              int.Parse(dokPrzyg["nr_waluty"].ToString()),
                              decimal.Parse(dokPrzyg["kurs"].ToString()),
                              decimal.Parse(dokPrzyg["skonto"].ToString()),
                              0,
                              0,
                              nr_sp,
                              termin_atu,
                              dokPrzyg["elektroniczny"].ToString()[0],
                              dokPrzyg["uwagi"].ToString(),
                              dokPrzyg["drukowanie_uwag"].ToString()[0],
                              uzyt_id,
                              ZwrocNrFaktora(dokPrzyg),
                              'W',
                              "",
                              0,
                              -1,
                              decimal.Parse(dokPrzyg["wartosc_faktury"].ToString()),
                              dokPrzyg["nr_fakt_dostawcy"].ToString(),
                              filia_id,
                              conn);

          //przepiecie pozycji na nowy doksp
          PgSqlCommand cmd = new PgSqlCommand("update pozycja set doksp_id=:dspnew, zrodlo='F' where doksp_id=:dspold", conn);
          // Every position of the prepared document is moved onto the new header and marked zrodlo
          // 'F'. This must happen before the delete below, or the positions would point at a
          // removed header.
          cmd.Parameters.AddWithValue("dspnew", doksp_id);
          cmd.Parameters.AddWithValue("dspold", doksp_id_przyg);
          cmd.ExecuteNonQuery();

          // The prepared header is deleted only after it has no positions left.
          cmd = new PgSqlCommand("delete from dokument_sp where doksp_id=" + doksp_id_przyg.ToString(), conn);
          cmd.ExecuteNonQuery();

          //zdjęcie pozycji ze stanu magazynowego i zapis dostawy
          svsp.ZdejmijPozycjeZeStanuIZapiszDostawe(doksp_id, false, uzyt_id, conn);


          // Collects each distinct warehouse document reached by the moved positions, so that each
          // is analysed and summarised once.
          cmd = new PgSqlCommand("select distinct dokmag_id from pozycja where doksp_id=" + doksp_id.ToString(), conn);
          dsDok = new DataSet();
          new PgSqlDataAdapter(cmd).Fill(dsDok);
          SVPozycje svpoz = new SVPozycje();

          // Each warehouse document is re-linked and summarised as a warehouse document (flag
          // true). The sales document is summarised after the loop, once every warehouse document
          // has been recomputed.
          foreach (DataRow dr in dsDok.Tables[0].Rows)
          {
            int dmag_id = int.Parse(dr["dokmag_id"].ToString());

            svpoz.AnalizujPodpieciePozycji(dmag_id, 0, conn);
            svsp.PodsumujDokument(dmag_id, true, sposob_pods, uzyt_id, conn);
          }
          svsp.PodsumujDokument(doksp_id, false, sposob_pods, uzyt_id, conn);

          // Copies the supplier invoice number onto every 'C' warehouse document that holds a
          // position of the new sales document. The number is bound as a parameter.
          cmd = new PgSqlCommand(@"update dokument_mag set nr_fakt_dostawcy = :nrfakt
								where dokmag_id in (select dm.dokmag_id from dokument_mag dm , pozycja poz 
								where poz.dokmag_id = dm.dokmag_id and dm.rodzaj = 'C' and poz.doksp_id = " + doksp_id.ToString() + ")", conn);
          cmd.Parameters.AddWithValue("nrfakt", dokPrzyg["nr_fakt_dostawcy"].ToString());
          cmd.ExecuteNonQuery();

          // The physical-print marker is "Z" when wydruk_fiz is set and an empty string otherwise.
          string wyd_fiz = "";
          if (wydruk_fiz)
          {
            wyd_fiz = "Z";
          }
          svd.ZmienStanWydrukuDok(doksp_id, false, true, uzyt_id, stacja, wyd_fiz, "", filia_id, conn);

          //uwaga: brak obsługi definicji rozliczeń dla dokumentów korygujących(jeszcze nie ma takich dokumentów)
          SVWierzytelnosc svz = new SVWierzytelnosc();
          // Creates the settlement document for the new sales document with kind "Z" inside the
          // same transaction.
          svz.StworzDokumentRozliczenia(doksp_id, "Z", uzyt_id, conn);

          //Zapis numeru ksef na doksp
          if (!string.IsNullOrEmpty(nr_ksef))
            svd.ZapiszNumerKsefNaDoksp(doksp_id, nr_ksef, conn);

          // Committed only after the settlement document and the KSeF number are written, so a
          // failure in either of those undoes the whole booking.
          tr.Commit();

          return doksp_id;

        }
        catch (Exception ex)
        {
          // Any exception undoes every step above. It is logged with the prepared id, and 0 is
          // returned as the failure value.
          tr.Rollback();

          SVLog log = new SVLog();
          log.ZapiszBlad("ZapiszDokumentZwrotu", "doksp_id_przyg=" + doksp_id_przyg.ToString(), ex);
          return 0;
        }
      }
    }

    /// <summary>
    /// Zwrócenie brakow w dostawie po dacie
    /// </summary>
    /// <param name="dok_id"></param>
    /// <returns></returns>
    public DataTable ZaladujBrakiWDostwaie(int dok_id)
    {
      // Read-only lookup with no transaction. The connection closes when the table is returned.
      using (PgSqlConnection conn = GetConnectionPostG())
      {
        // Follows sales-document positions (poz.doksp_id) to pozycja_zrodlo rows whose pz_id is
        // that position, then to the linked position pzm and its warehouse document, keeping
        // rodzaj 'C' only. There is no DISTINCT, so one document row repeats for each linking
        // position. An empty table means the sales document has no shortage documents.
        PgSqlDataAdapter da = new PgSqlDataAdapter(@"select dm.* from pozycja poz ,POZYCJA_ZRODLO pz,pozycja pzm, DOKUMENT_MAG dm 
							where PZ.POZ_ID = pzm.poz_id 
							and PZM.DOKMAG_ID = dm.dokmag_id 
							and POZ.POZ_ID = PZ.PZ_ID 
							and dm.rodzaj = 'C'
							and  poz.doksp_id=" + dok_id.ToString(), conn);

        DataSet ds = new DataSet();
        da.Fill(ds);

        return ds.Tables[0];
      }
    }

    /// <summary>
    /// usuniecie dokumentu braki
    /// </summary>
    /// <param name="dokmag_id">id dokumentu z pozycjami ze stanu</param>
    /// <param name="uzyt_id"></param>
    /// <param name="sposob_podsumowania"></param>
    /// <param name="lokalizacjaZwroty"></param>
    /// <returns>status: 0 - blad, 1 - usuunięto cały dokument, 2 - usunięto pozycje z braków</returns>
    public int SkasujDokumentBraki_WZD(int dokmag_id, int uzyt_id, int sposob_podsumowania, int filia_id, bool braki, string uwagi, out MotoCls.LokalizacjaZwroty[] lokalizacjaZwroty)
    {
      // Set to null first so callers see null on the failure path. It is assigned only after the
      // commit.
      lokalizacjaZwroty = null;

      List<MotoCls.LokalizacjaZwroty> lokalizacje = new List<MotoCls.LokalizacjaZwroty>();

      using (PgSqlConnection conn = GetConnectionPostG())
      {
        PgSqlTransaction tr = conn.BeginTransaction();

        try
        {

          SVDokument svdok = new SVDokument();
          SVPozycje svpoz = new SVPozycje();
          SVSprzedaz svsp = new SVSprzedaz();

          // By default the whole shortage document is deleted at the end.
          bool usunac_dok = true;

          // sprawdzenie czy na dokumencie są jakieś pozycje, które poszły na WZ-tkę, wtedy nie kasujemy całego dokumentu, tylko usuwamy pozycje
          object ob = new PgSqlCommand("select 1 from pozycja where doksp_id is not null and dokmag_id=" + dokmag_id.ToString(), conn).ExecuteScalar();
          // ExecuteScalar yields null when no position of this document already carries a
          // doksp_id. If one does, the document is kept and only its positions without doksp_id
          // are removed.
          if (ob.IsNotEmpty() && ob.ToString() == "1")
          {
            usunac_dok = false;
          }

          // Maps each warehouse number to "art_id|ilosc" entries for the removed amounts.
          // AnalizujDokumentyOczekujace gets one call per key after the loop.
          Dictionary<int, List<string>> artykuly_na_mag = new Dictionary<int, List<string>>();

          // Inner joins return one row per pozycja_zrodlo link of each position without doksp_id.
          // Each row carries the link quantity, the source position's sales id, the contractor of
          // the source warehouse document and the article rodzaj. Positions with no link row are
          // not returned. Rows come in reg_id order.
          PgSqlCommand cmdPoz = new PgSqlCommand(@"select poz.art_id,poz.poz_id,PZ.PZ_ID ,pz.ilosc,poz.nr_magazynu_poz ,pozzr.doksp_id, dpz.kontr_id, a.rodzaj
								from pozycja poz,pozycja_zrodlo pz,pozycja pozzr, dokument_mag dpz, mbiz.artykul a
								where poz.poz_id = pz.poz_id
								and pozzr.dokmag_id=dpz.dokmag_id
								and pz.pz_id = pozzr.poz_id
								and a.art_id = poz.art_id
								and poz.doksp_id is null
								and poz.dokmag_id = " + dokmag_id.ToString()+" order by poz.reg_id", conn);

          //zdjecie materiału ze stanu
          PgSqlCommand cmdupdateStan = new PgSqlCommand(@"update magazyn set stan_wz=stan_wz-:ilosc 
															where art_id=:aid and nr_magazynu=:nrm", conn);
          // The stock command is built once, and its three parameters are refilled for every row.
          cmdupdateStan.Parameters.Add("ilosc", PgSqlType.Double);
          cmdupdateStan.Parameters.Add("aid", PgSqlType.Int);
          cmdupdateStan.Parameters.Add("nrm", PgSqlType.Int);


          DataSet ds = new DataSet();
          new PgSqlDataAdapter(cmdPoz).Fill(ds);

          // For each link: reduce stock, record removed shortages, update return locations,
          // annotate, unlink, delete the position, and re-check the sales document's shortage
          // flag.
          foreach (DataRow dr in ds.Tables[0].Rows)
          {
            int poz_id = dr["poz_id"].ToInt();
            int pzposzrodla_id = dr["pz_id"].ToInt();
            int art_id = dr["art_id"].ToInt();
            decimal ilosc = dr["ilosc"].ToDecimal();
            int nr_magazynu = dr["nr_magazynu_poz"].ToInt();
            int doksp_id = dr["doksp_id"].ToInt();
            int kontr_id = dr["kontr_id"].ToInt();
            string rodzaj = dr["rodzaj"].ToString();

            // Subtracts the link quantity from stan_wz for this article and warehouse. For
            // example, stan_wz 10 and ilosc 3 leave 7.
            cmdupdateStan.Parameters["ilosc"].Value = ilosc;
            cmdupdateStan.Parameters["aid"].Value = art_id;
            cmdupdateStan.Parameters["nrm"].Value = nr_magazynu;

            cmdupdateStan.ExecuteNonQuery();

            // Only a non-empty uwagi makes the removed quantity get recorded through
            // ZapiszSkasowanieBrakow.
            if (uwagi != "")
            {
              //PU240213 - Przepisanie brakowanej ilości na nowe zlecenie rozpoznawania
              ZapiszSkasowanieBrakow(art_id, pzposzrodla_id, ilosc, kontr_id, uzyt_id, filia_id, uwagi, conn);
            }

            // Aktualizacja informacji o lokalizacjach zwrotów
            var lokalizacja = new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaDostawaZrodlo, pzposzrodla_id, poz_id);
            // The localisation object is built with the inverse of braki. Its result is collected
            // for the out array.
            var returnLocation = new Lokalizacje.WarehouseReturnsLocalization(!braki)
              .UpdateWarehouseReturnsLocalization(lokalizacja, ilosc, conn, uzyt_id);
            lokalizacje.Add(returnLocation);

            // Marks the position as deleted in its annotation before the source link and the row
            // itself are removed.
            svsp.ZapiszAdnotacjePozycjiWzdJakoSkasowana(conn, poz_id.ToString(), uzyt_id);

            //skasowanie materiału z komboPoz - sprzedaży
            svpoz.UsunZrodloSprzedazy(poz_id, pzposzrodla_id, ilosc, conn);

            // Writes a trace entry through the error log, with a fresh Exception, holding the
            // identifiers before the position is deleted.
            new SVLog().ZapiszBlad("Uzs - SkasujDokumentBraki_WZD", string.Format("poz_id = {0}, pozzr_id = {1}, art_id = {2}, ilosc = {3}, nr_mag = {4}, data = {5}",
                poz_id, pzposzrodla_id, art_id, ilosc, nr_magazynu, DateTime.Now), new Exception()); 

            //skasowanie pozycji
            svpoz.UsunPozycje(poz_id, conn);

            // A second trace entry, written after the position is deleted, adding the warehouse
            // document id.
            new SVLog().ZapiszBlad("Upz - SkasujDokumentBraki_WZD", string.Format("poz_id = {0}, art_id = {1}, pozzr_id = {2}, ilosc = {3}, nr_mag = {4}, dokmag_id = {5}, data = {6}",
              poz_id,
              art_id,
              pzposzrodla_id,
              ilosc,
              nr_magazynu,
              dokmag_id,
              DateTime.Now), new Exception());

            //zwolnienie znacznika braki na dostawie
            SprawdzPrzypisanieDokumentuBrakow(doksp_id, conn);

            //podlinkowanie pozycji ze zwrotu
            if (braki)
            {
              // For a shortage case, the source position's ilosc_w_dostawie is set back to its
              // full ilosc, because none of this link is short any more. The shortage flag is then
              // checked again.
              var cmd = new PgSqlCommand("update pozycja set ilosc_w_dostawie = ilosc where poz_id = :pzrid", conn);
              cmd.Parameters.AddWithValue("pzrid", pzposzrodla_id);
              cmd.ExecuteNonQuery();

              //sprawdzenie czy jest jeszcze jakaś pozycja podlonkowana do dostawy
              SprawdzPrzypisanieDokumentuBrakow(doksp_id, conn);
            }

            //dodanie informacji o magazynie
            List<string> magerp;
            // Creates the list for a warehouse number the first time it is seen. Later links for
            // the same warehouse append to it.
            if (!artykuly_na_mag.TryGetValue(nr_magazynu, out magerp))
            {
              magerp = new List<string>();
              artykuly_na_mag[nr_magazynu] = magerp;
            }
            // The quantity is formatted with ToString(), so the decimal separator follows the
            // current culture.
            magerp.Add(art_id.ToString() + "|" + ilosc.ToString());

          }

          //usunięcie dokumentu pozostalego po br
          if (usunac_dok == true)
          {
            //usuniecie całego dokumentu
            svdok.SkasujDokument(dokmag_id, true, true, true, uzyt_id, conn);
          }
          else 
          {
            //podsumowanie bez usuwania całego dokumentu
            svpoz.AnalizujPodpieciePozycji(dokmag_id, 0, conn);
          }


          //uaktualnienie czasowych dokumentów
          foreach (int ml in artykuly_na_mag.Keys)
          {
            // Re-analyses waiting documents per warehouse, with the article amounts just taken off
            // stock.
            AnalizujDokumentyOczekujace(artykuly_na_mag[ml], uzyt_id, ml, sposob_podsumowania, filia_id, conn);
          }

          // Commits the stock changes, deletions and document summary together.
          tr.Commit();

          // The out array holds one location result per processed link.
          lokalizacjaZwroty = lokalizacje.ToArray();

          //usunięto cały dokument
          if (usunac_dok == true)
          {
            // Returns 1 when the whole document was deleted and 2 when only positions without
            // doksp_id were removed.
            return 1;
          }
          else //usunieto tylko pozycje
            return 2;
        }
        catch (Exception ex)
        {
          // Rolls back every row's changes. It logs with the document id and returns 0, leaving
          // the out array null.
          tr.Rollback();
          SVLog log = new SVLog();
          log.ZapiszBlad("SkasujDokuemntBraki_WZD", "dokmag_id=" + dokmag_id.ToString(), ex);
          return 0;
        }
      }
    }

    /// <summary>
    /// Runs the connection-taking overload inside its own transaction. That overload catches its
    /// own exceptions and reports failure as false, so here false leads to a rollback and true to a
    /// commit.
    /// </summary>
    public bool AktualizujPozycjeBraki_WZD(int dokmag_id, int doksp_id, int poz_id, decimal ilosc, int uzyt_id, int sposob_podsum, int filia_id, bool braki, string uwagi, out MotoCls.LokalizacjaZwroty[] lokalizacjaZwroty)
    {
      lokalizacjaZwroty = null;
      using (PgSqlConnection conn = GetConnectionPostG())
      {
        PgSqlTransaction tr = conn.BeginTransaction();
        // The out array is filled by the overload. After a rollback it may still hold results from
        // work that was undone.
        if (AktualizujPozycjeBraki_WZD(dokmag_id, doksp_id, poz_id, ilosc, uzyt_id, sposob_podsum, filia_id, braki, uwagi, conn, out lokalizacjaZwroty))
        {
          tr.Commit();
          return true;
        }
        tr.Rollback();
        return false;
      }
    }



    /// <summary>
    /// Sets shortage position poz_id to the new quantity ilosc. The old link quantity comes off
    /// stock, the position is rewritten, and the new amount is linked and put on stock again, or
    /// the position is deleted when ilosc is 0 or less. A paired position (reg_id) gets the same
    /// change. It works on the caller's connection and does not commit. On any exception it logs
    /// and returns false, leaving the rollback to the caller.
    /// </summary>
    internal bool AktualizujPozycjeBraki_WZD(int dokmag_id, int doksp_id, int poz_id, decimal ilosc, int uzyt_id, int sposob_podsum, int filia_id, bool braki, string uwagi, PgSqlConnection conn, out MotoCls.LokalizacjaZwroty[] lokalizacjaZwroty)
    {
      lokalizacjaZwroty = null;

      List<MotoCls.LokalizacjaZwroty> lokalizacje = new List<MotoCls.LokalizacjaZwroty>();

      SVPozycje svpoz = new SVPozycje();
      SVArtykul svart = new SVArtykul();
      SVSprzedaz svsp = new SVSprzedaz();

      try
      {
        // Reads the link of poz_id. It takes the article, source position id, data_pz, link
        // quantity, the source position's VAT value and warehouse, and the contractor of the
        // source warehouse document.
        PgSqlCommand cmd = new PgSqlCommand(@"select art_id,pz.poz_id,pzr.data_pz,pzr.ilosc,pz.cena,pz.wartosc_vat,pz.nr_magazynu_poz, dm.kontr_id 
								from pozycja_zrodlo pzr ,dokument_mag dm ,pozycja pz where 
										pz.dokmag_id = dm.dokmag_id
										and pz.poz_id = pzr.pz_id
										and pzr.poz_id =	:pid", conn);



        cmd.Parameters.AddWithValue("pid", poz_id);

        PgSqlDataReader dr = cmd.ExecuteReader();
        // The Read result is not checked. With no link row, GetValue throws and the catch returns
        // false.
        dr.Read();

        int art_id = int.Parse(dr.GetValue(dr.GetOrdinal("art_id")).ToString());
        int pz_id = int.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
        decimal ilosczrodla = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
        DateTime data_pz = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_pz")).ToString());
        int nr_mag = int.Parse(dr.GetValue(dr.GetOrdinal("nr_magazynu_poz")).ToString());
        int kontr_id = int.Parse(dr.GetValue(dr.GetOrdinal("kontr_id")).ToString());
        decimal wart_vat = decimal.Parse(dr.GetValue(dr.GetOrdinal("wartosc_vat")).ToString());

        // The reader is closed here, before the next command uses the same connection.
        dr.Close();

        int reg_id = 0;
        // reg_id names a paired position. A null value leaves 0, which skips the pairing step
        // further down.
        object ob_reg_id = new PgSqlCommand("select reg_id from pozycja where poz_id = " + poz_id.ToString(), conn).ExecuteScalar();
          if (ob_reg_id.IsNotEmpty())
          {
            reg_id = int.Parse(ob_reg_id.ToString());
          }


        //skasowanie materialu z pozzrod
        svpoz.UsunZrodloSprzedazy(poz_id, pz_id, ilosczrodla, conn);
        SVLog log = new SVLog();
        log.ZapiszBlad("Uzs - AktualizujPozycjeBraki_WZD", string.Format("poz_id = {0}, pozzr_id = {1}, art_id = {2}, ilosc = {3}, nr_mag = {4}, data = {5}",
              poz_id,
              pz_id,
              art_id,
              ilosc,
              nr_mag,
              DateTime.Now), new Exception());

        //skasowanie starego stanu
        AktualizujStanMagWZ_Braki(art_id, nr_mag, -ilosczrodla, conn);

        // Writes the new quantity. The wartosc_vat written is the one read from the source
        // position above.
        cmd = new PgSqlCommand("update pozycja set\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tilosc = :ilosc,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\twartosc_vat = :wartvat\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere poz_id = :pid", conn);

        cmd.Parameters.AddWithValue("pid", poz_id);
        cmd.Parameters.AddWithValue("ilosc", ilosc);
        cmd.Parameters.AddWithValue("wartvat", wart_vat);

        cmd.ExecuteNonQuery();

        if (braki)
        {
          // Sets the source position's ilosc_w_dostawie to its own ilosc minus the new shortage
          // quantity. For example, source ilosc 10 and a shortage of 3 give 7.
          cmd = new PgSqlCommand("update pozycja set ilosc_w_dostawie = ilosc  - :ilbr where poz_id = :pzrid", conn);
          cmd.Parameters.AddWithValue("ilbr", ilosc);
          cmd.Parameters.AddWithValue("pzrid", pz_id);
          cmd.ExecuteNonQuery();

          //sprawdzenie czy jest jeszcze jakaś pozycja podlonkowana do dostawy
          SprawdzPrzypisanieDokumentuBrakow(doksp_id, conn);
        }
        // With remarks given, records the removed amount (old link quantity minus new quantity) as
        // deleted shortages.
        if (uwagi != "")
        {
          //PU240213 - Przepisanie brakowanej ilości na nowe zlecenie rozpoznawania
          ZapiszSkasowanieBrakow(art_id, pz_id, ilosczrodla - ilosc, kontr_id, uzyt_id, filia_id, uwagi, conn);
        }

        // Stock changes by the old quantity out and the new quantity in. For example, old 5 and
        // new 3 lower stan_wz by 2. FIFO and average prices are then recomputed.
        if (ilosc > 0)
        {
          //dodanie przepisanego materialu
          svpoz.ZapiszZrodloSprzedazy(poz_id, pz_id, data_pz, ilosc, conn);

          AktualizujStanMagWZ_Braki(art_id, nr_mag, ilosc, conn);
          svart.AktualizujCenyFifo_Sr(art_id, nr_mag, conn);
        }
        else
        {
          //skasowanie przepisanej pozycji
          svpoz.UsunPozycje(poz_id, conn);
          log.ZapiszBlad("Upz - AktualizujPozycjeBraki_WZD", string.Format("poz_id = {0}, art_id = {1}, pozzr_id = {2}, ilosc = {3}, nr_mag = {4}, dokmag_id = {5}, data = {6}",
                poz_id,
                art_id,
                pz_id,
                ilosc,
                nr_mag,
                dokmag_id,
                DateTime.Now), new Exception());
        }

        SVSprzedaz svs = new SVSprzedaz();
        // The warehouse document is summarised first. A doksp_id of 0 means no sales document
        // needs summarising.
        svs.PodsumujDokument(dokmag_id, true, sposob_podsum, uzyt_id, conn);
        if (doksp_id != 0)
        {
          svs.PodsumujDokument(doksp_id, false, sposob_podsum, uzyt_id, conn);
        }

        //uaktualnie dokumentow oczekujacych
        List<string> magerp = new List<string>();
        // Waiting documents get the removed difference. For example, old 5 and new 3 give
        // "art_id|2".
        magerp.Add(art_id.ToString() + "|" + (ilosczrodla - ilosc).ToString());

        AnalizujDokumentyOczekujace(magerp, uzyt_id, nr_mag, sposob_podsum, filia_id, conn);

        //zapisanie historii
        List<string> history = new List<string>();
        // History is written only when the quantity changed, as "ilosc=new|old". Otherwise an
        // empty list is passed.
        if (ilosczrodla != ilosc)
        {
          history.Add("ilosc=" + ilosc.ToString() + "|" + ilosczrodla.ToString());
        }

        SVHistoria svh = new SVHistoria();
        svh.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, history, conn);

        //sparowanie
        if (reg_id != 0)
        {
          MotoCls.LokalizacjaZwroty[] lok;
          // Applies the same new quantity to the paired position on the same connection. Its
          // location results are dropped, and its failure makes the whole call return false.
          if (!AktualizujPozycjeBraki_WZD(dokmag_id, doksp_id, reg_id, ilosc, uzyt_id, sposob_podsum, filia_id, braki, uwagi, conn, out lok))
          {
            return false;
          }
        }

        var returnLocationReturnPosition = new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaDostawaZrodlo, pz_id, poz_id);
        // Return locations are updated for the removed amount, ilosczrodla - ilosc, after the
        // paired position has been handled.
        var returnLocation = new Lokalizacje.WarehouseReturnsLocalization(!braki)
          .UpdateWarehouseReturnsLocalization(returnLocationReturnPosition, ilosczrodla - ilosc, conn, uzyt_id);
        lokalizacje.Add(returnLocation);

        lokalizacjaZwroty = lokalizacje.ToArray();
        return true;

      }
      catch (Exception ex)
      {
        SVLog log = new SVLog();
        log.ZapiszBlad("EdytujPozycjeZwrotu", "", ex);
        return false;
      }

    }


    /// <summary>
    /// Clears the shortage flag on sales document doksp_id once no 'C' warehouse document links to
    /// any of its positions. It never sets the flag.
    /// </summary>
    private void SprawdzPrzypisanieDokumentuBrakow(int doksp_id, PgSqlConnection conn)
    {

      // The same join as ZaladujBrakiWDostwaie, run only to see whether any row exists.
      PgSqlCommand cmd = new PgSqlCommand(@"select pzm.*,dm.* from pozycja poz ,POZYCJA_ZRODLO pz,pozycja pzm, DOKUMENT_MAG dm 
							where PZ.POZ_ID = pzm.poz_id 
							and PZM.DOKMAG_ID = dm.dokmag_id 
							and POZ.POZ_ID = PZ.PZ_ID 
							and dm.rodzaj = 'C'
							and  poz.doksp_id = :did", conn);

      cmd.Parameters.AddWithValue("did", doksp_id);

      var ob = cmd.ExecuteScalar();
      // ExecuteScalar returns null only when the query has no rows, so the flag stays unchanged
      // while at least one link remains.
      if (ob == null)
      {
        UstawZnacznikBrakiNaDostawie(doksp_id, false, conn);
      }
    }




    /// <summary>
    /// Splits shortage position poz_id. It keeps ilosc_nowa and adds a new shortage position for
    /// ilosc_stara - ilosc_nowa, with both linked to the same source position. With old 10 and new
    /// 4, stock changes by -10 + 4 + 6, which is 0 when the link held 10. The new position gets 6.
    /// </summary>
    public bool RozdzielPozycjeBraki(int dokmag_id, int doksp_id, int poz_id, decimal ilosc_stara, decimal ilosc_nowa, int uzyt_id, int sposob_podsum, int filia_id)
    {
      using (PgSqlConnection conn = GetConnectionPostG())
      {
        SVPozycje svpoz = new SVPozycje();
        SVArtykul svart = new SVArtykul();
        SVSprzedaz svsp = new SVSprzedaz();
        // Reads, updates, the new position and the summaries all sit in one transaction, committed
        // at the end.
        PgSqlTransaction tr = conn.BeginTransaction();
        try
        {
          //pobranie informacji o pozycji
          PgSqlCommand cmd = new PgSqlCommand(@"select art_id,poz.poz_id,pz.data_pz,pz.ilosc,poz.cena,poz.wartosc_vat,poz.nr_magazynu_poz, nr_stawki_vat from pozycja_zrodlo pz ,dokument_mag dm ,pozycja poz where 
										poz.dokmag_id = dm.dokmag_id
										and poz.poz_id = pz.pz_id
										and pz.poz_id =	:pid", conn);
          cmd.Parameters.AddWithValue("pid", poz_id);

          PgSqlDataReader dr = cmd.ExecuteReader();
          // The Read result is not checked. A missing link row throws in GetValue and ends in the
          // catch.
          dr.Read();

          int art_id = int.Parse(dr.GetValue(dr.GetOrdinal("art_id")).ToString());
          int pz_id = int.Parse(dr.GetValue(dr.GetOrdinal("poz_id")).ToString());
          decimal ilosczrodla = decimal.Parse(dr.GetValue(dr.GetOrdinal("ilosc")).ToString());
          DateTime data_pz = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_pz")).ToString());
          int nr_mag = int.Parse(dr.GetValue(dr.GetOrdinal("nr_magazynu_poz")).ToString());
          decimal cena = decimal.Parse(dr.GetValue(dr.GetOrdinal("cena")).ToString());
          int nr_stawka = int.Parse(dr.GetValue(dr.GetOrdinal("nr_stawki_vat")).ToString());

          // Closed before the next command runs on the connection.
          dr.Close();

          //usuniecie pozycji ze zrodla
          svpoz.UsunZrodloSprzedazy(poz_id, pz_id, ilosczrodla, conn);
          SVLog log = new SVLog();
          log.ZapiszBlad("Uzs - RozdzielPozycjeBraki", string.Format("poz_id = {0}, pozzr_id = {1}, art_id = {2}, ilosc_nowa = {3}, nr_mag = {4}, data = {5}",
                poz_id,
                pz_id,
                art_id,
                ilosc_nowa,
                nr_mag,
                DateTime.Now), new Exception());

          //zdjecie starego stanu
          AktualizujStanMagWZ_Braki(art_id, nr_mag, -ilosczrodla, conn);

          //pobranie stawki vat
          PgSqlDataReader dr2 = new PgSqlCommand("select * from s_stawka_vat where nr_stawki_vat=" + nr_stawka.ToString(), conn).ExecuteReader();

          // proc_vat stays 0 when the rate number is not found in s_stawka_vat, which gives a VAT
          // value of 0.
          decimal proc_vat = 0;
          string opis_vat;
          if (dr2.HasRows)
          {
            dr2.Read();
            proc_vat = decimal.Parse(dr2.GetValue(dr2.GetOrdinal("procent_vat")).ToString());
            opis_vat = dr2.GetValue(dr2.GetOrdinal("oznaczenie")).ToString();
          }
          dr2.Close();

          cmd = new PgSqlCommand(@"update pozycja set
											ilosc = :ilosc,
											wartosc_vat = :wartvat
										where poz_id = :pid", conn);

          cmd.Parameters.AddWithValue("pid", poz_id);
          cmd.Parameters.AddWithValue("ilosc", ilosc_nowa);
          // VAT is recomputed for the kept quantity and rounded to 2 places, away from zero. For
          // example, cena 0.50, ilosc 1 and 23% give 0.115, stored as 0.12.
          cmd.Parameters.AddWithValue("wartvat", Math.Round(cena * ilosc_nowa * proc_vat / 100, 2, MidpointRounding.AwayFromZero));


          cmd.ExecuteNonQuery();

          //dodanie przepisanego materialu
          svpoz.ZapiszZrodloSprzedazy(poz_id, pz_id, data_pz, ilosc_nowa, conn);

          // Puts the kept quantity back on stock after the whole old link quantity came off.
          AktualizujStanMagWZ_Braki(art_id, nr_mag, ilosc_nowa, conn);

          //dodanie pozostalych pozycji na dokument braki:
          int poz_id_nowe = DodajPozcyjeBraki(dokmag_id,
                        doksp_id,
                        art_id,
                        ilosc_stara - ilosc_nowa,
                        cena,
                        nr_stawka,
                        uzyt_id,
                        nr_mag, conn);

          //zapisanie zrodla dla nowej pozycji
          svpoz.ZapiszZrodloSprzedazy(poz_id_nowe, pz_id, data_pz, ilosc_stara - ilosc_nowa, conn);

          // Adds the split-off quantity to stock and then recomputes FIFO and average prices for
          // the article and warehouse.
          AktualizujStanMagWZ_Braki(art_id, nr_mag, ilosc_stara - ilosc_nowa, conn);
          svart.AktualizujCenyFifo_Sr(art_id, nr_mag, conn);


          // Summarises the warehouse document and, when doksp_id is not 0, the sales document, so
          // their totals include the new position.
          svsp.PodsumujDokument(dokmag_id, true, sposob_podsum, uzyt_id, conn);
          if (doksp_id != 0)
          {
            svsp.PodsumujDokument(doksp_id, false, sposob_podsum, uzyt_id, conn);
          }

          tr.Commit();

          return true;

        }
        catch (Exception ex)
        {
          // Rolls back the split, the new position and the stock changes, logs, and returns false.
          tr.Rollback();
          SVLog log = new SVLog();
          log.ZapiszBlad("RozdzielPozycjeBraki", "", ex);
          return false;
        }
      }
    }



    /// <summary>
    /// Adds a signed quantity to magazyn.stan_wz. Callers pass a negative value to take stock off.
    /// If no row matches the article and warehouse, nothing changes and no error is raised.
    /// </summary>
    internal void AktualizujStanMagWZ_Braki(int art_id, int nr_mag, decimal ilosc, PgSqlConnection conn)
    {
      try
      {
        PgSqlCommand cmd = new PgSqlCommand(@"update magazyn set stan_wz = stan_wz + :ilosc where art_id = :aid and nr_magazynu = :nrm", conn);
        cmd.Parameters.AddWithValue("aid", art_id);
        cmd.Parameters.AddWithValue("nrm", nr_mag);
        cmd.Parameters.AddWithValue("ilosc", ilosc);
        cmd.ExecuteNonQuery();

      }
      catch (Exception ex)
      {
        SVLog log = new SVLog();
        log.ZapiszBlad("AktualizujStanMagWZ_Braki", "", ex);
        // Logs and rethrows, so the calling method's catch rolls back or returns its failure
        // value.
        throw;
      }
    }

    /// <summary>
    /// Skasowanie pozycji braki
    /// </summary>
    /// <param name="dokmag_id"></param>
    /// <param name="doksp_id"></param>
    /// <param name="poz_id"></param>
    /// <param name="uzyt_id"></param>
    /// <param name="sposob_podsum"></param>
    /// <returns></returns>
    public bool SkasujPozycjeBraki_WZD(int dokmag_id, int doksp_id, int poz_id, int sposob_podsum, int uzyt_id, int filia_id, bool braki, string uwagi,
      out MotoCls.LokalizacjaZwroty[] lokalizacjaZwroty)
    {
      // The out array is set to null before the transaction, so on failure the caller gets null.
      lokalizacjaZwroty = null;
      using (PgSqlConnection conn = GetConnectionPostG())
      {
        PgSqlTransaction tr = conn.BeginTransaction();
        try
        {
          // Calls the connection-taking overload with an extra true flag. The transaction commits
          // whenever that call returns without throwing.
          SkasujPozycjeBraki_WZD(dokmag_id, doksp_id, poz_id, sposob_podsum, uzyt_id, filia_id, braki, uwagi, true, conn, out lokalizacjaZwroty);

          tr.Commit();
          return true;
        }
        catch (Exception ex)
        {
          // Any exception rolls back the deletion, is logged with the position id, and makes the
          // method return false.
          tr.Rollback();
          SVLog log = new SVLog();
          log.ZapiszBlad("SkasujPozycjeBraki_WZD", "poz_id = " + poz_id.ToString(), ex);
          return false;
        }
      }
    }
    
  }
}
