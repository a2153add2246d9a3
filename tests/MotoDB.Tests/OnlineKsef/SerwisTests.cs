/*
 * Each test calls Seed first, which deletes every fixture row in the 97100–97199 id range and
 * inserts it again, so the tests can run in any order on a shared database and later writes such
 * as the kurs update do not leak into other tests. The seeded invoices, receivables, repayments
 * and lines are then read back through SVSerwis list, header, line and lookup calls, and the
 * asserted numbers are traced from the seeded values. The Od and Do fields give the one period
 * used by every list call.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using S = SelroTro.MotoDB.SVSerwis.StatusSplacenia;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>The customer self-service API (SVSerwis): invoices, corrections and not yet invoiced WZ of contractor 97100.</summary>
    public class SerwisTests
    {
        /// <summary>
        /// Every seeded invoice, correction and WZ is dated inside this range, so list results
        /// depend only on contractor and status.
        /// </summary>
        static readonly DateTime Od = new DateTime(2024, 2, 1), Do = new DateTime(2024, 2, 29);

        /// <summary>
        /// Deletes run before inserts, and lines, repayments and receivables are removed before
        /// their parent documents. VAT rate 97 (23 %), unit 97 and article 97101 are recreated so
        /// every line below can point at them.
        /// </summary>
        static void Seed()
        {
            Db.Exec(@"delete from pozycja where poz_id between 97100 and 97199; delete from wierzytelnosc_splata where wierz_id between 97100 and 97199;
                delete from wierzytelnosc where wierz_id between 97100 and 97199; delete from dokument_sp where doksp_id between 97100 and 97199;
                delete from dokument_mag where dokmag_id between 97100 and 97199; delete from prints where id between 97100 and 97199;
                delete from artykul where art_id = 97101; delete from s_stawka_vat where nr_stawki_vat = 97; delete from s_jednostka_miary where nr_jednostki_miary = 97;
                insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (97, 23, '23%');
                insert into s_jednostka_miary(nr_jednostki_miary, oznaczenie) values (97, 'szt');
                insert into artykul(art_id, prefiks, indeks, nazwa, nr_stawki_vat, nr_jednostki_miary) values (97101, 'TST', '97101', 'Filtr', 97, 97);");
            // invoices: 97101 unpaid (due in the future), 97102 paid, 97103 partly paid and overdue; 97104 another contractor
            Db.Exec(@"insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, data_wystawienia, termin_platnosci, netto, vat, kurs, skonto, uwagi, filia_id, tytul_korekty, id_powiazanego) values
                (97101, 97100, 'FV/97/1', 'F', '2024-02-10', now() + interval '10 days', 100, 23, 1, 10, 'u1', 1, '', null),
                (97102, 97100, 'FV/97/2', 'F', '2024-02-11', '2024-02-20', 50, 11.5, 1, 0, '', 1, '', null),
                (97103, 97100, 'FV/97/3', 'F', '2024-02-12', '2024-02-20', 200, 46, 1, 0, '', 1, '', null),
                (97104, 97199, 'FV/97/4', 'F', '2024-02-12', '2024-02-20', 1, 0.23, 1, 0, '', 1, '', null),
                (97105, 97100, 'KOR/97/1', 'K', '2024-02-15', '2024-02-25', -10, -2.3, 1, 0, 'k', 1, 'zwrot', 97101)");
            // The receivables carry gross value and paid state. 97101 owes 123 (100 net + 23 VAT),
            // 97102 is flagged paid, and 97103 has 100 of its 246 paid.
            Db.Exec(@"insert into wierzytelnosc(wierz_id, doksp_id, typ, wartosc, splacona, splacona_kwota_pln) values
                (97101, 97101, 'F', 123, 'N', 0), (97102, 97102, 'F', 61.5, 'T', 61.5), (97103, 97103, 'F', 246, 'N', 100), (97104, 97104, 'F', 1.23, 'N', 0), (97105, 97105, 'F', -12.3, 'N', 0)");
            // The test expects 146 still due on 97103, which is 246 less the 100 of the status 'Z'
            // repayment. The status 'S' row of 146 therefore does not bring it to zero.
            Db.Exec("insert into wierzytelnosc_splata(splata_id, wierz_id, wartosc, wartosc_pln, status) values (97103, 97103, 100, 100, 'Z'), (97104, 97103, 146, 146, 'S')");
            // This print row links invoice 97101 to print id 97101, which comes back as IdWydruku.
            Db.Exec("insert into prints(id, document_id, document_type) values (97101, 97101, 'F')");
            Db.Exec(@"insert into pozycja(poz_id, doksp_id, art_id, ilosc, cena, wartosc_vat, status, nr_stawki_vat, ilosc_przed, cena_przed) values
                (97101, 97101, 97101, 2, 50, 23, 'O', 97, null, null), (97102, 97101, 97101, 1, 5, 1.15, 'S', 97, null, null),
                (97105, 97105, 97101, 1, 50, -2.3, 'K', 97, 2, 50)");
        }

        [Fact]
        public void Invoices_list_header_lines_and_lookup()
        {
            Seed();
            var sv = new SVSerwis();
            // n is the total count. It is 3 because 97104 belongs to another contractor and the
            // kind 'K' document 97105 is not an invoice.
            var all = sv.ZwrocFaktury(Od, Do, 97100, S.EWszytkie, 0, 10, "data_wystawienia", "asc", out int n);
            Assert.Equal(3, n);
            Assert.Equal(new[] { "FV/97/1", "FV/97/2", "FV/97/3" }, all.Select(f => f.Numer));
            var f1 = all[0];
            // Nothing is paid on 97101, so the amount due equals the full gross.
            Assert.Equal(123m, f1.SumaBrutto);
            Assert.Equal(123m, f1.SumaDoZaplatyBrutto);
            // Counts only the status 'O' line.
            Assert.Equal(1, f1.IlePozycji);
            Assert.Equal(97101, f1.IdWydruku);
            Assert.Equal(146m, all[2].SumaDoZaplatyBrutto);

            var h = sv.ZwrocNaglowekFaktury(97103);
            Assert.Equal(246m, h.SumaBrutto);
            // No document has id 97199, so the header call gives null instead of throwing.
            Assert.Null(sv.ZwrocNaglowekFaktury(97199));
            var lines = sv.ZwrocPozycjeFaktury(97101);
            var l = Assert.Single(lines);
            Assert.Equal(45m, l.CenaNetto);          // 50 less the 10 % discount
            Assert.Equal(90m, l.KwotaNetto);
            // Gross is 90 net plus the stored line VAT of 23, not 90 x 1.23 = 110.7. The VAT is
            // taken as stored, not recomputed after the discount.
            Assert.Equal(113m, l.KwotaBrutto);
            Assert.Equal("23%", l.StawkaVat);
            // The number lookup ignores case and is limited to the given contractor: under
            // contractor 97199 it finds nothing and returns 0.
            Assert.Equal(97101, sv.ZwrocIdFaktury("fv/97/1", 97100));
            Assert.Equal(0, sv.ZwrocIdFaktury("FV/97/1", 97199));
            Assert.True(sv.CzyFaktura(97101));
            // Document 97105 is of kind 'K', so it is not treated as an invoice.
            Assert.False(sv.CzyFaktura(97105));
        }

        [Theory]
        [InlineData(S.ESplacone, "FV/97/2")]
        [InlineData(S.ENiesplacone, "FV/97/1|FV/97/3")]
        [InlineData(S.ETylkoPrzeterminowane, "FV/97/3")]
        [InlineData(S.ETylkoNiesplacone, "FV/97/1")]
        public void Payment_status_filters_list_and_count_the_same_invoices(S status, string numery)
        {
            Seed();
            // The paid filter keeps 97102. The unpaid filter keeps 97101 and 97103. The overdue
            // filter keeps only 97103, because 97101 is due in the future. The last filter keeps
            // 97101 but not the overdue, partly paid 97103. In every case n must equal the listed
            // rows.
            var list = new SVSerwis().ZwrocFaktury(Od, Do, 97100, status, 0, 10, "id", "ASC", out int n);
            Assert.Equal(numery, string.Join("|", list.Select(f => f.Numer)));
            Assert.Equal(list.Count, n);
        }

        [Fact]
        public void Paging_takes_page_number_times_limit()
        {
            Seed();
            // Page 1 with limit 2 skips 1 x 2 = 2 rows. Sorted by id descending the order is
            // 97103, 97102, 97101, so only FV/97/1 is left. n stays the unpaged total of 3.
            var p1 = new SVSerwis().ZwrocFaktury(Od, Do, 97100, S.EWszytkie, 1, 2, "id", "desc", out int n);
            Assert.Equal(3, n);
            Assert.Equal("FV/97/1", Assert.Single(p1).Numer);
        }

        [Fact]
        public void Corrections_list_header_lines_and_link_to_invoice()
        {
            Seed();
            var sv = new SVSerwis();
            // A null sort column and direction are accepted, and so is the termin_platnosci sort
            // below.
            var k = Assert.Single(sv.ZwrocKorekty(Od, Do, 97100, 0, 10, null, null, out int n));
            Assert.Equal(1, n);
            Assert.Single(sv.ZwrocKorekty(Od, Do, 97100, 0, 10, "termin_platnosci", "asc", out _));
            // The corrected invoice's number is found through id_powiazanego 97101.
            Assert.Equal("FV/97/1", k.NumerKorygowanej);
            // -10 net + -2.3 VAT = -12.3.
            Assert.Equal(-12.3m, k.SumaBrutto);
            Assert.Equal("zwrot", sv.ZwrocNaglowekKorekty(97105).TytulKorekty);
            var p = Assert.Single(sv.ZwrocPozycjeKorekty(97105));
            Assert.Equal(2m, p.IloscPrzed);
            // Returns the id of a correction linked to the invoice, or 0 when there is none.
            Assert.Equal(97105, sv.CzyKorektaDoFaktury(97101));
            Assert.Equal(0, sv.CzyKorektaDoFaktury(97102));
            Assert.Equal(97105, sv.ZwrocIdKorekty("KOR/97/1", 97100));
        }

        [Fact]
        public void A_correction_without_an_exchange_rate_shows_net_plus_vat_as_gross()
        {
            Seed();
            // With no exchange rate, gross is still expected as net plus VAT: -10 + -2.3.
            Db.Exec("update dokument_sp set kurs = null where doksp_id = 97105");
            var sv = new SVSerwis();
            Assert.Equal(-12.3m, Assert.Single(sv.ZwrocKorekty(Od, Do, 97100, 0, 10, null, null, out _)).SumaBrutto);
            Assert.Equal(-12.3m, sv.ZwrocNaglowekKorekty(97105).SumaBrutto);
        }

        [Fact]
        public void Corrections_of_another_branch_are_counted_as_listed()
        {
            Seed();
            // This second correction belongs to branch 2, and the list and count must both include
            // it: two rows and n = 2.
            Db.Exec(@"insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, data_wystawienia, termin_platnosci, netto, vat, kurs, skonto, uwagi, filia_id, tytul_korekty, id_powiazanego) values
                (97106, 97100, 'KOR/97/2', 'K', '2024-02-16', '2024-02-25', -5, -1.15, 1, 0, '', 2, 'zwrot', 97103)");
            var list = new SVSerwis().ZwrocKorekty(Od, Do, 97100, 0, 10, null, null, out int n);
            Assert.Equal(2, list.Count);
            Assert.Equal(list.Count, n);
        }
    
        [Theory]
        [InlineData(S.ESplacone, 0)]
        [InlineData(S.ENiesplacone, 1)]
        public void Corrections_shaped_as_invoices_are_counted_with_the_payment_filter(S status, int ile)
        {
            Seed();
            // The only document returned here is the unpaid correction 97105. The paid filter
            // gives no rows, the unpaid filter gives one, and the count matches the list.
            var list = new SVSerwis().ZwrocFakturyBinding(Od, Do, 97100, status, 0, 10, "id", "ASC", out int n);
            Assert.Equal(ile, list.Count);
            Assert.Equal(ile, n);
        }

        [Fact]
        public void Goods_issues_not_yet_invoiced()
        {
            Seed();
            // WZ 97101: one open line (2 x 10.00) and one invoiced line; WZ 97102: all invoiced; WZ 97103: blocked (znacznik_mag 2)
            Db.Exec(@"insert into dokument_mag(dokmag_id, kontr_id, numer, rodzaj, status, data_wystawienia, kurs, znacznik_mag) values
                (97101, 97100, 'WZ/97/1', 'W', 'Z', '2024-02-05', 1, 0), (97102, 97100, 'WZ/97/2', 'W', 'Z', '2024-02-06', 1, 0),
                (97103, 97100, 'WZ/97/3', 'W', 'Z', '2024-02-07', 1, 2)");
            Db.Exec(@"insert into pozycja(poz_id, dokmag_id, doksp_id, art_id, ilosc, cena, wartosc_vat, status, nr_stawki_vat, docelowo) values
                (97110, 97101, null, 97101, 2, 10, 4.6, 'O', 97, 'F'), (97111, 97101, 97101, 97101, 1, 10, 2.3, 'O', 97, 'F'),
                (97112, 97102, 97101, 97101, 1, 10, 2.3, 'O', 97, 'F'), (97113, 97103, null, 97101, 1, 10, 2.3, 'O', 97, 'F')");
            var sv = new SVSerwis();
            // Only WZ 97101 qualifies, so both the count and the list give one document.
            Assert.Equal(1, sv.DajIloscWz(97100, Od, Do));
            var wz = Assert.Single(sv.DajWzLista(97100, Od, Do, "data_wystawienia", "asc", 10, 0));
            Assert.Equal("WZ/97/1", wz.Numer);
            Assert.Equal(1, wz.IloscNierozliczonych);
            // 2 x 10 = 20 net for the one open line. The invoiced line's 10 is not added.
            Assert.Equal(20m, wz.SumaNierozliczonaNetto);
            // 20 net + the stored 4.6 VAT = 24.6.
            Assert.Equal(24.6m, wz.SumaNierozliczonaBrutto);
            Assert.Equal(4.6m, sv.DajWzSzczegolyNaglowek(97101).SumaNierozliczonaVAT);
            var p = Assert.Single(sv.DajWzSzczegolyPozycje(97101));
            Assert.Equal(97110, p.PozId);
            Assert.Equal(24.6m, p.KwotaBrutto);
        }
    }
}
