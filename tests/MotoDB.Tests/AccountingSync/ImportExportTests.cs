using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Dtos;
using Xunit;
using static MotoDB.Tests.AccountingSync.Db;

namespace MotoDB.Tests.AccountingSync
{
    // SVImportEksport: dictionaries, article numbers, catalogue export (PBR2).
    public class ImportExportTests
    {
        [Fact]
        public void GtuAndColourDictionariesAndArticleNumbers()
        {
            Base();
            SalesDoc(913871, "F", "FA 871/13", new System.DateTime(2003, 1, 13));
            Exec(@"insert into gtu_dokument values (913871, 'F', 'GTU_07'), (913871, 'K', 'GTU_99');
                   delete from s_znacznik_kolor_artykul where kolor_id = 913; insert into s_znacznik_kolor_artykul (kolor_id, nazwa) values (913, 'zielony13');
                   delete from artykul_numer where art_id = 913001; insert into artykul_numer values (913001, 'N13-1', 1);
                   update artykul set znacznik_gtu = 'N' where art_id = 913001");
            var ie = new SVImportEksport();
            Assert.Equal(new[] { "GTU_07" }, ie.GetGtuCodesOfDocument(913871));
            Assert.Contains("913|zielony13", ie.DajSlownikKolorArtykul(false));
            Assert.Contains("zielony13|913", ie.DajSlownikKolorArtykul(true));
            Assert.Equal(1, ie.InsertArticlesNumber(new List<ArtykulDodatkowyNumer> {
                new ArtykulDodatkowyNumer { ArtykulId = 913001, Numer = "N13-1" }, new ArtykulDodatkowyNumer { ArtykulId = 913001, Numer = "N13-2" } }, 2));
            Assert.Equal(2, Scalar<int>("select rodzaj from artykul_numer where art_id = 913001 and numer = 'N13-2'"));
            ie.UpdateArticleGtuToNull();
            Assert.Null(Scalar<string>("select kod_gtu from artykul where art_id = 913001"));
        }

        [Fact]
        public void Pbr2Export_ArticlesOfPrefixWithAttributesAndFilters()
        {
            Base();
            Exec(@"delete from artykul_atrybut_map where art_id = 913001; delete from gtu_inne_artykul where art_id = 913001;
                   delete from artykul_atrybut where attribute_id = 913; delete from artykul_category where category_id = 913;
                   insert into artykul_atrybut_map values (913001, 913); insert into gtu_inne_artykul values (913001, 'T', 'N');
                   insert into artykul_category values (913, 'Filtry 13'); insert into artykul_atrybut values (913, 'Srednica 13', 913);
                   update artykul set aktywny = 'T', oferowany = 'N', cena_bazowa = 12.5 where art_id = 913001");
            var ie = new SVImportEksport();
            var art = ie.ReturnArticlesToExportPBR2("T13", true, false, false);
            var row = Assert.Single(art.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("T13A1", row["number"]);
            Assert.Equal(913, row["attributeid"]);
            Assert.Equal("szt13", row["measureunitid"]);
            Assert.Equal("T", row["ee"]);
            Assert.Equal(0, ie.ReturnArticlesToExportPBR2("T13", true, true, false).Rows.Count);
            Assert.Contains(ie.ReturnCategoriesToExportPBR2().Rows.Cast<System.Data.DataRow>(), r => (string)r["name"] == "Filtry 13");
            Assert.Contains(ie.ReturnAttributesToExportPBR2().Rows.Cast<System.Data.DataRow>(), r => (string)r["name"] == "Srednica 13" && (int)r["categoryid"] == 913);
            Assert.Contains(ie.ReturnContrahentsToExportPBR2().Rows.Cast<System.Data.DataRow>(), r => (string)r["shortname"] == "KONTR913");
            Assert.Contains("PL", ie.ReturnContractorsCountries());
        }
    }
}
