/*
 * Reads MC Online's price list or offer from SVMCOnlineCennik as pipe-separated rows, together
 * with a list of errors for skipped articles, and reads its web-service log. Seed rebuilds five
 * MC97 articles covering these cases: an offered article linked to another through regeneracja_id
 * and to a replacement through id_zastepnika, articles not offered, one with zero stock and one
 * with no nr_cyvedor. Seed also adds two currencies that are found through nr_waluty_org.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>MC Online price list / offer and the web-service log (articles 974xx, prefix "MC97").</summary>
    public class McOnlineCennikTests
    {
        static void Seed()
        {
            // Stock for A1 exists in warehouse 1 (7) and warehouse 2 (50). The expected offer row
            // shows 7.
            Db.Exec(@"delete from magazyn where art_id between 97400 and 97499; delete from artykul where art_id between 97400 and 97499;
                delete from s_stawka_vat where nr_stawki_vat = 97; delete from s_jednostka_miary where nr_jednostki_miary = 97; delete from s_waluta where nr_waluty in (97, 98);
                insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (97, 23, '23%');
                insert into s_jednostka_miary(nr_jednostki_miary, oznaczenie) values (97, 'szt');
                insert into s_waluta(nr_waluty, symbol, nr_waluty_org) values (97, 'P97', 970), (98, 'E97', 980);
                insert into artykul(art_id, prefiks, indeks, nazwa, nr_cyvedor, opis, podstawowa_cena_zbytu, nr_stawki_vat, nr_jednostki_miary, nr_waluty_zbytu, aktywny, oferowany, rodzaj, ilosc_sprzedazna, regeneracja_id, niezwracalny, id_zastepnika, nr_oryginalu) values
                    (97401, 'MC97', 'A1', 'Filtr', 'MC97A1', 'opis', 12.5, 97, 97, 97, 'T', 'T', 'T', 1, 97402, null, 97403, 'OE1'),
                    (97402, 'MC97', 'R1', 'Kaucja', 'MC97R1', '', 3, 97, 97, 97, 'T', 'N', 'T', 1, null, 'T', null, ''),
                    (97403, 'MC97', 'Z1', 'Zamiennik', 'MC97Z1', '', 10, 97, 97, 97, 'T', 'T', 'T', 2, null, 'N', null, ''),
                    (97404, 'MC97', 'N1', 'Brak numeru', null, '', 1, 97, 97, 97, 'T', 'T', 'T', 1, null, null, null, ''),
                    (97405, 'MC97', 'X1', 'Nieoferowany', 'MC97X1', '', 1, 97, 97, 97, 'T', 'N', 'T', 1, null, null, null, '');
                insert into magazyn(art_id, nr_magazynu, stan_calkowity) values (97401, 1, 7), (97403, 1, 0), (97404, 1, 1), (97405, 1, 1), (97401, 2, 50);");
        }

        [Fact]
        public void Price_list_and_offer_of_offered_articles_in_the_contractors_currency()
        {
            Seed();
            var sv = new SVMCOnlineCennik();
            // The currency is looked up by nr_waluty_org: 970 gives currency 97 and its symbol.
            Assert.Equal(97, sv.ZwrocNrWaluty(970, out string symbol));
            Assert.Equal("P97", symbol);
            // An unknown number returns -1.
            Assert.Equal(-1, sv.ZwrocNrWaluty(97999, out symbol));

            var oferta = sv.ZwrocCennikOferte(97, "P97", false, out var bledy).Where(r => r.StartsWith("MC97|")).ToArray();
            // Only A1 and Z1 appear. R1 and X1 are not offered, and N1 has no nr_cyvedor. A1's row
            // carries 3.00 from R1, the article named by its regeneracja_id, and ends with Z1's
            // nr_cyvedor. Z1 has stock 0 and 0.00 in that column.
            Assert.Equal(new[] { "MC97|A1|MC97A1|Filtr|opis|12.50|7|23.00|OE1|1.00|szt|3.00|P97|N|MC97Z1", "MC97|Z1|MC97Z1|Zamiennik||10.00|0|23.00||2.00|szt|0.00|P97|N|" },
                oferta.OrderBy(r => r));
            // The article without nr_cyvedor is listed among the errors by prefix and indeks.
            Assert.Contains(bledy, b => b.StartsWith("MC97 N1"));
            var cennik = sv.ZwrocCennikOferte(97, "P97", true, out bledy).Single(r => r.StartsWith("MC97|A1|"));
            // With the flag set to true, the row has no stock column, and the rest matches the
            // offer row.
            Assert.Equal("MC97|A1|MC97A1|Filtr|opis|12.50|23.00|OE1|1.00|szt|3.00|P97|N|MC97Z1", cennik);
        }

        [Fact]
        public void An_article_without_a_price_is_skipped_and_reported()
        {
            Seed();
            // An offered, stocked article whose price is null.
            Db.Exec(@"insert into artykul(art_id, prefiks, indeks, nazwa, nr_cyvedor, opis, podstawowa_cena_zbytu, nr_stawki_vat, nr_jednostki_miary, nr_waluty_zbytu, aktywny, oferowany, rodzaj, ilosc_sprzedazna) values
                (97406, 'MC97', 'P1', 'Bez ceny', 'MC97P1', '', null, 97, 97, 97, 'T', 'T', 'T', 1);
                insert into magazyn(art_id, nr_magazynu, stan_calkowity) values (97406, 1, 2);");
            var oferta = new SVMCOnlineCennik().ZwrocCennikOferte(97, "P97", false, out var bledy);
            Assert.Contains(oferta, r => r.StartsWith("MC97|A1|"));
            Assert.DoesNotContain(oferta, r => r.StartsWith("MC97|P1|"));
            Assert.Contains(bledy, b => b.StartsWith("MC97 P1"));
        }

        [Fact]
        public void The_newest_log_entry_of_a_contractor_and_method_is_read()
        {
            Db.Exec("delete from ws_log where kontr_id = 97400");
            // Two entries for ZwrocStanCeny and a newer one for a different method.
            Db.Exec(@"insert into ws_log(kontr_id, ip, nr_przekierowanego, guid, data, metoda, serwer) values
                (97400, '10.0.0.1', '', 'g1', '2024-01-01', 'ZwrocStanCeny', 's1'), (97400, '10.0.0.2', '', 'g2', '2024-01-02', 'ZwrocStanCeny', 's2'),
                (97400, '10.0.0.3', '', 'g3', '2024-01-03', 'ZamowTowaryPH', 's3')");
            var f = new SVMCOnlineCennik().OdczytajLogDlaPB(97400, "ZwrocStanCeny").Split('|');
            // g2 is the newest entry for the requested method. The newer g3 belongs to another
            // method and is ignored.
            Assert.Equal(("97400", "10.0.0.2", "g2", "s2"), (f[1], f[2], f[4], f[7]));
            // When a method has no log entry, an empty string is returned.
            Assert.Equal("", new SVMCOnlineCennik().OdczytajLogDlaPB(97400, "Nic"));
        }
    }
}
