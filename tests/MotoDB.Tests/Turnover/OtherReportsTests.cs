using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Order, lost-sales, discount, blocked-contractor, permission and stocktaking reports, and the sale-line arithmetic (ids 98013-98019).</summary>
    public class OtherReportsTests
    {
        /// <summary>
        /// A fixed day, so every report below is limited to data made by these tests.
        /// </summary>
        static readonly DateTime Day = new DateTime(2031, 8, 3);

        [Fact]
        public void OrderAndLostSalesReports()
        {
            User(98013, "Zamawiajacy O98");
            Contractor(98013, "T98O");
            Article(98131, "OA9");
            // Order 98131 has 5 ordered and 2 delivered at 10. Order 98132 has status 0. The web
            // log answer "3|12.50" contains the field separator. The lost sale is at 10:00 on the
            // day.
            Exec(@"delete from pozycja_zamowienia where zam_id in (98131,98132); delete from zamowienie where zam_id in (98131,98132);
                   insert into zamowienie(zam_id,kontr_id,numer,data_utworzenia,uzyt_id,status_zamowienia) values (98131,98013,'ZAM98131',:Day,98013,1),(98132,98013,'ZAM98132',:Day,98013,0);
                   insert into pozycja_zamowienia(zam_id,art_id,ilosc_zamowiona,ilosc_zrealizowana,cena_zakupu) values (98131,98131,5,2,10),(98132,98131,1,0,10);
                   delete from ws_log_pozycje where op_id = 98131; delete from ws_log where op_id = 98131;
                   insert into ws_log(op_id,kontr_id,data,metoda) values (98131,98013,:Day,'ZamowTowaryPH');
                   insert into ws_log_pozycje(op_id,lp,pytanie,odpowiedz,poz_id) values (98131,1,'CYV1','3|12.50',7);
                   delete from sprzedaz_utracona where art_id = 98131;
                   insert into sprzedaz_utracona(art_id,ilosc,data_utraty,kontr_id,uzyt_id,netto_zakup,netto_zbyt) values (98131,2,:t,98013,98013,8,11)", new { Day, t = Day.AddHours(10) });
            var sv = new SVRaport();
            var zam = Assert.Single(sv.RaportZamowien(Day, Day, "OA9", true, 98013, 98013));
            Assert.StartsWith("ZAM98131|OA9|I98131|", zam);
            Assert.Equal("T98O", zam.Split('|')[8]);
            Assert.Equal(30m, D(zam.Split('|')[7]));   // 3 not delivered x 10
            Assert.Empty(sv.RaportZamowien(Day, Day, "OA9", false, 98013, 98013));
            // The first three fields are the contractor's short name, the contractor id and the
            // method.
            Assert.Equal(new[] { "T98O|98013|ZamowTowaryPH" }, sv.RaportZamowieniaInternetowe(Day, Day, 98013).Select(l => string.Join("|", l.Split('|').Take(3))));
            // The stored "3|12.50" comes out as "3;12.50", so the line still splits into the right
            // fields.
            Assert.EndsWith("|CYV1|3;12.50|7", sv.RaportZamowieniaInternetowe(Day, Day, 98013)[0]);
            // The lost sale at 10:00 falls inside a Day..Day range.
            var lost = sv.RaportUtraconaSprzedaz(Day, Day, "OA9", 98013).Rows.Cast<DataRow>().Single();
            Assert.Equal(("T98O", "Zamawiajacy O98", 11m), ((string)lost["skrot"], (string)lost["nazwisko_imie"], (decimal)lost["netto_zbyt"]));
            // A range after the day with contractor 0 finds nothing.
            Assert.Empty(sv.RaportUtraconaSprzedaz(Day.AddDays(1), Day.AddDays(2), "OA9", 0).Rows.Cast<DataRow>());
        }

        [Fact]
        public void InternetOrdersReportEndsWithItsLastDay()
        {
            Contractor(98017, "T98I");
            Exec(@"delete from ws_log_pozycje where op_id = 98171; delete from ws_log where op_id = 98171;
                   insert into ws_log(op_id,kontr_id,data,metoda) values (98171,98017,:d,'ZamowTowaryPH');
                   insert into ws_log_pozycje(op_id,lp,pytanie,odpowiedz,poz_id) values (98171,1,'CYV7','1',7)", new { d = Day.AddHours(9) });
            var sv = new SVRaport();
            Assert.Empty(sv.RaportZamowieniaInternetowe(Day.AddDays(-1), Day.AddDays(-1), 98017));
            Assert.Single(sv.RaportZamowieniaInternetowe(Day, Day, 98017));
        }

        [Fact]
        public void DiscountReportListsProfileAndContractorDiscounts()
        {
            Contractor(98014, "T98D");
            // 12% on GR98A comes through profile 98014 (tryb P). 7% on GR98B is set on the
            // contractor (tryb R).
            Exec(@"update kontrahent set nr_profilu_rabat = 98014 where kontr_id = 98014;
                   delete from s_grupa_rabatowa where nr_grupy_rabatowej in (98141, 98142);
                   insert into s_grupa_rabatowa(nr_grupy_rabatowej, nazwa) values (98141, 'GR98A'), (98142, 'GR98B');
                   delete from rabat_profil where nr_profilu = 98014; insert into rabat_profil values (98014, 98141, 12);
                   delete from rabat where kontr_id = 98014; insert into rabat(kontr_id, nr_grupy_rabatowej, rabat_procentowy) values (98014, 98142, 7)");
            var rows = new SVRaport().RaportRabaty().Rows.Cast<DataRow>().Where(r => (string)r["skrot"] == "T98D")
                .Select(r => r["nazwa"] + "|" + Convert.ToDecimal(r["wartosc"]).ToString("0") + "|" + r["tryb"]).OrderBy(x => x);
            Assert.Equal(new[] { "GR98A|12|P", "GR98B|7|R" }, rows);
        }

        [Fact]
        public void BlockedContractorIsReportedOnlyOverItsLimits()
        {
            // Reuses invoice 98071 (123, of which 23 paid, 10 days overdue) and the fully paid
            // 98072.
            ReceivablesTests.Documents();
            const int K = ReceivablesTests.K;
            // The upsert sets zadluzajacy to 'T' even if method 98 already exists.
            Exec(@"insert into s_sposob_platnosci(nr_sposobu_platnosci, nazwa, zadluzajacy) values (98, 'Przelew 98', 'T') on conflict (nr_sposobu_platnosci) do update set zadluzajacy = 'T';
                   update dokument_sp set nr_sposobu_platnosci = 98 where doksp_id in (98071, 98072);
                   update kontrahent set max_kwota_niesplacona = 50, max_przeterminowanie_faktury = 30, rodzaj_blokady = 'N' where kontr_id = :K", new { K });
            var sv = new SVRaport();
            Assert.Contains(K, sv.KontrDoRapZablokKontr().Rows.Cast<DataRow>().Select(r => (int)r["kontr_id"]));
            var row = sv.RaportZablokowaniKontrahenci(K, 0).Rows[0];
            // Blocked amount 100 = 123 - 23 outstanding, over the limit of 50. Days overdue are
            // 10.
            Assert.Equal((100m, 10), (Convert.ToDecimal(row["kwota_blokady"]), Convert.ToInt32(row["dni_po_terminie"])));
            // With an amount limit of 1000, and 10 days under the limit of 30, nothing is
            // reported.
            Exec("update kontrahent set max_kwota_niesplacona = 1000 where kontr_id = :K", new { K });
            Assert.Null(sv.RaportZablokowaniKontrahenci(K, 0));
            // Lowering the days limit to 5 brings the contractor back.
            Exec("update kontrahent set max_przeterminowanie_faktury = 5 where kontr_id = :K", new { K });
            Assert.NotNull(sv.RaportZablokowaniKontrahenci(K, 0));
        }

        [Fact]
        public void PermissionAndStocktakingReports()
        {
            User(98015, "Uprawniony U98");
            // P98A is granted directly, P98B through the profile, and P98C both ways.
            Exec(@"update uzytkownik set nr_profilu_uzyt = 98015, blokada_dostepu = 'N' where uzyt_id = 98015;
                   delete from u_s_uprawnienie where nr_uprawnienia in (98151, 98152, 98153);
                   insert into u_s_uprawnienie(nr_uprawnienia, kod, opis) values (98151, 'P98A', 'direct'), (98152, 'P98B', 'profile'), (98153, 'P98C', 'both');
                   delete from u_uprawnienie_uzytkownik where uzyt_id = 98015;
                   insert into u_uprawnienie_uzytkownik(uzyt_id, nr_uprawnienia, filia_id) values (98015, 98151, 98015), (98015, 98153, 98015);
                   delete from u_uprawnienie_profil where nr_profilu_uzyt = 98015;
                   insert into u_uprawnienie_profil(nr_profilu_uzyt, nr_uprawnienia) values (98015, 98152), (98015, 98153);
                   delete from u_s_profil where nr_profilu_uzyt = 98015; insert into u_s_profil(nr_profilu_uzyt, nazwa) values (98015, 'Profil U98')");
            var codes = new SVRaport().RaportUprawnieniaUzytkownikow(true, 98015).Rows.Cast<DataRow>()
                .Where(r => r["nazwisko_imie"] as string == "Uprawniony U98").Select(r => r["kod"] + "|" + r["nazwa_profilu"]).OrderBy(x => x);
            // a right both granted directly and by the profile is listed once, from the profile
            Assert.Equal(new[] { "P98A|", "P98B|Profil U98", "P98C|Profil U98" }, codes);

            // A1 is 2 short (actual 4, booked 6) at 2.50. A2 is 2 over at 1.
            Exec(@"delete from rem_stany_po where prefiks = 'RM9';
                   insert into rem_stany_po(prefiks,indeks,nazwa,cena_jednostkowa,ilosc_faktyczna,ilosc_ksiegowa,ilosc_plus,ilosc_minus) values
                     ('RM9','A1','a',2.5,4,6,0,2),('RM9','A2','b',1,3,1,2,0)");
            var sv = new SVRaport();
            Assert.Equal(new[] { "A1" }, sv.RaportRemanent(0, "RM9").Select(l => l.Split('|')[1]));
            Assert.Equal(5m, D(sv.RaportRemanent(0, "RM9")[0].Split('|')[11]));   // 2 missing x 2.50
            Assert.Equal(2, sv.RaportRemanent(2, "RM9").Length);
            // A code with no article is still listed, with the user's name.
            Exec("delete from remanent_blednekody where kodkreskowy = 'KK98'; insert into remanent_blednekody(art_id, uzyt_id, kodkreskowy, powodbledu) values (null, 98015, 'KK98', 'brak')");
            Assert.Contains(sv.ZwrocRemanentBledneKodyKreskowe(), l => l.Contains("|KK98|Uprawniony U98|"));
        }

        [Fact]
        public void SaleLineArithmetic()
        {
            // 3 x 10 = 30, less 15% = 25.50, x 4.1517 = 105.868, which rounds to 105.87.
            Assert.Equal(105.87m, SVRaport.Wylicz_wart_netto_FV(3, 10, 15, 4.1517m));
            // 30 less 15% = 25.50, with no conversion.
            Assert.Equal(25.50m, SVRaport.Wylicz_wart_netto_FV_Waluta(3, 10, 15));
            // 30 / 4.1517 = 7.2259, which rounds to 7.23.
            Assert.Equal(7.23m, SVRaport.Wylicz_wart_netto_FV_Do_Waluty(3, 10, 0, 4.1517m));
            // An invoice line corrected from 3 x 10 to 2 x 10 (purchase 6): one unit less, 10 net, 12.30 gross, 4 margin taken off.
            SVRaport.Wylicz_Netto_Brutto_Marza_Ilosc_Korekta(2, 10, 0, 1, 6, 23, 0, SelroTro.Ogolne.Consts.DocumentType.InvoiceSales,
                SelroTro.Ogolne.Consts.PricesConversionMethodForSaleDocument.NetsWithHighestRounding, 10, 3, out var netto, out var brutto, out var marza, out var ilosc);
            Assert.Equal(new[] { -10m, -12.3m, -4m, 1m }, new[] { netto, brutto, marza, ilosc });
            // A receipt converted from grosses takes the gross after correction as given.
            SVRaport.Wylicz_Netto_Brutto_Marza_Ilosc_Korekta(2, 10, 0, 1, 6, 23, 24.6m, SelroTro.Ogolne.Consts.DocumentType.PARAGON,
                SelroTro.Ogolne.Consts.PricesConversionMethodForSaleDocument.Grosses, 10, 3, out netto, out brutto, out marza, out ilosc);
            // 24.6 is 2 x 12.30, so both conversions give the same correction.
            Assert.Equal(new[] { -10m, -12.3m, -4m, 1m }, new[] { netto, brutto, marza, ilosc });
        }
    }
}
