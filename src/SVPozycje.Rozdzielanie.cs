/*
 * Splits a sale line into two and reads history and sale-source data for lines. RozdzielPozycje
 * takes a caller's connection. It reprices the original line, cuts its quantity, clones the rest
 * into a new line, and moves deposit-note items and scan counts onto it. It recurses into a linked
 * regeneration line, then re-analyses and re-summarises the document. The report and source
 * methods open their own connection through GetConnectionPostG and return disconnected tables or
 * DTO arrays. The remaining small methods write single flags or links on the caller's connection,
 * so they join whatever transaction the caller holds.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.Net.Mail;
using System.Linq;

using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using Definicje;

using SelroTro.Ogolne;
using SelroTro.MotoCls;
using SelroTro.MotoCls.Pozycje;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        #region rozdzielenie pozycji
        /// <summary>
        /// Keeps stara_ilosc - nowa_ilosc on poz_id and puts nowa_ilosc on a new line cloned from
        /// the stored row. The new line's id comes back in oPozIdNowa. For example, stara 10, nowa
        /// 3, cena 20, stawka 23 gives full VAT 46.00. The original line drops to 7 with VAT 32.20,
        /// and the new line gets 3. Every write uses conn, so a caller-managed transaction covers
        /// the whole split, including recursion.
        /// </summary>
        [PBMotodb("MODUL_POZYCJA", "ROZDZIEL_POZYCJE", Description = "Rozdzielenie pozycji")]
        public bool RozdzielPozycje(int poz_id, decimal stara_ilosc, decimal nowa_ilosc, decimal cena, decimal stawka_vat, decimal rabat, string nazwa, char sztywna_cena, char docelowo, int sposob_podsumowania, int uzyt_id, int filia_id, PgSqlConnection conn, out int oPozIdNowa)
        {
            // Keeps the out value at -1 if any step throws before the new line exists.
            oPozIdNowa = -1;
            // VAT of the whole unsplit quantity, rounded half away from zero to two places; it is
            // also the "old" value written to history.
            decimal vat = Math.Round(stara_ilosc * cena * stawka_vat / 100, 2, MidpointRounding.AwayFromZero);

            SelroTro.MotoCls.LokalizacjaZwroty[] loka;
            // Refreshes price, discount, name and flags at the full old quantity before the
            // quantity is reduced below.
            UpdatePozycjiNaWz(poz_id, cena, vat, rabat, stara_ilosc, nazwa, sztywna_cena, docelowo, uzyt_id, sposob_podsumowania, filia_id, false, false, decimal.Zero, false, false, out loka, conn);

            // The original line keeps only the VAT of the quantity left on it.
            decimal vatMinusSprzedane = Math.Round((stara_ilosc - nowa_ilosc) * cena * stawka_vat / 100, 2, MidpointRounding.AwayFromZero);

            PgSqlCommand updateCommandVatIlosc = new PgSqlCommand("update pozycja set ilosc=:il, wartosc_vat=:vat where poz_id=:pid", conn);
            updateCommandVatIlosc.Parameters.AddWithValue("il", stara_ilosc - nowa_ilosc);
            updateCommandVatIlosc.Parameters.AddWithValue("vat", vatMinusSprzedane);
            updateCommandVatIlosc.Parameters.AddWithValue("pid", poz_id);
            updateCommandVatIlosc.ExecuteNonQuery();

            List<string> zmiany = new List<string>();
            SVHistoria historia = new SVHistoria();
            // History entries pair the new value with the previous one, for example "ilosc=7|10"
            // in the example above.
            zmiany.Add("ilosc=" + (stara_ilosc - nowa_ilosc).ToString() + "|" + (stara_ilosc).ToString());
            zmiany.Add("wartosc_vat=" + vatMinusSprzedane.ToString() + "|" + vat.ToString());
            historia.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, zmiany);

            vat = Math.Round(nowa_ilosc * cena * stawka_vat / 100, 2, MidpointRounding.AwayFromZero);
            // The row is read back after the updates, so the clone copies the already refreshed
            // columns. Rows[0] assumes poz_id exists.
            PgSqlCommand selectCommand = new PgSqlCommand("select * from pozycja where poz_id=" + poz_id.ToString(), conn);
            PgSqlDataAdapter da = new PgSqlDataAdapter(selectCommand);
            DataSet ds = new DataSet();
            da.Fill(ds);
            DataRow dr = ds.Tables[0].Rows[0];


            // An empty sale-document reference is passed on as -1.
            int doksp_id = (dr["doksp_id"].IsNotEmpty() ? (int)dr["doksp_id"] : -1);
            // The new line copies article, warehouse document, VAT slot, discount, fixed-price
            // flag, warehouse number, creating user and price without markup from the stored row.
            // Quantity, price and name come from the arguments. A null cena_bez_wyp becomes 0.
            int nPozId = this.UtworzNowaPozycje((int)dr["dokmag_id"], (int)dr["art_id"], -1, nowa_ilosc, nowa_ilosc, cena, (int)dr["nr_stawki_vat"], (decimal)dr["rabat_procentowy"], dr["sztywna_cena"].ToString()[0],
                                                    0, DateTime.MinValue, -1, (int)dr["uzyt_id"], uzyt_id, doksp_id, 'O', dr["docelowo"].ToString()[0], nazwa, 
                                                    'W', (int)dr["nr_magazynu_poz"], 0, -1, "", -1, -1, 0, (dr.IsNull("cena_bez_wyp")) ? 0 : dr["cena_bez_wyp"].ToDecimal(), conn);
            // Deposit-note items move first by the new line's quantity. Scan counts are split next
            // by the quantity left on the original.
            RozdzielPozycjeNotyKaucyjnej(poz_id, nPozId, nowa_ilosc, conn);
            RozdzielSkanowaniePozycji(poz_id, nPozId, stara_ilosc - nowa_ilosc, conn);

            SVSprzedaz sprzedaz = new SVSprzedaz();

            // A linked regeneration line is split by the same nowa_ilosc through a recursive call.
            // The recursion stops at a line whose reg_id is null.
            if(!dr.IsNull("reg_id"))
            {
                // The join supplies the percentage VAT rate that the recursive call expects in
                // place of the rate slot number.
                var command = new PgSqlCommand(@"select p.*, vat.procent_vat from pozycja p , S_STAWKA_VAT vat 
                            where P.NR_STAWKI_VAT = VAT.NR_STAWKI_VAT 
                            and poz_id = :pid", conn);
                command.Parameters.AddWithValue("pid", dr["reg_id"].ToInt());

                var da2 = new PgSqlDataAdapter(command);
                var ds2 = new DataSet();
                da2.Fill(ds2);
                var dr2 = ds2.Tables[0].Rows[0];
                var wynik = 0;

                // The linked line's stored quantity, price, rate and name are passed as its own
                // old values, while the quantity split off stays nowa_ilosc.
                RozdzielPozycje(dr2["poz_id"].ToInt(), dr2["ilosc"].ToDecimal(), nowa_ilosc, dr2["cena"].ToDecimal(), dr2["procent_vat"].ToDecimal(), dr2["rabat_procentowy"].ToDecimal(), dr2["zmieniona_nazwa"].ToString(), dr2["sztywna_cena"].ToString()[0], dr2["docelowo"].ToString()[0], sposob_podsumowania, uzyt_id, filia_id, conn, out wynik);

                // Only a positive new id from the recursive split is linked to this method's new
                // line, keeping the two halves paired.
                if(wynik > 0)
                {
                    sprzedaz.OznaczRegIdNaPozycji(nPozId, wynik, conn);
                }
            }

            // Runs after all line changes so that linking and document totals see both halves.
            AnalizujPodpieciePozycji(int.Parse(dr["dokmag_id"].ToString()), 0, conn);

            sprzedaz.PodsumujDokument(int.Parse(dr["dokmag_id"].ToString()), true, sposob_podsumowania, uzyt_id, conn);

            // Every path that does not throw returns true.
            oPozIdNowa = nPozId;
            return true;
        }

        /// <summary>
        /// Divides the scanned quantity between the two halves, filling the original line up to
        /// ilosc_na_pozycji first. With 8 scanned and 7 left, the original keeps 7 and the new line
        /// gets 1. With 5 scanned, the original keeps 5 and the new line gets 0.
        /// </summary>
        private void RozdzielSkanowaniePozycji(int poz_id, int poz_id_nowe, decimal ilosc_na_pozycji, PgSqlConnection conn)
        {
            decimal ilosciSkanowaniaNaPozycji = 0;

            var skanowaniePoz = new PgSqlCommand(@"select ilosc_zeskanowana 
                from mbiz.pozycja 
                where poz_id = :poz_id", conn)
            {
                Parameters =
                {
                    {":poz_id", poz_id}
                }
            }.ExecuteScalar();

            string updateCommand = "update mbiz.pozycja set ilosc_zeskanowana = :iloscSkan where poz_id = :pid";

            // A missing row leaves the scanned quantity at 0, so both lines are written with 0.
            if(skanowaniePoz != null)
            {
                ilosciSkanowaniaNaPozycji = skanowaniePoz.ToDecimal();
            }

            // Both updates share one SQL text and differ only in the line id and amount.
            new PgSqlCommand(updateCommand, conn)
            {
                Parameters =
                {
                    {":pid", poz_id},
                    {":iloscSkan", Math.Min(ilosc_na_pozycji, ilosciSkanowaniaNaPozycji)}
                }
            }.ExecuteNonQuery();

            // The remainder keeps the total scanned quantity equal to what the original line had
            // before the split.
            new PgSqlCommand(updateCommand, conn)
            {
                Parameters =
                {
                    {":pid", poz_id_nowe},
                    {":iloscSkan", ilosciSkanowaniaNaPozycji - Math.Min(ilosc_na_pozycji, ilosciSkanowaniaNaPozycji)}
                }
            }.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves deposit-note items in status W or Z from the old line to the new one, one item per
        /// unit of nowa_ilosc.
        /// </summary>
        private void RozdzielPozycjeNotyKaucyjnej(int poz_id, int poz_id_nowe, decimal nowa_ilosc, PgSqlConnection conn)
        {
            // The query has no ORDER BY, so which items move depends on the order in which rows
            // come back.
            PgSqlDataAdapter da = new PgSqlDataAdapter("select nota_poz_id from nota_pozycja where status in ('W','Z') and poz_id=" + poz_id.ToString(), conn);
            DataSet ds = new DataSet();
            da.Fill(ds);

            PgSqlCommand updateCommand = new PgSqlCommand("update nota_pozycja set poz_id=:pid where nota_poz_id=:sid", conn);
            updateCommand.Parameters.AddWithValue("pid", poz_id_nowe);
            updateCommand.Parameters.Add("sid", PgSqlType.Int);

            // The counter is incremented before the check. With nowa_ilosc 3, the first three rows
            // move. With 2.5, two rows move and the third breaks.
            int i = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                i++;
                if (i > nowa_ilosc)
                    break;

                updateCommand.Parameters["sid"].Value = dr["nota_poz_id"];
                updateCommand.ExecuteNonQuery();
            }
        }
        #endregion

        #region historia zwrotow
        [PBMotodb("MODUL_POZYCJA", "POBIERZ_SKASOWANE_POZYCJER_WZ")]
        public DataTable ZaladujSkasowanePozycjeWZ(DateTime dataod, DateTime datado)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                conn.BeginTransaction();
                try
                {
                    PgSqlCommand command = new PgSqlCommand(@"select k.skrot, zp.ilosc_zwracana, d.numer, a.prefiks, a.indeks, uz.nazwisko_imie as uzyt_utw, u.nazwisko_imie as uzyt_skas, zp.data, d.uwagi
											from pozycja_wz_zwrot zp, pozycja p, 
																dokument_mag d left outer join kontrahent k on k.kontr_id=d.kontr_id,
																artykul a, uzytkownik u, uzytkownik uz
											where zp.poz_id=p.poz_id and p.art_id=a.art_id and zp.uzyt_id=u.uzyt_id and p.uzyt_id=uz.uzyt_id and d.rodzaj='W' and d.dokmag_id=p.dokmag_id 
												and zp.ilosc_zwracana>0 and zp.data between :dataod and :datado										
											order by k.skrot, d.numer, a.prefiks, a.indeks", conn);
                    command.Parameters.AddWithValue("dataod", ZwrocDatePolnoc(dataod));
                    // The upper bound is the start of the day after datado, so the whole last day
                    // falls inside the inclusive BETWEEN.
                    command.Parameters.AddWithValue("datado", datado.AddDays(1).Date);

                    PgSqlDataAdapter da = new PgSqlDataAdapter(command);
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    // A filled DataTable stays usable after the connection is disposed.
                    return ds.Tables[0];
                }
                catch (Exception ex)
                {
                    SVLog logowanie = new SVLog();
                    logowanie.ZapiszBlad("ZaladujSkasowanePozycjeWZ", "", ex);
                    return null;
                }
            }
        }

        [PBMotodb("MODUL_POZYCJA", "POBIERZ_SKASOWANE_POZYCJE_SKANOWANE")]
        public DataTable ZaladujSkasowanePozycjeWzSkanowane(DateTime dataod, DateTime datado)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    using (var command = new PgSqlCommand(@"select 
							  k.skrot, zp.ilosc_zwracana, d.numer, a.prefiks, a.indeks, u.nazwisko_imie as uzyt_skas, uz.nazwisko_imie as uzyt_utw, zp.data, pp.powod
							from 
								pozycja_wz_zwrot zp, pozycja p, dokument_mag d left outer join kontrahent k on k.kontr_id=d.kontr_id,
								artykul a, uzytkownik u, uzytkownik uz, pozycja_skasowana_powod pp
							where 
								zp.poz_id=p.poz_id and p.art_id=a.art_id and zp.uzyt_id=u.uzyt_id and p.uzyt_id=uz.uzyt_id and d.rodzaj='W' and d.dokmag_id=p.dokmag_id
								and zp.ilosc_zwracana>0 and zp.data between :dataod and :datado
								AND pp.poz_id = zp.poz_id 
							ORDER BY 
								k.skrot, d.numer, a.prefiks, a.indeks", conn))
                    {
                        command.Parameters.AddWithValue("dataod", ZwrocDatePolnoc(dataod));
                        command.Parameters.AddWithValue("datado", datado.AddDays(1).Date);

                        PgSqlDataAdapter da = new PgSqlDataAdapter(command);

                        DataSet ds = new DataSet();
                        da.Fill(ds);

                        return ds.Tables[0];
                    }
                }
                catch (Exception ex)
                {
                    SVLog logowanie = new SVLog();
                    logowanie.ZapiszBlad("ZaladujSkasowanePozycjeWZSkanowane", "", ex);
                    return null;
                }
            }
        }

        #endregion


        #region zrodla sprzedazy
        [PBMotodb("MODUL_POZYCJA", "PRZYPISZ_MAPOWANIE_REGENERACJI", Description = "metoda przypisuje regeneracje do pozycji faktury")]
        internal void PrzypiszMapowanieRegeneracji(int poz_id, int reg_id, PgSqlConnection conn)
        {
            // A reg_id of zero or below leaves the line's existing link unchanged rather than
            // clearing it.
            if(reg_id > 0)
            {
                var command = new PgSqlCommand(@"update pozycja set reg_id=:kid where poz_id=:pid", conn);
                command.Parameters.AddWithValue("kid", reg_id);
                command.Parameters.AddWithValue("pid", poz_id);
                command.ExecuteNonQuery();
            }
        }

        [PBMotodb("MODUL_POZYCJA", "SPRAWDZ_ILOSC_W_DOSTAWIE", Description = "Metoda służy do pobrania ilości pozycji podpiętej do pozycji realizacji")]
        public int SprawdzIloscWDostawie(int pozId)
        {
            int ilosc = 0;
            using (var connection = this.GetConnectionPostG())
            {
                // The scalar subquery makes PostgreSQL raise an error if the line has more than
                // one source row.
                var command = new PgSqlCommand(@"select ilosc from pozycja poz where poz.poz_id = (select pz_id from pozycja_zrodlo pz where pz.poz_id = :pid)", connection);
                command.Parameters.AddWithValue("pid", pozId);
                using (var reader = command.ExecuteReader())
                {
                    // A line with no source leaves the quantity at 0.
                    if (reader.Read())
                    {
                        ilosc = reader.GetInt(0);
                    }
                }
            };

            return ilosc;
        }

        [PBMotodb("MODUL_POZYCJA", "ZNAJDZ_ZRODLO_SPRZEDAZY", Description = @"metoda pobiera informacje z jakiego dokumentu zrealizowano pozycje 
            a w przypadku pozycji skasowanych ile oryginalnie zrealizowano")]
        public DtoZrodloSprzedazy[] ZnajdzZrodloSprzedazy(int poz_id)
        {
            using (var conn = GetConnectionPostG())
            {
                // UNION ALL keeps duplicates, so a source present in both tables is reported
                // twice. The supplier invoice number is coalesced to a blank, so column 3 is never
                // null.
                PgSqlCommand command = new PgSqlCommand(@"select dm.numer, dm.data_wystawienia, pzr.ilosc, coalesce(dm.nr_fakt_dostawcy,' '), pz.cena, dm.kurs, 
									dm.kontr_skrot, pzr.pozzr_id, pzr.pz_id, a.prefiks, a.indeks, p.zmieniona_nazwa, a.nazwa
								from pozycja_zrodlo pzr, pozycja pz, dokument_mag dm, artykul a, pozycja p
									where pzr.poz_id=:pid and pzr.pz_id=pz.poz_id and pz.dokmag_id=dm.dokmag_id and p.poz_id=pzr.poz_id and a.art_id=p.art_id
								union all
								select dm.numer, dm.data_wystawienia, pzr.ilosc, coalesce(dm.nr_fakt_dostawcy,' '), pz.cena, dm.kurs, 
									dm.kontr_skrot, pzr.pozzr_id, pzr.pz_id, a.prefiks, a.indeks, p.zmieniona_nazwa, a.nazwa
								from pozycja_zrodlo_komis_arch pzr, pozycja pz, dokument_mag dm, artykul a, pozycja p
									where pzr.poz_id=:pid and pzr.pz_id=pz.poz_id and pz.dokmag_id=dm.dokmag_id and p.poz_id=pzr.poz_id and a.art_id=p.art_id", conn);
                command.Parameters.AddWithValue("pid", poz_id);
                List<DtoZrodloSprzedazy> data = new List<DtoZrodloSprzedazy>();

                PgSqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    string dokNumer = reader.GetString(0);
                    DateTime dok_data = reader.GetDateTime(1);
                    // The quantity is taken from the source link, not from the sold line.
                    decimal ile = reader.GetDecimal(2);
                    string dokNumerZ = reader.GetString(3);
                    decimal cena = reader.GetDecimal(4);
                    decimal kurs = reader.GetDecimal(5);
                    int pozzrId = reader.GetInt(7);
                    int pzId = reader.GetInt(8);
                    string prefiks = reader.GetString(9);
                    string indeks = reader.GetString(10);
                    string zmienionaNazwa = "";
                    if (!reader.IsDBNull(11))
                    {
                        zmienionaNazwa = reader.GetString(11);
                    }
                    string nazwa = reader.GetString(12);
                    // The article label is prefix, index and then the changed name if one is set,
                    // otherwise the catalogue name, for example "AB 123 " followed by the name.
                    string artykul = prefiks + " " + indeks + " ";
                    if (zmienionaNazwa != "")
                    {
                        artykul += zmienionaNazwa;
                    }
                    else
                    {
                        artykul += nazwa;
                    }
                    string kontr = "";
                    // The contractor short name comes from a left join on the document side and
                    // may be null; it becomes an empty string.
                    if (!reader.IsDBNull(6))
                    {
                        kontr = reader.GetString(6);
                    }

                    data.Add(new DtoZrodloSprzedazy()
                    {
                        Numer = dokNumer,
                        NrFaktDostawcy = dokNumerZ,
                        Cena = cena,
                        Nazwa = nazwa,
                        ZmienionaNazwa = zmienionaNazwa,
                        Data_wystawienia = dok_data,
                        Ilosc = ile,
                        Indeks = indeks,
                        Prefiks = prefiks,
                        Kurs = kurs,
                        PozzrId = pozzrId,
                        PzId = pzId,
                        KontrSkrot = kontr,
                        Artykul = artykul
                    });
                }
                // The reader is closed before the array is returned, while the connection is
                // disposed by the using block.
                reader.Close();

                return data.ToArray();
            }
        }
        #endregion

        #region nieZwracalny
        /// <summary>
        /// Metoda oznaczająca pozycję jako niezwracalną
        /// </summary>
        /// <param name="poz_id">pozycja budowana</param>
        /// <param name="conn">połączenie konkretne</param>
        internal void OznaczPozycjeNiezwracalny(int poz_id, PgSqlConnection conn)
        {
            // Sets only the T flag and never clears it. The statement runs on the caller's
            // connection.
            PgSqlCommand command = new PgSqlCommand("update pozycja set niezwracalny='T' where poz_id=" + poz_id.ToString(), conn);
            command.ExecuteNonQuery();
        }
        #endregion
    }
}
