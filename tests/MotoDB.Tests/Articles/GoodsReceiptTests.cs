/*
 * Drives the internal goods-receipt steps of SVArtykul through reflection against the shared test
 * database, then checks the magazyn counters, the receipt line and the three purchase prices. It
 * seeds two receipt documents for one article, runs the stock step and then the price step on one
 * connection, and reads the results back through SQL, SVCeny and a private FIFO lookup. It ends by
 * zeroing stock on all lines and recalculating, which covers the fallback to the last price.
 */
using System;
using System.Reflection;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class GoodsReceiptTests
    {
        // The receipt steps are internal; the deliveries code calls them inside its own transaction.
        static void Call(SVArtykul sv, string name, params object[] args) =>
            typeof(SVArtykul).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sv, args);

        [Fact]
        public void ReceiptRaisesStockAndSetsLastFifoAndAveragePurchasePrices()
        {
            Db.Article(96301, "T9E", "PZ1");
            // Starting counters of 3 in total and 5 in delivery: receiving 2 units moves them
            // across, so total goes 3 + 2 = 5 and delivery 5 - 2 = 3.
            Db.Exec("update magazyn set stan_calkowity = 3, stan_dostawy = 5 where art_id = 96301");
            // Lines are removed before their documents, so the test can be rerun on the shared
            // database.
            Db.Exec("delete from pozycja where dokmag_id in (96299, 96300); delete from dokument_mag where dokmag_id in (96299, 96300)");
            // Receipt 96299 (January, rate 1, 3 units at 8, all in stock) is only there as older
            // stock for FIFO and the average; only 96300 (February, rate 2, 2 units at 5, none in
            // stock yet) is processed below.
            Db.Exec(@"insert into dokument_mag (dokmag_id, rodzaj, kurs, data_wystawienia) values (96299, 'P', 1, '2026-01-01'), (96300, 'P', 2, '2026-02-01');
                      insert into pozycja (dokmag_id, art_id, ilosc, cena, status, nr_magazynu_poz, ilosc_na_stanie) values
                      (96299, 96301, 3, 8, 'O', 1, 3), (96300, 96301, 2, 5, 'O', 1, 0)");
            var sv = new SVArtykul();
            using (PgSqlConnection c = sv.GetConnectionPostG())
            {
                Call(sv, "AktualizujStanyMagazynoweDostawa", 96300, 1, 0, 'N', false, true, c);
                Call(sv, "AktualizujCeny", 96300, 1, true, 1, "PZ/1", c);
            }
            Assert.Equal(5m, Db.Scalar<decimal>("select stan_calkowity from magazyn where art_id = 96301"));
            Assert.Equal(3m, Db.Scalar<decimal>("select stan_dostawy from magazyn where art_id = 96301"));
            // The first-receipt date takes the processed receipt's date, not the older 96299.
            Assert.Equal(new DateTime(2026, 2, 1), Db.Scalar<DateTime>("select data_pierwszej_pz from magazyn where art_id = 96301"));
            Assert.Equal(2m, Db.Scalar<decimal>("select ilosc_na_stanie from pozycja where dokmag_id = 96300"));
            // Last = 5 * rate 2; FIFO = oldest line with stock; average = (3*8 + 2*10) / 5.
            Assert.Equal(10m, Db.Scalar<decimal>("select cena_zakupu_ostatnia from magazyn where art_id = 96301"));
            Assert.Equal(8m, Db.Scalar<decimal>("select cena_zakupu_fifo from magazyn where art_id = 96301"));
            Assert.Equal(8.8m, Db.Scalar<decimal>("select cena_zakupu_srednia from magazyn where art_id = 96301"));
            // SVCeny reads back the same stored average and FIFO for warehouse 1.
            Assert.Equal(8.8m, new SVCeny().ZwrocCeneSredniaArt(96301, 1, null));
            Assert.Equal(8m, new SVCeny().ZwrocCeneFIFOArt(96301, 1, null));
            using (PgSqlConnection c = sv.GetConnectionPostG())
            {
                var fifo = typeof(SVArtykul).GetMethod("ZwrocCeneFifoArt", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.Equal(8m, fifo.Invoke(sv, new object[] { 96301, 1, c }));
                // For warehouse 96499, where nothing was received, the lookup returns 0 instead of
                // throwing.
                Assert.Equal(0m, fifo.Invoke(sv, new object[] { 96301, 96499, c }));
            }

            // With no stock left on any receipt, FIFO and average fall back to the last price.
            Db.Exec("update pozycja set ilosc_na_stanie = 0 where art_id = 96301");
            // AktualizujCenyFifo_Sr is public and recalculates FIFO and average on their own,
            // which gives the last price 10 here.
            using (PgSqlConnection c = sv.GetConnectionPostG()) sv.AktualizujCenyFifo_Sr(96301, 1, c);
            Assert.Equal(10m, Db.Scalar<decimal>("select cena_zakupu_fifo from magazyn where art_id = 96301"));
            Assert.Equal(10m, Db.Scalar<decimal>("select cena_zakupu_srednia from magazyn where art_id = 96301"));
        }
    }
}
