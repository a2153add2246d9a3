/*
 * Checks the rotation report. Sales from warehouse 963 are summed per article into consecutive
 * periods, shown alongside lost sales, the date of the last receipt and current stock. Sale
 * inserts one invoice header and one line under the same id, dated a given number of days back, so
 * each call needs a fresh id.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Stock rotation and reorder analysis: prefix "W6R", warehouse 963, articles 96021..96022, documents 96021..96025.
    public class RotationTests
    {
        static void Sale(int id, int artId, decimal ilosc, int daysAgo, string pomijany = "N")
        {
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, status, pomijany_rotacja, data_wprowadzenia) values (:id, :nr, 'F', 'W', :pomijany, current_date - :daysAgo)",
                new { id, nr = "FV/" + id, pomijany, daysAgo });
            Db.Exec("insert into pozycja (poz_id, doksp_id, art_id, ilosc, nr_magazynu_poz, status) values (:id, :id, :artId, :ilosc, 963, 'O')", new { id, artId, ilosc });
        }

        [Fact]
        public void PobierzRotacje_SumsSalesPerPeriodLostSalesAndLastReceipt()
        {
            Db.Exec("delete from pozycja where poz_id between 96021 and 96029; delete from dokument_sp where doksp_id between 96021 and 96029; delete from dokument_mag where dokmag_id between 96021 and 96029");
            Db.Exec("delete from sprzedaz_utracona where art_id between 96021 and 96022");
            Db.Article(96021, 963, 2, "W6R");
            Db.Article(96022, 963, 0, "W6R");
            Db.Exec("update artykul set rotacja = 'X' where art_id = 96022");
            Sale(96021, 96021, 9, 5);
            Sale(96022, 96021, 3, 40);
            Sale(96023, 96021, 100, 5, "T"); // left out of rotation
            Sale(96024, 96022, 1, 70);
            Db.Exec("insert into sprzedaz_utracona (art_id, ilosc, data_utraty) values (96021, 2, now()), (96021, 5, now() - interval '200 days')");
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, data_wystawienia) values (96025, 'PZ/96025', 'P', '2024-03-05')");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, status) values (96025, 96025, 96021, 5, 2, 'O')");

            // The 5-, 40- and 70-day-old sales land in periods 1, 2 and 3 respectively.
            var rot = new SVRotacja().PobierzRotacje("W6R", 30, 963, 30, 15, "", 0, 0, "", 0, false);
            Assert.Equal(new[] { 96021, 96022 }, rot.Select(r => r.ArtId));
            var a = rot[0];
            Assert.Equal(9m, a.Okres1);
            Assert.Equal(3m, a.Okres2);
            Assert.Equal(0m, a.Okres3);
            // Only the recent lost sale of 2 counts; the 200-day-old 5 falls outside the window.
            Assert.Equal(2m, a.SprzedazUtracona);
            // The date comes from the PZ header; stock (2) comes from the article's stock row.
            Assert.Equal(new DateTime(2024, 3, 5), a.DataOstatniejPZ);
            Assert.Equal(2m, a.StanMagazynu);
            Assert.Equal(1m, rot[1].Okres3);

            // rotation class "X" excluded; name filter
            Assert.Equal(new[] { 96021 }, new SVRotacja().PobierzRotacje("W6R", 30, 963, 30, 15, "X", 0, 0, "", 0, false).Select(r => r.ArtId));
            // A name filter that matches nothing returns an empty list.
            Assert.Empty(new SVRotacja().PobierzRotacje("W6R", 30, 963, 30, 15, "", 0, 0, "zzz", 0, false));
        }
    }
}
