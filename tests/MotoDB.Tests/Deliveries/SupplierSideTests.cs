using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.DeliveryRoutes;
using SelroTro.MotoDB.Exceptions;
using SelroTro.MotoDB.InboundManagement;
using SelroTro.MotoDB.InboundManagement.Models;
using SelroTro.MotoDB.OnlineSuppliers;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;
using Item = SelroTro.MotoDB.InboundManagement.Models.InboundSupply.DraftItemsToSave;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Online-supplier settings, inbound discrepancy history and contractor delivery routes.</summary>
    public class SupplierSideTests
    {
        /// <summary>
        /// Builds a supply with exactly one item, because SaveInHistory rejects more than one. Only
        /// the document, position, quantity, action and confirmed flag vary.
        /// </summary>
        static InboundSupply Supply(string doc, int posId, double qty, DiffAction action, bool confirmed = false) => new InboundSupply
        {
            DocumentNumber = doc, UserId = 7, Confirmed = confirmed,
            ItemsToSaves = new List<Item> { new Item { PositionId = posId, Prefix = "TST", Index = "I" + posId, ConfirmedQuantity = qty, Comments = "c", DiffAction = action } }
        };

        [Fact]
        public void InboundHistoryIsSavedUpdatedAndLoadedByDocument()
        {
            // Removes earlier history rows of both positions, so the values saved and updated
            // below are the only ones found.
            Exec("delete from historia_zgloszenia_dostawy_online where pozycja_id between 97001 and 97002");
            var sv = new InboundService();
            int id = sv.SaveInHistory(Supply("FV/97/1", 97001, 2, DiffAction.Send));
            Assert.True(id > 0);
            sv.SaveInHistory(Supply("FV/97/1", 97002, 1, DiffAction.Return));
            Assert.False(sv.IsDocumentConfirmed("FV/97/1"));

            // The update changes quantity, action and confirmation of position 97001 and renames
            // the document, so confirmation is then looked up under "FV/97/1K".
            var upd = Supply("FV/97/1", 97001, 3, DiffAction.Correction, confirmed: true);
            upd.NewDocNumber = "FV/97/1K";
            sv.UpdateHistory(upd);
            Assert.True(sv.IsDocumentConfirmed("FV/97/1K"));

            // The requests carry other document numbers and zero quantities. Stored values come
            // back matched by position id, while each result keeps its own document number.
            var loaded = sv.LoadInboundSupplies(new List<InboundSupply> { Supply("A", 97001, 0, DiffAction.NoAction), Supply("B", 97002, 0, DiffAction.NoAction) });
            Assert.Equal(2, loaded.Count);
            var a = loaded.Single(x => x.DocumentNumber == "A").ItemsToSaves.Single();
            Assert.Equal(3.0, a.ConfirmedQuantity);
            Assert.Equal(DiffAction.Correction, a.DiffAction);
            Assert.Equal(DiffAction.Return, loaded.Single(x => x.DocumentNumber == "B").ItemsToSaves.Single().DiffAction);
        }

        [Fact]
        public void InboundHistoryRefusesMoreThanOneItemAndEmptyIdLists()
        {
            // A second item makes the supply invalid for history: one item per call.
            var s = Supply("FV/97/2", 97003, 1, DiffAction.Send);
            s.ItemsToSaves.Add(new Item { PositionId = 97004 });
            Assert.Throws<System.ArgumentOutOfRangeException>(() => new InboundService().SaveInHistory(s));
            // An empty id list is refused instead of being run as a query with no ids.
            Assert.Throws<System.ArgumentException>(() => new InboundService().GetOnStockPositions(new List<int>()));
            // Ids are joined with a bare comma, no spaces.
            Assert.Equal("3,7", Utility.ConvertIdIntoString(new List<int> { 3, 7 }));
            Assert.Equal("Zwrot", DiffActionLabel.DiffActionPL(DiffActionLabel.GetDiffAction("Zwrot")));
            // An unknown label falls back to NoAction instead of throwing.
            Assert.Equal(DiffAction.NoAction, DiffActionLabel.GetDiffAction("?"));
        }

        [Fact]
        public void OnStockPositionsCarryTheSupplierInvoiceOfTheirReceipt()
        {
            Exec("delete from pozycja where poz_id in (97010, 97011); delete from dokument_mag where dokmag_id = 97010");
            Exec("insert into dokument_mag(dokmag_id, rodzaj, nr_fakt_dostawcy) values (97010, 'P', 'FV-97-10')");
            // Position 97011 has no warehouse document and so no supplier invoice; it is left out
            // of the result.
            Exec("insert into pozycja(poz_id, dokmag_id) values (97010, 97010), (97011, null)");
            var r = new InboundService().GetOnStockPositions(new List<int> { 97010, 97011 });
            Assert.Equal("FV-97-10", r.Single().DocNumber);
            Assert.Equal(97010, r.Single().Id);
        }

        [Fact]
        public void DeliveryRoutesOfAnActiveContractorWithCodes()
        {
            Exec("delete from kontr_dostawy where kontr_id between 97020 and 97021; delete from kontrahent where kontr_id between 97020 and 97021; delete from s_trasa where tr_id = 97020; delete from s_dostawa where dost_id = 97020");
            // 97021 is active and linked to the same delivery and route as 97020, but it has an
            // empty fiks and gets no route.
            Exec("insert into kontrahent(kontr_id, skrot, fiks, nr_cyvedor, aktywny) values (97020, 'R97', 'F97', 'C97', 'T'), (97021, 'R97N', '', 'C', 'T')");
            Exec("insert into s_trasa(tr_id, symbol, nazwa) values (97020, 'T97', 'Trasa 97')");
            Exec("insert into s_dostawa(dost_id, nazwa, godzina, dzien) values (97020, 'D97', '10:30', 3)");
            Exec("insert into kontr_dostawy(kontr_id, dost_id, tr_id) values (97020, 97020, 97020), (97021, 97020, 97020)");
            var r = new DeliveryRoutesRepo().GetDeliveryRoutes(97020).Single();
            Assert.Equal("C97", r.CyveDor);
            Assert.Equal("Trasa 97", r.Nazwa);
            Assert.Equal(3, r.Dzien);
            Assert.Empty(new DeliveryRoutesRepo().GetDeliveryRoutes(97021));
        }

        [Fact]
        public void SupplierConfigurationComesFromJsonOrFromMainNumbers()
        {
            Exec("delete from dost_online_numery where dos_id between 97030 and 97031; delete from dostawca_online where dos_id between 97030 and 97031; delete from kontrahent where kontr_id between 97030 and 97031");
            Exec("insert into kontrahent(kontr_id, skrot, mpf) values (97030, 'S97', 'T'), (97031, 'S97J', 'N')");
            Exec("insert into dostawca_online(dos_id, kontr_id, filia_id, adres_ws1, adres_ws2, getfile_url, getfile_name, getfile_login, getfile_password) values (97030, 97030, 1, 'http://127.0.0.1/ws1', 'http://127.0.0.1/ws2', 'ftp://127.0.0.1', 'f.csv', 'u', 'p')");
            // Of the two number rows, the one marked glowne 'T' (FX, CY, 11) feeds the
            // configuration.
            Exec("insert into dost_online_numery(dos_id, fiks, cyvedor, pin, glowne) values (97030, 'FX', 'CY', '11', 'T'), (97030, 'FX2', 'CY2', '22', 'N')");
            // This supplier keeps its configuration as JSON in dostawa_online_adresy instead of in
            // address columns.
            Exec("insert into dostawca_online(dos_id, kontr_id, filia_id, interfejs_id, dostawa_online_adresy) values (97031, 97031, 1, 5, '{\"WS1\":\"http://127.0.0.1/j\",\"Fiks\":\"JF\"}')");
            var sv = new SupplierDbConfiguration();

            // Built from the address columns and the main number row. The exact text is compared,
            // including the spaces after commas, and ContractorId is appended.
            Assert.Equal("{\"WS1\":\"http://127.0.0.1/ws1\", \"WS2\":\"http://127.0.0.1/ws2\", \"Fiks\":\"FX\", \"Cyvedor\":\"CY\", \"Pin\":\"11\", \"ContractorId\":97030}", sv.GetSupplierConfiguration(97030, 1));
            // The same supplier asked for a branch it is not set up for gives an empty object.
            Assert.Equal("{}", sv.GetSupplierConfiguration(97030, 2));
            // The JSON supplier is stored for branch 1 yet answers for branch 9, and ContractorId
            // is filled although the stored JSON lacks it.
            var o = sv.GetSupplierConfigurationObject(97031, 9);
            Assert.Equal("JF", o.Fiks);
            Assert.Equal(97031, o.ContractorId);
            Assert.Equal(5, sv.GetSupplierInterfaceId(97031));
            // Order is URL, file name, login, password.
            Assert.Equal(new[] { "ftp://127.0.0.1", "f.csv", "u", "p" }, sv.GetSupplierFTPAccessData(97030));
            // A supplier with no row gives null, not an empty array.
            Assert.Null(sv.GetSupplierFTPAccessData(97999));

            sv.SaveSupplierConfiguration(97031, "{\"WS1\":\"x\"}");
            // Read back, the saved JSON carries ContractorId with a space after the colon, unlike
            // the column-built text above.
            Assert.Contains("\"ContractorId\": 97031", sv.GetSupplierConfigurationForContractor(97031));
        }

        [Fact]
        public void SupplierArticleMappingBothWays()
        {
            Exec("delete from df_artykul_mapowanie where kontr_id = 97040; delete from artykul where art_id = 97040");
            Exec("insert into artykul(art_id, prefiks, indeks, prefiks_indeks) values (97040, 'TST', 'M97', 'TSTM97')");
            Exec("insert into df_artykul_mapowanie(kontr_id, art_id, symbol, nr_cyvedor) values (97040, 97040, 'SYM-97', 'CYV97')");
            var sv = new SupplierArticleDbConfiguration();
            // The same symbol is found by article id or by cyvedor number.
            Assert.Equal("SYM-97", sv.GetSupplierArticleId(97040, 97040));
            Assert.Equal("SYM-97", sv.GetSupplierArticleId(97040, "CYV97"));
            Assert.Equal(97040, sv.GetPBRArticleId("TSTM97"));
            // An unknown prefiks_indeks gives 0, not an exception.
            Assert.Equal(0, sv.GetPBRArticleId("NONE97"));
        }
    
        [Fact]
        public void DeliveryMappingsUpsertBySymbolAndSkipUnmapped()
        {
            Exec("delete from df_artykul_mapowanie where kontr_id = 98500");
            Article(98501); Article(98502);
            var sv = new SelroTro.MotoDB.SVDostawa();
            // The S2 entry has ArtId -1 and is not stored, so S2 resolves to null.
            sv.ZapiszMapowania(98500, new[] { new SelroTro.MotoDB.Dtos.DostawcaArtMapDto { Symbol = "S1", ArtId = 98501 }, new SelroTro.MotoDB.Dtos.DostawcaArtMapDto { Symbol = "S2", ArtId = -1 } });
            Assert.Equal("D98|I98501", sv.ZwrocArtykulNaPodstawieSymbolu(98500, "S1"));
            Assert.Null(sv.ZwrocArtykulNaPodstawieSymbolu(98500, "S2"));
            // Saving S1 again with another article replaces the mapping instead of adding a second
            // one.
            sv.ZapiszMapowania(98500, new[] { new SelroTro.MotoDB.Dtos.DostawcaArtMapDto { Symbol = "S1", ArtId = 98502 } });
            Assert.Equal("D98|I98502", sv.ZwrocArtykulNaPodstawieSymbolu(98500, "S1"));
        }
    
        [Fact]
        public void OnlineSupplierListsOfABranchFollowTheirFlags()
        {
            // 98551 is active with no interface and mpf 'N'. 98552 has interface 4 and mpf 'T'.
            // 98553 is inactive. All share branch 985 and the download and stock flags.
            Exec(@"delete from dostawca_online where filia_id = 985; delete from kontrahent where kontr_id between 98551 and 98553;
                   insert into kontrahent (kontr_id, skrot, mpf) values (98551, 'ON1', 'N'), (98552, 'ON2', 'T'), (98553, 'ON3', 'N');
                   insert into dostawca_online (kontr_id, filia_id, interfejs_id, aktywny, pobierz_dokumenty, sprawdzaj_stan_cene) values
                       (98551, 985, null, 'T', 'T', 'T'), (98552, 985, 4, 'T', 'T', 'T'), (98553, 985, null, 'N', 'T', 'T')");
            var sv = new SelroTro.MotoDB.SVDostawa();
            // Ids are sorted, so the assertions do not depend on query order.
            int[] Ids(System.Data.DataTable t) => t.Rows.Cast<System.Data.DataRow>().Select(r => System.Convert.ToInt32(r["kontr_id"])).OrderBy(i => i).ToArray();
            // 98552 (interface set, mpf 'T') and the inactive 98553 are left out.
            Assert.Equal(new[] { 98551 }, Ids(sv.PobierzDostawcowInternetowych(985)));
            // PzD documents come from both active suppliers; the inactive one is dropped.
            Assert.Equal(new[] { 98551, 98552 }, Ids(sv.ZwrocDokumentyPzD(0, 985)));
            // The stock and price list gives the same single supplier as the internet list.
            Assert.Equal(new[] { 98551 }, Ids(sv.ZwrocDostawcowOnLineStanCeny(985)));
            // Only the supplier with mpf 'T' is listed.
            Assert.Equal(new[] { 98552 }, Ids(sv.ZwrocDostawceMpf(985)));
        }
    }
}
