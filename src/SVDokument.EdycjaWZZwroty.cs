/*
 * Edits warehouse documents and collective corrections, and lists stock positions that can be
 * returned. The two document edit methods read the stored row first, build an UPDATE whose SET
 * clause depends on sentinel arguments, and collect "column=new|old" entries for history. They
 * then update positions, adjust personal pickup or delivery through DokumentMagazynowyService,
 * re-run position attachment for kinds other than 'C', and write history last. The return queries
 * pick positions whose stock minus blocked stock is positive, add supplier invoice data, and drop
 * rows by supplier or by regenerated stock. Most methods use a connection from the caller, so the
 * caller decides the transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SelroTro.Ogolne;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;

namespace SelroTro.MotoDB
{
public partial class SVDokument : SVDBManager
{
	/// <summary>
	/// Updates remarks, printing flag, collective issue, priority and position target of one
	/// dokument_mag row. It then syncs personal pickup and assigns the nearest delivery. If the
	/// document id matches no row, nothing is changed or logged.
	/// </summary>
	public void EdytujDokumentWZ_Polaczenie(int dokmag_id, string uwagi, char drukowanie_uwag,
		int uzyt_id, string docelowo, char zbiorcze_wydanie, string autoFA, bool czyOdbiorOsobisty,
		string czy_wz_komisowa,	int priorytetId, PgSqlConnection conn )
	{
		// The current values are read only to decide which columns to set and which differences to
		// log.
		PgSqlDataAdapter da = new PgSqlDataAdapter("select rodzaj, uwagi, drukowanie_uwag, docelowo, znacznik_mag, zbiorcze_wydanie, priorytet_id, kontr_id from dokument_mag where dokmag_id=" +
			dokmag_id.ToString(),conn);
		DataSet ds_Dokument = new DataSet();
		da.Fill(ds_Dokument);
		if(ds_Dokument.Tables[0].Rows.Count>0)
		{
			DataRow dr_Dokument = ds_Dokument.Tables[0].Rows[0];
			// int.Parse needs a numeric znacznik_mag; an empty or NULL value would throw before
			// any update runs.
			int znacznik = int.Parse(dr_Dokument["znacznik_mag"].ToString());
			List<string> l_zmiany = new List<string>();
            string zbiorczeWz = "";
            // 'B' means "leave unchanged": the column and its parameter are added only for other
            // values.
            if (zbiorcze_wydanie != 'B')
            {
                zbiorczeWz = ", zbiorcze_wydanie=:zbwyd ";
            }

            string prio = "";
            // -1 keeps the priority as it is. The column is also skipped when the stored text
            // already equals the id, so priority 3 against stored 3 changes nothing. Stored NULL
            // reads as "", so 0 against NULL still emits "priorytet_id = null" and logs
            // "priorytet_id=0|".
            if (priorytetId != -1 && dr_Dokument["priorytet_id"].ToString() != priorytetId.ToString())
            {
                if (priorytetId != 0)
                {
                    prio = ", priorytet_id = :priorytetId ";
                }
                else
                {
                    // Zero clears the priority, so no parameter is needed for this branch.
                    prio = ", priorytet_id = null ";
                }
				
                l_zmiany.Add("priorytet_id=" + priorytetId.ToString() + "|" + dr_Dokument["priorytet_id"]);
            }
            // With 'B' and -1 the statement reduces to updating only uwagi and drukowanie_uwag.
            string sql = "update dokument_mag set uwagi=:uwagi, drukowanie_uwag=:dru " + zbiorczeWz + prio  + " where dokmag_id=:dmid";
			PgSqlCommand cmd = new PgSqlCommand(sql, conn);
			cmd.Parameters.AddWithValue("dmid", dokmag_id);
			cmd.Parameters.AddWithValue("uwagi", uwagi);
            // The :priorytetId parameter is bound only for a positive id, which is the case where
            // that placeholder was put into the SQL.
            if (priorytetId > 0 && !string.IsNullOrWhiteSpace(prio))
            {
                cmd.Parameters.AddWithValue("priorytetId", priorytetId);
            }
            if (zbiorcze_wydanie != 'B')
            {
                cmd.Parameters.AddWithValue("zbwyd", zbiorcze_wydanie);
                if (dr_Dokument["zbiorcze_wydanie"].ToString() != zbiorcze_wydanie.ToString())
                {
                    l_zmiany.Add("zbiorcze_wydanie=" + zbiorcze_wydanie.ToString() + "|" + dr_Dokument["zbiorcze_wydanie"].ToString());
                }
            }
            if (dr_Dokument["uwagi"].ToString() != uwagi.ToString())
            {
                l_zmiany.Add("uwagi=" + uwagi.ToString() + "|" + dr_Dokument["uwagi"].ToString());
            }
			cmd.Parameters.AddWithValue("dru", drukowanie_uwag );
			if( dr_Dokument["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString() )
			{
				l_zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + dr_Dokument["drukowanie_uwag"].ToString());
			}

			// The header update runs before the position update, because the next step reuses the
			// same command object.
			cmd.ExecuteNonQuery();

			if( docelowo!="B" )
			{
				// "F" sets the target on every open position, meaning no doksp_id and status other
				// than 'S'. Any other value except "B" touches only positions whose article has
				// tylko_faktura='N'.
				if( docelowo=="F" )
				{
					sql = "update pozycja set docelowo=:doc where dokmag_id=:dmid and doksp_id is null and status <> 'S'";
				}
				else
				{
					sql = @"update pozycja p set docelowo=:doc where dokmag_id=:dmid and doksp_id is null and status<>'S' and exists
								(select * from artykul where art_id=p.art_id and tylko_faktura='N')";

				}
				cmd.CommandText = sql;
				// Clearing drops the header parameters (uwagi, dru, zbwyd, priorytetId) that the
				// position statement does not use.
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("dmid", dokmag_id);
				cmd.Parameters.AddWithValue("doc", docelowo);
				cmd.ExecuteNonQuery();

				// The change is logged by comparing against the header column, whatever number of
				// positions the update matched.
				if (docelowo != dr_Dokument["docelowo"].ToString())
				{
					l_zmiany.Add("docelowo=" + docelowo + "|" + dr_Dokument["docelowo"].ToString());
				}
			}

            bool wz_kom = false;

            // Bit 512 of znacznik_mag decides wz_kom.
            if ((znacznik & 512) == 512)
            {
                wz_kom = true;
            }


			// This is an exclusive or: the service is called only when the requested pickup flag
			// differs from bit 512. For example, true with the bit clear calls it, and true with
			// the bit set does not.
			if((czyOdbiorOsobisty && !wz_kom)||(wz_kom && !czyOdbiorOsobisty))
			{
                var x = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
                x.ZaktualizujInformacjeDotyczaceOdbioruOsobistego(dokmag_id, czyOdbiorOsobisty);
			}
            int kontrahentId;
            // A NULL or empty kontr_id leaves kontrahentId at 0, which skips delivery assignment
            // below.
            int.TryParse(dr_Dokument["kontr_id"].ToString(), out kontrahentId);
            if (!czyOdbiorOsobisty && kontrahentId != 0)
            {
                var x = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
                x.PrzypiszNajblizszaDostawe(kontrahentId, dokmag_id);
            }
			// Position attachment is re-analysed for every document kind except 'C'.
			if(dr_Dokument["rodzaj"].ToString()!="C" )
			{
				SVPozycje svPozycje = new SVPozycje();
				svPozycje.AnalizujPodpieciePozycji(dokmag_id, 0, true, uzyt_id, conn);
			}

			// History is written even when l_zmiany is empty.
			SVHistoria svHistoria = new SVHistoria();
			svHistoria.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dokmag_id, l_zmiany, conn );

		}
	}
    /// <summary>
    /// Does the same edit as EdytujDokumentWZ_Polaczenie, but changes the delivery route instead of
    /// assigning the nearest delivery.
    /// </summary>
    public void EdytujDokumentMagazynowyWKoszyku(int dokmag_id, string uwagi, char drukowanie_uwag,
            int uzyt_id, string docelowo, bool specjalna, char zbiorcze_wydanie, string autoFA, bool czyOdbiorOsobisty,
            string czy_wz_komisowa, int priorytetId, string trasaOdbior, int dostawaId, int trasaId, PgSqlConnection conn)
    {
        PgSqlDataAdapter da = new PgSqlDataAdapter("select rodzaj, uwagi, drukowanie_uwag, docelowo, znacznik_mag, zbiorcze_wydanie, priorytet_id, trasa_odbior, kontr_id from dokument_mag where dokmag_id=" +
            dokmag_id.ToString(), conn);
        DataSet ds_Dokument = new DataSet();
        da.Fill(ds_Dokument);
        if (ds_Dokument.Tables[0].Rows.Count > 0)
        {
            DataRow dr_Dokument = ds_Dokument.Tables[0].Rows[0];
            int znacznik = int.Parse(dr_Dokument["znacznik_mag"].ToString());
            // The stored route is kept so that an unchanged route does not trigger a delivery
            // edit.
            string trasaOdbiorInDb = dr_Dokument["trasa_odbior"].ToString();
            List<string> l_zmiany = new List<string>();
            int kontrahentId;
            int.TryParse(dr_Dokument["kontr_id"].ToString(), out kontrahentId);
            string zbiorczeWz = "";
            if (zbiorcze_wydanie != 'B')
            {
                zbiorczeWz = ", zbiorcze_wydanie=:zbwyd ";
            }

            string prio = "";
            if (priorytetId != -1 && dr_Dokument["priorytet_id"].ToString() != priorytetId.ToString())
            {
                if (priorytetId != 0)
                {
                    prio = ", priorytet_id = :priorytetId ";
                }
                else
                {
                    prio = ", priorytet_id = null ";
                }

                l_zmiany.Add("priorytet_id=" + priorytetId.ToString() + "|" + dr_Dokument["priorytet_id"]);
            }
            string sql = "update dokument_mag set uwagi=:uwagi, drukowanie_uwag=:dru " + zbiorczeWz + prio + " where dokmag_id=:dmid";
            PgSqlCommand cmd = new PgSqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("dmid", dokmag_id);
            cmd.Parameters.AddWithValue("uwagi", uwagi);
            if (priorytetId > 0 && !string.IsNullOrWhiteSpace(prio))
            {
                cmd.Parameters.AddWithValue("priorytetId", priorytetId);
            }
            if (zbiorcze_wydanie != 'B')
            {
                cmd.Parameters.AddWithValue("zbwyd", zbiorcze_wydanie);
                if (dr_Dokument["zbiorcze_wydanie"].ToString() != zbiorcze_wydanie.ToString())
                {
                    l_zmiany.Add("zbiorcze_wydanie=" + zbiorcze_wydanie.ToString() + "|" + dr_Dokument["zbiorcze_wydanie"].ToString());
                }
            }
            if (dr_Dokument["uwagi"].ToString() != uwagi.ToString())
            {
                l_zmiany.Add("uwagi=" + uwagi.ToString() + "|" + dr_Dokument["uwagi"].ToString());
            }
            cmd.Parameters.AddWithValue("dru", drukowanie_uwag);
            if (dr_Dokument["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString())
            {
                l_zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + dr_Dokument["drukowanie_uwag"].ToString());
            }

            cmd.ExecuteNonQuery();

            if (docelowo != "B")
            {
                if (docelowo == "F")
                {
                    sql = "update pozycja set docelowo=:doc where dokmag_id=:dmid and doksp_id is null and status <> 'S'";
                }
                else
                {
                    sql = @"update pozycja p set docelowo=:doc where dokmag_id=:dmid and doksp_id is null and status<>'S' and exists
								(select * from artykul where art_id=p.art_id and tylko_faktura='N')";

                }
                cmd.CommandText = sql;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("dmid", dokmag_id);
                cmd.Parameters.AddWithValue("doc", docelowo);
                cmd.ExecuteNonQuery();

                if (docelowo != dr_Dokument["docelowo"].ToString())
                {
                    l_zmiany.Add("docelowo=" + docelowo + "|" + dr_Dokument["docelowo"].ToString());
                }
            }

            bool wz_kom = false;

            if ((znacznik & 512) == 512)
            {
                wz_kom = true;
            }


            if ((czyOdbiorOsobisty && !wz_kom) || (wz_kom && !czyOdbiorOsobisty))
            {
                var x = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
                x.ZaktualizujInformacjeDotyczaceOdbioruOsobistego(dokmag_id, czyOdbiorOsobisty);
            }

            // The delivery is edited only when the route text differs from the stored one, is not
            // the literal personal-pickup label, and both dostawaId and trasaId are non-zero.
            if (trasaOdbior != trasaOdbiorInDb && trasaOdbior != "Odbiór osobisty" && (dostawaId !=0 && trasaId  != 0))
            {
                var x = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
                x.EdytujDostawe(dokmag_id, trasaOdbior, dostawaId, trasaId);
            }
            if (dr_Dokument["rodzaj"].ToString() != "C")
            {
                SVPozycje svPozycje = new SVPozycje();
                svPozycje.AnalizujPodpieciePozycji(dokmag_id, 0, true, uzyt_id, conn);
            }

            SVHistoria svHistoria = new SVHistoria();
            svHistoria.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dokmag_id, l_zmiany, conn);

        }
    }
    /// <summary>
    /// Returns true only when a kontrahent row exists and its odbior_osobisty is "T". A negative id
    /// returns false without a query.
    /// </summary>
    internal bool CzyKontrahentMaOdbiorOsobisty(PgSqlConnection polaczenie, int kontrId)
    {
        if (kontrId < 0)
        {
            return false;
        }
        using (var polecenie = new PgSqlCommand("SELECT odbior_osobisty from kontrahent where kontr_id = :kontrId", polaczenie))
        {
            polecenie.Parameters.AddWithValue("kontrId", kontrId);
            using (var rezultat = polecenie.ExecuteReader())
            {
                // An unknown kontr_id gives false rather than an exception.
                if (!rezultat.Read())
                {
                    return false;
                }
                return rezultat.GetString(0) == "T";
            }
        }
    }
	/// <summary>
	/// Opens its own connection through GetConnectionPostG and disposes it after the overload runs.
	/// </summary>
	public void UstawRezerwacjaReklamowa(int rez_id, bool rek)
	{
		using (PgSqlConnection conn = GetConnectionPostG())
		{
			UstawRezerwacjaReklamowa(rez_id, rek, conn);
		}
	}

	/// <summary>
	/// Sets or clears bit 1024 of znacznik_mag for one document, leaving the other bits in place.
	/// </summary>
	internal void UstawRezerwacjaReklamowa(int rez_id, bool rek, PgSqlConnection conn)
	{
		// Adding 1024 and then subtracting the bit's current value sets the bit whether or not it
		// was set. For z=5 this gives 1029-0=1029; for z=1029 it gives 2053-1024=1029.
		string set_zn = @" ((znacznik_mag + " + 1024.ToString() +
			") - (znacznik_mag & " + 1024.ToString() + " )) ";
		if(!rek)
		{
			// 64511 is 65535 minus 1024, so ANDing clears bit 1024. For example, 1029 & 64511 = 5.
			set_zn = " (znacznik_mag & 64511) ";
		}

		string sql = "update dokument_mag set znacznik_mag=" + set_zn +
			" where dokmag_id=" + rez_id.ToString();
		new PgSqlCommand(sql, conn).ExecuteNonQuery();
	}

    /// <summary>
    /// Edits remarks and printing flag of a collective correction, then refreshes settlement data
    /// and history in one transaction. Returns false after rollback and logging on any exception.
    /// </summary>
    public bool EdytujDokumentKorektaZbiorcza(int zbiorcza_id, string uwagi, char drukowanie_uwag, 
        int uzyt_id)
    {
        using (PgSqlConnection conn = GetConnectionPostG())
        {
            PgSqlTransaction trans = conn.BeginTransaction();
            try
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter(
                    "select uwagi, drukowanie_uwag from korekta_zbiorcza where zbiorcza_id="
                    + zbiorcza_id.ToString(), conn);
                DataSet ds_korZbior = new DataSet();
                da.Fill(ds_korZbior);

                // A missing row still commits and returns true, with nothing changed.
                if (ds_korZbior.Tables[0].Rows.Count > 0)
                {
                    DataRow dr_Dokument = ds_korZbior.Tables[0].Rows[0];

                    PgSqlCommand cmd =
                        new PgSqlCommand(@"update korekta_zbiorcza set uwagi=:uwagi, drukowanie_uwag=:dru
												 where zbiorcza_id=:zbid", conn);
                    List<string> l_zmiany = new List<string>();
                    cmd.Parameters.AddWithValue("zbid", zbiorcza_id);
                    cmd.Parameters.AddWithValue("UWAGI", uwagi);
                    if (dr_Dokument["uwagi"].ToString() != uwagi.ToString())
                    {
                        l_zmiany.Add("uwagi=" + uwagi.ToString() + "|" + dr_Dokument["uwagi"].ToString());
                    }
                    cmd.Parameters.AddWithValue("DRU", drukowanie_uwag);
                    if (dr_Dokument["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString())
                    {
                        l_zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + dr_Dokument["drukowanie_uwag"].ToString());
                    }
                    cmd.ExecuteNonQuery();

                    SVWierzytelnosc svWeirzw = new SVWierzytelnosc();

                    // The settlement refresh runs on the same connection, so it is undone together
                    // with the update if a later step throws.
                    svWeirzw.EdytujDaneRozliczenia(0, 0, zbiorcza_id, conn);

                    SVHistoria svHistoria = new SVHistoria();
                    svHistoria.ZapiszWHistorii(uzyt_id, "KOREKTA_ZBIORCZA", zbiorcza_id, l_zmiany, conn);
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                SVLog log = new SVLog();
                log.ZapiszBlad("EdytujDokumentKorektaZbiorcza", "zbiorcza_id=" + zbiorcza_id.ToString(), ex);
                return false;

            }
        }
    }

	/// <summary>
	/// Lists positions of article art_id in warehouse nr_mag that still have free stock and can be
	/// returned. With zwrotMM only kind 'A' documents are read, filtered by supplier. Otherwise
	/// kinds P/4, B and A are merged and rows are dropped by supplier and by regenerated stock.
	/// </summary>
	public DataTable ZwrocDokumentyPZDoZwrotu(int art_id, int kontr_id,
		int nr_mag, bool regeneracja, bool zwrotMM )
	{
		using (PgSqlConnection conn = GetConnectionPostG())
		{
			DataSet ds = new DataSet();
			// skan is a constant 0 column added to every query.
			var skanSql = ", 0 skan";
			string  sqlDokPZ = @"select dm.dokmag_id,numer, data_wprowadzenia,poz_id,
										poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada as ilosc_na_stanie,
										cena,kurs,uwagi,dm.rodzaj,dm.nr_fakt_dostawcy, dm.kontr_id, poz.reg_id , dm.id_tabeli_kursu " + skanSql + @" from dokument_mag dm, pozycja poz 						 
									  where poz.dokmag_id = dm.dokmag_id 
										and dm.rodzaj in ('P','4' ) 
										and dm.status = 'W' 
										and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0 
										and art_id = :aid
										and nr_magazynu = :nrm";
			// The supplier condition is applied in SQL only to the P/4 query; B and A rows are
			// checked row by row below.
			if (kontr_id != -1)
			{
				sqlDokPZ += " and dm.kontr_id = :kid";
			}

			string sqlDokB = @"select dm.dokmag_id,numer, data_wprowadzenia,poz_id,ilosc_na_stanie-poz.ilosc_na_stanie_blokada as ilosc_na_stanie,
												cena,kurs,uwagi,dm.rodzaj,dm.nr_fakt_dostawcy, poz.kontr_id, poz.reg_id, dm.znacznik_mag " + skanSql + @" from dokument_mag dm, pozycja poz 
									  where poz.dokmag_id = dm.dokmag_id 
										and dm.rodzaj in ('B') 
										and dm.status = 'W' 
										and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0 
										and art_id = :aid
										and nr_magazynu = :nrm";
				
			string sqlDokA = @"select dm.dokmag_id,numer, data_wprowadzenia,poz_id,ilosc_na_stanie-poz.ilosc_na_stanie_blokada as ilosc_na_stanie,
												cena,kurs,uwagi,dm.rodzaj,dm.nr_fakt_dostawcy, dm.kontr_id, poz.reg_id, 0 as id_tabeli_kursu " + skanSql + @" from dokument_mag dm, pozycja poz 
									  where poz.dokmag_id = dm.dokmag_id 
										and dm.rodzaj in ('A') 
										and dm.status = 'W' 
										and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0 
										and art_id = :aid
										and nr_magazynu = :nrm ";
			PgSqlCommand cmd = new PgSqlCommand();
			DataTable dt = null;

			if (zwrotMM)
			{
				cmd = new PgSqlCommand(sqlDokA, conn);
				cmd.Parameters.AddWithValue("aid", art_id);
				cmd.Parameters.AddWithValue("nrm", nr_mag);
				new PgSqlDataAdapter(cmd).Fill(ds);
				// A Fill into a new DataSet with no table name lands in Tables[0].
				dt = ds.Tables[0];
				dt = FiltrujPozycjePoDostawcy(conn, dt, kontr_id, art_id);
			}
			else
			{
				cmd = new PgSqlCommand(sqlDokPZ, conn);
				cmd.Parameters.AddWithValue("aid", art_id);
				cmd.Parameters.AddWithValue("nrm", nr_mag);
				if (kontr_id != -1)
				{
					cmd.Parameters.AddWithValue("kid", kontr_id);
				}
				// All three Fill calls use the default table name, so their rows are appended to
				// the same Tables[0]. Columns present in only one query, such as znacznik_mag from
				// the B query, are added and stay DBNull for the other rows.
				new PgSqlDataAdapter(cmd).Fill(ds);

				cmd = new PgSqlCommand(sqlDokB, conn);
				cmd.Parameters.AddWithValue("aid", art_id);
				cmd.Parameters.AddWithValue("nrm", nr_mag);
				new PgSqlDataAdapter(cmd).Fill(ds);

				cmd = new PgSqlCommand(sqlDokA, conn);
				cmd.Parameters.AddWithValue("aid", art_id);
				cmd.Parameters.AddWithValue("nrm", nr_mag);
				new PgSqlDataAdapter(cmd).Fill(ds);

				dt = ds.Tables[0];
				List<DataRow> l_toRemove = new List<DataRow>();

				dt = ds.Tables[0];
				SVSprzedaz sv = new SVSprzedaz();
				// wynik wszystkich kontroli przekazywany
				// do wewnêtrznej metody, aby zapytanie nie by³o wykonywane ka¿dorazowo
				bool czyRegen = sv.SprawdzKontroleReg(conn);
				foreach (DataRow dr in dt.Rows)
				{
					// Kind '4' and 'A' rows have no znacznik_mag, which reads as "", so they also
					// go through this lookup.
					if (dr["rodzaj"].ToString() != "P" && dr["znacznik_mag"].ToString() != "16") //pomija dostaw plac nie regener
					{
						string[] infoDostawca = ZwrocNumerFakturyDostawcy(
							int.Parse(dr["poz_id"].ToString()),
							kontr_id,
							art_id,
							decimal.Parse(dr["cena"].ToString()),
							dr["rodzaj"].ToString(),
							conn);
						dr["nr_fakt_dostawcy"] = infoDostawca[0];
						dr["id_tabeli_kursu"] = infoDostawca[1];

						// A row is dropped when a supplier filter is set, the looked-up supplier
						// differs, and an invoice number was found. A "brak" result keeps the row.
						if (kontr_id != -1
						    && kontr_id != int.Parse(infoDostawca[2])
						    && infoDostawca[0] != "brak")
						{
							l_toRemove.Add (dr);
							continue;
						}
					}
					// The stock is reduced by the free quantity of the position whose reg_id
					// equals this row's poz_id. For example, 5 - 2 keeps the row with 3, while 5 -
					// 5 = 0 drops it.
					if (regeneracja && czyRegen)
					{
						decimal stan = decimal.Parse(dr["ilosc_na_stanie"].ToString()) - ZwrocDostepnaIloscArtykuluRegenerowanego(int.Parse(dr["poz_id"].ToString()), conn);
						if (stan <= 0)
						{
							l_toRemove.Add(dr);
						}
						else
						{
							dr["ilosc_na_stanie"] = stan;
						}
					}
				}
				// Rows are removed after the loop, because removing rows while enumerating dt.Rows
				// would throw.
				foreach (DataRow dr in l_toRemove)
				{
					dt.Rows.Remove (dr);
				}
				// AcceptChanges makes the edited invoice and stock values the table's current
				// state, without Modified or Deleted row states.
				dt.AcceptChanges ();
			}
			return dt;
		}
	}

	/// <summary>
	/// Keeps only rows whose position was delivered by kontrId, and fills their supplier invoice
	/// and exchange-rate table id.
	/// </summary>
	internal DataTable FiltrujPozycjePoDostawcy(PgSqlConnection polaczenie, DataTable zrodlo, int kontrId, int artId)
	{
		// Filtrowanie niepoprawne dla dokumentów PZ bez dostawcy.
		if (kontrId == 0 || kontrId == -1)
		{
			// The same table instance is returned, not a copy.
			return zrodlo;
		}
		// Clone copies only the schema; matching rows are added with ImportRow.
		var wynik = zrodlo.Clone();
		for (int i = 0; i < zrodlo.Rows.Count; i++)
		{
			DataRow wiersz = zrodlo.Rows[i];
			int pozId = wiersz["poz_id"].ToInt();
			var kontrIdDostawcy = SVDostawa.ZwrocIKontrIdDostawcy(artId, pozId, polaczenie);
			if (kontrId == kontrIdDostawcy)
			{
				string[] infoDostawca = ZwrocNumerFakturyDostawcy(
					int.Parse(wiersz["poz_id"].ToString()),
					kontrId,
					artId,
					decimal.Parse(wiersz["cena"].ToString()),
					wiersz["rodzaj"].ToString(),
					polaczenie);
				// These values are written into the source row before it is imported, so the
				// caller's table is changed too.
				wiersz["nr_fakt_dostawcy"] = infoDostawca[0];
				wiersz["id_tabeli_kursu"] = infoDostawca[1];
				wynik.ImportRow(wiersz);
			}
		}

		return wynik;
	}

	/// <summary>
	/// Returns one position with free stock, its price times rate rounded to 2 places, and its
	/// document data. Returns null when the position has no free stock or does not exist.
	/// </summary>
	public DataTable ZwrocDanePozycjiRegenerowanejDoZwrotu(int pozreg_id)
	{
		using (PgSqlConnection conn = GetConnectionPostG())
		{
			string sql = @"select ilosc, ilosc_na_stanie-ilosc_na_stanie_blokada as ilosc_na_stanie , round(cena * kurs,2) as cena, poz.dokmag_id,  dm.dokmag_id, dm.numer,dm.data_wystawienia, dm.nr_fakt_dostawcy, dm.rodzaj , dm.znacznik_mag	, poz.art_id
									from pozycja poz , dokument_mag dm 
									where poz.dokmag_id = dm.dokmag_id 
									and ilosc_na_stanie-ilosc_na_stanie_blokada > 0
									and poz_id  = :pid";

			DataTable dt = new DataTable("ZwrtoReg");
			PgSqlCommand cmd = new PgSqlCommand(sql, conn);
			cmd.Parameters.AddWithValue("pid", pozreg_id);
			PgSqlDataAdapter adap =	new PgSqlDataAdapter(cmd);
			adap.Fill(dt);
			if (dt.Rows.Count == 0)
			{
               
				return null;
            }

			DataRow dr = dt.Rows[0];
			// The invoice lookup uses supplier 0, so no supplier is imposed for a single position.
			if (dr["rodzaj"].ToString() != "P" && dr["znacznik_mag"].ToString() != "16") //pomija dostaw plac nie regener
			{
				string[] infoDostawca = ZwrocNumerFakturyDostawcy(
					pozreg_id,
					0,
					int.Parse(dr["art_id"].ToString()),
					decimal.Parse(dr["cena"].ToString()),
					dr["rodzaj"].ToString(),
					conn);
				dr["nr_fakt_dostawcy"] = infoDostawca[0];
			}

			// Accepting changes leaves the table with no pending edits.
			dt.AcceptChanges();
			return dt;
		}
	}

	/*Zwacam stan magazynu po uwzglêdnieniu zarezerwowanych artyku³ów regenerowanych */
	public decimal ZwrocDostepnaIloscArtykuluRegenerowanego(int reg_id, PgSqlConnection conn)
	{
		// If several positions share the reg_id, ExecuteScalar returns the value from the first
		// row.
		PgSqlCommand cmdIRde = new PgSqlCommand("select ilosc_na_stanie-ilosc_na_stanie_blokada from pozycja where reg_id  = :rid",conn );
		cmdIRde.Parameters.AddWithValue("rid",reg_id );
		var obj = cmdIRde.ExecuteScalar();

		// No matching position counts as zero reserved quantity, so the caller's stock is not
		// reduced.
		if( obj == null )
		{
			return 0;
		}

		return decimal.Parse(obj.ToString());
	}
}

}
