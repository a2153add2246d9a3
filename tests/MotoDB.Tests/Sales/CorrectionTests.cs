/*
 * Tests credit notes through SVPozycje and cancellation through SVSprzedaz, using the Exec and
 * Scalar helpers of the static Db class. Fixture rebuilds invoice 92800 and its correction
 * document 92801 and returns the main line's id. One test chains a quantity correction, a rejected
 * over-return, a price correction and the removal of that price line, checking the document's net
 * after each step. The other cancels an invoice that owns a WZ and checks document flags, the new
 * reservation and the stock counters.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Credit notes: quantity and price corrections of an invoice line, with its regeneration twin.</summary>
    public class CorrectionTests
    {
        /// <summary>Invoice 92800 (net prices) with a line of 5 x 10.00 and its regeneration twin of 3 x 2.00; correction document 92801.
        /// The lines take ids from the sequence: the corrections are ordered by id after them.</summary>
        static int Fixture()
        {
            Base();
            // Rows are removed child-first, from VAT table and lines to documents, before both
            // documents are inserted again. The correction document starts at 0 net so its total
            // comes only from correction lines.
            Exec(@"delete from dokument_tabela_vat where doksp_id between 92800 and 92809; delete from pozycja where doksp_id between 92800 and 92809;
                   delete from dokument_sp where doksp_id between 92800 and 92809;
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, kurs, skonto, nr_waluty, sposob_przelicz, data_wystawienia, netto, vat) values
                       (92800, 'F/92/8', 'F', 'W', 92001, 1, 0, 1, 'N', '2024-03-01', 56, 12.88), (92801, 'K/92/8', 'K', 'Z', 92001, 1, 0, 1, 'N', '2024-03-05', 0, 0);
                   ");
            // The statement returns the new poz_id, so the generated ids can be used without
            // knowing the sequence.
            const string ins = @"insert into pozycja(doksp_id, art_id, ilosc, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, status, docelowo, nr_magazynu_poz, srednia_cena_zakupu, reg_id, zmieniona_nazwa)
                values (92800, :art, :il, :c, 92, 0, 'N', 'O', 'F', 92, 1, :reg, '') returning poz_id";
            // The twin is inserted first because the main line must store the twin's id in reg_id.
            int twin = Scalar<int>(ins, new { art = 92002, il = 3m, c = 2m, reg = (int?)null });
            return Scalar<int>(ins, new { art = 92001, il = 5m, c = 10m, reg = (int?)twin });
        }

        [Fact]
        public void QuantityAndPriceCorrections()
        {
            int poz = Fixture();
            var sv = new SVPozycje();
            var user = new SimpleCurrentUserProvider(1);
            // Returning 3 of 5 keeps 2; the regeneration twin holds only 3, so it is returned in full.
            var k = sv.CorrectEntryQuantity(92801, 92800, poz, 2m, false, user);
            Assert.NotNull(k);
            // The correction line keeps 2 left of 5 before, the unchanged price 10, status 'K',
            // and koryg_id pointing at the original line.
            Assert.Equal("2.000|5.000|10.0000|K|true", Scalar<string>("select ilosc || '|' || ilosc_przed || '|' || cena || '|' || status || '|' || (koryg_id = :poz) from pozycja where poz_id = :p", new { p = k.EntryId, poz }));
            // The twin's correction goes from 3 to 0.
            Assert.Equal("0.000|3.000", Scalar<string>("select ilosc || '|' || ilosc_przed from pozycja where poz_id = :p", new { p = k.RegenerationEntryId }));
            Assert.True(sv.CzyJestKorekta(poz));
            // More than is left cannot be "returned": nothing is written.
            Assert.Null(sv.CorrectEntryQuantity(92801, 92800, poz, 3m, false, user));
            // A price correction keeps the quantity left after the first correction.
            var c = sv.CorrectEntryPrice(92801, 92800, poz, 8m, false, user);
            // The quantity stays at the 2 left by the first correction. The old price 10 moves to
            // cena_przed.
            Assert.Equal("2.000|8.0000|10.0000", Scalar<string>("select ilosc || '|' || cena || '|' || cena_przed from pozycja where poz_id = :p", new { p = c.EntryId }));
            // The correction document is summed as the difference: (2 x 8) - (5 x 10) - 3 x 2 on the twin.
            Assert.Equal(-40m, Scalar<decimal>("select netto from dokument_sp where doksp_id = 92801"));
            // Removing the price correction line brings the document back to the quantity correction alone.
            Assert.True(sv.UsunPozycjeKorekty(92801, c.EntryId, 0, 1, 0, 92), Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal(0, Scalar<int>("select count(*) from pozycja where poz_id = :p", new { p = c.EntryId }));
            // (2 x 10) - (5 x 10) - 3 x 2 = 20 - 50 - 6 = -36.
            Assert.Equal(-36m, Scalar<decimal>("select netto from dokument_sp where doksp_id = 92801"));
            // Links the correction to the invoice and marks it unprinted before asking whether a
            // correction may be issued.
            Exec("update dokument_sp set id_powiazanego = 92800, stan_wydrukowania = 'N' where doksp_id = 92801");
            Assert.True(new SVSprzedaz().SprawdzCzyMoznaWystawicKorekte(92801, 92800));
            // The invoice itself given as the correction document is refused.
            Assert.False(new SVSprzedaz().SprawdzCzyMoznaWystawicKorekte(92800, 92800));
        }
    
        [Fact]
        public void CancellingAnInvoiceFreesItsWzAndReservesTheGoodsAgain()
        {
            Base();
            Exec(@"delete from pozycja_zrodlo where pz_id = 92901; delete from pozycja where poz_id = 92901;
                   delete from pozycja where doksp_id = 92900 or dokmag_id = 92900 or dokmag_id in (select dokmag_id from dokument_mag where kontr_id = 92001 and rodzaj = 'X');
                   delete from dokument_mag where dokmag_id = 92900 or (kontr_id = 92001 and rodzaj = 'X'); delete from dokument_sp where doksp_id = 92900;
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) select 'X', 0, 'RZ/{NR}', 0, 'N'
                       where not exists (select 1 from dokumenty_numeracja where rodzaj = 'X' and num_id = 0);
                   update magazyn set stan_calkowity = 10, stan_rezerwacji = 0, stan_wz = 2 where art_id = 92001 and nr_magazynu = 92;
                   insert into dokument_sp(doksp_id, numer, rodzaj, status, kontr_id, kurs, skonto, nr_waluty, filia_id, uwagi) values (92900, 'F/92/9', 'F', 'W', 92001, 1, 0, 1, 92, 'u');
                   insert into dokument_mag(dokmag_id, numer, rodzaj, status, kontr_id, filia_id, nr_magazynu, kurs, dok_sprzedazy, docelowo) values (92900, 'WZ/92/9', 'W', 'W', 92001, 92, 92, 1, 'T', 'F');
                   insert into pozycja(dokmag_id, doksp_id, art_id, ilosc, cena, nr_stawki_vat, rabat_procentowy, sztywna_cena, status, docelowo, nr_magazynu_poz, zmieniona_nazwa, zrodlo) values
                       (92900, 92900, 92001, 2, 10, 92, 0, 'N', 'O', 'F', 92, '', 'W');
                   insert into pozycja(poz_id, art_id, ilosc, ilosc_na_stanie, status) values (92901, 92001, 10, 8, 'O');
                   insert into pozycja_zrodlo(poz_id, pz_id, ilosc) select poz_id, 92901, 2 from pozycja where doksp_id = 92900");
            // Returns the ids of the reservation documents it creates. The test expects exactly
            // one.
            int[] rez = new SVSprzedaz().AnulujDokumentSp(92900, "F/92/9", 92001, "anulowana", 0, 92, 1, true, false, out var zwroty);
            Assert.NotNull(rez);
            // Cancelling sets status 'S', sets bit 4 of znacznik and replaces the remarks with the
            // given reason.
            Assert.Equal("S|4|anulowana", Scalar<string>("select status || '|' || (znacznik & 4) || '|' || uwagi from dokument_sp where doksp_id = 92900"));
            Assert.Equal("S", Scalar<string>("select status from pozycja where doksp_id = 92900"));
            // The WZ is no longer tied to a sales document.
            Assert.Equal("N", Scalar<string>("select dok_sprzedazy from dokument_mag where dokmag_id = 92900"));
            // The goods go back on a new reservation of the customer.
            Assert.Equal(2m, Scalar<decimal>("select sum(p.ilosc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where d.dokmag_id = :r and d.rodzaj = 'X' and p.art_id = 92001", new { r = rez.Single() }));
            // Reserved once, no longer issued; the receipt gets its 2 back.
            Assert.Equal("10|2|0", Scalar<string>("select trim_scale(stan_calkowity) || '|' || trim_scale(stan_rezerwacji) || '|' || trim_scale(stan_wz) from magazyn where art_id = 92001 and nr_magazynu = 92"));
            // The source line gets its 2 back, to 10, and its link row is deleted.
            Assert.Equal("10|0", Scalar<string>("select trim_scale(ilosc_na_stanie) || '|' || (select count(*) from pozycja_zrodlo where pz_id = 92901) from pozycja where poz_id = 92901"));
        }
}
}
