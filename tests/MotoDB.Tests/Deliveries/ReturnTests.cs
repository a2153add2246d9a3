/*
 * Drives SVDostawa through supplier returns, shortage documents, goods exchanges, consignment
 * releases and shortage write-offs, then reads the resulting rows back with Scalar to check them.
 * Each test first calls the statically imported Db helpers (Branch, Article, Received, Line) to
 * prepare warehouse 985, contractor 98500 and articles in the 985xx range. It then calls SVDostawa
 * methods in the order a user would: draft, lines, edit, issue or book, delete. Stock effects are
 * read from magazyn, where stan_wz holds the reserved quantity and stan_calkowity the total.
 */
using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Returns to the supplier (WzD 'V') and booking a prepared return as a supplier correction.</summary>
    public class ReturnTests
    {
        /// <summary>
        /// A return of 2 from a receipt of 5 at price 10 reserves 2 units. Issuing it yields a
        /// numbered V document worth 20 and removes the draft. Booking a hand-made prepared
        /// correction then moves the return line onto it and takes the goods out of stock.
        /// </summary>
        [Fact]
        public void ReturnReservesStockFromTheReceiptAndIsIssuedThenBooked()
        {
            Branch(); Article(98501);
            // Received gives the id of the receipt warehouse document with one line of 5 units at
            // 10.
            int pz = Received(out _, Line(98501, 5, 10m));
            // The receipt has a single line, so the scalar query returns its id.
            int pozPz = Scalar<int>("select poz_id from pozycja where dokmag_id = :pz", new { pz });
            var sv = new SVDostawa();
            // The draft return is tied to supplier invoice FV/985. Its id comes back through wzd,
            // and the returned string is the draft's number.
            string draft = sv.ZapiszNoweWzDZwrot(Kontr, 0, 0, "zwrot", 'N', 1, 1, -1, Uzyt, Filia, Mag, "", 0, "FV/985", false, out int wzd);
            Assert.True(wzd > 0, Err("ZapiszNoweWzD_Zwrot"));
            Assert.Equal("V985 PRZYGOTOWANIE", draft);
            int poz = sv.UtworzPozycjeZwrotu(98501, pozPz, DateTime.Today, 2, 10m, 985, Uzyt, Mag, wzd, "", Kontr, 0);
            Assert.True(poz > 0, Err("UtworzNowaPozycjeZwrotu"));
            // Only the reservation changes at this point: 2 units are held for the return.
            Assert.Equal("2", Scalar<string>("select trim_scale(stan_wz)::text from magazyn where mag_id = 98501"));
            // pozycja_zrodlo records which receipt line the return line takes its goods from.
            Assert.Equal(pozPz, Scalar<int>("select pz_id from pozycja_zrodlo where poz_id = :poz", new { poz }));
            // With 2 of 5 already reserved, only 3 are free, so asking for 4 is refused by
            // returning 0 instead of throwing.
            Assert.Equal(0, sv.UtworzPozycjeZwrotu(98501, pozPz, DateTime.Today, 4, 10m, 985, Uzyt, Mag, wzd, "", Kontr, 0));   // only 3 are free

            // Printing replaces the draft with a numbered V document, whose new id comes back in
            // wz.
            Assert.Equal("V985 1", sv.WydrukujUtworzWZdlaZwrotu(wzd, Uzyt, "PC985", Filia, false, "zw", Kontr, 'N', Mag, false, 0, 1, false, out int wz));
            // 2 units at 10 give a net value of 20.
            Assert.Equal("V|20", Scalar<string>("select rodzaj || '|' || trim_scale(netto) from dokument_mag where dokmag_id = :wz", new { wz }));
            // The draft row no longer exists under its old id.
            Assert.Equal(0, Scalar<int>("select count(*) from dokument_mag where dokmag_id = :wzd", new { wzd }));

            // The correction header is written by hand in the prepared state ('Z PRZYGOTOWANIE',
            // status 'Z'), with a KSeF number and a payment term 14 days ahead, for
            // ZapiszDokumentZwrotu to book.
            int przyg = Scalar<int>(@"insert into dokument_sp (kontr_id, numer, rodzaj, status, filia_id, nr_waluty, kurs, skonto, uwagi, drukowanie_uwag, elektroniczny, wartosc_faktury, nr_fakt_dostawcy, nr_sposobu_platnosci, numerksef, termin_platnosci)
                values (98500, 'Z PRZYGOTOWANIE', 'Z', 'Z', 985, 1, 1, 0, '', 'N', 'N', 0, 'KOR/985', 98500, 'KSEF-Z', current_date + 14) returning doksp_id");
            // Puts the return line under the prepared header, so the check below can see it follow
            // the header to the booked id.
            Exec("update pozycja set doksp_id = :przyg where poz_id = :poz", new { przyg, poz });
            int kor = sv.ZapiszDokumentZwrotu(przyg, Uzyt, "PC985", 0, false);
            Assert.True(kor > 0, Err("ZapiszDokumentZwrotu"));
            // Booking gives the number Z985 1 and status W, keeps the KSeF number and carries the
            // net value of 20.
            Assert.Equal("Z985 1|W|KSEF-Z|20", Scalar<string>("select numer || '|' || status || '|' || numerksef || '|' || trim_scale(netto) from dokument_sp where doksp_id = :kor", new { kor }));
            Assert.Equal(kor, Scalar<int>("select doksp_id from pozycja where poz_id = :poz", new { poz }));
            // 5 received minus 2 returned leaves 3 in total, and the reservation of 2 is released
            // to 0.
            Assert.Equal("3|0", Scalar<string>("select trim_scale(stan_calkowity) || '|' || trim_scale(stan_wz) from magazyn where mag_id = 98501"));   // the returned goods left stock
            // Booking creates exactly one receivable row for the correction.
            Assert.Equal(1, Scalar<int>("select count(*) from wierzytelnosc where doksp_id = :kor", new { kor }));
        }
    
        /// <summary>
        /// A delivery of 5 with only 3 delivered produces a shortage document 'C' for 2, which
        /// reserves 2. Correcting delivery to 4 shrinks it to 1, splitting halves the line without
        /// changing the reservation, and deleting the document clears everything.
        /// </summary>
        [Fact]
        public void ShortageDocumentFollowsTheReceiptAndIsDeleted()
        {
            Branch(); Article(98501);
            var sv = new SVDostawa();
            int pzd = sv.UtworzNowePzD(new[] { Line(98501, 5, 10m) }, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985", 1, 0m, 0,
                'N', Filia, 'P', false, false, false, false, true, "", out string nrPzd);
            // Marks 3 of the 5 ordered units as delivered, leaving 2 missing.
            Exec("update pozycja set ilosc_w_dostawie = 3 where doksp_id = :pzd", new { pzd });
            // Creates the partial receipt from the supplier document; the empty line-id array is
            // passed as is.
            sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, true, 'P', false, false, out int pz);
            // The shortage document is found by kind C, warehouse 985 and contractor 98500, and
            // the query expects exactly one.
            int c = Scalar<int>("select dokmag_id from dokument_mag where rodzaj = 'C' and nr_magazynu = 985 and kontr_id = 98500");
            // 5 ordered minus 3 delivered gives a shortage line of 2, with 2 reserved.
            Assert.Equal("C985 1|2|2", Scalar<string>("select d.numer || '|' || trim_scale(p.ilosc) || '|' || trim_scale(m.stan_wz) from dokument_mag d, pozycja p, magazyn m where d.dokmag_id = :c and p.dokmag_id = d.dokmag_id and m.mag_id = 98501", new { c }));

            // Correcting the receipt to 4 delivered leaves 1 missing.
            Exec("update pozycja set ilosc_w_dostawie = 4 where dokmag_id = :pz", new { pz });
            Assert.True(sv.EdytujDokumentBrakow(pzd, pz, c, DateTime.Today, 1, Kontr, Uzyt, Mag, Filia, 0, "FV/985", nrPzd, "P985 1"), Err("EdytujDokumentBrakow"));
            Assert.Equal("1|1", Scalar<string>("select trim_scale(p.ilosc) || '|' || trim_scale(m.stan_wz) from pozycja p, magazyn m where p.dokmag_id = :c and m.mag_id = 98501", new { c }));

            int pozC = Scalar<int>("select poz_id from pozycja where dokmag_id = :c", new { c });
            // Splits the shortage line of 1 into two lines of 0.5.
            Assert.True(sv.RozdzielPozycjeBraki(c, 0, pozC, 1, 0.5m, Uzyt, 0, Filia), Err("RozdzielPozycjeBraki"));
            // Ordering by quantity makes the aggregated text fixed. min() is needed because the
            // join repeats the single magazyn row for each line.
            Assert.Equal("0.5,0.5|1", Scalar<string>("select string_agg(trim_scale(p.ilosc)::text, ',' order by p.ilosc) || '|' || min(trim_scale(m.stan_wz)) from pozycja p, magazyn m where p.dokmag_id = :c and m.mag_id = 98501", new { c }));
            // Deletion reports 1 on success.
            Assert.Equal(1, sv.SkasujDokumentBraki_WZD(c, Uzyt, 0, Filia, true, "", out _));
            Assert.Equal("0|0", Scalar<string>("select trim_scale(stan_wz) || '|' || (select count(*) from dokument_mag where dokmag_id = :c) from magazyn where mag_id = 98501", new { c }));
        }
    
        /// <summary>
        /// When the receipt is corrected to all 5 delivered, the shortage document and its lines
        /// disappear. The reservation drops to 0, flag bit 4 on the supplier document is cleared,
        /// and the receipt line's on-stock quantity grows by the 2 missing units.
        /// </summary>
        [Fact]
        public void ShortageDocumentGoesWhenTheReceiptIsCorrectedToFullyDelivered()
        {
            Branch(); Article(98501);
            var sv = new SVDostawa();
            int pzd = sv.UtworzNowePzD(new[] { Line(98501, 5, 10m) }, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985", 1, 0m, 0,
                'N', Filia, 'P', false, false, false, false, true, "", out string nrPzd);
            Exec("update pozycja set ilosc_w_dostawie = 3 where doksp_id = :pzd", new { pzd });
            sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, true, 'P', false, false, out int pz);
            int c = Scalar<int>("select dokmag_id from dokument_mag where rodzaj = 'C' and nr_magazynu = 985 and kontr_id = 98500");
            // Captures the on-stock quantity before the correction to compare against afterwards.
            string przed = Scalar<string>("select trim_scale(ilosc_na_stanie)::text from pozycja where dokmag_id = :pz", new { pz });

            Exec("update pozycja set ilosc_w_dostawie = 5 where dokmag_id = :pz", new { pz });
            Assert.True(sv.EdytujDokumentBrakow(pzd, pz, c, DateTime.Today, 1, Kontr, Uzyt, Mag, Filia, 0, "FV/985", nrPzd, "P985 1"), Err("EdytujDokumentBrakow"));
            // Three counts in one row: shortage header, shortage lines and reserved stock.
            Assert.Equal("0|0|0", Scalar<string>("select (select count(*) from dokument_mag where dokmag_id = :c) || '|' || (select count(*) from pozycja where dokmag_id = :c) || '|' || (select trim_scale(stan_wz) from magazyn where mag_id = 98501)", new { c }));
            // The bitwise AND isolates flag bit 4.
            Assert.Equal(0, Scalar<int>("select znacznik & 4 from dokument_sp where doksp_id = :pzd", new { pzd }));
            // After the correction the value minus 2 equals the value before, so exactly the 2
            // missing units were added.
            Assert.Equal(przed, Scalar<string>("select trim_scale(ilosc_na_stanie - 2)::text from pozycja where dokmag_id = :pz", new { pz }));
        }

        /// <summary>
        /// A goods exchange starts as a draft exchange document with a draft return. After editing,
        /// a final save numbers both and creates a receipt B for the incoming article; finally the
        /// exchange is deleted.
        /// </summary>
        [Fact]
        public void GoodsExchangeDraftThenFinalWithReturnAndReceipt()
        {
            Branch(); Article(98501); Article(98502);
            int pz = Received(out _, Line(98501, 5, 10m));
            int pozPz = Scalar<int>("select poz_id from pozycja where dokmag_id = :pz", new { pz });
            var sv = new SVDostawa();
            // The first save creates the drafts: the exchange header comes back in zt and its
            // return document in wzd.
            Assert.True(sv.ZapiszDokumentZamianyTowarowej(0, 0, Uzyt, "PC985", Filia, "zt", Kontr, Kontr, Mag, 0, 1, false, false, 'N', true, out int zt, out int wzd, out _), Err("ZapiszDokumentZamianyTowarowej"));
            // Only the prefix of the number is checked.
            Assert.StartsWith("?985 PRZYGOTOWANIE", Scalar<string>("select numer from dokument_sp where doksp_id = :zt", new { zt }));
            Assert.Equal("V985 PRZYGOTOWANIE", Scalar<string>("select numer from dokument_mag where dokmag_id = :wzd", new { wzd }));
            // The last argument ties this return line to the exchange document; the other tests
            // pass 0.
            Assert.True(sv.UtworzPozycjeZwrotu(98501, pozPz, DateTime.Today, 2, 10m, 985, Uzyt, Mag, wzd, "", Kontr, zt) > 0);
            // The incoming line of 2 units of article 98502 is written straight onto the exchange
            // header.
            Exec(@"insert into pozycja (art_id, doksp_id, ilosc, ilosc_w_dostawie, cena, nr_stawki_vat, status, docelowo, kontr_id, uzyt_id)
                   values (98502, :zt, 2, 2, 10, 985, 'O', 'D', 98500, 98500)", new { zt });

            // Editing the drafts updates the notes from "zt" to "zt2".
            Assert.True(sv.EdytujDokumentZamianyTowarowej(wzd, zt, Uzyt, "PC985", Filia, "zt2", Kontr, Kontr, Mag, 0, 1, false, false, 'N', true, out _, out _));
            Assert.Equal("zt2", Scalar<string>("select uwagi from dokument_sp where doksp_id = :zt", new { zt }));
            // Passing the draft ids with the two true flags finalises them; new ids come back as
            // zt2, wzd2 and pzk.
            Assert.True(sv.ZapiszDokumentZamianyTowarowej(wzd, zt, Uzyt, "PC985", Filia, "zt", Kontr, Kontr, Mag, 0, 1, true, true, 'N', false, out int zt2, out int wzd2, out int pzk), Err("ZapiszDokumentZamianyTowarowej"));
            // The V document's linked number is the exchange document's number, and the receipt is
            // numbered B985 1.
            Assert.Equal("?985 1|V985 1|?985 1|B985 1", Scalar<string>("select s.numer || '|' || m.numer || '|' || m.nr_dok_powiazanego || '|' || b.numer from dokument_sp s, dokument_mag m, dokument_mag b where s.doksp_id = :zt2 and m.dokmag_id = :wzd2 and b.dokmag_id = :pzk", new { zt2, wzd2, pzk }));
            // The receipt holds only the incoming article, 2 units.
            Assert.Equal("98502:2", Scalar<string>("select string_agg(art_id || ':' || trim_scale(ilosc), ',') from pozycja where dokmag_id = :pzk", new { pzk }));
            // Article 98501 goes from 5 to 3 after returning 2, article 98502 from 0 to 2, and
            // neither keeps a reservation.
            Assert.Equal("3/0|2/0", Scalar<string>("select string_agg(trim_scale(stan_calkowity) || '/' || trim_scale(stan_wz), '|' order by mag_id) from magazyn where mag_id in (98501, 98502)"));

            Assert.True(sv.UsunDokumentZT(zt2, wzd2));
            Assert.Equal(0, Scalar<int>("select count(*) from dokument_sp where doksp_id = :zt2", new { zt2 }));
        }
    
        /// <summary>
        /// Releasing consignment stock to an issue line links the line to the consignment receipt
        /// line, blocks and scans the quantity, and lowers the consignment location. A partial
        /// release splits the line, and a price update by supplier code touches only the receipt
        /// line.
        /// </summary>
        [Fact]
        public void ConsignmentReleaseBindsTheIssueLineToConsignmentStock()
        {
            // Each row is deleted before insert, so the test can be rerun. The consignment
            // location has komis 'T', the '(' document holds the receipt line of 5, and the W
            // document holds an issue line of 3.
            Branch(); Article(98501, stan: 5);
            Exec(@"delete from mag_lokalizacja where mag_id = 98501; delete from s_lokalizacja where lokalizacja_id = 98502;
                   insert into s_lokalizacja (lokalizacja_id, nr_magazynu, nazwa, komis) values (98502, 985, 'K985', 'T');
                   insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity) values (98502, 98501, 98501, 5);
                   insert into dokument_mag (dokmag_id, numer, rodzaj, status, kontr_id, nr_magazynu, filia_id, data_wystawienia, kurs) values
                       (98501, '(985 1', '(', 'W', 98500, 985, 985, now() - interval '1 day', 1), (98502, 'W985 1', 'W', 'Z', 98500, 985, 985, now(), 1);
                   insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, nr_stawki_vat, status, nr_magazynu_poz, kontr_id, docelowo, sztywna_cena, rabat_procentowy) values
                       (98501, 98501, 98501, 5, 5, 0, 10, 985, 'O', 985, 98500, 'D', 'N', 0), (98502, 98502, 98501, 3, 0, 0, 15, 985, 'O', 985, 98500, 'W', 'N', 0);
                   update pozycja set ilosc_zeskanowana = 0 where poz_id = 98502");
            // The call returns 0m here.
            Assert.Equal(0m, new SVDostawa().PrzypiszDostaweKomis(98501, 98502, 98502, 3, Uzyt));
            Assert.Equal("98501:3:3", Scalar<string>("select w.poz_id_pz || ':' || trim_scale(k.ilosc_na_stanie_blokada) || ':' || trim_scale(w.ilosc_zeskanowana) from pozycja w, pozycja k where w.poz_id = 98502 and k.poz_id = 98501"));
            // The consignment location falls from 5 to 3 released, leaving 2.
            Assert.Equal("2", Scalar<string>("select trim_scale(stan_calkowity)::text from mag_lokalizacja where lokalizacja_id = 98502"));
            // a partial release splits the issue line; the split keeps the line's fractional discount
            Exec("delete from pozycja where poz_id = 98503; insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, ilosc_na_stanie_blokada, cena, nr_stawki_vat, status, nr_magazynu_poz, kontr_id, docelowo, sztywna_cena, rabat_procentowy, ilosc_zeskanowana, uzyt_id) values (98503, 98502, 98501, 2, 0, 0, 15, 985, 'O', 985, 98500, 'W', 'N', 12.5, 0, 98500)");
            Assert.Equal(0m, new SVDostawa().PrzypiszDostaweKomis(98501, 98502, 98503, 1, Uzyt));
            // Both lines read 1:12.5, so string_agg needs no order. The filter skips the first
            // issue line and lines with status 'S'.
            Assert.Equal("1:12.5,1:12.5|1", Scalar<string>("select string_agg(trim_scale(ilosc) || ':' || trim_scale(rabat_procentowy), ',') || '|' || trim_scale(sum(ilosc_zeskanowana)) from pozycja where dokmag_id = 98502 and poz_id <> 98502 and status <> 'S'"));
            Exec("update artykul set nr_cyvedor = 'CV98501' where art_id = 98501");
            // The price is matched through the article's nr_cyvedor code.
            new SVDostawa().AktualizujCenyPzw(new[] { "CV98501" }, new[] { 12.5m });
            // The issue line keeps its sale price of 15.
            Assert.Equal("12.5|15", Scalar<string>("select string_agg(trim_scale(cena)::text, '|' order by poz_id) from pozycja where poz_id in (98501, 98502)"));   // only the consignment receipt line
        }
    
        /// <summary>
        /// Importing 7 units into a return when only 5 are free takes the 5 and reports the 2 it
        /// could not cover. A further import of 1 then reports all of it as not covered.
        /// </summary>
        [Fact]
        public void ImportedReturnTakesFreeStockOfTheSupplierInvoiceAndReportsTheRest()
        {
            Branch(); Article(98501);
            Received(out _, Line(98501, 5, 10m));
            var sv = new SVDostawa();
            sv.ZapiszNoweWzDZwrot(Kontr, 0, 0, "", 'N', 1, 1, -1, Uzyt, Filia, Mag, "", 0, "FV/985", false, out int wzd);
            string[] r = sv.ImportujArtykulDoZwrotu("D98", "I98501", 7, "FV/985", Kontr, Mag, wzd, Uzyt, false);
            // First result: 7 requested minus 5 free leaves 2 reported.
            Assert.StartsWith("B|S|D98|I98501|2", r[0]);
            // Second result: the 5 units taken onto the return.
            Assert.StartsWith("O|D98|I98501|5", r[1]);
            // All 5 taken units sit on the return, and all 5 are reserved.
            Assert.Equal("5|5", Scalar<string>("select trim_scale(sum(p.ilosc)) || '|' || trim_scale(min(m.stan_wz)) from pozycja p, magazyn m where p.dokmag_id = :wzd and m.mag_id = 98501", new { wzd }));
            // Nothing is left free, so the single result reports the 1 unit requested.
            Assert.StartsWith("B|S|D98|I98501|1", sv.ImportujArtykulDoZwrotu("D98", "I98501", 1, "FV/985", Kontr, Mag, wzd, Uzyt, false).Single());
        }
    
        /// <summary>
        /// Editing a return line changes both the reservation and the quantity recorded against the
        /// receipt line. Deleting the line clears both, and after deleting the draft document it
        /// can be recreated under the same id.
        /// </summary>
        [Fact]
        public void ReturnLineIsEditedAndDeletedAndADeletedDraftIsRecreated()
        {
            Branch(); Article(98501);
            int pz = Received(out _, Line(98501, 5, 10m));
            int pozPz = Scalar<int>("select poz_id from pozycja where dokmag_id = :pz", new { pz });
            var sv = new SVDostawa();
            sv.ZapiszNoweWzDZwrot(Kontr, 0, 0, "zwrot", 'N', 1, 1, -1, Uzyt, Filia, Mag, "", 0, "FV/985", false, out int wzd);
            int poz = sv.UtworzPozycjeZwrotu(98501, pozPz, DateTime.Today, 2, 10m, 985, Uzyt, Mag, wzd, "", Kontr, 0);
            // Local helper showing the reservation and the total drawn from the receipt line;
            // coalesce shows '-' when no source rows remain, which tells "no rows" apart from
            // zero.
            string Stan() => Scalar<string>("select trim_scale(stan_wz) || '|' || coalesce((select trim_scale(sum(ilosc)) from pozycja_zrodlo where pz_id = :pozPz)::text, '-') from magazyn where mag_id = 98501", new { pozPz });
            // Raising the line from 2 to 3 raises both figures to 3.
            Assert.True(sv.EdytujPozycjeZwrotu(poz, 3, Mag, "", Uzyt, 0, Filia, out _));
            Assert.Equal("3|3", Stan());
            // The line is deleted with its current quantity of 3 passed in.
            Assert.True(sv.UsunPozycjeZwrotu(poz, 98501, pozPz, 3, Mag, wzd, Uzyt, 0, Filia, out _));
            Assert.Equal("0|-", Stan());

            Assert.True(sv.SkasujDokumentWZdlaZrotu(wzd, Uzyt));
            // The draft is recreated under the same id and gets the draft number again.
            Assert.Equal("V985 PRZYGOTOWANIE", sv.ZapiszNoweWzDZwrot_GdyBrak(wzd, Kontr, "u", 'N', 1, Uzyt, Filia, Mag, 0));
            // The recreated document is kind V, status Z, with price updating off.
            Assert.Equal("V|Z|N", Scalar<string>("select rodzaj || '|' || status || '|' || aktualizacja_cen from dokument_mag where dokmag_id = :wzd", new { wzd }));
        }
    
        /// <summary>
        /// Part of a shortage line is written off, which also shows up in the deleted-shortages
        /// list; then the line is removed.
        /// </summary>
        [Fact]
        public void ShortageLineIsWrittenOffInPartThenRemoved()
        {
            Branch(); Article(98501);
            // Clears earlier write-offs of branch 985, so the single-row check below sees only
            // this test's row.
            Exec("delete from skasowane_braki where filia_id = 985");
            var sv = new SVDostawa();
            int pzd = sv.UtworzNowePzD(new[] { Line(98501, 5, 10m) }, Kontr, DateTime.Today, 1, 1m, Plat, DateTime.Today, "", 'N', Uzyt, "FV/985", 1, 0m, 0,
                'N', Filia, 'P', false, false, false, false, true, "", out _);
            Exec("update pozycja set ilosc_w_dostawie = 3 where doksp_id = :pzd", new { pzd });
            sv.UtworzCzesciowePZ(new int[0], pzd, Uzyt, 0, true, 'N', "", 'N', Mag, true, 'P', false, false, out int pz);
            // Unlike the other tests, the shortage document is found by kind and contractor only.
            int c = Scalar<int>("select dokmag_id from dokument_mag where rodzaj = 'C' and kontr_id = 98500");
            int pozC = Scalar<int>("select poz_id from pozycja where dokmag_id = :c", new { c });

            // Writes off with the reason "odpis", giving a quantity of 1.
            Assert.True(sv.AktualizujPozycjeBraki_WZD(c, pzd, pozC, 1, Uzyt, 0, Filia, true, "odpis", out _), Err("EdytujPozycjeZwrotu"));
            // After the write-off the shortage line holds 1, 1 unit stays reserved, and the
            // receipt line's delivered quantity reads 4.
            Assert.Equal("1|1|4", Scalar<string>("select trim_scale(b.ilosc) || '|' || trim_scale(m.stan_wz) || '|' || trim_scale(p.ilosc_w_dostawie) from pozycja b, magazyn m, pozycja p where b.poz_id = :pozC and m.mag_id = 98501 and p.dokmag_id = :pz", new { pozC, pz }));
            // Yesterday-to-today is searched so the row written today is found; Single requires
            // exactly one.
            string skas = sv.ZaladujSkasowaneBraki(DateTime.Today.AddDays(-1), DateTime.Today, Filia).Single();
            Assert.StartsWith("DOST985|D98|I98501|1", skas);

            // Removing the shortage line drops the reservation to 0 and deletes the row.
            Assert.True(sv.SkasujPozycjeBraki_WZD(c, pzd, pozC, 0, Uzyt, Filia, true, "", out _), Err("SkasujPozycjeBraki_WZD"));
            Assert.Equal("0|0", Scalar<string>("select trim_scale(stan_wz) || '|' || (select count(*) from pozycja where poz_id = :pozC) from magazyn where mag_id = 98501", new { pozC }));
        }
    }
}
