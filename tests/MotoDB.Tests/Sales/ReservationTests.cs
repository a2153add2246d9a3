/*
 * Exercises the sales service's reservation and waiting-line handling against the database. Each
 * test calls Base, rewrites its own rows with raw SQL through Exec, drives one or more service
 * calls, and reads the outcome back with Scalar queries. Waiting lines sit on documents of kind
 * 'O' and reservations on kind 'X'. Bit 2 of a line's znacznik marks a waiting line covered by an
 * outstanding order, and magazyn.stan_rezerwacji holds the reserved stock. The tests share ids
 * around 92700, article and contractor 92001 and branch 92, so each one deletes those rows before
 * inserting its own.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Reservations ('X') and waiting (back-order, 'O') lines.</summary>
    public class ReservationTests
    {
        /// <summary>
        /// One order line has 4 ordered and 0 realized, against two waiting lines of 2 and then 3.
        /// Their modification dates put the line of 2 first.
        /// </summary>
        [Fact]
        public void WaitingLinesAreCoveredByOutstandingOrdersInTurn()
        {
            Base();
            Exec(@"delete from pozycja where poz_id between 92700 and 92709; delete from dokument_mag where dokmag_id = 92700;
                   delete from pozycja_zamowienia where art_id = 92001; delete from zamowienie where filia_id = 92;
                   insert into dokument_mag(dokmag_id, rodzaj, kontr_id, filia_id) values (92700, 'O', 92001, 92);
                   insert into pozycja(poz_id, dokmag_id, art_id, ilosc, znacznik, nr_magazynu_poz, data_modyfikacji, uzyt_id) values
                       (92700, 92700, 92001, 2, 0, 92, '2024-01-01', 1), (92701, 92700, 92001, 3, 2, 92, '2024-01-02', 1);
                   insert into zamowienie(zam_id, filia_id, uzyt_id, status_zamowienia) values (92700, 92, 1, 1);
                   insert into pozycja_zamowienia(zam_id, art_id, ilosc, ilosc_zamowiona, ilosc_zrealizowana, status) values (92700, 92001, 4, 4, 0, 0)");
            var sv = new SVSprzedaz();
            // The call must return true. The flags are then read straight from the table, not from
            // any return value.
            Assert.True(sv.AnalizujStatusOczekujacych(92));
            // 4 on order: the older line (2) is covered and flagged, the next one (3) is not.
            Assert.Equal("2|0", Scalar<string>("select string_agg((znacznik & 2)::text, '|' order by poz_id) from pozycja where poz_id in (92700, 92701)"));
            // Filtering to ids from 92700 keeps only this test's lines, and the expected array
            // fixes their order as oldest first.
            var lines = new SVPozycje().ZaladujPozycjeOczekujace(92001, 92).Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["poz_id"]) >= 92700).ToList();
            Assert.Equal(new[] { 92700, 92701 }, lines.Select(r => Convert.ToInt32(r["poz_id"])).ToArray());
            // This name is not inserted by the test, so it relies on the rows prepared by Base.
            Assert.Equal("Klient 92", lines[0]["kontrahent_nazwa"]);
            // Only the uncovered waiting quantity is proposed for ordering.
            Exec("update dokument_mag set nr_magazynu = 92 where dokmag_id = 92700");
            // The document is given warehouse 92 just before this call. Of the 5 waiting, the
            // covered 2 is left out and 3 is proposed.
            var doZam = new SVZamowienie().ZwrocListeOczekujacychDoZamowienia(92).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["art_id"]) == 92001);
            Assert.Equal(3m, Convert.ToDecimal(doZam["ilosc"]));
        }

        /// <summary>
        /// Three waiting lines of 2, 2 and 1 share the same 4 on order and are dated so they are
        /// served in poz_id order.
        /// </summary>
        [Fact]
        public void WaitingLinesBeyondTheOrderedQuantityLoseTheirCoverFlag()
        {
            Base();
            Exec(@"delete from pozycja where poz_id between 92700 and 92709; delete from dokument_mag where dokmag_id = 92700;
                   delete from pozycja_zamowienia where art_id = 92001; delete from zamowienie where filia_id = 92;
                   insert into dokument_mag(dokmag_id, rodzaj, kontr_id, filia_id) values (92700, 'O', 92001, 92);
                   insert into pozycja(poz_id, dokmag_id, art_id, ilosc, znacznik, nr_magazynu_poz, data_modyfikacji, uzyt_id) values
                       (92700, 92700, 92001, 2, 0, 92, '2024-01-01', 1), (92701, 92700, 92001, 2, 2, 92, '2024-01-02', 1), (92702, 92700, 92001, 1, 2, 92, '2024-01-03', 1);
                   insert into zamowienie(zam_id, filia_id, uzyt_id, status_zamowienia) values (92700, 92, 1, 1);
                   insert into pozycja_zamowienia(zam_id, art_id, ilosc, ilosc_zamowiona, ilosc_zrealizowana, status) values (92700, 92001, 4, 4, 0, 0)");
            Assert.True(new SVSprzedaz().AnalizujStatusOczekujacych(92));
            // 4 on order is used up by the first two lines; the third, flagged by an earlier run, is cleared.
            Assert.Equal("2|2|0", Scalar<string>("select string_agg((znacznik & 2)::text, '|' order by poz_id) from pozycja where poz_id between 92700 and 92702"));
        }

        [Fact]
        public void ReservationDocumentIsCreatedLockedAndClosed()
        {
            Base();
            // The numbering row for kind 'X' with format 'RZ/{NR}' is inserted only when missing,
            // so repeated runs keep a single counter row.
            Exec(@"delete from dokument_mag where kontr_id = 92001 and rodzaj = 'X';
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select 'X', 0, 'RZ/{NR}', 0, 'N'
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = 'X' and num_id = 0)");
            var sv = new SVSprzedaz();
            int dm = sv.UtworzNowaRezerwacje(92, 92001, 'N', 1, 1m, 1, 92, 0, 'F', true);
            // On failure the assertion message shows the newest log_bledow entry, which explains
            // why no document was created.
            Assert.True(dm > 0, Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            // The new document is kind X with status Z, and its warehouse 92 and target 'F' match
            // the values passed to the call.
            Assert.Equal("X|Z|92|F", Scalar<string>("select rodzaj || '|' || status || '|' || nr_magazynu || '|' || docelowo from dokument_mag where dokmag_id = :dm", new { dm }));
            // Closing with user 5 keeps status Z and records 5 as the document's user.
            Assert.True(sv.ZamknijRezerwacjeInternetowa(dm, 5));
            Assert.Equal("Z|5", Scalar<string>("select status || '|' || uzyt_id from dokument_mag where dokmag_id = :dm", new { dm }));
        }
    
        [Fact]
        public void WaitingLinesFromAnOrderAndTheirRemoval()
        {
            Base();
            // The contractor is moved to branch 92 with currency 1, and the article gets code
            // CY92A for the first entry to match. Reserved stock is set to 2 as the baseline.
            Exec(@"delete from pozycja where dokmag_id in (select dokmag_id from dokument_mag where kontr_id = 92001 and rodzaj = 'O'); delete from dokument_mag where kontr_id = 92001 and rodzaj = 'O';
                   update kontrahent set filia_id = 92, nr_waluty = 1 where kontr_id = 92001; update artykul set nr_cyvedor = 'CY92A' where art_id = 92001;
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select 'O', 0, 'OCZ/{NR}', 0, 'N'
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = 'O' and num_id = 0);
                   update magazyn set stan_rezerwacji = 2 where art_id = 92001 and nr_magazynu = 92");
            var dr = new SVKontrahent().ZaladujKontrahenta(92001).Rows[0];
            // This entry matches the article by CY92A and asks for 5 waiting at price 15 with
            // target F.
            var zam = new SelroTro.MotoDB.Cls.CLZamowienie { NrCyvedor = "CY92A", IloscOczekujacychDoZalozenia = 5, CenaKontrahent = 15m, Docelowo = "F" };
            // No article has this code, so the entry must be skipped and keep PozId 0 without
            // failing the whole call.
            var missing = new SelroTro.MotoDB.Cls.CLZamowienie { NrCyvedor = "NIE-MA-92", IloscOczekujacychDoZalozenia = 1 };
            var sv = new SVSprzedaz();
            // The result must be true even though one entry has no article. On failure the newest
            // log entry for this function becomes the message.
            Assert.True(sv.ZalozRezerwacjeOczekujace(new System.Collections.Generic.List<SelroTro.MotoDB.Cls.CLZamowienie> { zam, missing }, dr, false, "mco", false, 1),
                Scalar<string>("select opis from log_bledow where funkcja = 'ZalozRezerwacjeOczekujace' order by data desc limit 1"));
            // The created line carries the entry's quantity 5 and price 15 and warehouse 92, and
            // it sits on a kind 'O' document.
            Assert.Equal("5.000|15.0000|92|O", Scalar<string>("select p.ilosc || '|' || p.cena || '|' || p.nr_magazynu_poz || '|' || d.rodzaj from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.poz_id = :p", new { p = zam.PozId }));
            Assert.Equal(0, missing.PozId);
            // The waiting line counts in the reserved stock until it is deleted.
            Assert.Equal(7m, Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 92001 and nr_magazynu = 92"));
            // Reserved stock goes from 2 to 2 + 5 = 7 while the line exists, and back to 2 once
            // the line is deleted here.
            Assert.True(new SVPozycje().UsunPozycjeOczekujaca(zam.PozId, 1, 0, 92));
            Assert.Equal(0, Scalar<int>("select count(*) from pozycja where poz_id = :p", new { p = zam.PozId }));
            Assert.Equal(2m, Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 92001 and nr_magazynu = 92"));
        }

        [Fact]
        public void ReservationBeyondFreeStockPutsTheRestOnAReservedWaitingLine()
        {
            Base();
            // Total stock is set to 3 with 0 in stan_wz, which is the limit the request for 5
            // below runs into.
            Exec(@"delete from pozycja where dokmag_id in (select dokmag_id from dokument_mag where kontr_id = 92001 and rodzaj in ('O', 'X')); delete from dokument_mag where kontr_id = 92001 and rodzaj in ('O', 'X');
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select r, 0, r || '/{NR}', 0, 'N' from unnest(array['X', 'O']) r
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = r and num_id = 0);
                   update magazyn set stan_calkowity = 3, stan_wz = 0 where art_id = 92001 and nr_magazynu = 92");
            // The repository works on this open connection, and the using block disposes it after
            // the checks inside.
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                var repo = new SelroTro.MotoDB.Sprzedaz.RezerwacjaRepozytorium(c, new SVSprzedaz());
                // A reservation document is created first, and its id is passed as RezerwacjaId.
                int rez = repo.UtworzNowaRezerwacje(92, 92001, false, 1, 1m, 1, 92, -1, 'F');
                var r = repo.RezerwacjaArtykuluNaMagazynie(new SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters.RezerwacjaArtykuluNaMagazynieParams
                    { ArtykulId = 92001, FiliaId = 92, KontrahentId = 92001, Ilosc = 5, CenaNetto = 10, CenaNettoWalutaDomyslna = 10, RezerwacjaId = rez, NrMagazynu = 92, NrWalutyRezerwacji = 1, UzytkownikId = 1, NazwaArtykulu = "",
                      DocelowyTypDokumentuSprzedazy = SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters.RezerwacjaDocelowyTypDokumentu.FV });
                // Of 5 requested, 3 land on the reservation line and the other 2 on a separate
                // waiting line, whose id the result returns.
                Assert.Equal(3m, r.PozycjaIlosc);
                Assert.Equal(2m, Scalar<decimal>("select ilosc from pozycja where poz_id = :p", new { p = r.PozycjaOczekujacaId }));
            }
            // 3 reserved from stock and 2 on the waiting line.
            Assert.Equal(5m, Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 92001 and nr_magazynu = 92"));
        }

        [Fact]
        public void EditingAReservationLineMovesTheReservedStock()
        {
            Base();
            // Baseline: reserved stock 2, and one reservation line of 2 at price 10 with znacznik
            // 0 and no note.
            Exec(@"delete from pozycja_uwagi where poz_id = 92720; delete from pozycja where poz_id = 92720; delete from dokument_mag where dokmag_id = 92720;
                   update magazyn set stan_rezerwacji = 2 where art_id = 92001 and nr_magazynu = 92;
                   insert into dokument_mag(dokmag_id, rodzaj, status, kontr_id, filia_id, nr_magazynu) values (92720, 'X', 'Z', 92001, 92, 92);
                   insert into pozycja(poz_id, dokmag_id, art_id, ilosc, cena, rabat_procentowy, docelowo, zmieniona_nazwa, sztywna_cena, znacznik, niezwracalny, nr_magazynu_poz, status) values
                       (92720, 92720, 92001, 2, 10, 0, 'F', '', 'N', 0, 'N', 92, 'O')");
            // Quantity goes from 2 to 5, and price, discount, target, name and flags change at the
            // same time.
            new SVPozycje().EdytujRZOczek(92720, "pilne", 5m, 12m, 5m, 'N', "Nowa", true, 1, "T", 'T');
            // Bit 32 of znacznik is 0 before the edit and must be set after it.
            Assert.Equal("5.000|12.0000|5.00|N|Nowa|T|T|32", Scalar<string>(@"select ilosc || '|' || cena || '|' || rabat_procentowy || '|' || docelowo || '|' || zmieniona_nazwa || '|' || sztywna_cena
                || '|' || niezwracalny || '|' || (znacznik & 32) from pozycja where poz_id = 92720"));
            // Reserved stock follows the line's quantity: 2 - 2 + 5 = 5.
            Assert.Equal(5m, Scalar<decimal>("select stan_rezerwacji from magazyn where art_id = 92001 and nr_magazynu = 92"));
            // The note is stored in pozycja_uwagi keyed by poz_id, which is why the setup clears
            // that table for 92720 first.
            Assert.Equal("pilne", Scalar<string>("select uwagi from pozycja_uwagi where poz_id = 92720"));
        }
}
}
