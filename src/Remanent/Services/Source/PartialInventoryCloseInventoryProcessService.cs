/*
 * Closes a partial-inventory minus warehouse document in one database transaction. For each
 * position it lowers total and reserved stock, and does the same for a linked regeneration
 * article. It then assigns the source of sale, refreshes FIFO and average prices, and resets
 * prices that are not fixed. Finally it marks the document issued, records history and summarises
 * it. A second entry point runs PzK document creation on its own connection and transaction, and
 * both report failure by logging and returning false or -1 instead of throwing.
 */
using Devart.Data.PostgreSql;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    public class PartialInventoryCloseInventoryProcessService
    {
        /// <summary>
        /// Shared by both public methods: one creates the PzK document, the other lifts consignment
        /// inventory locks.
        /// </summary>
        private readonly SVRemanentRynek _remOrigin;
        public PartialInventoryCloseInventoryProcessService()
        {
            _remOrigin = new SVRemanentRynek();
        }

        /// <summary>
        /// Returns true once UtworzPzKRemRyn has run and the transaction is committed. Any
        /// exception is rolled back, logged with the document id and turned into false, so callers
        /// never see it.
        /// </summary>
        public bool GeneratePzKRemRyn(int doksp_id, string numer, int filia_id, int sposob_podsumowania, string stacja, int uzyt_id)
        {
            var sprz = new SVSprzedaz();

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                var transaction = conn.BeginTransaction();
                try
                {
                    _remOrigin.UtworzPzKRemRyn(doksp_id, numer, filia_id, sposob_podsumowania, stacja, uzyt_id, conn);
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    new SVLog().ZapiszBlad("UtworzPzKRem", "doksp_id=" + doksp_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Uproszczony remanent - pozycje zdefiniowane w poszczególnych lokalizacjach
        /// </summary>
        /// <param name="dok_id"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <param name="filia_id"></param>
        /// <param name="remanentKomisu"></param>
        /// <returns></returns>
        public int CloseInventoryMinus(int dok_id,
            int uzyt_id,
            int sposob_podsumowania,
            int filia_id,
            bool remanentKomisu)
        {

            var sv_ceny = new SVCeny();
            var sprz = new SVSprzedaz();
            var poz = new SVPozycje();
            var art = new SVArtykul();
            var svh = new SVHistoria();

            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                // Committed only after every position, the status change, the history entry and
                // the summary have gone through. An exception anywhere rolls back and the method
                // returns -1 instead of dok_id.
                var transaction = conn.BeginTransaction();
                try
                {
                    // When regeneration control is off, both regeneration ids stay 0, so the
                    // regeneration stock and price steps below are skipped for every position.
                    bool sprCzyReg = sprz.SprawdzKontroleReg(conn);
                    DataTable dt = GetInformationsFromDocument(dok_id, conn).Tables[0];
                    foreach (DataRow row in dt.Rows)
                    {
                        int art_id = int.Parse(row["art_id"].ToString());
                        int mag_id = int.Parse(row["nr_magazynu_poz"].ToString());
                        int artp_id = int.Parse(row["poz_id"].ToString());
                        decimal ilosc = decimal.Parse(row["ilosc"].ToString());

                        int art_reg_id = 0;
                        if (!row.IsNull("regeneracja_id") & sprCzyReg)
                            art_reg_id = int.Parse(row["regeneracja_id"].ToString());

                        int cregid = 0;
                        if (!row.IsNull("reg_id") & sprCzyReg)
                            cregid = int.Parse(row["reg_id"].ToString());



                        // Example: stan_calkowity 10 and stan_rezerwacji 4 with ilosc 3 become 7
                        // and 1 in the position's warehouse.
                        UpdateQuantity(conn, transaction, ilosc, mag_id, art_id);

                        // Runs only when the article names a regeneration article and the position
                        // links to a regeneration position; the regeneration article then loses
                        // the same quantity.
                        if (art_reg_id > 0 && cregid > 0)
                        {
                            UpdateQuantity(conn, transaction, ilosc, mag_id, art_reg_id);
                        }

                        SVRemanentRynek.AssignSourceOfSale(remanentKomisu, conn, artp_id, mag_id, art_reg_id, cregid, ilosc, uzyt_id);

                        art.AktualizujCenyFifo_Sr(art_id, mag_id, conn);

                        // Only positions without a fixed price ('N') take the average purchase
                        // price, while the linked regeneration position below is repriced
                        // regardless of its own flag.
                        if (row["sztywna_cena"].ToString() == "N")
                        {
                            UpdateAveragePrice(conn, transaction, artp_id);
                        }

                        if (art_reg_id > 0 && cregid > 0)
                        {
                            UpdateAveragePrice(conn, transaction, cregid);
                        }

                    }
                    // Status 'W' and the issue date are set only after all positions are
                    // processed, inside the same transaction.
                    UpdateDocumentMagStatus(conn, transaction, dok_id);

                    SaveActionInHistory(dok_id, uzyt_id, svh);
                    sprz.PodsumujDokument(dok_id, true, sposob_podsumowania, uzyt_id, conn);

                    // For consignment inventories the locks are lifted last, still before the
                    // commit.
                    if (remanentKomisu)
                        _remOrigin.UsunBlokadyRemanentuKomisowego(conn);

                    transaction.Commit();
                    return dok_id;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    new SVLog().ZapiszBlad("ZamknijMinusRem", "", ex);
                    return -1;
                }
            }
        }

        private static DataSet GetInformationsFromDocument(int dok_id, PgSqlConnection conn)
        {
            // The NOT IN drops positions that another position of the same document points to
            // through reg_id, because such a position is reached through its parent's cregid
            // instead. Example: position 10 with reg_id 11 and position 11 return only row 10, and
            // position 11 is repriced while row 10 is handled.
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(@"SELECT p.poz_id, p.dokmag_id, p.art_id, p.nr_magazynu_poz, p.ilosc, p.cena, p.sztywna_cena, a.regeneracja_id, p.reg_id
                  FROM pozycja p, artykul a 
                  WHERE (p.art_id=a.art_id AND dokmag_id=@dokmagid) 
                  AND p.poz_id not in (SELECT reg_id FROM pozycja WHERE dokmag_id=@dokmagid AND reg_id IS NOT NULL)", conn);
            adapter.SelectCommand.Parameters.AddWithValue("@dokmagid", dok_id);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }

        private static void SaveActionInHistory(int dok_id, int uzyt_id, SVHistoria svh)
        {
            var ich = new List<string>();
            ich.Add("status=W|Z");
            svh.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dok_id, ich);
        }

        private static void UpdateDocumentMagStatus(PgSqlConnection conn, IDbTransaction transaction, int docId)
        {
            const string query = "UPDATE dokument_mag SET status='W', data_wystawienia=current_timestamp WHERE dokmag_id= :docId";
            conn.Execute(query, new
            {
                docId
            }, transaction);
        }

        private static void UpdateQuantity(PgSqlConnection conn, IDbTransaction transaction, decimal quantity, int warehouseId, int articleId)
        {
            // Lowers total and reserved stock by the same amount. If no magazyn row matches the
            // article and warehouse, nothing is updated and no error is raised.
            const string query = "UPDATE magazyn SET stan_calkowity=stan_calkowity- :stan_calkowity, stan_rezerwacji=stan_rezerwacji- :stan_rezerwacji WHERE art_id = :aid AND nr_magazynu = :nrmag";

            conn.Execute(query, new
            {
                stan_calkowity = quantity,
                stan_rezerwacji = quantity,
                nrmag = warehouseId,
                aid = articleId
            }, transaction);
        }

        private static void UpdateAveragePrice(PgSqlConnection conn, IDbTransaction transaction, int pozid)
        {
            // srednia_cena_zakupu is read from the same pozycja row, so the position's price is
            // overwritten with its own stored average.
            const string query = @"update pozycja set cena=srednia_cena_zakupu where poz_id=:pid";
            conn.Execute(query, new
            {
                pid = pozid
            }, transaction);
        }
    }

}
