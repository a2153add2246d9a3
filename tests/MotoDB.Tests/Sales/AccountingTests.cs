/*
 * Checks four SVSprzedaz accounting helpers on one fixture: splitting an invoice's net value by
 * the month of its WZ documents, writing an audit row for a deleted WZD line, storing MultiParts
 * line links, and the substitute check on order lines. Fixture runs Base first and then rebuilds
 * rows 92500-92509, so each test starts from the same data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Accounting helpers of SVSprzedaz: invoices whose WZ fall in another month, audit of deleted WZD lines, substitutes, MultiParts links.</summary>
    public class AccountingTests
    {
        static void Fixture()
        {
            // Base must come first: it creates customer 92001, article 92001 and VAT rate 92,
            // which the rows below refer to.
            Base();
            Exec(@"delete from poz_skasowane_wzd_zd where poz_id between 92500 and 92509; delete from pozycja_zrodlo where poz_id between 92500 and 92509;
                   delete from pozycja where poz_id between 92500 and 92509; delete from dokument_mag where dokmag_id between 92500 and 92509; delete from dokument_sp where doksp_id between 92500 and 92509;
                   insert into dokument_sp(doksp_id, numer, rodzaj, skonto, data_wystawienia) values (92500, 'F/92/5', 'F', 10, '2023-03-02'), (92501, 'ZD/92/5', 'Z', 0, '2023-03-02');
                   insert into dokument_mag(dokmag_id, numer, rodzaj, data_wystawienia, kontr_id, uwagi) values
                       (92500, 'WZ/92/5a', 'W', '2023-02-27', 92001, null), (92501, 'WZ/92/5b', 'W', '2023-03-01', 92001, null), (92502, 'PZ/92/5', 'P', '2023-01-01', null, null), (92503, 'WZD/92/5', 'V', '2023-03-01', 92001, 'uw');
                   insert into pozycja(poz_id, doksp_id, dokmag_id, art_id, ilosc, cena, nr_stawki_vat, status, uzyt_id) values
                       (92500, 92500, 92500, 92001, 2, 10, 92, 'O', 1), (92501, 92500, 92501, 92001, 1, 10, 92, 'O', 1), (92502, null, 92502, 92001, 5, 3, 92, 'O', 1),
                       (92503, 92501, 92503, 92001, 1, 10, 92, 'O', 7);
                   insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (92503, 92502, 1)");
        }

        [Fact]
        public void InvoicesWithWzFromAnotherMonth()
        {
            Fixture();
            // Only invoice 92500's rows are kept, so other data in the period does not affect the
            // check.
            var rows = new SVSprzedaz().ZwrocFakturyZRozbiciemNaWzMiesiac(new DateTime(2023, 3, 1), new DateTime(2023, 3, 31)).Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["doksp_id"]) == 92500).ToList();
            // One row per WZ month, net after the 10% skonto: February 2 x 9.00, March 1 x 9.00.
            Assert.Equal(new[] { "02-2023:18.00", "03-2023:9.00" }, rows.Select(r => r["data_dostawy"] + ":" + Convert.ToDecimal(r["wartosc_netto"]).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void DeletedWzdLinesAreAuditedAndMultiPartsLinksSaved()
        {
            Fixture();
            var sv = new SVSprzedaz();
            using (var c = new SVDBManager().GetConnectionPostG())
                sv.ZapiszAdnotacjePozycjiWzdJakoSkasowana(c, "92503, x; 1", 3);
            // The audit row joins the WZD, ZD and PZ numbers reached through the line's documents
            // and source link, the deleting user 3, the line's own user 7 and the WZD remarks.
            Assert.Equal("WZD/92/5|ZD/92/5|PZ/92/5|3|7|uw", Scalar<string>("select numer_wzd || '|' || numer_zd || '|' || numer_pz || '|' || uzyt_id_skasowal || '|' || uzyt_id || '|' || uwagi from poz_skasowane_wzd_zd where poz_id = 92503"));
            // Keys are line ids and values the MultiParts ids; the check reads back poz_id_org of
            // 92501 as 778.
            sv.ZapiszPowiazaniePozycjiWMultiParts(new Dictionary<int, int> { { 92500, 777 }, { 92501, 778 } });
            Assert.Equal(778, Scalar<int>("select poz_id_org from pozycja where poz_id = 92501"));
            // 92002 has 92001 as substitute and 92001 has none, so a list with only CY92A gives
            // false and adding CY92B gives true.
            Exec("update artykul set nr_cyvedor = 'CY92A', id_zastepnika = null where art_id = 92001; update artykul set nr_cyvedor = 'CY92B', id_zastepnika = 92001 where art_id = 92002");
            Assert.False(sv.SprawdzCzyKtorykolwiekArtykulMaZastepnik(new List<SelroTro.MotoDB.Cls.CLZamowienie> { new SelroTro.MotoDB.Cls.CLZamowienie { NrCyvedor = "CY92A" } }));
            Assert.True(sv.SprawdzCzyKtorykolwiekArtykulMaZastepnik(new List<SelroTro.MotoDB.Cls.CLZamowienie> { new SelroTro.MotoDB.Cls.CLZamowienie { NrCyvedor = "CY92A" }, new SelroTro.MotoDB.Cls.CLZamowienie { NrCyvedor = "CY92B" } }));
        }
    }
}
