/*
 * Builds and removes correction lines for sale documents and recalculates the totals of a
 * correction document. UtworzPozycjeKorekty copies an original line into a new line with status
 * 'K' and, when something is returned, adds a second correction line for the original's reg_id
 * partner, found from that partner's current price and quantity through ZwrocCeneIloscPoKorektach.
 * It sets bit 128 of znacznik on each corrected line, and UsunPozycjeKorekty clears that bit once
 * no corrections are left. Both can then call PodsumujKorekte, which rebuilds net, VAT and the
 * per-rate VAT table from the before/after values of the 'K' lines. Internal methods run on the
 * caller's connection; only the public UsunPozycjeKorekty opens a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        /// <summary>
        /// Creates the correction of line poz_id_koryg on document doksp_id and returns the new
        /// line id, or "newId|linkedId" when a linked line was corrected as well. Prices are
        /// converted against the corrected document doksp_id_koryg.
        /// </summary>
        internal string UtworzPozycjeKorekty(int doksp_id, int doksp_id_koryg, int poz_id_koryg, decimal ilosc_po, decimal cena_po, decimal do_zwrotu, int uzyt_id, decimal cena_przed, decimal ilosc_przed, bool podsumuj, bool przelicz_kurs, PgSqlConnection conn)
        {
            // The line must exist, because Rows[0] throws on an empty result.
            PgSqlCommand cmdPozycja = new PgSqlCommand(@"select p.*, a.rodzaj as rodzaj_art
                    from pozycja p, artykul a
                    where p.art_id=a.art_id and
                        poz_id=:pid", conn);
            cmdPozycja.Parameters.AddWithValue("pid", poz_id_koryg);
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(cmdPozycja);
            DataSet dane = new DataSet();
            adapter.Fill(dane);
            DataRow pozycja = dane.Tables[0].Rows[0];

            // -1 is passed on as "no replaced line" when id_zastepowanego is null.
            int idZastepowanego = -1;
            if (!pozycja.IsNull("id_zastepowanego"))
            {
                idZastepowanego = int.Parse(pozycja["id_zastepowanego"].ToString());
            }
            int nrMagazynu = int.Parse(pozycja["nr_magazynu_poz"].ToString());

            SVKursyWalut kursy = new SVKursyWalut();
            // Once the line already has a correction, its price is never converted again. Only the
            // first correction, or an explicit przelicz_kurs on it, converts cena_przed. cena_po
            // is converted only when przelicz_kurs survives this reset.
            bool jestKorekta = CzyJestKorekta(poz_id_koryg, conn);
            if (jestKorekta)
            {
                przelicz_kurs = false;
            }
            if (przelicz_kurs || !jestKorekta)
            {
                cena_przed = kursy.PrzeliczWartoscDlaNieaktywnejWaluty(cena_przed, doksp_id_koryg, conn);
            }
            if (przelicz_kurs)
            {
                cena_po = kursy.PrzeliczWartoscDlaNieaktywnejWaluty(cena_po, doksp_id_koryg, conn);
            }

            // The new line takes quantity ilosc_po and price cena_po with status 'K'. It keeps the
            // corrected line's article, VAT rate, discount, name and warehouse, and stores the
            // before price and quantity that PodsumujKorekte compares against.
            int nowaPozId = UtworzNowaPozycje(-1, int.Parse(pozycja["art_id"].ToString()), poz_id_koryg, ilosc_po, decimal.Zero, cena_po,
                int.Parse(pozycja["nr_stawki_vat"].ToString()), decimal.Parse(pozycja["rabat_procentowy"].ToString()),
                pozycja["sztywna_cena"].ToString()[0], decimal.Zero, DateTime.MinValue, idZastepowanego, uzyt_id, doksp_id, 'K',
                pozycja["docelowo"].ToString()[0], pozycja["zmieniona_nazwa"].ToString(), 'F', nrMagazynu, 0, decimal.MinusOne, "",
                cena_przed, ilosc_przed, decimal.Parse(pozycja["srednia_cena_zakupu"].ToString()), decimal.Zero, conn);

            // These zeros mean "no linked line". nowaRegPozId left at 0 keeps the returned string
            // to a single id.
            int regPozId = 0;
            string regNazwa = "";
            int regArtId = 0;
            int nowaRegPozId = 0;
            decimal regCena = 0m;
            decimal regIlosc = 0m;
            decimal zwrotReg = 0m;
            decimal iloscReg = 0m;
            decimal regSredniaCena = 0m;
            decimal regCenaPoKorektach = 0m;

            SVSprzedaz sprzedaz = new SVSprzedaz();
            bool kontrolaReg = sprzedaz.SprawdzKontroleReg(conn);

            // The reg_id partner is corrected only when a positive quantity is being returned.
            if (do_zwrotu > decimal.Zero)
            {
                PgSqlCommand cmdReg = new PgSqlCommand(@"select preg.poz_id, preg.zmieniona_nazwa, preg.art_id, preg.srednia_cena_zakupu, preg.cena from pozycja ppoz, pozycja preg
                        where ppoz.reg_id=preg.poz_id
                            and ppoz.poz_id=:pid", conn);
                cmdReg.Parameters.AddWithValue("pid", poz_id_koryg);
                PgSqlDataReader reader = cmdReg.ExecuteReader();
                // Only the first row is used. With the control switched off, regPozId stays 0, so
                // no linked correction is made and no second flag is set.
                if (kontrolaReg && reader.HasRows)
                {
                    reader.Read();
                    regPozId = int.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString());
                    regArtId = int.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString());
                    regSredniaCena = decimal.Parse(reader.GetValue(reader.GetOrdinal("srednia_cena_zakupu")).ToString());
                    regNazwa = reader.GetValue(reader.GetOrdinal("zmieniona_nazwa")).ToString();
                    regCena = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                }
                reader.Close();

                if (regPozId > 0)
                {
                    // With ostatnia true this returns true whenever the linked line has any rows.
                    // When it has none, both outs are 0.
                    if (ZwrocCeneIloscPoKorektach(regPozId, 0, out regCenaPoKorektach, out regIlosc, true, conn))
                    {
                        // Quantity to return against the linked line: the whole return when its
                        // current quantity covers it, otherwise all it holds. Example: regIlosc 3
                        // and do_zwrotu 5 give zwrotReg 3 and iloscReg 0.
                        if (regIlosc >= do_zwrotu)
                        {
                            zwrotReg = do_zwrotu;
                        }
                        else
                        {
                            zwrotReg = regIlosc;
                        }
                        iloscReg = regIlosc - zwrotReg;
                    }
                    else if (regIlosc >= do_zwrotu)
                    {
                        iloscReg = regIlosc - do_zwrotu;
                    }

                    // Each branch above leaves iloscReg at zero or more, so this block runs
                    // whenever a linked line was found.
                    if (iloscReg >= decimal.Zero)
                    {
                        // Unlike cena_przed, the linked line's own price is converted every time.
                        // Its price after corrections follows the same rule as cena_przed.
                        regCena = kursy.PrzeliczWartoscDlaNieaktywnejWaluty(regCena, doksp_id_koryg, conn);
                        if (przelicz_kurs || !jestKorekta)
                        {
                            regCenaPoKorektach = kursy.PrzeliczWartoscDlaNieaktywnejWaluty(regCenaPoKorektach, doksp_id_koryg, conn);
                        }
                        // The linked correction gets the remaining quantity and its current price,
                        // with zero discount, 'N' and no replaced line. Its before values are
                        // regCena and regIlosc.
                        nowaRegPozId = UtworzNowaPozycje(-1, regArtId, regPozId, iloscReg, decimal.Zero, regCenaPoKorektach,
                            int.Parse(pozycja["nr_stawki_vat"].ToString()), decimal.Zero, 'N', decimal.Zero, DateTime.MinValue, -1,
                            uzyt_id, doksp_id, 'K', pozycja["docelowo"].ToString()[0], regNazwa, 'F', nrMagazynu, 0, decimal.MinusOne, "",
                            regCena, regIlosc, regSredniaCena, decimal.Zero, conn);

                        // Points the new correction at the new linked correction, mirroring the
                        // reg_id link between the originals. UsunPozycjeKorekty follows this link
                        // when deleting.
                        PgSqlCommand cmdRegId = new PgSqlCommand("update pozycja set reg_id=:rid where poz_id=:pid", conn);
                        cmdRegId.Parameters.AddWithValue("rid", nowaRegPozId);
                        cmdRegId.Parameters.AddWithValue("pid", nowaPozId);
                        cmdRegId.ExecuteNonQuery();
                    }
                }
            }

            // Sets bit 128 without touching other bits, and setting it twice changes nothing: 5
            // becomes 133, and 133 stays 133.
            PgSqlCommand cmdZnacznik = new PgSqlCommand("update pozycja set znacznik=(znacznik+128)-(znacznik & 128) where poz_id=:pid", conn);
            cmdZnacznik.Parameters.Add("pid", PgSqlType.Int);
            cmdZnacznik.Parameters["pid"].Value = poz_id_koryg;
            cmdZnacznik.ExecuteNonQuery();
            if (regPozId > 0)
            {
                cmdZnacznik.Parameters["pid"].Value = regPozId;
                cmdZnacznik.ExecuteNonQuery();
            }

            // With podsumuj false the caller can add several lines and summarise once.
            if (podsumuj)
            {
                PodsumujKorekte(doksp_id, doksp_id_koryg, uzyt_id, conn);
            }

            string wynik = nowaPozId.ToString();
            if (nowaRegPozId > 0)
            {
                wynik = wynik + "|" + nowaRegPozId.ToString();
            }
            return wynik;
        }

        /// <summary>
        /// Uses its own connection with no transaction, so each statement of the summary stands on
        /// its own.
        /// </summary>
        public void PodsumujKorekteAdmin(int doksp_id, int doksp_id_koryg, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PodsumujKorekte(doksp_id, doksp_id_koryg, uzyt_id, conn);
            }
        }

        /// <summary>
        /// Recomputes net, VAT and the VAT table of correction doksp_id as differences between the
        /// after and before values of its 'K' lines. Errors are logged and rethrown.
        /// </summary>
        internal void PodsumujKorekte(int doksp_id, int doksp_id_koryg, int uzyt_id, PgSqlConnection conn)
        {
            try
            {
                PgSqlCommand cmdDokument = new PgSqlCommand("select netto, vat, skonto, rodzaj from dokument_sp where doksp_id=:did", conn);
                cmdDokument.Parameters.AddWithValue("did", doksp_id);
                PgSqlDataAdapter adapterDokument = new PgSqlDataAdapter(cmdDokument);
                DataSet daneDokumentu = new DataSet();
                adapterDokument.Fill(daneDokumentu);
                DataRow dokument = daneDokumentu.Tables[0].Rows[0];

                // Skonto is a percentage of the correction document: skonto 3 gives a multiplier
                // of 0.97, and 0 gives 1.
                decimal mnoznikSkonta = decimal.One - decimal.Parse(dokument["skonto"].ToString()) / 100m;
                string rodzajDokumentu = dokument["rodzaj"].ToString();

                // The calculation method, issue date and rate come from the corrected document,
                // and the method is written back to the correction.
                PgSqlCommand cmdKorygowany = new PgSqlCommand("select sposob_przelicz, data_wystawienia, kurs from dokument_sp where doksp_id=:did", conn);
                cmdKorygowany.Parameters.AddWithValue("did", doksp_id_koryg);
                DbDataReader reader = cmdKorygowany.ExecuteReader();
                reader.Read();
                string sposobPrzeliczania = reader.GetString(0);
                DateTime dataWystawienia = reader.GetDateTime(1);
                decimal kurs = reader.GetDecimal(2);
                reader.Close();

                // Prepared once; only the values change for each VAT rate when rows are inserted.
                PgSqlCommand cmdTabelaVat = new PgSqlCommand(@"insert into dokument_tabela_vat(doksp_id, kurs, procent_vat, netto_wal, vat_wal, brutto_wal, netto_pln, vat_pln, brutto_pln)
                                    values (:doksp_id, :kurs, :procent_vat, :netto_wal, :vat_wal, :brutto_wal, :netto_pln, :vat_pln, :brutto_pln)", conn);
                cmdTabelaVat.Parameters.AddWithValue("doksp_id", doksp_id);
                cmdTabelaVat.Parameters.Add("procent_vat", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("kurs", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("netto_wal", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("vat_wal", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("brutto_wal", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("netto_pln", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("vat_pln", PgSqlType.Numeric);
                cmdTabelaVat.Parameters.Add("brutto_pln", PgSqlType.Numeric);

                // Keyed by VAT percent, so lines with equal rates are summed into one entry.
                Dictionary<decimal, TabVatDB> tabelaVat = new Dictionary<decimal, TabVatDB>();

                if (sposobPrzeliczania == "G")
                {
                    // In gross mode stored line values are refreshed. VAT is rounded per unit
                    // without skonto, while gross includes the skonto multiplier.
                    PgSqlCommand cmdBrutto = new PgSqlCommand(@"update pozycja p set wartosc_vat=
                             round(round(cena*(select procent_vat from s_stawka_vat where nr_stawki_vat=p.nr_stawki_vat)/100,2)
                                *ilosc,2),
                wartosc_brutto=round(round((cena * :skonto ) * (1+(select procent_vat from s_stawka_vat where nr_stawki_vat=p.nr_stawki_vat)/100),2)
                                *ilosc,2)
                                        where doksp_id=:did", conn);
                    cmdBrutto.Parameters.Add("skonto", PgSqlType.Numeric).Value = mnoznikSkonta;
                    cmdBrutto.Parameters.AddWithValue("did", doksp_id);
                    cmdBrutto.ExecuteNonQuery();
                }

                // Only status 'K' lines, the ones UtworzPozycjeKorekty creates, take part in the
                // sums.
                PgSqlCommand cmdPozycje = new PgSqlCommand(@"select p.*, sv.procent_vat, a.rodzaj as rodzaj_art
                                    from pozycja p, s_stawka_vat sv, artykul a
                                where p.nr_stawki_vat=sv.nr_stawki_vat and p.status='K' and p.art_id=a.art_id and
                                    doksp_id=:did", conn);
                cmdPozycje.Parameters.AddWithValue("did", doksp_id);
                PgSqlDataAdapter adapterPozycje = new PgSqlDataAdapter(cmdPozycje);
                DataSet danePozycji = new DataSet();
                adapterPozycje.Fill(danePozycji);

                bool przedDataSkontaReg = dataWystawienia < SVDBManager.DataSkontaREG;

                foreach (DataRow wiersz in danePozycji.Tables[0].Rows)
                {
                    decimal cena = decimal.Parse(wiersz["cena"].ToString());
                    decimal ilosc = decimal.Parse(wiersz["ilosc"].ToString());
                    decimal procentVat = decimal.Parse(wiersz["procent_vat"].ToString());

                    decimal skonto;
                    // Articles of type "K" on corrected documents issued before DataSkontaREG get
                    // no skonto (multiplier 1).
                    if (wiersz["rodzaj_art"].ToString() == "K" & przedDataSkontaReg)
                    {
                        skonto = decimal.One;
                    }
                    else
                    {
                        skonto = mnoznikSkonta;
                    }

                    TabVatDB stawka;
                    if (!tabelaVat.TryGetValue(procentVat, out stawka))
                    {
                        stawka = new TabVatDB();
                        stawka.procent_vat = procentVat;
                        tabelaVat[procentVat] = stawka;
                    }

                    decimal cenaPrzed = decimal.Parse(wiersz["cena_przed"].ToString());
                    decimal iloscPrzed = decimal.Parse(wiersz["ilosc_przed"].ToString());

                    // Gross difference, rounded per unit first and then per line: price 10, VAT
                    // 23, skonto 1 gives 12.30 a unit. Quantity 2 after and 3 before give 24.60 -
                    // 36.90 = -12.30.
                    if (sposobPrzeliczania == "G")
                    {
                        // Rounding is half away from zero, not the banker's rounding that
                        // Math.Round uses by default.
                        decimal bruttoPrzed = Math.Round(Math.Round(cenaPrzed * skonto * (decimal.One + procentVat / 100m), 2, MidpointRounding.AwayFromZero) * iloscPrzed, 2, MidpointRounding.AwayFromZero);
                        decimal bruttoPo = Math.Round(Math.Round(cena * skonto * (decimal.One + procentVat / 100m), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero);
                        stawka.brutto_wal += bruttoPo - bruttoPrzed;
                    }
                    else
                    {
                        // Net mode uses the same rounding order but leaves out VAT.
                        decimal nettoPrzed = Math.Round(Math.Round(cenaPrzed * skonto, 2, MidpointRounding.AwayFromZero) * iloscPrzed, 2, MidpointRounding.AwayFromZero);
                        decimal nettoPo = Math.Round(Math.Round(cena * skonto, 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero);
                        stawka.netto_wal += nettoPo - nettoPrzed;
                    }
                }

                decimal sumaNetto = 0m;
                decimal sumaVat = 0m;
                decimal sumaBrutto = 0m;

                // Second pass turns the summed difference of each rate into net, VAT and gross in
                // both the document currency and PLN.
                foreach (decimal procent in tabelaVat.Keys)
                {
                    TabVatDB stawka = tabelaVat[procent];
                    if (sposobPrzeliczania == "G")
                    {
                        decimal brutto = stawka.brutto_wal;
                        // Net is derived from gross here: -12.30 at 23% gives net -10.00 and VAT
                        // -2.30. At rate 4.5, PLN gross is -55.35, VAT -10.35 and net -45.00 as
                        // their difference.
                        decimal netto = Math.Round(brutto / (decimal.One + stawka.procent_vat / 100m), 2, MidpointRounding.AwayFromZero);
                        sumaBrutto += brutto;
                        sumaNetto += netto;
                        stawka.netto_wal = netto;
                        stawka.vat_wal = brutto - netto;
                        decimal vat = brutto - netto;
                        stawka.brutto_pln = Math.Round(brutto * kurs, 2, MidpointRounding.AwayFromZero);
                        stawka.vat_pln = Math.Round(vat * kurs, 2, MidpointRounding.AwayFromZero);
                        stawka.netto_pln = stawka.brutto_pln - stawka.vat_pln;
                    }
                    else
                    {
                        decimal netto = stawka.netto_wal;
                        sumaNetto += netto;
                        // VAT is computed from net: net -10.00 at 23% gives -2.30, and gross is
                        // their sum. PLN net and VAT are rounded separately, and gross is their
                        // sum.
                        decimal vat = Math.Round(netto * stawka.procent_vat / 100m, 2, MidpointRounding.AwayFromZero);
                        sumaVat += vat;
                        stawka.brutto_wal = netto + vat;
                        stawka.vat_wal = vat;
                        stawka.netto_pln = Math.Round(netto * kurs, 2, MidpointRounding.AwayFromZero);
                        stawka.vat_pln = Math.Round(vat * kurs, 2, MidpointRounding.AwayFromZero);
                        stawka.brutto_pln = stawka.netto_pln + stawka.vat_pln;
                    }
                }

                // In gross mode VAT is not summed in the loop; it comes out as gross minus net.
                if (sposobPrzeliczania == "G")
                {
                    sumaVat = sumaBrutto - sumaNetto;
                }

                // Only documents of kind "K" rewrite their VAT table. The old rows are deleted
                // first, so repeated summaries do not pile up.
                if (rodzajDokumentu == "K")
                {
                    conn.Execute("delete from dokument_tabela_vat where doksp_id=:did", new { did = doksp_id });
                    foreach (KeyValuePair<decimal, TabVatDB> para in tabelaVat)
                    {
                        cmdTabelaVat.Parameters["procent_vat"].Value = para.Value.procent_vat;
                        cmdTabelaVat.Parameters["kurs"].Value = kurs;
                        cmdTabelaVat.Parameters["netto_wal"].Value = para.Value.netto_wal;
                        cmdTabelaVat.Parameters["vat_wal"].Value = para.Value.vat_wal;
                        cmdTabelaVat.Parameters["brutto_wal"].Value = para.Value.brutto_wal;
                        cmdTabelaVat.Parameters["netto_pln"].Value = para.Value.netto_pln;
                        cmdTabelaVat.Parameters["vat_pln"].Value = para.Value.vat_pln;
                        cmdTabelaVat.Parameters["brutto_pln"].Value = para.Value.brutto_pln;
                        cmdTabelaVat.ExecuteNonQuery();
                    }
                }

                PgSqlCommand cmdSumy = new PgSqlCommand("update dokument_sp set netto=:netto, vat=:vat, sposob_przelicz=:sposob where doksp_id=:did", conn);
                cmdSumy.Parameters.AddWithValue("netto", sumaNetto);
                cmdSumy.Parameters.AddWithValue("vat", sumaVat);
                cmdSumy.Parameters.AddWithValue("sposob", sposobPrzeliczania);
                cmdSumy.Parameters.AddWithValue("did", doksp_id);
                cmdSumy.ExecuteNonQuery();

                // Each change is logged as "field=new|old", only for values that changed.
                List<string> zmiany = new List<string>();
                decimal poprzednieNetto = decimal.Parse(dokument["netto"].ToString());
                decimal poprzedniVat = decimal.Parse(dokument["vat"].ToString());
                if (poprzednieNetto != sumaNetto)
                {
                    zmiany.Add("netto=" + sumaNetto.ToString() + "|" + poprzednieNetto.ToString());
                }
                if (poprzedniVat != sumaVat)
                {
                    zmiany.Add("vat=" + sumaVat.ToString() + "|" + poprzedniVat.ToString());
                }

                SVHistoria historia = new SVHistoria();
                historia.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany, conn);
            }
            catch (Exception ex)
            {
                // Rethrowing lets a caller's transaction roll back.
                SVLog log = new SVLog();
                log.ZapiszBlad("PodsumujKorekte", "doksp_id=" + doksp_id.ToString() + ", doksp_id_koryg=" + doksp_id_koryg.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Opens its own connection and searches without a database link.
        /// </summary>
        public bool ZwrocCeneIloscPoKorektach(int koryg_id, int poz_id, out decimal cena, out decimal ilosc, bool ostatnia)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZwrocCeneIloscPoKorektach(koryg_id, poz_id, out cena, out ilosc, ostatnia, null, conn);
            }
        }

        internal bool ZwrocCeneIloscPoKorektach(int koryg_id, int poz_id, out decimal cena, out decimal ilosc, bool ostatnia, PgSqlConnection conn)
        {
            return ZwrocCeneIloscPoKorektach(koryg_id, poz_id, out cena, out ilosc, ostatnia, null, conn);
        }

        /// <summary>
        /// Returns the price and quantity of line koryg_id after its corrections, or the state
        /// before the latest one. The result tells whether a correction state was found.
        /// </summary>
        internal bool ZwrocCeneIloscPoKorektach(int koryg_id, int poz_id, out decimal cena, out decimal ilosc, bool ostatnia, string linkBazy, PgSqlConnection conn)
        {
            bool wynik = false;
            cena = 0m;
            ilosc = 0m;

            string warunekPozycji = "";
            // A positive poz_id ignores corrections with a higher id than it.
            if (poz_id > 0)
            {
                warunekPozycji = " and poz_id <= :pozId";
            }

            StringBuilder sql = new StringBuilder(100);
            // A null link queries the local table. Otherwise the "@linkBazy" token becomes
            // "@name", or disappears for an empty name.
            if (linkBazy == null)
            {
                sql.Append("select poz_id,  cena, ilosc from pozycja where koryg_id = :koryg_id ");
                sql.Append(warunekPozycji);
                sql.Append(" union ");
                sql.Append(" select poz_id, cena, ilosc from pozycja p ");
                sql.Append(" where p.poz_id = :koryg_id ");
            }
            else
            {
                sql.Append("select poz_id,  cena, ilosc from pozycja@linkBazy where koryg_id = :koryg_id ");
                sql.Append(warunekPozycji);
                sql.Append(" union ");
                sql.Append(" select poz_id, cena, ilosc from pozycja@linkBazy p ");
                sql.Append(" where p.poz_id = :koryg_id ");
                string link = string.IsNullOrEmpty(linkBazy) ? "" : string.Format("@{0}", linkBazy);
                sql = sql.Replace("@linkBazy", link);
            }

            PgSqlCommand cmd = new PgSqlCommand(sql.ToString(), conn);
            // Ids are sent as Double and read back with GetDecimal, then cast to int.
            cmd.Parameters.Add("koryg_id", PgSqlType.Double);
            cmd.Parameters["koryg_id"].Value = koryg_id;
            if (poz_id > 0)
            {
                cmd.Parameters.Add("pozId", PgSqlType.Double);
                cmd.Parameters["pozId"].Value = poz_id;
            }

            PgSqlDataReader reader = cmd.ExecuteReader();
            // With no rows both outs stay 0 and the result is false.
            if (!reader.HasRows)
            {
                reader.Close();
                return wynik;
            }

            // Sorted by poz_id ascending, with the original line and its corrections together.
            // UNION has already dropped identical rows.
            SortedDictionary<int, IlCen> pozycje = new SortedDictionary<int, IlCen>();
            while (reader.Read())
            {
                int id = (int)reader.GetDecimal(0);
                pozycje[id] = new IlCen(reader.GetDecimal(1), reader.GetDecimal(2));
            }

            List<int> klucze = pozycje.Keys.ToList();
            // With ostatnia the newest entry is taken; without it the one before it is taken,
            // meaning the state before the latest correction. Example: three rows give index 1 and
            // true, two rows give index 0 and false, one row falls back to index 0 and false.
            int indeks = pozycje.Count - 1;
            if (!ostatnia)
            {
                indeks--;
                if (indeks > 0)
                {
                    wynik = true;
                }
                else if (indeks < 0)
                {
                    indeks = 0;
                }
            }
            else
            {
                wynik = true;
            }

            IlCen wybrana = pozycje[klucze[indeks]];
            cena = wybrana.p_Cena;
            ilosc = wybrana.p_Ilosc;
            reader.Close();
            return wynik;
        }

        /// <summary>
        /// Runs the deletion and summary in one transaction. It returns false after a rollback
        /// instead of throwing.
        /// </summary>
        public bool UsunPozycjeKorekty(int doksp_id, int poz_id, int reg_id, int uzyt_id, int sposob_podsumowania, int filia_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction transakcja = conn.BeginTransaction();
                try
                {
                    UsunPozycjeKorekty(doksp_id, poz_id, reg_id, uzyt_id, true, sposob_podsumowania, filia_id, conn);
                    transakcja.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transakcja.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunPozycjeKorekty", "doksp_id=" + doksp_id.ToString() + " poz_id=" + poz_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes correction line poz_id together with its reg_id partner, frees the stock it
        /// withdrew and, if podsumuj, re-summarises the document.
        /// </summary>
        internal bool UsunPozycjeKorekty(int doksp_id, int poz_id, int reg_id, int uzyt_id, bool podsumuj, int sposob_podsumowania, int filia_id, PgSqlConnection conn)
        {
            DataTable pozycja = ZaladujPozycje(poz_id, conn);
            // A line that no longer exists counts as deleted.
            if (pozycja.Rows.Count == 0)
            {
                return true;
            }

            DataRow wiersz = pozycja.Rows[0];
            int korygId = int.Parse(wiersz["koryg_id"].ToString());
            DataTable korygowana = ZaladujPozycje(korygId, conn);
            decimal iloscPrzedKorekta = decimal.Parse(wiersz["ilosc_przed_korekta"].ToString());
            decimal ilosc = decimal.Parse(wiersz["ilosc"].ToString());

            try
            {
                // If the correction lowered the quantity, the difference is released: 5 before and
                // 3 after free 2 on the corrected line's warehouse.
                if (iloscPrzedKorekta - ilosc > decimal.Zero)
                {
                    int artId = int.Parse(wiersz["art_id"].ToString());
                    int nrMagazynu = int.Parse(korygowana.Rows[0]["nr_magazynu_poz"].ToString());
                    SVSprzedaz sprzedaz = new SVSprzedaz();
                    // Each entry is "article|warehouse|quantity|Z|0".
                    sprzedaz.UsunRezerwacjeArtykuluNaMagazynie(
                        new string[] { artId.ToString() + "|" + nrMagazynu.ToString() + "|" + (iloscPrzedKorekta - ilosc).ToString() + "|Z|0" },
                        uzyt_id, sposob_podsumowania, filia_id, false, conn);
                }

                // reg_id is cleared before the partner is deleted. The recursive call passes
                // reg_id 0 and podsumuj false, so it goes one level deep and the summary runs
                // once.
                if (reg_id > 0)
                {
                    PgSqlCommand cmdRegId = new PgSqlCommand("update pozycja set reg_id=null where poz_id=:pid", conn);
                    cmdRegId.Parameters.AddWithValue("pid", poz_id);
                    cmdRegId.ExecuteNonQuery();
                    UsunPozycjeKorekty(doksp_id, reg_id, 0, uzyt_id, false, sposob_podsumowania, filia_id, conn);
                }

                UsunPozycje(poz_id, conn);
                // Writes a record of every deletion through the error log, using an empty
                // Exception.
                new SVLog().ZapiszBlad("Upz - UsunPozycjeKorekty",
                    string.Format("poz_id = {0}, reg_id = {1}, ilosc = {2}, doksp_id = {3}, data = {4}", poz_id, reg_id, ilosc, doksp_id, DateTime.Now),
                    new Exception());

                // The corrected line loses its flag only when no other correction refers to it.
                PgSqlCommand cmdKorekty = new PgSqlCommand("select 1 from pozycja where koryg_id=:kid", conn);
                cmdKorekty.Parameters.AddWithValue("kid", korygId);
                DbDataReader reader = cmdKorekty.ExecuteReader();
                if (!reader.HasRows)
                {
                    // 65407 is 65535 - 128, so bit 128 is cleared and the other low 16 bits are
                    // kept: 133 becomes 5.
                    PgSqlCommand cmdZnacznik = new PgSqlCommand("update pozycja set znacznik=(znacznik & 65407) where poz_id=:pid", conn);
                    cmdZnacznik.Parameters.AddWithValue("pid", korygId);
                    cmdZnacznik.ExecuteNonQuery();
                }
                reader.Close();

                if (podsumuj)
                {
                    // The summary runs against the corrected line's own document.
                    PodsumujKorekte(doksp_id, int.Parse(korygowana.Rows[0]["doksp_id"].ToString()), uzyt_id, conn);
                }
                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunPozycjeKorekty", "doksp_id=" + doksp_id.ToString() + " poz_id=" + poz_id.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Splits quantity do_zwrotu of sale line poz_id over its source deliveries, newest first,
        /// skipping quantity already returned. Each entry is "price|quantity|supplier|warehouse
        /// document", with numbers formatted in the current culture.
        /// </summary>
        internal List<string> ZwrocCeneZDostawyDlaSprzedazy(int poz_id, int art_id_w_zest, decimal do_zwrotu, decimal ilosc_juz_zwrocona, PgSqlConnection conn)
        {
            decimal cena = 0m;
            decimal ilosc = 0m;
            string kontrId = "";
            int artId = 0;
            string dokmagId = "";
            PgSqlCommand cmd = null;
            List<string> wynik = new List<string>();

            // For a set, only the sources of component art_id_w_zest are used.
            if (art_id_w_zest == 0)
            {
                // The price is taken in the delivery's rate as cena*kurs. Ordering by data_pz desc
                // takes the newest deliveries first.
                cmd = new PgSqlCommand(@"select cena*kurs as cena, pzr.ilosc, pz.kontr_id, pz.art_id, dm.dokmag_id from pozycja_zrodlo pzr, pozycja pz,
                        dokument_mag dm where pzr.pz_id=pz.poz_id
                                and pzr.poz_id=:pozid and pz.dokmag_id=dm.dokmag_id order by data_pz desc", conn);
                cmd.Parameters.AddWithValue("pozid", poz_id);
            }
            else
            {
                cmd = new PgSqlCommand(@"select cena*kurs as cena, pzr.ilosc, pz.kontr_id, pz.art_id, dm.dokmag_id
                            from pozycja_zrodlo pzr, pozycja pz, dokument_mag dm, poz_zrodlo_zestaw pzz
                                    where pzr.pz_id=pz.poz_id and pzz.pozzr_id=pzr.pozzr_id and pzz.art_id=:aid
                                        and pzr.poz_id=:pozid and pz.dokmag_id=dm.dokmag_id order by data_pz desc", conn);
                cmd.Parameters.AddWithValue("pozid", poz_id);
                cmd.Parameters.AddWithValue("aid", art_id_w_zest);
            }

            PgSqlDataReader reader = cmd.ExecuteReader();
            SVArtykul artykul = new SVArtykul();
            // Example with sources of 4 and 5, already returned 2, returning 6: the first gives
            // "|2|" and leaves 4, and the second covers those 4 and stops.
            while (reader.Read())
            {
                ilosc = decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString());
                cena = decimal.Parse(reader.GetValue(reader.GetOrdinal("cena")).ToString());
                artId = int.Parse(reader.GetValue(reader.GetOrdinal("art_id")).ToString());
                kontrId = reader.GetValue(reader.GetOrdinal("kontr_id")).ToString();
                dokmagId = reader.GetValue(reader.GetOrdinal("dokmag_id")).ToString();

                // The rest of this source covers everything left, so one final entry is added and
                // the loop ends.
                if (ilosc - ilosc_juz_zwrocona - do_zwrotu >= decimal.Zero)
                {
                    // An empty kontr_id, as a database null gives, falls back to the article's
                    // supplier.
                    if (kontrId == "")
                    {
                        kontrId = artykul.ZwrocIdDostawcyArtykulu(artId, conn).ToString();
                    }
                    wynik.Add(cena.ToString() + "|" + do_zwrotu.ToString() + "|" + kontrId + "|" + dokmagId);
                    break;
                }

                // This source was used up by earlier returns, so it is skipped and the remainder
                // carries on.
                if (ilosc_juz_zwrocona >= ilosc)
                {
                    ilosc_juz_zwrocona -= ilosc;
                }
                else
                {
                    // Only the part not yet returned is taken from this source, and the rest is
                    // left for older deliveries.
                    ilosc -= ilosc_juz_zwrocona;
                    ilosc_juz_zwrocona = decimal.Zero;
                    if (kontrId == "")
                    {
                        kontrId = artykul.ZwrocIdDostawcyArtykulu(artId, conn).ToString();
                    }
                    wynik.Add(cena.ToString() + "|" + ilosc.ToString() + "|" + kontrId + "|" + dokmagId);
                    do_zwrotu -= ilosc;
                }
            }
            // When the sources run out first, the entries cover less than do_zwrotu, and with no
            // sources the list is empty.
            reader.Close();
            return wynik;
        }
    }
}
