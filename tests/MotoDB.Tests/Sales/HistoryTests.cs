/*
 * Tests SVPozycje's read side for a line: the history array returned by HistoriaPozycji with its
 * side tables, scan records, the waybill number, the article flags, and several load queries. Each
 * test seeds rows with ids in the 924xx range after deleting any left from earlier runs.
 * LineAndDocumentLookups calls the first test to reuse its rows, so both depend on that fixture.
 * History entries are '|'-joined strings. The tests drop their first field before comparing, so
 * the checks do not depend on it.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Line history: the '|'-joined history text, scans, waybill number and the non-returnable flag.</summary>
    public class HistoryTests
    {
        [Fact]
        public void HistoryOfAnIssuedAndOfAReceivedLine()
        {
            // Base is run first so that article 92001 and customer 92001, which the inserts below
            // use, are in place.
            Base();
            Exec(@"delete from wydanie_wz_poz_term_skan where poz_id between 92400 and 92409; delete from wydanie_wz_blokada where dokmag_id between 92400 and 92409;
                   delete from pozycja_skanowanie_wz where poz_id between 92400 and 92409; delete from pozycja_zrodlo where pz_id between 92400 and 92409;
                   delete from magazyn_wydanie where dokmag_id = 92401; delete from magazyn_lista_przewozowa where doklp_id = 92400; delete from s_lokalizacja where lokalizacja_id = 92400;
                   delete from pozycja where poz_id between 92400 and 92409; delete from dokument_mag where dokmag_id between 92400 and 92409;
                   delete from dokument_sp where doksp_id between 92400 and 92409; delete from uzytkownik where uzyt_id = 92400;
                   insert into uzytkownik(uzyt_id, login, nazwisko_imie) values (92400, 'u92', 'Jan 92');
                   insert into s_lokalizacja(lokalizacja_id, nr_magazynu, nazwa) values (92400, 92, 'L-92');
                   insert into dokument_mag(dokmag_id, numer, rodzaj, kontr_id, kontr_skrot, uzyt_id, data_wystawienia) values
                       (92400, 'PZ/92/4', 'P', 92001, 'K92', 92400, '2024-01-01'), (92401, 'WZ/92/4', 'W', 92001, 'K92', 92400, '2024-01-05');
                   insert into dokument_sp(doksp_id, numer, rodzaj, kontr_id, uzyt_id, data_wystawienia) values (92400, 'F/92/4', 'F', 92001, 92400, '2024-01-06'), (92401, 'K/92/4', 'K', 92001, 92400, '2024-01-07');
                   insert into pozycja(poz_id, dokmag_id, doksp_id, art_id, ilosc, ilosc_przed, ilosc_na_stanie, ilosc_w_dostawie, cena, uzyt_id, niezwracalny, koryg_id) values
                       (92400, 92400, null, 92001, 10, 0, 8, 10, 5, 92400, 'N', null), (92401, 92401, 92400, 92001, 2, 0, 0, 0, 9, 92400, 'T', null),
                       (92402, null, 92401, 92001, 1, 2, 0, 0, 9, 92400, 'N', 92401);
                   insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (92401, 92400, 2);
                   insert into wydanie_wz_blokada(dokmag_id, uzyt_id, obsluzono) values (92401, 92400, 'T');
                   insert into wydanie_wz_poz_term_skan(poz_id, ilosc, uzyt_id, lokalizacja_id) values (92401, 2, 92400, 92400);
                   insert into pozycja_skanowanie_wz(poz_id, ilosc, uzyt_id) values (92401, 2, 92400);
                   insert into magazyn_lista_przewozowa(doklp_id, numer) values (92400, 'LP/92'); insert into magazyn_wydanie(dokmag_id, doklp_id) values (92401, 92400)");
            var sv = new SVPozycje();
            // A correction line shows the history of the line it corrects.
            string[] h = sv.HistoriaPozycji(92402, out DataSet inne);
            // The first element is a kind marker: "S" here, and "D" for the received line below.
            Assert.Equal("S", h[0]);
            Assert.Equal("P92I1     Art 92 1   -   NZW_dla_pozycji", h[1]);
            Assert.StartsWith("Program PeldaRen|Jan 92|", string.Join("|", h[2].Split('|').Skip(1)));
            // For the issue entry, the warehouse document number, the contractor short name and
            // the user's full name are joined.
            Assert.Equal("WZ/92/4|K92|Jan 92", string.Join("|", h[3].Split('|').Skip(1)));
            Assert.StartsWith("F/92/4|", string.Join("|", h[4].Split('|').Skip(1)));
            // The correction line itself (quantity 1) is returned in the "korekty" table.
            Assert.Equal(1m, Convert.ToDecimal(inne.Tables["korekty"].Rows.Cast<DataRow>().Single()["ilosc"]));

            h = sv.HistoriaPozycji(92400, out inne);
            // A received line gives just two elements: "D" and the header followed by 10, 10 and
            // 8, which match its ilosc, ilosc_w_dostawie and ilosc_na_stanie.
            Assert.Equal(new[] { "D", "P92I1     Art 92 1|10.000|10.000|8.000" }, h);
            Assert.Equal("F/92/4", inne.Tables["rozchody"].Rows.Cast<DataRow>().Single()["numer"]);

            // Exactly one terminal scan exists for 92401; its location name comes from
            // s_lokalizacja.
            var skan = sv.ZwrocHistorieSkanowania(92401).Single();
            Assert.Equal("L-92", skan.NazwaLokalizacji);
            Assert.True(skan.Zeskanowano);
            // The login u92 comes back here, not the full name "Jan 92" used in the history.
            Assert.Equal("u92", sv.ZwrocHistorieSkanowaniaWz(92401).UserName);
            // With no scan rows for 92400 the user name is null, while the waybill lookup below
            // returns an empty string.
            Assert.Null(sv.ZwrocHistorieSkanowaniaWz(92400).UserName);
            Assert.Equal("LP/92", sv.ZwrocNumerLp(92401));
            Assert.Equal("", sv.ZwrocNumerLp(92400));
            // Only 92401 has a row in pozycja_skanowanie_wz.
            Assert.True(sv.SprawdzCzyPozycjaZeskanowana(92401));
            Assert.False(sv.SprawdzCzyPozycjaZeskanowana(92400));
        }
    
        [Fact]
        public void HistoryOfATransferLineWithoutAWarehouseDocument()
        {
            // The line has a sales document but no warehouse document.
            Base();
            Exec(@"delete from pozycja where poz_id = 92408; delete from dokument_sp where doksp_id = 92408; delete from uzytkownik where uzyt_id = 92408;
                   insert into uzytkownik(uzyt_id, login, nazwisko_imie) values (92408, 'u928', 'Jan 928');
                   insert into dokument_sp(doksp_id, numer, rodzaj, kontr_id, uzyt_id, data_wystawienia) values (92408, 'MM/92/8', 'M', 92001, 92408, '2024-02-01');
                   insert into pozycja(poz_id, dokmag_id, doksp_id, art_id, ilosc, cena, uzyt_id, niezwracalny) values (92408, null, 92408, 92001, 1, 5, 92408, 'T')");
            // No warehouse document, so no contractor and no non-returnable note in the header.
            string[] h = new SVPozycje().HistoriaPozycji(92408, out DataSet inne);
            // The header lacks the non-returnable suffix even though niezwracalny is 'T'.
            Assert.Equal(new[] { "S", "P92I1     Art 92 1" }, h.Take(2).ToArray());
            // The fifth element still holds the sales document entry, so the array keeps its
            // layout without a warehouse document.
            Assert.StartsWith("MM/92/8|", string.Join("|", h[4].Split('|').Skip(1)));
        }

        [Fact]
        public void ArticleFlagsOfALineAndMotoProfitBonus()
        {
            Base();
            // The two articles get opposite values of all four flags; only 92001 gets a workshop
            // bonus (2.5).
            Exec(@"delete from pozycja where poz_id between 92410 and 92411;
                   update artykul set motoprofit = 'T', ekoprofit = 'N', wyprzedaz = 'T', niezwracalny = 'N', motoprofit_bonus_war = 2.5 where art_id = 92001;
                   update artykul set motoprofit = 'N', ekoprofit = 'T', wyprzedaz = 'N', niezwracalny = 'T', motoprofit_bonus_war = null where art_id = 92002;
                   insert into pozycja(poz_id, doksp_id, art_id, ilosc) values (92410, 92410, 92001, 1), (92411, 92410, 92002, 1)");
            var sv = new SVPozycje();
            // The order of the four checks is motoprofit, ekoprofit, sale, non-returnable,
            // matching the flags set above.
            Assert.Equal(new[] { true, false, true, false }, new[] { sv.SprawdzCzyPozycjaJestArtykulemMotoProfitu(92410), sv.SprawdzCzyPozycjaJestArtykulemEkoProfitu(92410),
                sv.SprawdzCzyPozycjaJestArtykulemWyprzedazy(92410), sv.SprawdzCzyPozycjaJestArtykulemNZW(92410) });
            Assert.Equal(new[] { false, true, false, true }, new[] { sv.SprawdzCzyPozycjaJestArtykulemMotoProfitu(92411), sv.SprawdzCzyPozycjaJestArtykulemEkoProfitu(92411),
                sv.SprawdzCzyPozycjaJestArtykulemWyprzedazy(92411), sv.SprawdzCzyPozycjaJestArtykulemNZW(92411) });
            // The workshop bonus is multiplied by the customer's multiplier; an article without a bonus is left alone.
            sv.UpdatePositionMotoProfit(92410, "S1", 1.2m);
            // 92410 is both the first line's id and the doksp_id of both lines. The first line
            // stores segment S1 and 2.5 × 1.2 = 3.0000. The second line keeps both fields empty,
            // so the aggregate ends in ";|".
            Assert.Equal("S1|3.0000;|", Scalar<string>("select string_agg(coalesce(motoprofitsegment, '') || '|' || coalesce(przemnozonybonuswarsztat::text, ''), ';' order by poz_id) from pozycja where poz_id in (92410, 92411)"));
        }

        [Fact]
        public void LineAndDocumentLookups()
        {
            // The other test is called directly to rebuild its rows and run its assertions again.
            HistoryOfAnIssuedAndOfAReceivedLine();
            // Clearing pozycja_uwagi makes the note checks below start from no rows.
            Exec("update dokument_mag set nr_magazynu = 92 where dokmag_id = 92400; update pozycja set status = 'O' where poz_id = 92400; delete from pozycja_uwagi where poz_id = 92401");
            var sv = new SVPozycje();
            // An article stocked in two warehouses gives one row, with the stock of the line's warehouse.
            Exec("update pozycja set nr_magazynu_poz = 92 where poz_id = 92401; update magazyn set stan_calkowity = 4 where art_id = 92001 and nr_magazynu = 92; insert into magazyn(art_id, nr_magazynu, stan_calkowity, stan_rezerwacji) values (92001, 93, 7, 0)");
            // The row for warehouse 93 (stock 7) must not add a second row; the value 4 is the
            // stock of warehouse 92.
            Assert.Equal(4m, Convert.ToDecimal(sv.ZaladujPozycje(92401).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["poz_id"]) == 92401)["stan_calkowity"]));
            Assert.NotNull(sv.ZaladujZrodlaPozycjiDokumentu(92401));
            Assert.Empty(sv.ZaladujPozycjeKaucji(92401).Rows);
            // The 8 still on stock from receipt 92400 is returned as the remaining quantity.
            Assert.Equal(8m, Convert.ToDecimal(sv.ZwrocPozycjePozostaleNaPZ(92400).Rows.Cast<DataRow>().Single()["ilosc"]));
            Assert.NotNull(sv.ZwrocPozycjeDokumentuDostawy(92400, 0, false, false));
            Assert.NotNull(sv.ZwrocPozycjeDokumentuZwrotu(92401));
            Assert.NotNull(sv.ZaladujSkasowanePozycjeWZ(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31)));
            sv.ZapiszUwagiPozycji(92401, "uwaga 92");
            // A second save for the same line replaces the first note instead of adding one, so
            // the aggregate below has a single value.
            sv.ZapiszUwagiPozycji(92401, "uwaga 92b");
            Assert.Equal("uwaga 92b", Scalar<string>("select string_agg(uwagi, '|') from pozycja_uwagi where poz_id = 92401"));
        }
}
}
