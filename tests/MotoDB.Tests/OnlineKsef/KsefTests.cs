/*
 * Builds KSeF FA(3) invoice and correction XML with KSeFFactory from seeded sales documents, then
 * reads the newest stored XML back from ksef_faktura_xml and checks chosen elements and the
 * kolejka_ksef queue. Seed deletes and reinserts one branch, one buyer, one article, invoice 97301
 * and its correction 97302. Only the correction gets a dokument_tabela_vat row, so the invoice's
 * totals are worked out from its lines. The theories change the buyer or the lines after Seed to
 * test buyer identification and the two ways of rounding VAT.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>KSeF FA(3) XML of sales documents of branch 97 (documents 973xx).</summary>
    public class KsefTests
    {
        /// <summary>
        /// Every element lookup has to be qualified with this namespace. An unqualified name would
        /// find nothing.
        /// </summary>
        static readonly XNamespace Fa = "http://crd.gov.pl/wzor/2025/06/25/13775/";

        /// <summary>
        /// The invoice has one line, 3 × 30 = 90 net with 20.7 VAT. The correction points to it
        /// through id_powiazanego, and its line refers back through koryg_id with quantity before 3
        /// and after 2.
        /// </summary>
        static void Seed()
        {
            Db.Exec(@"delete from ksef_faktura_xml where numer like 'FV/973/%' or numer like 'KOR/973/%'; delete from kolejka_ksef where doksp_id between 97300 and 97399;
                delete from pozycja where poz_id between 97300 and 97399; delete from dokument_sp where doksp_id between 97300 and 97399;
                delete from dokument_tabela_vat where doksp_id between 97300 and 97399; delete from kontr_odbiorca where kontr_id = 97300;
                delete from s_filia where filia_id = 97; delete from kontrahent where kontr_id = 97300; delete from artykul where art_id = 97301;
                delete from s_stawka_vat where nr_stawki_vat = 97; delete from s_jednostka_miary where nr_jednostki_miary = 97; delete from s_waluta where nr_waluty = 97;
                insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (97, 23, '23%');
                insert into s_jednostka_miary(nr_jednostki_miary, oznaczenie) values (97, 'szt');
                insert into s_waluta(nr_waluty, symbol) values (97, 'PLN');
                insert into s_filia(filia_id, nazwa, nip, ulica, ulica_bez_numeru, nr_domu, miasto, kod, email, nr_telefonu, rachunek, bank, kraj, info_punkt)
                    values (97, 'Hurtownia 97', '526-025-02-74', 'Fabryczna 1', 'Fabryczna', '1', 'Opole', '45-001', 'h@97.pl', '77 000', '11 2222 3333', 'Bank 97', 'Polska', 'Punkt 97');
                insert into kontrahent(kontr_id, nip, nazwa, ulica_nr, miejscowosc, kod, telefon, rodzaj_kraj, panstwo) values (97300, '9720000004', 'Warsztat 97', 'Polna 2', 'Nysa', '48-300', '500', 'K', 'Polska');
                insert into artykul(art_id, prefiks, indeks, nazwa, nr_stawki_vat, nr_jednostki_miary) values (97301, 'KS', '97301', 'Tarcza', 97, 97);
                insert into dokument_sp(doksp_id, kontr_id, numer, rodzaj, filia_id, data_wystawienia, data_transakcji, termin_platnosci, nr_waluty, kurs, skonto, netto, vat, uwagi, sposob_przelicz, nr_sposobu_platnosci, id_powiazanego, tytul_korekty, numerksef)
                    values (97301, 97300, 'FV/973/1', 'F', 97, '2024-03-01', '2024-03-01', '2024-03-15', 97, 1, 0, 90, 20.7, 'Dziekujemy', 'F', 0, null, null, 'KSEF-97301'),
                           (97302, 97300, 'KOR/973/1', 'K', 97, '2024-03-05', '2024-03-05', '2024-03-15', 97, 1, 0, -30, -6.9, '', 'F', 0, 97301, 'zwrot', null);
                insert into pozycja(poz_id, doksp_id, art_id, ilosc, cena, status, nr_stawki_vat, koryg_id, ilosc_przed, cena_przed) values
                    (97301, 97301, 97301, 3, 30, 'O', 97, null, null, null), (97302, 97302, 97301, 2, 30, 'K', 97, 97301, 3, 30);
                insert into dokument_tabela_vat(doksp_id, kurs, procent_vat, netto_wal, vat_wal, brutto_wal, netto_pln, vat_pln, brutto_pln) values (97302, 1, 23, -30, -6.9, -36.9, -30, -6.9, -36.9);");
        }

        /// <summary>
        /// The newest row is taken because repeated runs can leave several XML rows under the same
        /// number.
        /// </summary>
        static XElement Stored(string numer) =>
            XElement.Parse(Db.Scalar<string>("select xml from ksef_faktura_xml where numer = @numer order by data_utworzenia desc limit 1", new { numer }));

        [Fact]
        public void Invoice_xml_is_built_stored_and_queued()
        {
            Seed();
            new KSeFFactory().UtworzFakture(97301, false);
            var x = Stored("FV/973/1");
            // The branch NIP is seeded with dashes, and the XML carries only its digits.
            Assert.Equal("5260250274", (string)x.Element(Fa + "Podmiot1").Element(Fa + "DaneIdentyfikacyjne").Element(Fa + "NIP"));
            Assert.Equal("9720000004", (string)x.Element(Fa + "Podmiot2").Element(Fa + "DaneIdentyfikacyjne").Element(Fa + "NIP"));
            var fa = x.Element(Fa + "Fa");
            Assert.Equal("VAT", (string)fa.Element(Fa + "RodzajFaktury"));
            Assert.Equal(90m, (decimal)fa.Element(Fa + "P_13_1"));
            Assert.Equal(20.7m, (decimal)fa.Element(Fa + "P_14_1"));
            // The gross total is 90 + 20.7.
            Assert.Equal(110.7m, (decimal)fa.Element(Fa + "P_15"));
            var w = fa.Element(Fa + "FaWiersz");
            Assert.Equal(("Tarcza", 3m, 90m, "23"), ((string)w.Element(Fa + "P_7"), (decimal)w.Element(Fa + "P_8B"), (decimal)w.Element(Fa + "P_11"), (string)w.Element(Fa + "P_12")));
            // The built invoice is also queued with status 'N'.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from kolejka_ksef where doksp_id = 97301 and status = 'N'"));
        }

        [Fact]
        public void Correction_xml_writes_each_line_before_and_after_and_names_the_corrected_invoice()
        {
            Seed();
            new KSeFFactory().UtworzKorekte(97302);
            var fa = Stored("KOR/973/1").Element(Fa + "Fa");
            Assert.Equal("KOR", (string)fa.Element(Fa + "RodzajFaktury"));
            // The corrected invoice is identified by the numerksef of the document its
            // id_powiazanego points to.
            Assert.Equal("KSEF-97301", (string)fa.Element(Fa + "DaneFaKorygowanej").Element(Fa + "NrKSeFFaKorygowanej"));
            var rows = fa.Elements(Fa + "FaWiersz").GetEnumerator();
            Assert.True(rows.MoveNext());
            // Each corrected line is written twice. The first row gives the state before (quantity
            // 3) and is marked StanPrzed=1.
            Assert.Equal((3m, "1"), ((decimal)rows.Current.Element(Fa + "P_8B"), (string)rows.Current.Element(Fa + "StanPrzed")));
            Assert.True(rows.MoveNext());
            // The second row gives the state after (quantity 2) and has no StanPrzed.
            Assert.Equal((2m, null), ((decimal)rows.Current.Element(Fa + "P_8B"), (string)rows.Current.Element(Fa + "StanPrzed")));
            // The net total comes from the seeded VAT table row of -30.
            Assert.Equal(-30m, (decimal)fa.Element(Fa + "P_13_1"));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from kolejka_ksef where doksp_id = 97302"));
        }
    
        [Fact]
        public void A_filled_invoice_is_serialised_without_bom_or_xsi_and_stored_under_its_number()
        {
            Db.Exec("delete from ksef_faktura_xml where numer = 'FV/973/9'");
            // Only the number and currency are filled, which is enough to serialise and store the
            // invoice.
            var f = new KsefXml.Faktura { Fa = new KsefXml.FakturaFa { P_2 = "FV/973/9", KodWaluty = KsefXml.TKodWaluty.PLN } };
            string xml = new KSeFFactory().SaveInvoiceXMLToDataBase(f);
            // The text starts directly with the declaration, with no byte-order mark before it.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.DoesNotContain("xmlns:xsi", xml);
            Assert.Equal(Fa + "Faktura", XElement.Parse(xml).Name);
            Assert.Equal(xml, Db.Scalar<string>("select xml from ksef_faktura_xml where numer = 'FV/973/9'"));
        }
    
        [Theory]
        [InlineData("U", "DE123456789", "Niemcy", "KodUE=DE NrVatUE=123456789 KodKraju=DE P_12=0 WDT")]
        [InlineData("N", "", "USA", "BrakID=1 KodKraju=US P_12=0 EX")]
        [InlineData("N", "", "Atlantyda", null)]          // unknown country: no XML
        [InlineData("K", "12-34", "Polska", null)]        // NIP without 10 digits: no XML
        public void Buyer_kind_decides_its_identification_country_and_zero_rate(string rodzajKraj, string nip, string panstwo, string expected)
        {
            Seed();
            // The line moves to a 0% rate, so P_12 shows how the buyer's kind decides the zero
            // rate.
            Db.Exec(@"delete from s_stawka_vat where nr_stawki_vat = 98; insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (98, 0, '0%');
                update pozycja set nr_stawki_vat = 98 where poz_id = 97301;
                update kontrahent set rodzaj_kraj = @rodzajKraj, nip = @nip, panstwo = @panstwo where kontr_id = 97300", new { rodzajKraj, nip, panstwo });
            new KSeFFactory().UtworzFakture(97301, false);
            if (expected == null)
            {
                // For an unknown country or a malformed NIP, nothing is stored or queued.
                Assert.Equal(0, Db.Scalar<int>("select count(*) from ksef_faktura_xml where numer = 'FV/973/1'"));
                Assert.Equal(0, Db.Scalar<int>("select count(*) from kolejka_ksef where doksp_id = 97301"));
                return;
            }
            var x = Stored("FV/973/1");
            var p2 = x.Element(Fa + "Podmiot2");
            var id = p2.Element(Fa + "DaneIdentyfikacyjne");
            // Returns "name=value" for an element that exists and null otherwise, so absent
            // elements drop out of the joined string.
            string Val(XElement e, string n) => e.Element(Fa + n) == null ? null : n + "=" + (string)e.Element(Fa + n);
            var got = string.Join(" ", new[] { Val(id, "KodUE"), Val(id, "NrVatUE"), Val(id, "BrakID"), Val(p2.Element(Fa + "Adres"), "KodKraju"),
                Val(x.Element(Fa + "Fa").Element(Fa + "FaWiersz"), "P_12") }.Where(v => v != null));
            Assert.Equal(expected, got);
        }
    
        [Theory]
        [InlineData("F", 0.02)]   // VAT from the net total of the rate: 0.09 * 23 % = 0.0207
        [InlineData("P", 0.03)]   // VAT summed over the lines: 3 x round(0.0069)
        public void Without_a_stored_vat_table_the_totals_are_worked_out_the_documents_way(string sposob, double vat)
        {
            Seed();
            Db.Exec(@"update dokument_sp set sposob_przelicz = @sposob where doksp_id = 97301;
                update pozycja set ilosc = 1, cena = 0.03 where poz_id = 97301;
                insert into pozycja(poz_id, doksp_id, art_id, ilosc, cena, status, nr_stawki_vat) values (97303, 97301, 97301, 1, 0.03, 'O', 97), (97304, 97301, 97301, 1, 0.03, 'O', 97)", new { sposob });
            new KSeFFactory().UtworzFakture(97301, false);
            var fa = Stored("FV/973/1").Element(Fa + "Fa");
            Assert.Equal((0.09m, (decimal)vat), ((decimal)fa.Element(Fa + "P_13_1"), (decimal)fa.Element(Fa + "P_14_1")));
        }
    }
}
