/*
 * Tests several repositories apart from line editing: sales-rep returns and their protocols,
 * prepayments, GTU code definitions and document values, extra VAT-procedure flags, and automatic
 * GTU codes with the split-payment annotation. Each test deletes only its own keys (the 921xx
 * ranges, customer 92001, codes starting with T92) before inserting. Results are read back through
 * the repository under test or through Scalar.
 */
using System;
using System.Linq;
using SelroTro.MotoCls;
using SelroTro.MotoCls.DodatkoweProceduryVAT;
using SelroTro.MotoDB;
using SelroTro.MotoDB.ProceduryVATGTU;
using SelroTro.MotoDB.Zaliczka;
using SelroTro.Ogolne.Dto.ZwrotyPH;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>Sales-rep returns, prepayments and GTU / extra VAT-procedure codes.</summary>
    public class RepositoryTests
    {
        [Fact]
        public void SalesRepReturnsAndProtocols()
        {
            Base();
            Exec(@"delete from pozycje_ph_zwroty where kontr_id = 92001 or poz_id between 92100 and 92102; delete from zwroty_ph_s_protokoly where kontr_id = 92001;
                   delete from pozycja where poz_id between 92100 and 92102;
                   insert into pozycja(poz_id, art_id, ilosc) values (92100, 92001, 1), (92101, 92002, 2)");
            var sv = new SVPozycje();
            // Both returns share WZD 5 and customer 92001; the second has status "3" and is a
            // regeneration return.
            sv.InsertPositionReturnsPH(new[] {
                new PositionReturnPHDto { PositionId = 92100, PositionReturnIdMP = 92900, Status = "1", Quantity = 1, WzdId = 5, ContractorId = 92001 },
                new PositionReturnPHDto { PositionId = 92101, PositionReturnIdMP = 92901, Status = "3", Quantity = 2, WzdId = 5, ContractorId = 92001, IsRegeneration = true } });
            Assert.Equal(2, sv.GetPositionReturnsPHByWzdId(5).Count(p => p.PositionId >= 92100 && p.PositionId <= 92101));
            // The update locates the row by its MP id 92900 and sets status "2"; it is not located
            // by line id.
            sv.UpdatePositionReturnsPHStatus(new[] { new PositionReturnPHDto { PositionReturnIdMP = 92900, Status = "2", WzdId = 6 } });
            Assert.Equal("2", sv.PobierzStatusDlaPozycjiPHZwroty(92100));
            // A line without a return row gives null.
            Assert.Null(sv.PobierzStatusDlaPozycjiPHZwroty(92102));
            // Only the customer's lines outside the given bad statuses come back, with their article.
            Assert.Equal("I1", sv.GetAllPositionReturnsPHWithCorrectStatuses(new[] { 3 }, 92001).Single().ArticleIndex);

            sv.InsertReturnProtocol(new ProtocolReturnPHDto { ProtocolId = 92901, CreationDate = DateTime.Today, Barcode = "B92", ContractorId = 92001 });
            // Both returns are attached to protocol 92901 in one call.
            sv.UpdatePositionReturnsPHProtocol(new[] { 92100, 92101 }, 92901);
            Assert.Equal(2, Scalar<int>("select count(*) from pozycje_ph_zwroty where protokol_id = 92901"));
            Assert.Equal("B92", sv.GetAllReturnProtocols(92001, false).Single().Barcode);
            // After settling, the protocol is returned only when settled ones are asked for, as
            // the next two checks show.
            sv.UpdateSettledProtocols(new[] { 92901 });
            Assert.Empty(sv.GetAllReturnProtocols(92001, false));
            Assert.Single(sv.GetAllReturnProtocols(92001, true));
            sv.DeletePositionReturnsPH(new[] { 92900 });
            Assert.Equal(1, Scalar<int>("select count(*) from pozycje_ph_zwroty where kontr_id = 92001"));
        }

        [Fact]
        public void PrepaymentsFollowTheirLinesAndAreSettled()
        {
            Base();
            Exec(@"delete from zaliczka where kontr_id = 92001; delete from pozycja where poz_id between 92110 and 92111; delete from dokument_sp where doksp_id = 92110;
                   insert into dokument_sp(doksp_id, rodzaj, kontr_id) values (92110, 'F', 92001);
                   insert into pozycja(poz_id, art_id, doksp_id, dokmag_id, ilosc) values (92110, 92001, 92110, 92110, 1), (92111, 92001, null, 92110, 1)");
            var repo = new ZaliczkaRepository();
            repo.Add(new WplaconaZaliczka { PozycjaId = 92110, Wartosc = 50m, UzytkownikId = 1, KontrahentId = 92001, ArtykulId = 92001 });
            repo.Add(new WplaconaZaliczka { PozycjaId = 92111, Wartosc = 30m, UzytkownikId = 1, KontrahentId = 92001, ArtykulId = 92001 });
            // The prepayment is looked up through its line id.
            Assert.Equal(50m, repo.GetForPosition(92110).Wartosc);
            // An invoice ('F') finds its lines by doksp_id, any other kind by dokmag_id.
            Assert.Equal("P92I1", repo.GetForDokument(92110, "F").Single().Artykul);
            // Looked up by dokmag_id, both lines of WZ 92110 are found.
            Assert.Equal(2, repo.GetForDokument(92110, "W").Count);
            repo.Rozlicz(92110);
            // After settling 92110, only the prepayment of 92111, the line without a doksp_id, is
            // still returned.
            Assert.Equal(new[] { 92111 }, repo.GetForDokument(92110, "W").Select(z => z.PozycjaId.Value).ToArray());
        }

        [Fact]
        public void GtuDictionariesAndDocumentCodes()
        {
            // No Base call here; only the test's own codes and document are cleared.
            Exec("delete from s_gtu_dokument_sprzedazy where kod like 'T92%'; delete from gtu_dokument where dok_id = 92120");
            var defs = new GTUCodeDefinitionRepository();
            defs.AddSalesDocumentGTU(new[] { new GTUKod { kod = "T92A", opis = "a" }, new GTUKod { kod = "T92B", opis = "b" } }, 1);
            Assert.Equal("b", defs.GetDocumentGtuByCode("T92B").opis);
            // Adding a code that already exists throws.
            Assert.Throws<Exception>(() => defs.AddSalesDocumentGTU(new[] { new GTUKod { kod = "T92A", opis = "again" } }, 1));
            defs.DelSalesDocGTU(new GTUKod { kod = "T92A" }, 1);
            Assert.DoesNotContain(defs.GetSalesDocumentGTU(), k => k.kod == "T92A");

            var vals = new GTUCodeValueRepository();
            vals.SetDocumentGTUValue("GTU_01", 92120, "F", 1);
            // Setting a list replaces the document's codes, so GTU_01 from the call before is
            // gone.
            vals.SetDocumentGTUValues(new[] { new GTUKod { kod = "GTU_02" }, new GTUKod { kod = "GTU_03" } }, 92120, "F", 1);
            Assert.Equal(new[] { "GTU_02", "GTU_03" }, vals.GetDocumentGTUValues(92120, "F").Select(k => k.kod).OrderBy(k => k).ToArray());
            // Moves the codes to document 92121, which leaves 92120 empty; the last line of the
            // test removes them.
            vals.UpdateDokId(92120, 92121);
            Assert.Empty(vals.GetDocumentGTUValues(92120, "F"));
            Exec("delete from gtu_dokument where dok_id = 92121");
        }

        [Fact]
        public void ExtraVatProcedureFlags()
        {
            Exec("delete from gtu_inne_kontrahent where kontr_id = 92001; delete from gtu_inne_artykul where art_id in (92001, 92002); delete from gtu_inne_dokument_zak where dokmag_id = 92130");
            var repo = new DodatkoweProceduryVATRepo();
            repo.ZapiszDodatkoweProceduryKontrahenta(92001, new DodatkoweProceduryVATKontrahent { EE = "T", TP = "N" });
            // The second save overwrites the first for the same customer, so TP reads "T".
            repo.ZapiszDodatkoweProceduryKontrahenta(92001, new DodatkoweProceduryVATKontrahent { EE = "N", TP = "T" });
            Assert.Equal("T", repo.PobierzDodatkoweProceduryKontrahenta(92001).TP);
            repo.ZapiszDodatkoweProceduryArtykul(92001, new DodatkoweProceduryVATArtykul { EE = "T", B_SPV = "N" });
            repo.ZapiszDodatkoweProceduryArtykul(92002, new DodatkoweProceduryVATArtykul { EE = "N", B_SPV = "T" });
            // True because at least one of the given articles (92001) has EE "T".
            Assert.True(repo.CheckAtriclesAreEE(new[] { 92001, 92002 }));
            Assert.Equal(new[] { 92001 }, repo.GetArticlesIdWithEE(new[] { 92001, 92002 }));
            // An empty list gives false.
            Assert.False(repo.CheckAtriclesAreEE(new int[0]));
            repo.ZapiszDodatkoweProceduryDokumentZakupu(92130, new DodatkoweProceduryVATDokumentZak { I_42 = "T", I_63 = "N" }, 1);
            // The purchase document's flag is read back as saved.
            Assert.Equal("T", repo.PobierzDodatkoweProceduryDokumentZak(92130).I_42);
        }
    
        [Fact]
        public void AutomaticGtuCodesAndSplitPayment()
        {
            Base();
            Exec(@"delete from gtu_dokument where dok_id = 92300; delete from adnotacja where doksp_id = 92300; delete from dokument_mpp where dok_id = 92300;
                   delete from pozycja_zrodlo where poz_id = 92301; delete from pozycja where poz_id in (92301, 92302); delete from dokument_sp where doksp_id = 92300;
                   delete from dokument_mag where dokmag_id = 92302; delete from s_adnotacja where nazwa like 'A92%';
                   delete from gtu_inne_kontrahent where kontr_id = 92001; delete from gtu_inne_artykul where art_id = 92001; delete from gtu_inne_dokument_zak where dokmag_id = 92302;
                   insert into s_waluta(nr_waluty, symbol) select 92, 'PLN' where not exists (select 1 from s_waluta where nr_waluty = 92);
                   insert into s_adnotacja(nazwa, tekst, aktywna, splitpayment_pln, splitpayment_wartosc) values ('A92 MPP', 'mechanizm podzielonej platnosci', 'T', 'T', 15000);
                   update kontrahent set rodzaj_kraj = 'K' where kontr_id = 92001;
                   insert into gtu_inne_kontrahent values (92001, 'T', 'T'); insert into gtu_inne_artykul values (92001, 'T', 'T'); insert into gtu_inne_dokument_zak values (92302, 'T', 'N');
                   insert into dokument_sp(doksp_id, rodzaj, kontr_id, nr_waluty, kurs, netto, vat, filia_id) values (92300, 'F', 92001, 92, 1, 20000, 4600, 92);
                   insert into dokument_mag(dokmag_id, rodzaj) values (92302, 'P');
                   insert into pozycja(poz_id, doksp_id, dokmag_id, art_id, ilosc, status) values (92301, 92300, null, 92001, 1, 'O'), (92302, null, 92302, 92001, 1, 'O');
                   insert into pozycja_zrodlo(poz_id, pz_id, ilosc) values (92301, 92302, 1)");
            var sp = new SelroTro.MotoDB.SplitPayment.SplitPaymentService();
            using (var c = new SVDBManager().GetConnectionPostG())
                Assert.Equal(24600m, sp.GetSplitPaymentData(92300, c).WartoscPLN);
            // Sets the codes of invoice 92300 for customer 92001 and branch 92.
            new GTUAutomat(92300, 92001, 92).SetGTUCode();
            // MPP is added along with the customer, article and purchase-document flags; I_63,
            // saved as "N", is not among them.
            Assert.Equal(new[] { "B_SPV", "EE", "I_42", "MPP", "TP" }, new GTUCodeValueRepository().GetDocumentGTUValues(92300, "F").Select(k => k.kod).OrderBy(k => k).ToArray());
            // The split-payment annotation is attached to the invoice exactly once.
            Assert.Equal(1, Scalar<int>("select count(*) from adnotacja a join s_adnotacja s on s.adn_id = a.adn_id where a.doksp_id = 92300 and s.nazwa = 'A92 MPP'"));
            Assert.Equal("T|T", new SVDokument().GetMppSPtagFromDocument(92300));
        }
}
}
