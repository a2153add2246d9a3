/*
 * Covers the shelf-label print queue in PrinterHandlerSource, barcode assignment from the
 * terminal, and terminal application versions with the warehouse user check. Article() rebuilds a
 * fixed article together with its VAT rate, unit, currency, barcode-keyed warehouse user and
 * queued labels, all under id 99801, so each test that calls it starts from the same rows. The
 * version tests clear their rows by application name.
 */
using System;
using System.Linq;
using SelroTro.MotoCls.Printer.Models;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Printer.Services.Source;
using SelroTro.MotoDB.Terminal.Services;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class TerminalAndLabelsTests
    {
        /// <summary>
        /// The article and the user share id 99801, and Article() recreates both.
        /// </summary>
        const int Art = 99801, Uzyt = 99801;

        /// <summary>
        /// Every row is deleted before it is inserted, so the method can run any number of times;
        /// net price 10 at VAT 23 gives the gross 12.30 asserted later.
        /// </summary>
        static void Article()
        {
            Db.Exec(@"delete from artykul where art_id=@a; delete from artykul_kodkreskowy where art_id=@a or kod_kreskowy like 'CPM%';
                delete from s_stawka_vat where nr_stawki_vat=@a; insert into s_stawka_vat values (@a,23,'A');
                delete from s_jednostka_miary where nr_jednostki_miary=@a; insert into s_jednostka_miary(nr_jednostki_miary,oznaczenie) values (@a,'szt');
                delete from s_waluta where nr_waluty=@a; insert into s_waluta(nr_waluty,symbol) values (@a,'ZLX');
                insert into artykul(art_id,prefiks,indeks,prefiks_indeks,nazwa,podstawowa_cena_zbytu,nr_stawki_vat,nr_jednostki_miary,nr_waluty_bazowej) values (@a,'CPM','T1','CPMT1','Filtr CPM',10,@a,@a,@a);
                delete from uzytkownik where uzyt_id=@a; insert into uzytkownik(uzyt_id,nazwisko_imie,kod_kreskowy,blokada_dostepu) values (@a,'Magazynier CPM','CPM-U1','N');
                delete from drukowanie_etykiet where art_id=@a;", new { a = Art });
        }

        [Fact]
        public void ShelfLabelsAreQueuedListedWithBarcodesAndRemovedOncePrinted()
        {
            Article();
            Db.Exec("insert into artykul_kodkreskowy values (@a,'CPM590','EAN','T')", new { a = Art });
            var src = new PrinterHandlerSource();
            var pl = new PrintLabel { Userid = Uzyt };
            pl.Articles.Add(new PrintLabel.PrintedArticle { ArticleId = Art, Quantity = 3 });
            // Queues three labels of the article for the user; the queue then shows prefix+index,
            // quantity and the user's name.
            src.SaveLabelForFuturePrint(pl);
            var q = src.GetAllLabelsForPrint().Single(l => l.ArticleId == Art);
            Assert.Equal("CPMT1|3|Magazynier CPM", $"{q.PrefixIndex}|{q.Quantity}|{q.User}");
            var a = src.GetArticleDetails(Art);
            // Price text 12.30 is the net 10 plus 23% VAT, followed by the currency symbol and
            // unit set up in Article().
            Assert.Equal("CPM|T1|Filtr CPM|12.30|ZLX|szt", $"{a.Prefix}|{a.Index}|{a.Name}|{a.PriceText}|{a.Currency}|{a.Unit}");
            // Assert.Throws matches the exact type, so a missing article must raise a plain
            // Exception.
            Assert.Throws<Exception>(() => src.GetArticleDetails(-Art));
            // The unknown id -1 adds nothing to the result, and an empty id array gives an empty
            // result.
            Assert.Equal("CPM590|EAN", string.Join(",", src.GetBarcodesFromDB(new[] { Art, -1 }).Select(b => b.Barcode + "|" + b.Type)));
            Assert.Empty(src.GetBarcodesFromDB(new int[0]));
            src.RemovePrintedLabels(pl);
            Assert.DoesNotContain(src.GetAllLabelsForPrint(), l => l.ArticleId == Art);
        }

        [Fact]
        public void TerminalBarcodeIsCheckedAndAssigned()
        {
            Article();
            var sv = new AdditionalFunctioncsService();
            // An unknown barcode gives null; once assigned, the lookup gives the article's
            // prefix+index.
            Assert.Null(sv.IsExistBarCode("CPM591"));
            sv.AssaignBarcodeToArticle("CPMT1", "CPM591");
            Assert.Equal("CPMT1", sv.IsExistBarCode("CPM591"));
            Assert.Equal("CPMT1 Filtr CPM", sv.GetArticleNameByPrefixIndex("CPMT1"));
            // Assigning to an unknown prefix+index must raise a plain Exception.
            Assert.Throws<Exception>(() => sv.AssaignBarcodeToArticle("CPM-NONE", "CPM592"));
        }

        [Fact]
        public void EditedTerminalVersionKeepsItsNewDate()
        {
            Db.Exec("delete from terminal_wersje where aplikacja='CPM-APP2'");
            var sv = new SVTerminalWersje();
            // -1 as the id inserts a row and returns its id; passing that id back updates the same
            // row, and the listing shows the new date as yyyy-MM-dd.
            int v = sv.ZapiszWersjeAplikacjiTerminalowej(-1, "CPM-APP2", "2.0", "/v/20", DateTime.Today.AddDays(-3), "N");
            Assert.Equal(v, sv.ZapiszWersjeAplikacjiTerminalowej(v, "CPM-APP2", "2.0", "/v/20", DateTime.Today, "N"));
            Assert.Contains($"{v}|CPM-APP2|2.0|/v/20|{DateTime.Today:yyyy-MM-dd}|N", sv.ZwrocWersje(true));
        }

        [Fact]
        public void NewTerminalVersionSupersedesPreviousAndIsOfferedUntilLogged()
        {
            Article();
            Db.Exec("delete from log_terminal_wersje where pc like 'CPM-%'; delete from terminal_wersje where aplikacja='CPM-APP'");
            var sv = new SVTerminalWersje();
            int v1 = sv.ZapiszWersjeAplikacjiTerminalowej(-1, "CPM-APP", "1.0", "/v/1", DateTime.Today.AddDays(-1), "N");
            // A second, newer version of the same application.
            int v2 = sv.ZapiszWersjeAplikacjiTerminalowej(-1, "CPM-APP", "1.1", "/v/2", DateTime.Today, "N");
            Assert.Contains($"{v2}|CPM-APP|1.1|/v/2|{DateTime.Today:yyyy-MM-dd}|N", sv.ZwrocWersje(true));
            // v2 appears in the list for true, v1 in the list for false.
            Assert.Contains(sv.ZwrocWersje(false), x => x.StartsWith(v1 + "|"));
            // The superseded version gives no path, while the newer one gives its own.
            Assert.Null(sv.ZwrocSciezkeDoWersji(v1));
            Assert.Equal("/v/2", sv.ZwrocSciezkeDoWersji(v2));
            Assert.Equal(v2, sv.ZwrocOstatniaWersja("CPM-APP"));

            // PC1 has no log entry yet, so v2 is offered; after its update is logged PC1 is
            // offered nothing, while PC2 is still offered the version.
            Assert.True(sv.SprawdzCzyJestNowaWersja("CPM-PC1", "CPM-APP", out int id));
            Assert.Equal(v2, id);
            sv.WstawInformacjeOAktualizacji(v2, "10.0.0.9", "CPM-PC1", "T");
            Assert.False(sv.SprawdzCzyJestNowaWersja("CPM-PC1", "CPM-APP", out _));
            Assert.True(sv.SprawdzCzyJestNowaWersja("CPM-PC2", "CPM-APP", out _));
            Assert.Single(sv.ZwrocZaktualizowaneTerminale(v2));
            // Deleting v2, which a terminal has logged, fails; deleting v1 succeeds.
            Assert.False(sv.UsunWersjeAplikacji(v2));
            Assert.True(sv.UsunWersjeAplikacji(v1));

            // The barcode resolves to the user's id and name while blokada_dostepu is 'N'; setting
            // it to 'T' makes the check return null.
            Assert.Equal(new[] { Uzyt.ToString(), "Magazynier CPM" }, sv.WeryfikujUzytkownikaMagazynu("CPM-U1"));
            Db.Exec("update uzytkownik set blokada_dostepu='T' where uzyt_id=@u", new { u = Uzyt });
            Assert.Null(sv.WeryfikujUzytkownikaMagazynu("CPM-U1"));
        }
    }
}
