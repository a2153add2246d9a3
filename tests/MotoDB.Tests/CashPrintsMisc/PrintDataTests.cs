/*
 * Tests the data read for HTML printouts of a sales invoice, the WZ linked to it and a bonus
 * invoice. Setup deletes and reseeds one invoice and one WZ that share two lines, one for an
 * ordinary article and one for a deposit article ('K'). It also seeds annotations, a KSeF queue
 * row and a partly paid debt. Each test builds a new print service, reads by id and compares
 * formatted fields. Some tests then blank or flag rows to check how the output changes.
 */
using System;
using System.Linq;
using SelroTro.BelsaLin.Prints.BonusInvoices;
using SelroTro.MotoDB.Prints;
using SelroTro.MotoDB.Prints.Request;
using SelroTro.MotoDB.Prints.Wz;
using SelroTro.Ogolne.Dto.Prints;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    /// <summary>Data for the HTML printouts of an invoice, its WZ and a bonus invoice.</summary>
    public class PrintDataTests
    {
        /// <summary>
        /// All seeded keys are Id, Id+1 or Id+2. Id+1 is the second article and the second
        /// currency, CPY.
        /// </summary>
        const int Id = 99701;

        /// <summary>
        /// The WZ has skonto 10, and both pozycja rows point to the invoice and to the WZ, so every
        /// test reads the same two lines.
        /// </summary>
        static void Setup()
        {
            Db.Exec(@"delete from s_waluta where nr_waluty in (@id,@id+1); insert into s_waluta(nr_waluty,symbol,nazwa) values (@id,'CPX','waluta cpm'),(@id+1,'CPY','inna cpm');
                delete from uzytkownik where uzyt_id=@id; insert into uzytkownik(uzyt_id,nazwisko_imie) values (@id,'Wystawca CPM');
                delete from kontrahent where kontr_id=@id; insert into kontrahent(kontr_id,skrot,nazwa,nip,fiks,kod,miejscowosc,ulica_nr,f_nazwa,f_kod,f_miejscowosc,f_ulica_nr,rodzaj_wydruku_wz,adres_dostawy_na_wz)
                    values (@id,'KPRN','Odbiorca CPM','111','F99','00-001','Miasto','Ulica 1','Firma CPM','00-002','FMiasto','FUlica 2','A','N');
                delete from s_stawka_vat where nr_stawki_vat=@id; insert into s_stawka_vat values (@id,23,'A');
                delete from s_jednostka_miary where nr_jednostki_miary=@id; insert into s_jednostka_miary(nr_jednostki_miary,oznaczenie) values (@id,'szt');
                delete from artykul where art_id in (@id,@id+1); insert into artykul(art_id,prefiks,indeks,nazwa,rodzaj,nr_jednostki_miary,pkwiu,taryfa_celna,podstawowa_cena_zbytu)
                    values (@id,'CPM','A1','Art zwykly','T',@id,'P1','T1',20),(@id+1,'CPM','B2','Art kaucja','K',@id,'P2','T2',5);
                delete from magazyn where art_id in (@id,@id+1); insert into magazyn(art_id,nr_magazynu,lokalizacja) values (@id,@id,'L1'),(@id+1,@id,'L2');
                delete from dokument_mag where dokmag_id=@id; insert into dokument_mag(dokmag_id,rodzaj,numer,nr_waluty,kontr_id,uzyt_id,skonto,stan_wydrukowania,drukowanie_uwag,uwagi,znacznik_mag,nr_magazynu,kurs,trasa_odbior,nr_fakt_dostawcy,nr_dok_powiazanego,sposob_przelicz)
                    values (@id,'W','WZ CPM',@id,@id,@id,10,'O','T','uw',512,@id,1,'TR1','','','');
                delete from magazyn_wydanie where dokmag_id=@id; insert into magazyn_wydanie(dokmag_id,status,kod_mag,kod_sp) values (@id,1,'M1','S1');
                delete from dokument_sp where doksp_id=@id; insert into dokument_sp(doksp_id,rodzaj,numer,nr_waluty,uzyt_id,kontr_id,termin_platnosci,netto,vat)
                    values (@id,'F','FV CPM',@id,@id,@id,now()-interval '5 days',30,6.9);
                delete from pozycja where poz_id in (@id,@id+1); insert into pozycja(poz_id,doksp_id,dokmag_id,art_id,ilosc,cena,nr_stawki_vat,status,nr_magazynu_poz,zmieniona_nazwa)
                    values (@id,@id,@id,@id,2,10,@id,'O',@id,'Nazwa zmieniona'),(@id+1,@id,@id,@id+1,1,10,@id,'O',@id,null);
                delete from s_adnotacja where adn_id in (@id,@id+1,@id+2); insert into s_adnotacja(adn_id,tekst,nr_waluty) values (@id,'Do faktury',null),(@id+1,'Do WZ w CPX',@id),(@id+2,'Do WZ w innej',@id+1);
                delete from adnotacja where adn_id in (@id,@id+1,@id+2); insert into adnotacja(adn_id,doksp_id,dokmag_id) values (@id,@id,null),(@id+1,null,@id),(@id+2,null,@id);
                delete from kolejka_ksef where doksp_id=@id; insert into kolejka_ksef(doksp_id,status,fa_url) values (@id,'P','https://ksef/qr');
                delete from wierzytelnosc where doksp_id=@id; insert into wierzytelnosc(doksp_id,wartoscpln,splacona_kwota_pln,splacona) values (@id,100,40,'N');", new { id = Id });
        }

        [Fact]
        public void InvoiceHeaderLinesWzsAnnotationsAndDebtAreRead()
        {
            Setup();
            var sv = new SVPrintDocumentSp();
            // The result is a DokumentSPDTO whose fields come from the currency, user, contractor
            // firm name, WZ route and KSeF queue rows.
            var head = (DokumentSPDTO)sv.GetDocumentData(new DocumentDataRequest { dokspId = Id, rodzaj = 'F' });
            Assert.Equal("FV CPM|CPX|Wystawca CPM|Firma CPM|TR1|https://ksef/qr", $"{head.Numer}|{head.NazwaWaluty}|{head.NazwiskoImie}|{head.FNazwa}|{head.TrasaKod}|{head.FaUrlKsef}");
            // Asking for the same id as a correction ('K') gives null.
            Assert.Null(sv.GetDocumentData(new DocumentDataRequest { dokspId = Id, rodzaj = 'K' }));

            var lines = sv.GetDocumentTableData<DokumentSPPozycjeDTO>(new DocumentTableDataRequest { dokspId = Id, rodzaj = 'F', dataWystawienia = DateTime.Today });
            // The first line prints its zmieniona_nazwa instead of the article name: 2 x 10 net +
            // 23% = 24.60. The second falls back to the article name: 1 x 10 + 23% = 12.30.
            Assert.Equal("Nazwa zmieniona|L1|24.60,Art kaucja|L2|12.30", string.Join(",", lines.Select(l => $"{l.Nazwa}|{l.Lokalizacja}|{l.WartoscPozycja.WartoscBrutto}")));
            // A correction prints only lines with status 'K'.
            Assert.Empty(sv.GetDocumentTableData<DokumentSPPozycjeDTO>(new DocumentTableDataRequest { dokspId = Id, rodzaj = 'K', dataWystawienia = DateTime.Today }));

            // The WZ number is found through the lines the two documents share.
            Assert.Equal(new[] { "WZ CPM" }, sv.GetDocumentWZs(new DocumentDataRequest { dokspId = Id }));
            // Without the second argument, only the annotation linked to the invoice is returned.
            Assert.Equal("Do faktury", ((System.Collections.Generic.IEnumerable<DocumentAnnotationDTO>)sv.GetDocumentAnnotation(new DocumentDataRequest { dokspId = Id })).Single().Tekst);
            // With true, two annotations come back.
            Assert.Equal(2, ((System.Collections.Generic.IEnumerable<DocumentAnnotationDTO>)sv.GetDocumentAnnotation(new DocumentDataRequest { dokspId = Id }, true)).Count());
            var debt = sv.ZwrocZadluzenie(Id);
            // The debt is 100 - 40 = 60.00 PLN, padded after the document number and repeated on a
            // total line.
            Assert.Matches(@"^FV CPM {20} +60\.00 PLN\r?\nsuma: {21} +60\.00 PLN$", debt);
            Db.Exec("update wierzytelnosc set splacona='T' where doksp_id=@id", new { id = Id });
            // Once the debt is flagged as paid, the text is empty.
            Assert.Equal("", sv.ZwrocZadluzenie(Id));
        }

        [Fact]
        public void WzPrintoutTotalsLinesWithoutDiscountOnDepositArticles()
        {
            Setup();
            // A fresh service reads the WZ by dokmag_id alone.
            var wz = new SVPrintDocumentWz().GetDocumentData(Id);
            // The bar code comes from kod_sp of the magazyn_wydanie row, and only the annotation
            // in the WZ's own currency CPX is printed.
            Assert.Equal("WZ CPM|ORYGINAŁ|S1|TR1|Do WZ w CPX", $"{wz.Numer}|{wz.PrintStatus}|{wz.BarCode}|{wz.Route}|{wz.Annotation.Trim()}");
            // The comment is uwagi followed by a new line and a fixed text.
            Assert.Equal("uw" + Environment.NewLine + "Odbiór Osobisty", wz.Comment);
            // The receiver uses the contractor's main name and city, not its f_ fields.
            Assert.Equal("Odbiorca CPM|Miasto", wz.Receiver.Name + "|" + wz.Receiver.City);
            // 10% discount on the ordinary article: 2 x 9.00 net + 23% = 22.14; none on the deposit article: 12.30.
            Assert.Equal("22.14,12.30,34.44", string.Join(",", wz.Positions.Select(p => p.BruttoValue)));
            // The total is 22.14 + 12.30 = 34.44, followed by the document's currency symbol.
            Assert.Equal("34.44 CPX", wz.TotalAmount);
            // An id with no dokument_mag row gives null.
            Assert.Null(new SVPrintDocumentWz().GetDocumentData(Id + 5));

            // A WZ with no contractor, user, warehouse release row or supplier invoice number still prints.
            Db.Exec("update dokument_mag set kontr_id=null,uzyt_id=null,nr_fakt_dostawcy=null,nr_dok_powiazanego=null,trasa_odbior=null where dokmag_id=@id; delete from magazyn_wydanie where dokmag_id=@id", new { id = Id });
            wz = new SVPrintDocumentWz().GetDocumentData(Id);
            // The missing rows leave bar code, route and name empty and the receiver id 0.
            Assert.Equal("WZ CPM|||0|", $"{wz.Numer}|{wz.BarCode}|{wz.Route}|{wz.Receiver.Id}|{wz.Receiver.Name}");
        }

        [Fact]
        public void BonusInvoiceWithLinkedInvoicesAndBuyer()
        {
            Setup();
            // The bonus invoice is linked to the seeded invoice through faktura_bonusowa_faktura
            // and to a threshold row keyed by Id.
            Db.Exec(@"delete from faktura_bonusowa where faktura_bonusowa_id=@id; delete from faktura_bonusowa_faktura where faktura_bonusowa_id=@id; delete from prog_bonusowy where prog_id=@id;
                insert into prog_bonusowy values (@id,@id);
                insert into faktura_bonusowa(faktura_bonusowa_id,nazwa_faktury,prog_id,rabat_okres_poczatkowy,rabat_okres_koncowy,wartosc_netto,vat) values (@id,'FB CPM',@id,'2026-01-01','2026-03-31',150,23);
                insert into faktura_bonusowa_faktura values (@id,@id)", new { id = Id });
            var sv = new SVPrintDocumentBonusInvoices();
            var bi = sv.GetDocumentData(Id);
            Assert.Equal("FB CPM|150.00|2026-03-31", $"{bi.Name}|{bi.Netto:0.00}|{bi.EndDate:yyyy-MM-dd}");
            // The related documents are the linked invoices, here just FV CPM.
            Assert.Equal("FV CPM", sv.GetRelatedDocuments(Id).Single().InvoicesNr);
            // The buyer is found through the threshold id read from the bonus invoice, not through
            // the invoice id.
            var buyer = sv.GetBonusInvoicePurchaser(bi.TresholdId);
            // The name comes from nazwa, but the code is fiks and the city is f_miejscowosc.
            Assert.Equal("Odbiorca CPM|F99|FMiasto", $"{buyer.Name}|{buyer.ContrahentCode}|{buyer.City}");
        }
    }
}
