/*
 * Checks SVRaport.RaportZestawieniZakupow, the purchase summary for supplier 98009 on 2031-07-01.
 * Purchase builds a warehouse receipt 'P' and a purchase document under the same id, so each test
 * position can point at both through doksp_id and dokmag_id. The first test buys one article in
 * PLN and EUR and returns one unit. It expects either one row per article, with a column per
 * currency and a PLN total, or one row per document. The second test lists a service bought
 * without any warehouse document.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Purchases summary by article and currency (supplier 98009, prefix ZA9).</summary>
    public class PurchasesTests
    {
        const int K = 98009;
        static readonly DateTime Day = new DateTime(2031, 7, 1);

        /// <summary>
        /// Recreates warehouse document id as receipt numerPz at rate 1, then the purchase document
        /// of kind rodzaj with the given currency and rate. The supplier invoice number becomes
        /// "FV/" followed by the id, e.g. FV/98091. Returns id.
        /// </summary>
        static int Purchase(int id, char rodzaj, int waluta, decimal kurs, string numerPz)
        {
            Exec(@"delete from pozycja where dokmag_id = :id; delete from dokument_mag where dokmag_id = :id;
                   insert into dokument_mag(dokmag_id,rodzaj,status,numer,kurs) values (:id,'P','W',:numerPz,1)", new { id, numerPz });
            SaleDoc(id, rodzaj, K, Day, 98009);
            Exec("update dokument_sp set nr_waluty=:waluta, kurs=:kurs, kontr_skrot='T98Z', nr_fakt_dostawcy='FV/'||:id where doksp_id=:id", new { id, waluta, kurs });
            return id;
        }

        [Fact]
        public void PurchasesPerArticleWithAColumnPerCurrency()
        {
            // PLN is currency 1 and EUR is currency 2. Existing rows are kept, and the next line
            // forces both active so each gets a column.
            Exec("insert into s_waluta(nr_waluty,symbol,aktywna) values (1,'PLN','T'),(2,'EUR','T') on conflict (nr_waluty) do nothing");
            Exec("update s_waluta set aktywna='T' where nr_waluty in (1,2)");
            Contractor(K, "T98Z");
            Vat();
            Article(98091, "ZA9");
            Purchase(98091, 'D', 1, 1, "PZ98091");
            // On conflict the existing position is moved onto this document, so a rerun does not
            // leave it on another one.
            Exec("insert into pozycja(poz_id,doksp_id,dokmag_id,art_id,ilosc,cena,ilosc_na_stanie,status) values (98091,98091,98091,98091,3,10,3,'O') on conflict (poz_id) do update set doksp_id=98091");
            Purchase(98092, 'D', 2, 4, "PZ98092");
            Exec("insert into pozycja(poz_id,doksp_id,dokmag_id,art_id,ilosc,cena,ilosc_na_stanie,status) values (98092,98092,98092,98091,1,10,1,'O') on conflict (poz_id) do update set doksp_id=98092");
            // 98093 is of kind 'Z', carrying the unit returned in PLN.
            Purchase(98093, 'Z', 1, 1, "PZ98093");
            Exec("insert into pozycja(poz_id,doksp_id,dokmag_id,art_id,ilosc,cena,status) values (98093,98093,98093,98091,1,10,'O') on conflict (poz_id) do update set doksp_id=98093");

            var t = new SVRaport().RaportZestawieniZakupow(new[] { K }, "ZA9", Day, Day, 0, true, false, false, true, false, false);
            // All three documents fold into one row for I98091: quantity 3 + 1 - 1 = 3, PLN 30 -
            // 10 = 20, EUR 10, and total 20 + 10 x 4 = 60.
            var r = t.Rows.Cast<DataRow>().Single();
            // 3 in PLN and 1 in EUR bought, 1 returned in PLN
            Assert.Equal(new object[] { "ZA9", "I98091", 3m, 20m, 10m, 60m }, new[] { "Prefiks", "Indeks", "Ilosc", "PLN", "EUR", "SumaWPLN" }.Select(c => r[c] is decimal d ? (object)decimal.Round(d, 2) : r[c]));
            // The currency columns sit before SumaWPLN, and the article name follows it.
            Assert.Equal("Nazwa", t.Columns[t.Columns["SumaWPLN"].Ordinal + 1].ColumnName);

            // With the documents shown, each document gets its own row.
            var perDoc = new SVRaport().RaportZestawieniZakupow(new[] { K }, "ZA9", Day, Day, 0, true, false, false, false, true, false);
            // One row per supplier invoice number, sorted before comparing.
            Assert.Equal(new[] { "FV/98091", "FV/98092", "FV/98093" }, perDoc.Rows.Cast<DataRow>().Select(x => (string)x["NR_FAKT_DOSTAWCY"]).OrderBy(x => x));
            // This flag combination yields no rows for these three documents.
            Assert.Empty(new SVRaport().RaportZestawieniZakupow(new[] { K }, "ZA9", Day, Day, 0, true, false, false, false, false, true).Rows.Cast<DataRow>());
        }

        [Fact]
        public void PurchasedServiceWithoutWarehouseDocumentIsListed()
        {
            Exec("insert into s_waluta(nr_waluty,symbol,aktywna) values (1,'PLN','T') on conflict (nr_waluty) do nothing");
            Contractor(K, "T98Z");
            Vat();
            Article(98095, "ZB9", 'U');
            SaleDoc(98095, 'D', K, Day, 98009);
            Exec("update dokument_sp set kontr_skrot='T98Z' where doksp_id=98095");
            // On conflict dokmag_id is cleared, so the service position has no warehouse document
            // and nothing on stock, even on a rerun.
            Exec("insert into pozycja(poz_id,doksp_id,art_id,ilosc,cena,ilosc_na_stanie,status) values (98095,98095,98095,2,15,0,'O') on conflict (poz_id) do update set doksp_id=98095, dokmag_id=null");

            // The service is listed with quantity 2 and total 2 x 15 = 30.
            var r = new SVRaport().RaportZestawieniZakupow(new[] { K }, "ZB9", Day, Day, 0, true, false, false, true, false, true).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "I98095", 2m, 30m }, new[] { "Indeks", "Ilosc", "SumaWPLN" }.Select(c => r[c] is decimal d ? (object)decimal.Round(d, 2) : r[c]));
        }
    }
}
