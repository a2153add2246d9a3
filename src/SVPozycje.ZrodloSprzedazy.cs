/*
 * Records which stock-receipt positions supplied each sale position and reads position lists for
 * delivery, return and remaining-stock screens. A sale is linked to a source through
 * ZapiszZrodloSprzedazy, which inserts a pozycja_zrodlo row and lowers the source's
 * ilosc_na_stanie. ZaktualizujPZDlaREGBezPary drives it over candidate sources from oldest to
 * newest, then recomputes the sale's average purchase price from all of its links. Write methods
 * run on a connection passed in by the caller, so any transaction belongs to the caller. Read
 * methods open their own connection with GetConnectionPostG and return DataTables, some filled in
 * row by row with extra lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {

        /// <summary>
        /// Finds sale positions whose sold quantity is not fully covered by source links. EXCEPT
        /// removes a row from the first query only when the second query produces an identical row,
        /// with the linked quantity summed in place of poz.ilosc. Example: a position sold 5 with
        /// links 3 and 2 sums to 5 and is removed; with only a link of 3 it stays with Amount 5.
        /// With no links, the LEFT JOIN makes the sum NULL, so the row stays. The extra filters
        /// exist only in the first query, and EXCEPT can only remove rows from it.
        /// </summary>
        internal List<Dtos.PositionSourceDto> ZnajdzPozycjeNieprzypisaneDoZrodla(PgSqlConnection conn)
        {
            string sql = @"SELECT
                poz.poz_id as PositionId,
                poz.art_id as ArtId,
                SUM (poz.ilosc) Amount,
                  a.prefiks as Prefiks,
                  a.indeks as Indeks,
                  D.numer as DocNumber,
                  poz.nr_magazynu_poz as StoreId,
                  D.data_wystawienia as Date
                FROM
                    mbiz.dokument_sp d
                LEFT OUTER JOIN kontrahent K ON d.kontr_id = K .kontr_id
                JOIN pozycja poz ON d.doksp_id = poz.doksp_id
                JOIN s_stawka_vat sv ON poz.nr_stawki_vat = sv.nr_stawki_vat
                JOIN artykul A ON poz.art_id = A .art_id
                WHERE
                    d.RODZAJ in ('F','G','R')
                AND d.status = 'W'
                AND POZ.STATUS = 'O'
                AND (d.znacznik & 32) <> 32
                    AND DATE (d.data_wystawienia) >= '2021/01/01'
                    AND DATE (d.data_wystawienia) <= '2024/12/31'
                AND A.RODZAJ <> 'U'
                AND ILOSC > 0
                GROUP BY
                    poz.poz_id, a.prefiks, a.indeks, d.numer, poz.nr_magazynu_poz, D.data_wystawienia
                EXCEPT
                    SELECT
                        poz.poz_id,
                        poz.art_id,
                        SUM (pzr.ilosc) ilosc,
                a.prefiks,
                  a.indeks,
                  d.numer,
                  poz.nr_magazynu_poz,
                  D.data_wystawienia
                    FROM
                        mbiz.dokument_sp d
                    LEFT OUTER JOIN kontrahent K ON d.kontr_id = K .kontr_id
                    JOIN pozycja poz ON d.doksp_id = poz.doksp_id
                    JOIN s_stawka_vat sv ON poz.nr_stawki_vat = sv.nr_stawki_vat
                    JOIN artykul A ON poz.art_id = A .art_id
                    LEFT OUTER JOIN POZYCJA_ZRODLO pzr ON POZ.POZ_ID = PZR.POZ_ID
                    WHERE
                        d.RODZAJ in ('F','G','R')
                    AND d.status = 'W'
                    AND POZ.STATUS = 'O'
                    AND (d.znacznik & 32) <> 32
                    GROUP BY
                        poz.poz_id,  a.prefiks, a.indeks, d.numer, poz.nr_magazynu_poz, D.data_wystawienia;";
            // Dapper maps the result columns onto PositionSourceDto by the aliases of the first
            // SELECT, because EXCEPT takes its column names from that side.
            return conn.Query<Dtos.PositionSourceDto>(sql).ToList();
        }

        /// <summary>
        /// Passes zero for zest_id and art_id, so no poz_zrodlo_zestaw row is written.
        /// </summary>
        internal void ZapiszZrodloSprzedazy(int poz_id, int pz_id, DateTime data_pz, decimal ilosc, PgSqlConnection conn)
        {
            ZapiszZrodloSprzedazy(poz_id, pz_id, data_pz, ilosc, 0, 0, conn);
        }

        /// <summary>
        /// Links sale position poz_id to source position pz_id for ilosc units in three or four
        /// commands on the same connection. The commands are not atomic by themselves; the caller
        /// supplies any transaction. Any failure is logged and rethrown.
        /// </summary>
        public void ZapiszZrodloSprzedazy(int poz_id, int pz_id, DateTime data_pz, decimal ilosc, int zest_id, int art_id, PgSqlConnection conn)
        {
            try
            {
                // The key is taken from the sequence before the insert so the same value can also
                // go into poz_zrodlo_zestaw without reading it back.
                PgSqlCommand cmd = new PgSqlCommand("select nextval('pozycja_zrodlo_pozzr_id_seq')", conn);
                int pozzr_id = int.Parse( cmd.ExecuteScalar().ToString());
                
                
                int pzID = pz_id;
                int posID = poz_id;
                int artID = art_id;
                cmd = new PgSqlCommand("insert into pozycja_zrodlo(pozzr_id, poz_id, pz_id, data_pz, ilosc)\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tvalues(:pozzr_id, :poz_id, :pz_id, :data_pz, :ilosc)", conn);
                cmd.Parameters.AddWithValue("pozzr_id", pozzr_id);
                cmd.Parameters.AddWithValue("poz_id", posID);
                cmd.Parameters.AddWithValue("pz_id", pzID);
                cmd.Parameters.AddWithValue("data_pz", data_pz);
                cmd.Parameters.AddWithValue("ilosc", ilosc);
                cmd.ExecuteNonQuery();

                // Here pz_id identifies the source position, so stock is taken from the delivery
                // line and not from the sale. Example: a source holding 10 linked for 4 is left
                // with 6.
                cmd = new PgSqlCommand("update pozycja set \r\n" +
					"\t\t\t\t\tilosc_na_stanie=ilosc_na_stanie-:ilosc, data_zmiany_stanu=current_timestamp\r\n" +
					"\t\t\t\t\t\twhere poz_id=:pz_id", conn);
                cmd.Parameters.AddWithValue("ilosc", ilosc);
                cmd.Parameters.AddWithValue("pz_id", pzID);
                cmd.ExecuteNonQuery();

                // The set row is written only when both ids are positive.
                // ZaktualizujPZDlaREGBezPary passes zest_id 0, so it never writes one.
                if (zest_id > 0 && art_id > 0)
                {
                    cmd = new PgSqlCommand("insert into poz_zrodlo_zestaw(zest_id, pozzr_id, art_id) values (:zest_id, :pozzr_id, :art_id)", conn);
                    cmd.Parameters.AddWithValue("zest_id", zest_id);
                    cmd.Parameters.AddWithValue("pozzr_id", pozzr_id);
                    cmd.Parameters.AddWithValue("art_id", artID);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZapiszZrodloSprzedazy", "", ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }        
        }

        /// <summary>
        /// Spreads ilosc of sale position poz_id across source positions of the same article in
        /// warehouse nr_magazynu, oldest issue date first, then stores the weighted purchase price
        /// on the sale position. Candidates come from warehouse documents of the listed kinds and
        /// must have positive stock. A candidate that another position on its document points to
        /// through reg_id is kept only if its stock minus ilosc stays at least that other
        /// position's stock. A candidate with no such reference is always kept.
        /// </summary>
        internal void ZaktualizujPZDlaREGBezPary(int art_id, decimal ilosc, int poz_id, int nr_magazynu, PgSqlConnection conn)
        { 
            //z marszu wyszukaj wszystkie pozycje bez rgul czyli magazynowe  //wg daty wzaczynając od najstarszej
            try
            {
                PgSqlCommand cmd = new PgSqlCommand("select p.ilosc_na_stanie, p.poz_id, d.data_wystawienia, d.dokmag_id\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tfrom pozycja p, dokument_mag d \r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\twhere d.dokmag_id=p.dokmag_id and d.rodzaj in ('P','B','A','(') and p.art_id=:artid and p.ilosc_na_stanie>0 and d.nr_magazynu=:nrm\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\tand (exists (select * from pozycja where dokmag_id=p.dokmag_id and p.poz_id=reg_id and p.ilosc_na_stanie- :ilosc >=ilosc_na_stanie)\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\tor not exists (select * from pozycja where dokmag_id=p.dokmag_id and p.poz_id=reg_id)) order by data_wystawienia", conn);
                cmd.Parameters.AddWithValue("artid", art_id);
                cmd.Parameters.AddWithValue("nrm", nr_magazynu);
                cmd.Parameters.AddWithValue("ilosc", ilosc);

                PgSqlDataReader reader = cmd.ExecuteReader();

                decimal il = ilosc;
                // When there is no candidate, the method logs and throws a plain Exception. The
                // outer catch then logs a second time and rethrows.
                if (!reader.HasRows)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZaktualizujPZDlaREGBezPary", "art_id= " + art_id.ToString() + "nr_mag =" + nr_magazynu.ToString() + " ilość REG <= ilość artykulu dla REG", null);
                    throw new Exception();
                }
                // All rows are buffered and the reader is closed first, so the inserts and updates
                // in the loop run with no reader open on the connection.
                List<Tuple<decimal, int, DateTime, int>> zrodla = new List<Tuple<decimal, int, DateTime, int>>();
                while (reader.Read())
                {
                    zrodla.Add(Tuple.Create(
                        decimal.Parse(reader.GetValue(reader.GetOrdinal("ilosc_na_stanie")).ToString()),
                        int.Parse(reader.GetValue(reader.GetOrdinal("poz_id")).ToString()),
                        DateTime.Parse(reader.GetValue(reader.GetOrdinal("data_wystawienia")).ToString()),
                        int.Parse(reader.GetValue(reader.GetOrdinal("dokmag_id")).ToString())));
                }
                reader.Close();
                foreach (Tuple<decimal, int, DateTime, int> z in zrodla)
                {
                    decimal ilosc_dost_pz=z.Item1;
                    int poz_dost_id=z.Item2;
                    DateTime data_pz=z.Item3;
                    int pzid=z.Item4;
                    // Worked example: for il = 7 with sources of 5 and then 10, the first takes
                    // the else branch and records 5, leaving 2. The second satisfies 10 - 2 > 0,
                    // records 2 and stops. A source exactly equal to il goes to the else branch,
                    // records all of it and breaks at zero. If the candidates run out first, the
                    // loop ends with the leftover il not recorded.
                    if (ilosc_dost_pz - il > 0)
                    {
                        ZapiszZrodloSprzedazy(poz_id, poz_dost_id, data_pz, il, 0, art_id, conn);
                        break;
                    }
                    else
                    {
                        ZapiszZrodloSprzedazy(poz_id, poz_dost_id, data_pz, ilosc_dost_pz, 0, art_id, conn);
                        il = il - ilosc_dost_pz;
                        if (il == 0)
                            break;
                        continue;
                    }
                }
                reader.Close();
                //aktualizacja sredniej ceny zakupu

                cmd = new PgSqlCommand("select round(sum(cena*kurs*pzr.ilosc)/sum(pzr.ilosc),2) from \r\n" +
					"\t\t\t\t\t\t\t\t\t\tpozycja pz, pozycja_zrodlo pzr, dokument_mag dm where pz.poz_id=pzr.pz_id and \r\n" +
					"\t\t\t\t\t\t\t\t\t\tdm.dokmag_id=pz.dokmag_id and\tpzr.poz_id=:pid", conn);
                // Averages cena*kurs over every link of this sale position, weighted by linked
                // quantity and rounded to 2 places. Links recorded earlier are included. Example:
                // 2 units at 10.00 and 3 at 12.00, both at rate 1, give (20 + 36) / 5 = 11.20.
                cmd.Parameters.AddWithValue("pid", poz_id);
                object ob=cmd.ExecuteScalar();
                decimal cena = 0;
                // When the position has no links, the SUM gives NULL, cena stays 0, and 0 is
                // written.
                if (ob != null && ob.ToString() != "")
                {
                    cena = decimal.Parse(ob.ToString()); 
                }

                cmd = new PgSqlCommand("update pozycja set srednia_cena_zakupu=:cena where poz_id=:pid", conn);
                cmd.Parameters.AddWithValue("cena", cena);
                cmd.Parameters.AddWithValue("pid", poz_id);
                cmd.ExecuteNonQuery();
                }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZaktualizujPZDlaREGBezPary", "art_id=" + art_id.ToString(), ex);
                throw;
            }
        }


        /// <summary>
        /// Loads the open positions of sale document dok_id whose zrodlo is F or P. Each row is
        /// joined to its article and to the stock row of the position's own warehouse. Each row
        /// then gets its warehouse-document number and, in the komis case, a location name. The
        /// result is a copy sorted by data_modyfikacji.
        /// </summary>
        public DataTable ZwrocPozycjeDokumentuDostawy(int dok_id, int poz_id_dost, bool komis, bool tylkoPzd)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                string s = "";

                // The SQL fragment and the pozid parameter depend on the same test, so they must
                // change together. A value of zero or less means no filter.
                if (poz_id_dost > 0)
                {
                    s = " and poz.poz_id=:pozid";
                }

                string sft = "";
                // tylkoPzd keeps only positions that have no warehouse document yet.
                if (tylkoPzd)
                {
                    sft = " and poz.dokmag_id is null ";
                }

                DataSet ds = new DataSet();
                // numer_pz starts as an empty placeholder column that the loop fills. The barcode
                // subquery returns one type-prefixed MP or PBR code through limit 1 with no ORDER
                // BY, so when both exist the database picks which one comes back.
                PgSqlCommand cmdSelect = new PgSqlCommand("select \r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tpoz.*,art.prefiks,art.indeks,art.nazwa, art.rodzaj,\r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tart.nr_waluty_bazowej, art.nr_waluty_zbytu,\r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tart.podstawowa_cena_zbytu,art.cena_bazowa, art.rotacja,\r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tM.NR_MAGAZYNU, M.STAN_CALKOWITY,M.STAN_REZERWACJI, M.STAN_WZ, \r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tM.LOKALIZACJA, M.STAN_MINIMALNY, M.STAN_MAKSYMALNY, M.CENA_ZAKUPU_OSTATNIA, \r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tM.CENA_ZAKUPU_FIFO, M.CENA_ZAKUPU_SREDNIA, \r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tM.STAN_DOSTAWY, \r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tM.MAG_ID, M.STAN_ZAMAWIANY, M.STAN_ZAMOWIONY, \r\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\tM.DATA_PIERWSZEJ_PZ,\r\n" +
                                                    "M.stan_minimalny,\r\n" +
                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\tcoalesce(pcz.cena_zbytu,0) cena_zbytu,\r\n" +
													"\t\t\t\t\t\t\t\t\t\t\t\t\t'' as numer_pz, poz.data_modyfikacji, poz.znacznik,\t\r\n"+
                                                    @"(select kod_kreskowy from (
select kod_kreskowy  from (
select art_id, (typ || kod_kreskowy)  kod_kreskowy from artykul_kodkreskowy where art_id = poz.art_id and typ = 'MP'
union all
select art_id, (typ || kod_kreskowy) kod_kreskowy  from artykul_kodkreskowy where art_id = poz.art_id and typ = 'PBR'
)a limit 1) b ) "+
							@"
												from 
													pozycja poz left outer join pozycja_dostawa_ceny_zbytu pcz on poz.poz_id = pcz.poz_id join 
													artykul art on poz.art_id = art.art_id  join magazyn m on art.art_id = m.art_id 
													and poz.NR_MAGAZYNU_POZ = m.nr_magazynu 
											where 	
													status = 'O' 
													and zrodlo in ('F','P')
													and poz.doksp_id =:did " + s + sft
                    , conn);
                cmdSelect.Parameters.AddWithValue("did", dok_id);
                if (poz_id_dost > 0)
                    cmdSelect.Parameters.AddWithValue("pozid", poz_id_dost);
                PgSqlDataAdapter da = new PgSqlDataAdapter(cmdSelect);
                
                da.Fill(ds);

                //okreslenie nr pz
                PgSqlCommand cmd = new PgSqlCommand("select numer, obsluga_terminali from dokument_mag dm join s_magazyn m on dm.nr_magazynu = m.nr_magazynu where dokmag_id=:dmid", conn);

                // The parameter is declared once with an Int type and only its value changes for
                // each row, so one command object serves the whole loop.
                cmd.Parameters.Add("dmid",PgSqlType.Int);

				PgSqlCommand cmdNazwaLokalizacji = new PgSqlCommand("select nazwa from mag_lokalizacja ml, s_lokalizacja sl where sl.lokalizacja_id=ml.lokalizacja_id and ml.mag_id=:magid and sl.komis='T'", conn);
				// The starting value 1 is always replaced with the row's mag_id before this
				// command runs.
				cmdNazwaLokalizacji.Parameters.AddWithValue("magid", 1);

				// Only non-null numbers are cached, keyed by poz_id. A lookup that finds no row or
				// a NULL number is repeated for later rows.
				Dictionary<int, string> dicPZNumerow = new Dictionary<int, string>();		//pozid, pznr
				// Holds the flag from the most recent document lookup. It carries over to later
				// rows whose number came from the cache or whose lookup found no document.
				bool? terminale = null;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    int pozId = row["poz_id"].ToInt();
                    string pzNr = "";

					if (!dicPZNumerow.TryGetValue(pozId, out pzNr))
					{
						cmd.Parameters["dmid"].Value = row["dokmag_id"];

						using (PgSqlDataReader reader = cmd.ExecuteReader())
						{
							if (reader.Read())
							{
								if (!reader.IsDBNull(0))
								{
									pzNr = reader.GetString(0);
									dicPZNumerow[pozId] = pzNr;
								}

								terminale = !reader.IsDBNull(1) && reader.GetString(1) == "T";
							}
						}
					}

                    row["numer_pz"] = pzNr;

                    // Applies only when komis is requested and the last looked-up warehouse
                    // handles terminals. lokalizacja is cleared, then set to the komis location
                    // name for this stock row when the scalar is not empty.
                    if (komis && terminale != null && terminale.Value)
                    {
                        row["lokalizacja"] = "";
                        cmdNazwaLokalizacji.Parameters["magid"].Value = row["mag_id"];

                        var obj = cmdNazwaLokalizacji.ExecuteScalar();
                        if (obj.IsNotEmpty())
                            row["lokalizacja"] = obj;
                    }//if
                }//for
                
                // Marks the row edits as unchanged in the source table. The rows copied into dt
                // below are added as new rows regardless.
                ds.AcceptChanges();

                // An empty filter returns all rows sorted ascending by data_modyfikacji. They are
                // copied into a schema clone so the returned table itself is in that order.
                DataRow[] rows = ds.Tables[0].Select("", "data_modyfikacji");

                DataTable dt = ds.Tables[0].Clone();

                foreach (DataRow row in rows)
                    dt.Rows.Add(row.ItemArray);

                return dt;
            }
        }

        /// <summary>
        /// Returns the open positions of warehouse document dokWzd_id, each joined through
        /// pozycja_zrodlo to its source position and that source's warehouse document. A position
        /// with several links therefore appears once per link. ilosc_dostepna is free stock plus
        /// the position's own quantity. Example: total 20, reserved 3, wz 2 and ilosc 4 give 19.
        /// </summary>
        public DataTable ZwrocPozycjeDokumentuZwrotu(int dokWzd_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
				try
				{
					PgSqlCommand cmdSelect = new PgSqlCommand("select poz.poz_id,art.art_id,art.prefiks,art.indeks,art.nazwa,dm.nr_magazynu,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tart.nr_stawki_vat,poz.ilosc,poz.ilosc as ilosc_na_stanie, poz.cena,dm.dokmag_id as dokpz_id,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tpoz.dokmag_id, dm.data_wprowadzenia,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tdm.numer, pozzr.poz_id pozzr_id, art.rodzaj,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tmag.stan_calkowity - mag.stan_rezerwacji - mag.stan_wz  + poz.ilosc as ilosc_dostepna,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tpoz.zrodlo, dm.nr_fakt_dostawcy,ds.numer as numer_zd, dm.rodzaj dok_rodzaj,dm.kontr_id,poz.reg_id ,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tart.nr_waluty_bazowej, art.nr_waluty_zbytu,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tart.podstawowa_cena_zbytu,art.cena_bazowa , dm.znacznik_mag, coalesce(ds.doksp_id, 0) as doksp_id \r\n" +
					"\t\t\t\t\t\t\t\t\tfrom pozycja poz left outer join dokument_sp ds on poz.doksp_id = ds.doksp_id, \r\n" +
					"\t\t\t\t\t\t\t\t\t\tpozycja pozzr,artykul art,\r\n" +
					"\t\t\t\t\t\t\t\t\t\tdokument_mag dm,pozycja_zrodlo pz,magazyn mag\r\n" +
					"\t\t\t\t\t\t\t\t\twhere poz.poz_id = pz.poz_id\t\t\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\tand mag.nr_magazynu = dm.nr_magazynu\t\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\tand poz.art_id = mag.art_id\t\t\t\t\t\t\t  \r\n" +
					"\t\t\t\t\t\t\t\t\t\t\tand pz.pz_id = pozzr.poz_id\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\tand pozzr.dokmag_id = dm.dokmag_id\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\tand poz.art_id = art.art_id\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\tand poz.status = 'O' and poz.dokmag_id = :did", conn);
					cmdSelect.Parameters.AddWithValue("did", dokWzd_id);
                    PgSqlDataAdapter da = new PgSqlDataAdapter(cmdSelect);
                    da.Fill(ds);
					//W PRZYPADKU STARYCH DOKUMENTÓW Z NUMEREM1406 W PZ 
					//sprawdz numer faktury dostawcy
					SVDokument dokument = new SVDokument();
					// Replaces the supplier invoice number for sources whose document kind is
					// neither P nor A and whose znacznik_mag is not "16". It does this through the
					// pipe-separated result of ZwrocZrodlowePZ: "B" in the first field gives
					// "brak", otherwise the fifth field is used. Kind A is resolved through
					// ZwrocNumerFakturyDostawcy. P rows keep the value from the query.
					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						if (dr["dok_rodzaj"].ToString() != "P" & dr["znacznik_mag"].ToString() != "16" & dr["dok_rodzaj"].ToString() != "A")
						{
							string[] dane = SVDostawa.ZwrocZrodlowePZ(int.Parse(dr["art_id"].ToString()), int.Parse(dr["pozzr_id"].ToString()), 0, "", conn).Split('|');
							if (dane[0] == "B")
								dr["nr_fakt_dostawcy"] = "brak";
							else
								dr["nr_fakt_dostawcy"] = dane[4];
						}
						if (dr["dok_rodzaj"].ToString() == "A")
						{
							string[] doksp = dokument.ZwrocNumerFakturyDostawcy(int.Parse(dr["pozzr_id"].ToString()), dr["kontr_id"].ToInt(), dr["art_id"].ToInt(), decimal.Parse(dr["cena"].ToString()), dr["dok_rodzaj"].ToString(), conn);
							dr["nr_fakt_dostawcy"] = doksp[0];
						}
					}
					ds.Tables[0].AcceptChanges();
					return ds.Tables[0];
				}
				catch (Exception e)
				{
					SVLog log = new SVLog();
					log.ZapiszBlad("ZwrocPozycjeDokumentuZwrotu", "dok_id=" + dokWzd_id.ToString(), e);
					// Any failure, including one in the per-row lookups, is logged and turned into
					// null, so callers must check for null.
					return null;
				}
            }
        }


		/// <summary>
		/// Does the same as ZwrocPozycjeDokumentuZwrotu for several warehouse documents at once and
		/// adds extra position columns. The ids are written into the SQL text as a literal IN list,
		/// not passed as parameters.
		/// </summary>
		public DataTable ZwrocPozycjeDokumentuZwrotuTowrzenieZD(int[] dokWzd_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				string sDokmagId=" ";
				foreach (int id in dokWzd_id)
				{
					 sDokmagId+=id.ToString()+",";
				}
				// Drops the trailing comma. Example: [5, 9] becomes " 5,9". An empty array leaves
				// an empty IN list; PostgreSQL rejects it inside the try, so the method returns
				// null.
				sDokmagId=sDokmagId.Substring(0,sDokmagId.Length-1);
				DataSet ds = new DataSet();
				try
				{
					PgSqlCommand cmdSelect = new PgSqlCommand("select poz.poz_id,art.art_id,art.prefiks,art.indeks,art.nazwa,dm.nr_magazynu,\r\n" +
					@"				poz.zmieniona_nazwa, poz.wartosc_vat,art.nr_stawki_vat,poz.ilosc,poz.ilosc as ilosc_na_stanie, poz.cena,dm.dokmag_id as dokpz_id,
										poz.dokmag_id, dm.data_wprowadzenia,
										dm.numer, pozzr.poz_id pozzr_id, art.rodzaj as rodzaj_art,
										poz.docelowo,poz.nr_magazynu_poz, poz.status,
										mag.stan_calkowity - mag.stan_rezerwacji - mag.stan_wz  + poz.ilosc as ilosc_dostepna,
										poz.zrodlo, dm.nr_fakt_dostawcy,ds.numer as numer_zd, dm.rodzaj dok_rodzaj,dm.kontr_id,poz.reg_id ,
										art.nr_waluty_bazowej, art.nr_waluty_zbytu,
										art.podstawowa_cena_zbytu,art.cena_bazowa , dm.znacznik_mag, coalesce(ds.doksp_id, 0) as doksp_id
									 from pozycja poz left outer join dokument_sp ds on poz.doksp_id = ds.doksp_id,
											pozycja pozzr,artykul art,
				dokument_mag dm,pozycja_zrodlo pz,magazyn mag
                         where poz.poz_id = pz.poz_id
					         and mag.nr_magazynu = dm.nr_magazynu
							and poz.art_id = mag.art_id
							 and pz.pz_id = pozzr.poz_id
							 and pozzr.dokmag_id = dm.dokmag_id
							 and poz.art_id = art.art_id
							 and poz.status = 'O' and poz.dokmag_id in ( "+ sDokmagId+" )", conn);

					PgSqlDataAdapter da = new PgSqlDataAdapter(cmdSelect);
					da.Fill(ds);
					//W PRZYPADKU STARYCH DOKUMENTÓW Z NUMEREM1406 W PZ 
					//sprawdz numer faktury dostawcy
					SVDokument dokument = new SVDokument();
					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						if (dr["dok_rodzaj"].ToString() != "P" & dr["znacznik_mag"].ToString() != "16" & dr["dok_rodzaj"].ToString() != "A")
						{
							string[] dane = SVDostawa.ZwrocZrodlowePZ(int.Parse(dr["art_id"].ToString()), int.Parse(dr["pozzr_id"].ToString()), 0, "", conn).Split('|');
							if (dane[0] == "B")
								dr["nr_fakt_dostawcy"] = "brak";
							else
								dr["nr_fakt_dostawcy"] = dane[4];
						}
						if (dr["dok_rodzaj"].ToString() == "A")
						{
							string[] doksp = dokument.ZwrocNumerFakturyDostawcy(int.Parse(dr["pozzr_id"].ToString()), dr["kontr_id"].ToInt(), dr["art_id"].ToInt(), decimal.Parse(dr["cena"].ToString()), dr["dok_rodzaj"].ToString(), conn);
							dr["nr_fakt_dostawcy"] = doksp[0];
						}
					}
					ds.Tables[0].AcceptChanges();
					return ds.Tables[0];
				}
				catch (Exception e)
				{
					SVLog log = new SVLog();
					log.ZapiszBlad("ZwrocPozycjeDokumentuZwrotu", "dok_id=" + dokWzd_id.ToString(), e);
					return null;
				}
			}
		}

        /// <summary>
        /// Lists the positions on warehouse document dokmag_id that still have unblocked stock.
        /// ilosc is stock minus blocked, for example 10 - 4 = 6, and cena is converted by the
        /// document rate and rounded to 2 places. ilosc_dostepna is the free stock of the article
        /// in that warehouse.
        /// </summary>
        public DataTable ZwrocPozycjePozostaleNaPZ(int dokmag_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                PgSqlCommand cmdSelect = new PgSqlCommand("select poz.art_id,poz.poz_id as pozzrid, poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada as ilosc,round(poz.cena * dm.kurs,2) as cena, \r\n" +
					"\t\t\t\t\t\tdm.numer,dm.dokmag_id,dm.data_wprowadzenia,mag.nr_magazynu,\r\n" +
					"\t\t\t\t\t\tmag.stan_calkowity - mag.stan_rezerwacji - mag.stan_wz as ilosc_dostepna, poz.reg_id\r\n" +
					"\t\t\t\t\tfrom pozycja poz ,dokument_mag dm,magazyn mag\r\n" +
					"\t\t\t\t\t\twhere poz.art_id = mag.art_id\r\n" +
					"\t\t\t\t\t\t  and mag.nr_magazynu = dm.nr_magazynu\r\n" +
					"\t\t\t\t\t\t  and poz.dokmag_id = dm.dokmag_id\r\n" +
					"\t\t\t\t\t\t  and poz.ilosc_na_stanie-poz.ilosc_na_stanie_blokada > 0\r\n" +
					"\t\t\t\t\t\t  and poz.status = 'O' and dm.dokmag_id = :did", conn);

                cmdSelect.Parameters.AddWithValue("did", dokmag_id);

                PgSqlDataAdapter da = new PgSqlDataAdapter(cmdSelect);
                da.Fill(ds);

                return ds.Tables[0];
            }

        }


        /// <summary>
        /// Usuwa ręczną pozycję oczekującą na zakupie, usuwa jej rezerwację!
        /// </summary>
        public bool UsunPozycjeOczekujaca(int poz_id, int uzyt_id, int sposob_podsumowania, int filia_id)
        {
            // Opens a connection for the overload that does the work and disposes it when the call
            // returns.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return UsunPozycjeOczekujaca(poz_id, uzyt_id, sposob_podsumowania, filia_id, conn);
            }
        }

        /// <summary>
        /// Usuwa ręczną pozycję oczekującą na zakupie, usuwa jej rezerwację!
        /// </summary>
        public bool UsunPozycjeOczekujaca(int poz_id, int uzyt_id, int sposob_podsumowania, int filia_id, PgSqlConnection conn)
        {
            // The steps run in order: read the position, release its reservation, record the
            // deletion for the user, then delete the row. Nothing here rolls back the earlier
            // steps if a later one fails, unless the caller's connection carries a transaction.
            try
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter("select p.art_id, p.ilosc, nr_magazynu_poz \r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\tfrom pozycja p\r\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere poz_id=:pid", conn);
                da.SelectCommand.Parameters.AddWithValue("pid", poz_id);
                DataSet ds = new DataSet();
                da.Fill(ds);
                // A position that no longer exists counts as already removed and reports success.
                if (ds.Tables[0].Rows.Count == 0)
                    return true;
                DataRow r = ds.Tables[0].Rows[0];
                int art_id = int.Parse(r["art_id"].ToString());
                decimal ilosc = decimal.Parse(r["ilosc"].ToString());
                int nr_magazynu = int.Parse(r["nr_magazynu_poz"].ToString());
                SVSprzedaz sp = new SVSprzedaz();
                // The reservation to release is passed as one pipe-separated entry built from the
                // position's article, warehouse and quantity.
                sp.UsunRezerwacjeArtykuluNaMagazynie(new string[] { art_id.ToString() + "|" + nr_magazynu.ToString() + "|" + ilosc.ToString() + "|D|0" }, uzyt_id, sposob_podsumowania, filia_id, false, conn);
                //zapisz skasowaną pozycję rezerwacji usera
                sp.ZapiszSkasowanaPozycjeRez(poz_id, uzyt_id, 0, conn);
                UsunPozycje(poz_id, conn);

                // Writes an audit entry through the error log with a new, unthrown Exception. This
                // happens after every successful removal.
                new SVLog().ZapiszBlad("Upz - UsunPozycjeOczekujaca", $"poz_id = {poz_id}, art_id = {art_id}, ilosc = {ilosc}, nr_mag = {nr_magazynu}, data = {DateTime.Now}", new Exception());

                return true;
            }
            catch (Exception e)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunPozycjeOczekujaca", "poz_id="+ poz_id.ToString(), e);
                // Any exception is logged and reported as false instead of being rethrown.
                return false;
            }
        }
    }
}
