/*
 * Tests a supplier delivery through its life against a live database: creating it and editing or
 * deleting lines. It also covers changing the header and VAT, partial and final receipt into PZ
 * documents, selling prices, opening balances, reservations, factory intake and regeneration
 * pairs. Each test seeds fixed 985xx ids through the statically imported helpers and SQL, then
 * calls SVDostawa. It verifies rows with Scalar, often joining several columns into one separated
 * string so that one assertion checks them all. Failed calls report a log_bledow message or Err
 * text in the assertion.
 */
using System;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Supplier deliveries (PzD): registering, editing, receiving (PZ) and checking.</summary>
    public class DeliveryTests
    {
        /// <summary>
        /// Builds a delivery with a 14-day due date, remark uw, amount 100 and number KSEF-985.
        /// Callers treat a result above zero as success.
        /// </summary>
        static int NewPzD(out string numer, params string[] lines) =>
            new SVDostawa().UtworzNowePzD(lines, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today.AddDays(14), "uw", 'N', Uzyt, "FV/985", 1, 100m, 0,
                'N', Filia, 'P', false, false, false, false, true, "KSEF-985", out numer);

        [Fact]
        public void NewDeliveryWritesHeaderLinesAndDeliveryStock()
        {
            Branch(); Article(98501); Article(98502);
            int id = NewPzD(out string numer, Line(98501, 3, 10m), Line(98502, 2, 5.5m));
            // On failure, the assertion message shows the latest UtworzNowePzD entry from
            // log_bledow.
            Assert.True(id > 0, Scalar<string>("select opis from log_bledow where funkcja = 'UtworzNowePzD' order by data desc limit 1"));
            // The first delivery of branch 985 is numbered D985 1.
            Assert.Equal("D985 1", numer);
            Assert.Equal("D|FV/985|KSEF-985", Scalar<string>("select rodzaj || '|' || nr_fakt_dostawcy || '|' || numerksef from dokument_sp where doksp_id = :id", new { id }));
            // trim_scale drops trailing zeros, so a stored 5.50 compares as 5.5.
            Assert.Equal("98501:3:10,98502:2:5.5", Scalar<string>("select string_agg(art_id || ':' || trim_scale(ilosc) || ':' || trim_scale(cena), ',' order by art_id) from pozycja where doksp_id = :id", new { id }));
            // Creating the delivery raises stan_dostawy of 98501 by its 3 ordered pieces.
            Assert.Equal("3", Scalar<string>("select trim_scale(stan_dostawy)::text from magazyn where mag_id = 98501"));
        }
    
        [Fact]
        public void PartialReceiptSplitsTheRestThenFinalReceiptClosesTheDelivery()
        {
            Branch(); Article(98501); Article(98502);
            int pzd = NewPzD(out _, Line(98501, 5, 10m), Line(98502, 2, 4m));
            // Only 3 of the 5 pieces of 98501 are scanned, and none of 98502.
            Exec("update pozycja set ilosc_w_dostawie = case art_id when 98501 then 3 else 0 end where doksp_id = :pzd", new { pzd });
            var sv = new SVDostawa();
            // This call passes false before Mag and the final receipt passes true. The delivery
            // stays at status C after this call and moves to W after the final one.
            string nr = sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, false, 'P', false, false, out int pz);
            Assert.True(pz > 0, nr + Scalar<string>("select opis from log_bledow where funkcja = 'UtworzCzesciowePZ' order by data desc limit 1"));
            Assert.Equal("P985 1", nr);
            Assert.Equal("C|PZ częściowe", Scalar<string>("select status || '|' || nr_dok_powiazanego from dokument_sp where doksp_id = :pzd", new { pzd }));
            // the received 3 pieces are on the PZ and in stock, the missing 2 wait on a new line of the delivery
            Assert.Equal("98501:3:P", Scalar<string>("select string_agg(p.art_id || ':' || trim_scale(p.ilosc) || ':' || d.rodzaj, ',') from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.dokmag_id = :pz", new { pz }));
            // Only the 3 received pieces reach stan_calkowity.
            Assert.Equal("3", Scalar<string>("select trim_scale(stan_calkowity)::text from magazyn where mag_id = 98501"));
            // Lines without a receipt now hold the split remainder, 5 - 3 = 2 of 98501, and all of
            // 98502.
            Assert.Equal("98501:2,98502:2", Scalar<string>("select string_agg(art_id || ':' || trim_scale(ilosc), ',' order by art_id) from pozycja where doksp_id = :pzd and dokmag_id is null", new { pzd }));

            // Marking the rest as fully scanned lets the second call receive everything that is
            // left.
            Exec("update pozycja set ilosc_w_dostawie = ilosc where doksp_id = :pzd and dokmag_id is null", new { pzd });
            Assert.Equal("P985 2", sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, true, 'P', false, false, out int pz2));
            Assert.Equal("W", Scalar<string>("select status from dokument_sp where doksp_id = :pzd", new { pzd }));
            // Stock ends at 3 + 2 = 5 for 98501 and 2 for 98502.
            Assert.Equal("5|2", Scalar<string>("select string_agg(trim_scale(stan_calkowity)::text, '|' order by mag_id) from magazyn where mag_id in (98501, 98502)"));
            // After the final receipt, exactly one wierzytelnosc row exists for the delivery.
            Assert.Equal(1, Scalar<int>("select count(*) from wierzytelnosc where doksp_id = :pzd", new { pzd }));
        }
    

        [Fact]
        public void EditingAndDeletingLinesMovesDeliveryStock()
        {
            Branch(); Article(98501); Article(98502);
            int pzd = NewPzD(out _, Line(98501, 3, 10m), Line(98502, 2, 4m));
            int poz = Scalar<int>("select poz_id from pozycja where doksp_id = :pzd and art_id = 98501", new { pzd });
            var sv = new SVDostawa();
            // A result of 0 means success. The line changes from 3 at 10 to 4 at 12.5, with
            // selling price 20.
            Assert.True(0 == sv.EdytujPozycjeDostawy(poz, 0, 4, 4, 12.5m, 0, 985, Uzyt, pzd, 20m, 0, "", false, 0), Err("EdytujPozycjeDostwy"));
            // The VAT of 11.5 is 23% of 4 x 12.5 = 50, and stan_dostawy follows the new quantity
            // of 4.
            Assert.Equal("4|12.5|11.5|4", Scalar<string>("select trim_scale(p.ilosc) || '|' || trim_scale(p.cena) || '|' || trim_scale(p.wartosc_vat) || '|' || trim_scale(m.stan_dostawy) from pozycja p, magazyn m where p.poz_id = :poz and m.mag_id = 98501", new { poz }));
            // The selling price is kept in pozycja_dostawa_ceny_zbytu, keyed by the line.
            Assert.Equal(20m, Scalar<decimal>("select cena_zbytu from pozycja_dostawa_ceny_zbytu where poz_id = :poz", new { poz }));
            Assert.True(sv.UsunPozycjeDostawy(poz, 0, false, Uzyt), Err("UsunPozycjeDostawy"));
            // Deleting the line returns stan_dostawy to 0 and leaves 1 line on the delivery.
            Assert.Equal("0|1", Scalar<string>("select trim_scale(stan_dostawy) || '|' || (select count(*) from pozycja where doksp_id = :pzd) from magazyn where mag_id = 98501", new { pzd }));
            // A second delete of the same line fails.
            Assert.False(sv.UsunPozycjeDostawy(poz, 0, false, Uzyt));
        }

        [Fact]
        public void HeaderIsChangedVatReratedAndDocumentDeleted()
        {
            Branch(); Article(98501);
            // Rate 986 at 8% is prepared for the rerating below; deleting it first allows reruns.
            Exec("delete from s_stawka_vat where nr_stawki_vat = 986; insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (986, 8, '8%')");
            int pzd = NewPzD(out string numer, Line(98501, 3, 10m));
            var sv = new SVDostawa();
            Assert.True(sv.AktualizujPzD(pzd, Kontr, DateTime.Today, 1, 1m, 30m, 6.9m, Plat, DateTime.Today, "nowe", 'T', "FV/985/K", 1, 36.9m, Uzyt, 0, Filia, true, "DOST985", numer), Err("EdytujDokumentDostawy"));
            // znacznik reads 1024 after the header update.
            Assert.Equal("FV/985/K|nowe|1024", Scalar<string>("select nr_fakt_dostawcy || '|' || uwagi || '|' || znacznik from dokument_sp where doksp_id = :pzd", new { pzd }));
            Exec("update artykul set nr_stawki_vat = 986 where art_id = 98501");
            Assert.True(sv.AktualizujStawkiVatPozycji(pzd, false), Err("AktualizujStawkiVatPozycji"));
            // Once the article moves to rate 986, rerating gives 8% of 3 x 10 = 2.4 and copies the
            // rate's label.
            Assert.Equal("986|2.4|8%", Scalar<string>("select nr_stawki_vat || '|' || trim_scale(wartosc_vat) || '|' || oznaczenie_vat from pozycja where doksp_id = :pzd", new { pzd }));
            Exec("update dokument_sp set status = 'W' where doksp_id = :pzd", new { pzd });
            // At status W the call still returns true, even though nothing changes.
            Assert.True(sv.AktualizujPzD(pzd, Kontr, DateTime.Today, 1, 1m, 0, 0, Plat, DateTime.Today, "inne", 'T', "X", 1, 0, Uzyt, 0, Filia, false, "DOST985", numer));
            Assert.Equal("nowe", Scalar<string>("select uwagi from dokument_sp where doksp_id = :pzd", new { pzd }));   // a received delivery stays as it was
            Exec("update dokument_sp set status = 'P' where doksp_id = :pzd", new { pzd });
            Assert.True(sv.SkasujDokumentDostawy(pzd, true, true, Uzyt), Err("SkasujDokumentDostawy"));
            // The two counts are summed, so one assertion shows that both the header and the lines
            // are gone.
            Assert.Equal(0, Scalar<int>("select count(*) from dokument_sp where doksp_id = :pzd", new { pzd }) + Scalar<int>("select count(*) from pozycja where doksp_id = :pzd", new { pzd }));
        }

        [Fact]
        public void SellingPricesFromDeliveryCostWithMargin()
        {
            Branch(); Article(98501); Article(98502, "D9X");
            // Prefix D98 has factor 1 and margin 20, and D9X has factor 2 and margin 0. Both
            // articles sell in currency 985 at rate 1, from a table valid since yesterday.
            Exec(@"delete from s_prefiks where prefiks in ('D98', 'D9X'); insert into s_prefiks (prefiks, aktywny, przelicznik, marza) values ('D98', 'T', 1, 20), ('D9X', 'T', 2, 0);
                   update artykul set nr_waluty_zbytu = 985 where art_id in (98501, 98502);
                   delete from s_waluta where nr_waluty = 985; insert into s_waluta (nr_waluty, symbol, nazwa) values (985, 'X85', 'W985');
                   delete from kurs where id_tabeli = 98500; delete from tabela_kursow where id_tabeli = 98500;
                   insert into tabela_kursow (id_tabeli, rodzaj, numer_tabeli, data_obowiazywania) values (98500, 'P', 'T985', current_date - 1);
                   insert into kurs (id_tabeli, nr_waluty, kurs) values (98500, 985, 1)");
            int pzd = NewPzD(out _, Line(98501, 3, 10m), Line(98502, 1, 8m, "D9X"));
            // The margin of 20 is applied to the whole delivery.
            new SVDostawa().UstawMarzeDlaDOstawy(20, pzd);
            // cost 10 at rate 1 with margin 20% -> 12.50; prefix factor 2 halves the price: 8 / 0.8 / 2 = 5
            Assert.Equal("98501:12.5,98502:5", Scalar<string>("select string_agg(p.art_id || ':' || trim_scale(c.cena_zbytu), ',' order by p.art_id) from pozycja_dostawa_ceny_zbytu c join pozycja p on p.poz_id = c.poz_id where c.doksp_id = :pzd", new { pzd }));
        }
    
        [Fact]
        public void OpeningBalanceMakesDeliveryAndReceiptPerWarehouse()
        {
            Branch(); Article(98501); Article(98502);
            // Clears earlier BOD 985 and BO 985 documents, and adds an ADMIN user only if none
            // exists. It then stages two opening lines for warehouse 985 in bo_pozycje.
            Exec(@"delete from pozycja where doksp_id in (select doksp_id from dokument_sp where numer = 'BOD 985') or dokmag_id in (select dokmag_id from dokument_mag where nr_magazynu = 985);
                   delete from dokument_sp where numer = 'BOD 985'; delete from dokument_mag where nr_magazynu = 985;
                   insert into uzytkownik (uzyt_id, login, nazwisko_imie) select 98509, 'ADMIN', 'Admin 985' where not exists (select 1 from uzytkownik where login = 'ADMIN');
                   delete from s_magazyn where filia_id is null;   -- every warehouse is read, each must have its branch
                   insert into bo_pozycje (art_id, nr_magazynu, cena, ilosc) values (98501, 985, 7.5, 4), (98502, 985, 2, 10)");
            Assert.True(new SVDostawa().UtworzBilansOtwarcia(), Err("UtworzBilansOtwarcia"));
            // The opening balance books 4 of 98501 and 10 of 98502 as stock.
            Assert.Equal("4|10", Scalar<string>("select string_agg(trim_scale(stan_calkowity)::text, '|' order by mag_id) from magazyn where mag_id in (98501, 98502)"));
            // One P receipt, BO 985, holds both lines.
            Assert.Equal("P|BO 985|2", Scalar<string>("select d.rodzaj || '|' || d.numer || '|' || count(*) from dokument_mag d join pozycja p on p.dokmag_id = d.dokmag_id where d.nr_magazynu = 985 group by d.rodzaj, d.numer"));
            Assert.Equal(1, Scalar<int>("select count(*) from dokument_sp where numer = 'BOD 985' and rodzaj = 'D'"));
            // bo_pozycje is empty afterwards.
            Assert.Equal(0, Scalar<int>("select count(*) from bo_pozycje"));
        }
    
        [Theory]
        [InlineData("N", "X")]
        [InlineData("T", "W")]   // with automat_wz the branch issues the WZ from the reservation at once
        public void ReceiptServesWaitingCustomerOrderAsReservation(string automatWz, string rodzaj)
        {
            Branch(); Article(98501);
            Exec("update s_filia set automat_wz = :automatWz where filia_id = 985", new { automatWz });
            // Seeds customer 98510 with an open order, O985 1, for 2 pieces of 98501 at 20.
            Exec(@"delete from pozycja where dokmag_id = 98510; delete from dokument_mag where kontr_id = 98510 or dokmag_id = 98510;
                   delete from kontrahent where kontr_id = 98510; insert into kontrahent (kontr_id, skrot, nazwa) values (98510, 'KL985', 'Klient 985');
                   insert into dokument_mag (dokmag_id, numer, rodzaj, status, kontr_id, kontr_skrot, nr_magazynu, filia_id, nr_waluty, kurs) values (98510, 'O985 1', 'O', 'O', 98510, 'KL985', 985, 985, 1, 1);
                   insert into pozycja (poz_id, dokmag_id, art_id, ilosc, cena, nr_stawki_vat, status, docelowo, sztywna_cena, rabat_procentowy, znacznik, uzyt_id, data_modyfikacji, nr_magazynu_poz, kontr_id)
                       values (98510, 98510, 98501, 2, 20, 985, 'O', 'W', 'N', 0, 0, 98500, now(), 985, 98510)");
            int pz = Received(out _, Line(98501, 3, 10m));
            Assert.True(pz > 0, Err("UtworzCzesciowePZ"));
            Assert.Equal(0, Scalar<int>("select count(*) from pozycja where poz_id = 98510"));
            // A line of 2 at price 20 now sits on a document of the expected type for the same
            // customer.
            Assert.Equal(rodzaj + "|2|20", Scalar<string>("select d.rodzaj || '|' || trim_scale(p.ilosc) || '|' || trim_scale(p.cena) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.kontr_id = 98510 and p.art_id = 98501"));
        }
    
        [Fact]
        public void FactoryDeliveriesOfOneDayJoinTheOpenPartialPzD()
        {
            Branch(); Article(98501); Article(98502);
            SelroTro.Ogolne.CLOgolne.AktualnieWybranaFilia = Filia;
            var sv = new SVDostawa();
            // Each line string gets a trailing "|" for the factory call.
            int pzd = sv.PrzyjmijPzDMotoFactory(new[] { Line(98501, 2, 10m) + "|" }, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985/M", 1, 20m, 0, 'N', Filia, 'P', true, out string nr);
            Assert.True(pzd > 0, Err("PrzyjmijPzDMotoFactory"));
            Assert.Equal("D985 1", nr);
            string nrPz = sv.UtworzCzesciowePZMotoFactory(new int[0], pzd, Mag, out int pz);   // a consignment receipt '(' numbered across branches
            Assert.Equal("(|" + nrPz, Scalar<string>("select rodzaj || '|' || numer from dokument_mag where dokmag_id = :pz", new { pz }));
            // Bit 256 of znacznik is set on the delivery.
            Assert.Equal("C|PZ częściowe|256", Scalar<string>("select status || '|' || nr_dok_powiazanego || '|' || (znacznik & 256) from dokument_sp where doksp_id = :pzd", new { pzd }));
            // A second factory delivery with the same invoice joins the open partial PzD and
            // returns the same id.
            Assert.Equal(pzd, sv.PrzyjmijPzDMotoFactory(new[] { Line(98502, 1, 5m) + "|" }, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985/M", 1, 5m, 0, 'N', Filia, 'P', true, out nr));
            Assert.Equal("D985 1", nr);
            // 98501 stays on the receipt, while the new 98502 line has no receipt yet.
            Assert.Equal("98501:" + nrPz + ",98502:", Scalar<string>("select string_agg(p.art_id || ':' || coalesce(d.numer, ''), ',' order by p.art_id) from pozycja p left join dokument_mag d on d.dokmag_id = p.dokmag_id where p.doksp_id = :pzd", new { pzd }));
            // Stock holds only the 2 received pieces of 98501.
            Assert.Equal("2", Scalar<string>("select trim_scale(stan_calkowity)::text from magazyn where mag_id = 98501"));
        }
    
        [Fact]
        public void FactoryDeliveryReadsADotMarkupUnderACommaCulture()
        {
            Branch(); Article(98501);
            SelroTro.Ogolne.CLOgolne.AktualnieWybranaFilia = Filia;
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // pl-PL uses a comma as its decimal separator. The dot in the line string must still
            // parse, and finally restores the culture for the tests that follow.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
            try
            {
                // the line's margin and markup fields carry 2.5
                int pzd = new SVDostawa().PrzyjmijPzDMotoFactory(new[] { Line(98501, 2.5m, 10m) + "|" }, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985/M", 1, 25m, 0, 'N', Filia, 'P', true, out _);
                Assert.True(pzd > 0, Err("PrzyjmijPzDMotoFactory"));
                // The line was stored for article 98501.
                Assert.Equal(98501, Scalar<int>("select art_id from pozycja where doksp_id = :pzd", new { pzd }));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }
    
        [Fact]
        public void NewDeliveryReadsADotQuantityUnderACommaCulture()
        {
            Branch(); Article(98501);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
            try
            {
                int id = NewPzD(out _, Line(98501, 2.5m, 10m));
                Assert.True(id > 0, Err("UtworzNowePzD"));
                // The quantity is stored as 2.5, so the dot was read as a decimal point.
                Assert.Equal("2.5", Scalar<string>("select trim_scale(ilosc)::text from pozycja where doksp_id = :id", new { id }));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }
    
        [Fact]
        public void RegenerationPairIsAddedLinkedAndDeletedTogether()
        {
            Branch(); Article(98501); Article(98502);
            int pzd = NewPzD(out _, Line(98501, 1, 10m));
            var sv = new SVDostawa();
            // Creates a linked pair of 2 pieces of 98501 and 2 pieces of 98502, and returns both
            // line ids.
            int[] para = sv.UtworzPozycjeDostawyZRegeneracja(98501, 98502, 2, 2, 10m, 3m, 985, Uzyt, pzd, Mag, 0m);
            Assert.True(para[0] > 0 && para[1] > 0, Err("UtworzPozycjeDostawyZRegeneracja"));
            // The first line's reg_id points to the second line.
            Assert.Equal(para[1], Scalar<int>("select reg_id from pozycja where poz_id = :p", new { p = para[0] }));
            // stan_dostawy becomes 1 + 2 = 3 for 98501 and 2 for 98502.
            Assert.Equal("3|2", Scalar<string>("select string_agg(trim_scale(stan_dostawy)::text, '|' order by mag_id) from magazyn where mag_id in (98501, 98502)"));
            Assert.True(sv.UsunPozycjeDostawy(para[0], para[1], false, Uzyt));
            // Deleting with both ids removes the pair together and returns stan_dostawy to 1 and
            // 0.
            Assert.Equal("1|0", Scalar<string>("select string_agg(trim_scale(stan_dostawy)::text, '|' order by mag_id) from magazyn where mag_id in (98501, 98502)"));
            // Only the original line of 1 piece is left.
            Assert.Equal(1, Scalar<int>("select count(*) from pozycja where doksp_id = :pzd", new { pzd }));
        }
    }
}
