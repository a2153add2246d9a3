/*
 * Tests SVListyPrzewozoweRynek building a transport list from ready goods issues of one route and
 * contractor, then correcting it. Fixture first removes and then re-creates branch 97 rows. These
 * are a driver, a contractor on a route and delivery day, a cash-on-delivery and a transfer
 * payment method, two invoices, and three W issues whose magazyn_wydanie status is 4, 2 and 4. The
 * third issue carries flag 512 and has no invoice. Each test calls Fixture first, so the tests
 * share no state beyond the LP/LPK counters and settings.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Transport lists (LP) built from ready goods issues of a route, and their corrections (LPK).</summary>
    public class TransportListTests
    {
        /// <summary>
        /// Branch id passed to every service call; it matches filia_id on the fixture rows.
        /// </summary>
        const int Filia = 97;

        static void Fixture()
        {
            // Removes earlier fixture rows, list positions before their lists, so every run starts
            // from the same data.
            Exec(@"delete from magazyn_lp_pozycja where doklp_id in (select doklp_id from magazyn_lista_przewozowa where filia_id = 97);
                   delete from magazyn_lista_przewozowa where filia_id = 97; delete from kolejka_wydruku where filia_id = 97 or pc_id like 'PC97%';
                   delete from magazyn_wydanie where wydanie_id between 97100 and 97102; delete from pozycja where poz_id between 97100 and 97102;
                   delete from dokument_mag where dokmag_id between 97100 and 97102; delete from dokument_sp where doksp_id between 97100 and 97101;
                   delete from kontr_dostawy where kontr_id = 97100; delete from kontrahent where kontr_id = 97100;
                   delete from s_trasa where tr_id = 97100; delete from s_dostawa where dost_id = 97100; delete from s_sposob_platnosci where nr_sposobu_platnosci between 97100 and 97101;
                   delete from uzytkownik where uzyt_id = 97100");
            // The LP and LPK counters are only added when missing, so numbering continues across
            // runs. The settings row is inserted only if the table is empty, then its list start
            // date is always set.
            Exec(@"insert into magazyn_numeracja(dok, numer, data) values ('LP', 0, current_timestamp), ('LPK', 0, current_timestamp) on conflict do nothing;
                   insert into ustawienia(listy_przewozowe_data_od) select '2000-01-01' where not exists (select 1 from ustawienia);
                   update ustawienia set listy_przewozowe_data_od = '2000-01-01';
                   insert into uzytkownik(uzyt_id, nazwisko_imie) values (97100, 'Kierowca 97');
                   insert into kontrahent(kontr_id, skrot) values (97100, 'LP97');
                   insert into s_trasa(tr_id, symbol, nazwa) values (97100, 'T97', 'Trasa 97'); insert into s_dostawa(dost_id, nazwa, dzien) values (97100, 'D97', 1);
                   insert into kontr_dostawy(kontr_id, dost_id, tr_id) values (97100, 97100, 97100);
                   insert into s_sposob_platnosci(nr_sposobu_platnosci, nazwa, rozliczenia) values (97100, 'Pobranie', 'F'), (97101, 'Przelew', 'P');
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, nr_sposobu_platnosci, netto, vat) values (97100, 'F/97/1', 'F', 'W', 97100, 97100, 100, 23), (97101, 'F/97/2', 'F', 'W', 97100, 97101, 50, 11.5);
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, netto, vat, znacznik_mag) values
                       (97100, 'W/97/1', 'W', 'Z', 97100, 97, 100, 23, 0), (97101, 'W/97/2', 'W', 'Z', 97100, 97, 50, 11.5, 0), (97102, 'W/97/3', 'W', 'Z', 97100, 97, 10, 2.3, 512);
                   insert into pozycja(poz_id, dokmag_id, doksp_id, status) values (97100, 97100, 97100, 'Z'), (97101, 97101, 97101, 'Z'), (97102, 97102, null, 'Z');
                   insert into magazyn_wydanie(wydanie_id, dokmag_id, status) values (97100, 97100, 4), (97101, 97101, 2), (97102, 97102, 4)");
        }

        /// <summary>
        /// Readiness is decided per issue status. The list takes the issues, queues two prints and
        /// takes them off the ready list; a correction then records a lower amount to pay and marks
        /// the list and its position.
        /// </summary>
        [Fact]
        public void ListIsBuiltFromReadyIssuesAndCorrected()
        {
            Fixture();
            var sv = new SVListyPrzewozoweRynek();
            // Only the issue at status 4 is ready; the personal-pickup one (bit 512) never is.
            DataTable ready = sv.ZwrocWzListaPrzewozowa(97100, 97100, Filia, false);
            // Only the issue at status 4 is ready; the one at status 2 waits, and the one flagged
            // 512 is excluded.
            Assert.Equal(new[] { "W/97/1" }, ready.Rows.Cast<DataRow>().Select(r => r["numer"].ToString()).ToArray());
            // 123 is the invoice's net 100 plus VAT 23.
            Assert.Equal(123m, Convert.ToDecimal(ready.Rows[0]["do_zaplaty"]));
            // Passing true lists the issue at status 2 instead.
            Assert.Equal(new[] { "W/97/2" }, sv.ZwrocWzListaPrzewozowa(97100, 97100, Filia, true).Rows.Cast<DataRow>().Select(r => r["numer"].ToString()).ToArray());
            Assert.Equal("W/97/2", sv.ZwrocWzListaPrzewozowaNieGotowe(97100, 97100, Filia).Rows.Cast<DataRow>().Single()["numer"]);

            // Builds the list for issue 97100 plus issue 97101, with amounts 0 and 123 and notes
            // "uw".
            Assert.True(sv.UtworzListePrzewozowaRynek(97100, 97100, new[] { 97100 }, new[] { 97101 }, new[] { 0m }, "PC97", Filia, new[] { 123m }, new int[0], "uw"));
            DataRow lp = sv.PobierzListyPrzewozowe(DateTime.Today, DateTime.Today, Filia).Rows.Cast<DataRow>().Single();
            // The number has the form LP/counter/year, using the LP counter after creation.
            Assert.Equal("LP/" + Scalar<int>("select numer from magazyn_numeracja where dok = 'LP'") + "/" + DateTime.Now.Year, lp["numer"]);
            Assert.Equal(123m, Convert.ToDecimal(lp["wartosc"]));
            // Issues already on a list are no longer offered as ready.
            Assert.Empty(sv.ZwrocWzListaPrzewozowa(97100, 97100, Filia, false).Rows);
            int doklp = Convert.ToInt32(lp["doklp_id"]);
            DataTable poz = sv.PobierzPozycjeLP(doklp, 'L');
            // Both issues became list positions.
            Assert.Equal(2, poz.Rows.Count);
            // Two print-queue entries of kind 'S' were queued for the list on a PC97 workstation.
            Assert.Equal(2, Scalar<int>("select count(*) from kolejka_wydruku where dok_id = :doklp and rodzaj_dokumentu = 'S' and pc_id like 'PC97%'", new { doklp }));

            int pozlp = Scalar<int>("select pozlp_id from magazyn_lp_pozycja where doklp_id = :doklp and wydanie_id = 97100", new { doklp });
            bool jest;
            // Before any correction the amount is 0 and the out flag is false.
            Assert.Equal(0m, sv.DajDoZaplatyKoreta(pozlp, out jest));
            Assert.False(jest);
            // Corrects the position from 123 to 100 to pay.
            Assert.True(sv.UtworzKorekteDoLp(97100, 97100, new[] { pozlp }, new[] { 100m }, new[] { 123m }, "PC97", Filia, doklp, false, null));
            Assert.Equal(100m, sv.DajDoZaplatyKoreta(pozlp, out jest));
            Assert.True(jest);
            // The list gets flag 'K' and the corrected position status 'C'.
            Assert.Equal("K", Scalar<string>("select znacznik from magazyn_lista_przewozowa where doklp_id = :doklp", new { doklp }));
            Assert.Equal("C", Scalar<string>("select status from magazyn_lp_pozycja where pozlp_id = :pozlp", new { pozlp }));
            DataRow kor = sv.PobierzKorektyDlaDokumentu(doklp).Rows.Cast<DataRow>().Single();
            // The correction's value is the difference 100 − 123 = −23.
            Assert.Equal(-23m, Convert.ToDecimal(kor["wartosc"]));
            // Correction positions are read with kind 'K'.
            Assert.Equal(100m, Convert.ToDecimal(sv.PobierzPozycjeLP(Convert.ToInt32(kor["doklp_id"]), 'K').Rows[0]["do_zaplaty"]));
        }

        /// <summary>
        /// A correction against a list id that does not exist (−97) returns false and adds no list
        /// row.
        /// </summary>
        [Fact]
        public void CorrectionOfAnUnknownListIsRolledBack()
        {
            Fixture();
            int before = Scalar<int>("select count(*) from magazyn_lista_przewozowa where filia_id = 97");
            Assert.False(new SVListyPrzewozoweRynek().UtworzKorekteDoLp(97100, 97100, new[] { 1 }, new[] { 0m }, new[] { 5m }, "PC97", Filia, -97, false, null));
            Assert.Equal(before, Scalar<int>("select count(*) from magazyn_lista_przewozowa where filia_id = 97"));
        }
    }
}
