/*
 * Integration tests that run against a live database. Each test first deletes and reseeds its own
 * rows in the 96000 range through the Db helper, then drives repositories and services and checks
 * the results through their query methods or direct SQL. The first test writes delivery-note base
 * prices, copies them onto articles and reads them back through three lookups. The second adds,
 * edits and deletes a s_jednostka_miary row, and the third reads a simple article with its VAT
 * rate. The fourth changes global flags inside a transaction that it rolls back.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Articles;
using SelroTro.MotoDB.Articles.Commands;
using SelroTro.MotoDB.BasePrice;
using SelroTro.MotoDB.Slowniki;
using SelroTro.Ogolne.Dto.CenaBazowa;
using SelroTro.Ogolne.ValueObjects.Artykuly;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class BasePriceAndDictionaryTests
    {
        [Fact]
        public void DeliveryNoteBasePricesGoToArticlesAndPurchasePriceFillsTheRest()
        {
            const int note = 96001;
            // Both articles start with base price 10, so the 12.5 and 7.5 read later can only come
            // from the delivery note.
            Db.Article(96001, "T96", "BP1", 10m);
            Db.Article(96002, "T96", "BP2", 10m);
            Db.Exec("delete from pozycja_dostawa_cena_bazowa where doksp_id = :note; delete from pozycja where doksp_id = :note", new { note });
            // The second note, used further down, is cleared as well, so a previous run's row
            // cannot affect the latest-note lookup.
            Db.Exec("delete from pozycja_dostawa_cena_bazowa where doksp_id = :note", new { note = note + 1 });
            // Purchase prices 5 and 7.5 go on the note's pozycja rows. Only 96001 gets an explicit
            // base price below, so 96002 is the article left to its purchase price.
            Db.Exec("insert into pozycja (doksp_id, art_id, cena) values (:note, 96001, 5), (:note, 96002, 7.5)", new { note });

            var cmd = new BasePriceCommandRepository();
            cmd.SetDeliveryNotePositionBasePrice(new DeliveryPositionBasePriceDto { ArticleId = 96001, DeliveryNoteId = note, BasePrice = 11m });
            // A second write for the same article and note replaces the price.
            cmd.SetDeliveryNotePositionBasePrice(new DeliveryPositionBasePriceDto { ArticleId = 96001, DeliveryNoteId = note, BasePrice = 12.5m });
            // Copies the note's base prices onto artykul. As the assertions show, 96001 ends at
            // 12.5, and 96002, which has no base-price row, takes its pozycja price 7.5.
            cmd.SetArticleBasePriceFromDeliveryNotePosition(note);

            var query = new BasePriceQueryRepository();
            // Single() also shows that the replacing write left one row for the note, not two.
            Assert.Equal(12.5m, query.GetAllBasePriceFromDeliveryNote(note).Single().BasePrice);
            Assert.Equal(12.5m, query.GetBasePrice(96001));
            Assert.Equal(12.5m, query.GetBasePriceFromDeliveryNoteArticle(96001));
            // On a second delivery note the article takes the latest note's base price.
            cmd.SetDeliveryNotePositionBasePrice(new DeliveryPositionBasePriceDto { ArticleId = 96001, DeliveryNoteId = note + 1, BasePrice = 13m });
            // Only a per-note row was written for note + 1, yet this lookup returns 13, so it
            // follows the note rows rather than the 12.5 copied onto the article.
            Assert.Equal(13m, query.GetBasePriceFromDeliveryNoteArticle(96001));
            using (var c = SVDBManager.OpenConnection())
            {
                var repo = new ArticleRepository(c);
                // 7.5 rather than the seeded 10: the purchase price filled the base price of the
                // article that had none on the note.
                Assert.Equal(7.5m, repo.QueryBasePrice(96002));
                Assert.Equal(96002, repo.ZwrocNumerArtykulu(new NumerCyvedor("T96", "BP2")));
                Assert.Equal("BP2", repo.ZwrocPrefiksIndeks(96002).Indeks);
                // An unknown prefix and index pair yields 0 instead of an exception.
                Assert.Equal(0, repo.ZwrocNumerArtykulu(new NumerCyvedor("T96", "NONE")));
            }
            // A direct write overrides the 7.5 taken from the note.
            cmd.SetArticleBasePrice(96002, 3m);
            Assert.Equal(3m, query.GetBasePrice(96002));
        }

        [Fact]
        public void UnitsOfMeasureAreAddedEditedAndDeleted()
        {
            // Deleting every number from 96000 up removes the seed and any unit left by a previous
            // run, since the saved unit is expected to get a number above 96000.
            Db.Exec("delete from s_jednostka_miary where nr_jednostki_miary >= 96000");
            Db.Exec("insert into s_jednostka_miary (nr_jednostki_miary, oznaczenie, domyslna, aktywna) values (96000, 'T96a', 'T', 'T')");
            var sv = new SVJednostkaMiary();

            // ZapiszJM picks the number itself, so the test looks the row up by its oznaczenie.
            Assert.True(sv.ZapiszJM("T96b", "T", "T"));
            int nr = Db.Scalar<int>("select nr_jednostki_miary from s_jednostka_miary where oznaczenie = 'T96b'");
            Assert.True(nr > 96000);
            // Only one unit stays the default.
            Assert.Equal("N", Db.Scalar<string>("select domyslna from s_jednostka_miary where nr_jednostki_miary = 96000"));

            Assert.True(sv.EdytujJM(nr, "T96c", "N", "N"));
            Assert.Equal("T96c|N", Db.Scalar<string>("select oznaczenie || '|' || aktywna from s_jednostka_miary where nr_jednostki_miary = :nr", new { nr }));
            Assert.True(sv.UsunJM(nr));
            // UsunJM removes the row outright instead of marking it inactive.
            Assert.Equal(0, Db.Scalar<int>("select count(*) from s_jednostka_miary where nr_jednostki_miary = :nr", new { nr }));
        }

        [Fact]
        public void SimpleArticleCarriesItsVatRate()
        {
            Db.Article(96003, "T96", "SA1");
            // on conflict keeps an existing rate 1 unchanged, which is why the VAT check below
            // reads the stored percent instead of expecting 23.
            Db.Exec("insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (1, 23, '23') on conflict do nothing");
            var a = new ArticleDBCommands().GetSimpleArticle(96003);
            // PrefixIndex equals prefiks + indeks, the value Db.Article stores in prefiks_indeks.
            Assert.Equal("T96SA1", a.PrefixIndex);
            Assert.Equal(Db.Scalar<decimal>("select procent_vat from s_stawka_vat where nr_stawki_vat = 1"), a.PercentVatRate);
            // A missing article yields null instead of throwing.
            Assert.Null(new ArticleDBCommands().GetSimpleArticle(-96003));
        }

        /// <summary>Head office, default currency: global single rows, so each test runs in a rolled-back transaction.</summary>
        [Fact]
        public void HeadOfficeAndDefaultCurrencyAreReadOrReportedMissing()
        {
            using (var c = SVDBManager.OpenConnection())
            using (var t = c.BeginTransaction())
            {
                // These updates clear the flags on every row of both tables, which is why the
                // whole test runs inside a transaction that is rolled back at the end.
                c.Execute("update s_filia set centrala = 'N'; update s_waluta set domyslna = 'N'");
                // With no flagged rows, the first two repositories throw
                // ConfigurationErrorsException, while MainBranchRepository throws its own
                // MainBranchNotConfiguredException.
                Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => new FiliaRepozytorium(c).ZwrocCentrale());
                Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => new CurrencyRepository(c).QueryDefaultCurrency());
                Assert.Throws<SelroTro.Ogolne.Exceptions.MainBranchNotConfiguredException>(() => new MainBranchRepository(c).Query());

                c.Execute(@"delete from s_filia where filia_id = 96001; delete from s_magazyn where nr_magazynu = 96001;
                            insert into s_filia (filia_id, nazwa, centrala, ulica, ulica_bez_numeru, nr_domu, miasto, nip) values (96001, 'Centrala 96', 'T', 'Długa 5', 'Długa', '5', 'Gdańsk', '5550001111');
                            delete from s_waluta where nr_waluty = 96001; insert into s_waluta (nr_waluty, symbol, aktywna, domyslna) values (96001, 'T96', 'T', 'T')");
                // A head office without a main warehouse is not configured either.
                Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => new FiliaRepozytorium(c).ZwrocCentrale());
                // glowny_dla_filii 'T' makes 96001 the branch's main warehouse, which
                // ZwrocCentrale needs in order to succeed.
                c.Execute("insert into s_magazyn (nr_magazynu, filia_id, nazwa, glowny_dla_filii) values (96001, 96001, 'M96', 'T')");

                var centrala = new FiliaRepozytorium(c).ZwrocCentrale();
                Assert.Equal(96001, centrala.FiliaId);
                Assert.Equal(96001, centrala.MagazynGlownyNr);
                Assert.True(centrala.IsCentrala);
                Assert.Equal(96001, new CurrencyRepository(c).QueryDefaultCurrencyId());
                var dane = new MainBranchRepository(c).Query();
                // PelnaNazwa comes from nazwa, and Ulica comes from ulica_bez_numeru rather than
                // the full ulica column.
                Assert.Equal("Centrala 96", dane.PelnaNazwa);
                Assert.Equal("Długa", dane.Adres.Ulica);
                Assert.Equal("Gdańsk", dane.Adres.Miejscowosc);
                // Rolling back restores the head-office and default-currency flags. If an
                // assertion fails first, the transaction is disposed without a commit.
                t.Rollback();
            }
        }
    }
}
