/*
 * Tests for SVImportEksport, each starting from the shared base data and writing its own 9138xx
 * and 913xxx rows. They cover GTU and colour dictionaries, extra article numbers, the PBR2
 * catalogue export and the CDN Optima exports. They also cover generic table export, contractor
 * import and update, and the substitute list. Checks are made on returned strings and DataTable
 * rows, and by reading the tables back with Scalar.
 */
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
            // Codes are stored per document id and kind. The invoice 913871 is kind 'F', so only
            // GTU_07 is expected and the K-kind GTU_99 is left out.
            Exec(@"insert into gtu_dokument values (913871, 'F', 'GTU_07'), (913871, 'K', 'GTU_99');
                   delete from s_znacznik_kolor_artykul where kolor_id = 913; insert into s_znacznik_kolor_artykul (kolor_id, nazwa) values (913, 'zielony13');
                   delete from artykul_numer where art_id = 913001; insert into artykul_numer values (913001, 'N13-1', 1);
                   update artykul set znacznik_gtu = 'N' where art_id = 913001");
            var ie = new SVImportEksport();
            Assert.Equal(new[] { "GTU_07" }, ie.GetGtuCodesOfDocument(913871));
            // The flag flips the dictionary entries from "id|name" to "name|id".
            Assert.Contains("913|zielony13", ie.DajSlownikKolorArtykul(false));
            Assert.Contains("zielony13|913", ie.DajSlownikKolorArtykul(true));
            // N13-1 is already stored for the article, so of the two numbers passed only N13-2 is
            // inserted and the count returned is 1.
            Assert.Equal(1, ie.InsertArticlesNumber(new List<ArtykulDodatkowyNumer> {
                new ArtykulDodatkowyNumer { ArtykulId = 913001, Numer = "N13-1" }, new ArtykulDodatkowyNumer { ArtykulId = 913001, Numer = "N13-2" } }, 2));
            // The kind value passed as the last argument, 2, is stored as the rodzaj of the new
            // number.
            Assert.Equal(2, Scalar<int>("select rodzaj from artykul_numer where art_id = 913001 and numer = 'N13-2'"));
            // The article's GTU flag is set to 'N' above, and after this call its GTU code is
            // expected to be null.
            ie.UpdateArticleGtuToNull();
            Assert.Null(Scalar<string>("select kod_gtu from artykul where art_id = 913001"));
        }

        [Fact]
        public void Pbr2Export_ArticlesOfPrefixWithAttributesAndFilters()
        {
            Base();
            // Rows of earlier runs are deleted before the inserts so that the mapping, category
            // and attribute keys do not collide.
            Exec(@"delete from artykul_atrybut_map where art_id = 913001; delete from gtu_inne_artykul where art_id = 913001;
                   delete from artykul_atrybut where attribute_id = 913; delete from artykul_category where category_id = 913;
                   insert into artykul_atrybut_map values (913001, 913); insert into gtu_inne_artykul values (913001, 'T', 'N');
                   insert into artykul_category values (913, 'Filtry 13'); insert into artykul_atrybut values (913, 'Srednica 13', 913);
                   update artykul set aktywny = 'T', oferowany = 'N', cena_bazowa = 12.5 where art_id = 913001");
            var ie = new SVImportEksport();
            // The article with prefix T13 is active but set to oferowany = 'N'. Exactly one row
            // comes back with its number, attribute, unit and GTU-related flag.
            var art = ie.ReturnArticlesToExportPBR2("T13", true, false, false);
            var row = Assert.Single(art.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("T13A1", row["number"]);
            Assert.Equal(913, row["attributeid"]);
            Assert.Equal("szt13", row["measureunitid"]);
            Assert.Equal("T", row["ee"]);
            // With the third flag set, the same prefix exports no rows.
            Assert.Equal(0, ie.ReturnArticlesToExportPBR2("T13", true, true, false).Rows.Count);
            Assert.Contains(ie.ReturnCategoriesToExportPBR2().Rows.Cast<System.Data.DataRow>(), r => r["name"] as string == "Filtry 13");
            // The attribute row carries its category id, 913, the category inserted above.
            Assert.Contains(ie.ReturnAttributesToExportPBR2().Rows.Cast<System.Data.DataRow>(), r => r["name"] as string == "Srednica 13" && r["categoryid"] as int? == 913);
            Assert.Contains(ie.ReturnContrahentsToExportPBR2().Rows.Cast<System.Data.DataRow>(), r => r["shortname"] as string == "KONTR913");
            Assert.Contains("PL", ie.ReturnContractorsCountries());
        }
            [Fact]
        public void CdnOptimaExport_DocumentTotalsContractorsPurchasesAndPayments()
        {
            Base();
            var d = new System.DateTime(2003, 4, 13);
            SalesDoc(913881, "F", "FA 881/13", d);
            SalesDoc(913882, "K", "KOR 882/13", d);
            SalesDoc(913883, "D", "ZAK 883/13", d);
            // The correction again goes from 3 units to 1, as in the export tests, so its net is
            // expected as -19.40.
            Exec(@"update pozycja set status = 'K', ilosc = 1, cena_przed = 10, ilosc_przed = 3 where poz_id = 913882;
                   update dokument_sp set nr_fakt_dostawcy = 'DOST 883' where doksp_id = 913883; update kontrahent set nr_sposobu_platnosci = 91301, filia_glowna = 'T' where kontr_id = 913001;
                   delete from wierzytelnosc where wierz_id = 913881; delete from wierzytelnosc_splata where splata_id = 913881;
                   insert into wierzytelnosc (wierz_id, doksp_id, kontr_id, kontr_skrot, numer, typ, wartosc, wartoscpln, nr_sposobu_platnosci, splacona, splacona_kwota, splacona_kwota_pln) values (913881, 913881, 913001, 'KONTR913', 'FA 881/13', 'W', 35.79, 35.79, 91301, 'C', 20, 20);
                   insert into wierzytelnosc_splata (splata_id, wierz_id, data_splaty, wartosc, wartosc_pln, status) values (913881, 913881, :d, 20, 20, 'W')", new { d });
            var ie = new SVImportEksport();
            var fa = Assert.Single(ie.EksportCDNOPtimaPozycje(913881).Rows.Cast<System.Data.DataRow>());
            Assert.Equal(29.10m, fa["netto"]);
            Assert.Equal("T", fa["rodzaj"]);
            // The correction's position row carries the negative difference, not the corrected
            // amount.
            Assert.Equal(-19.40m, Assert.Single(ie.EksportCDNOPtimaPozycje(913882).Rows.Cast<System.Data.DataRow>())["netto"]);
            Assert.Contains(ie.EksportCDNOptimaKontrahent(d, d, false).Rows.Cast<System.Data.DataRow>(), r => (int)r["kontr_id"] == 913001);
            // The purchase document ZAK 883/13 is returned with the currency symbol X13 from the
            // base data.
            Assert.Contains(ie.EksportCDNOPtimaZakup(d, d).Rows.Cast<System.Data.DataRow>(), r => (int)r["doksp_id"] == 913883 && (string)r["symbol"] == "X13");
            var splata = Assert.Single(ie.ZwrocSplatyZaOkres(d, d).Rows.Cast<System.Data.DataRow>(), r => (int)r["dsp_doksp_id"] == 913881);
            Assert.Equal(20m, splata["wartosc"]);
            // The receivable is found by its document number, and its full value 35.79 is
            // returned, not the unpaid remainder.
            Assert.Equal(35.79m, Assert.Single(ie.ZwrocDaneDoZaplatyNew("FA 881/13", "N").Rows.Cast<System.Data.DataRow>())["wartoscpln"]);
            // paid 20 of 35.79: the receivable carries its payment state as a recorded payment leaves it
            var pl = Assert.Single(ie.EkportCDNOptimaPlatnosci("'W'", "913881", SelroTro.MotoCls.WierzytelnosciAgregacja.OpcjeSplacenia.SPLACONE_I_CZEsCIOWO).Rows.Cast<System.Data.DataRow>());
            // 15.79 is 35.79 − 20, the value of the receivable less the recorded payment.
            Assert.Equal(new object[] { 913001, 35.79m, 20m, 15.79m }, new[] { "kontr_id", "wartoscpln_wierz", "splacona_pln", "pozostalo_pln" }.Select(c => pl[c]));
        }

        [Fact]
        public void GenericExport_ColumnsAndRowsOfChosenTable_RejectsInjectedCondition()
        {
            Base();
            var ie = new SVImportEksport();
            // Column names are read from the database for the table named, so the test only checks
            // two columns it knows of.
            var kolumny = ie.ZwrocKolumny("Kontrahent").Rows.Cast<System.Data.DataRow>().Select(r => (string)r["column_name"]).ToList();
            Assert.Contains("skrot", kolumny);
            Assert.Contains("rodzaj_spolki", kolumny);
            // The article column is expected to report its own table name, artykul.
            var grupa = ie.ZwrocKolumny("Artykul").Rows.Cast<System.Data.DataRow>().Single(r => (string)r["column_name"] == "nazwa_grupy_towarowej");
            Assert.Equal("artykul", grupa["table_name"]);
            var rows = ie.ZwrocDaneDoExportu("kontrahent", "skrot, fiks, rodzaj_spolki", "where kontr_id = 913001");
            Assert.Equal("91301", Assert.Single(rows.Rows.Cast<System.Data.DataRow>())["fiks"]);
            // A condition with a second statement after a semicolon must throw rather than run.
            Assert.ThrowsAny<System.Exception>(() => ie.ZwrocDaneDoExportu("kontrahent", "skrot", "where 1=1; delete from kontrahent"));
        }

        [Fact]
        public void ImportKontrahentow_AddsNewAndUpdatesExistingContractors()
        {
            Base();
            Exec(@"delete from kontrahent where skrot in ('IMP913A', 'IMP913B'); delete from historia where klucz = 913001;
                   insert into h_tabele (nr_tabeli, nazwa, h_nazwa) select 913, 'KONTRAHENT', 'h_zmiany' where not exists (select 1 from h_tabele where nazwa = 'KONTRAHENT')");
            var ie = new SVImportEksport();
            // Each import line is "skrot|value per field", and the field names and their type
            // names are matched by position.
            string[] pola = { "nazwa", "nip", "termin_platnosci" }, typy = { "string", "string", "int" };
            // The true flag makes the import also update the existing contractor KONTR913. An
            // empty result means no line was reported as failing.
            var wynik = ie.ImportKontrahentow(pola, typy, new[] { "imp913a|Firma a|913-11|14", "KONTR913|nowa nazwa|913-22|7" }, true, 1);
            Assert.Empty(wynik);
            // The skrot and name are stored in upper case, and the NIP keeps only its digits.
            // "913-11" becomes 91311, followed here by the term 14 in the concatenation.
            Assert.Equal("FIRMA A|9131114", Scalar<string>("select nazwa || '|' || nipx || termin_platnosci from kontrahent where skrot = 'IMP913A'"));
            Assert.Equal("NOWA NAZWA|913227", Scalar<string>("select nazwa || '|' || nipx || termin_platnosci from kontrahent where kontr_id = 913001"));
            // the history is written on a thread of its own
            string zmiana = null;
            // The loop polls every 100 ms for up to 50 tries, about five seconds, and stops as
            // soon as the history row appears.
            for (int i = 0; i < 50 && zmiana == null; i++, System.Threading.Thread.Sleep(100)) zmiana = Scalar<string>(@"select z.stara || '>' || z.nowa from historia h join h_tabele t on t.nr_tabeli = h.nr_tabeli and t.nazwa = 'KONTRAHENT'
                join h_zmiany z on z.hist_id = h.hist_id where h.klucz = 913001 and z.nazwa_pola = 'nazwa'");
            // The history keeps the name as typed, "nowa nazwa", while the contractor row holds it
            // upper-cased.
            Assert.Equal("Kontrahent 913>nowa nazwa", zmiana);
            var ids = ie.ZwrocDaneKontrahentaWgSkrotu(new[] { "KONTR913", "IMP913A", "BRAK913" });
            Assert.Contains("913001|KONTR913", ids);
            // BRAK913 does not exist, so only two "id|skrot" entries come back.
            Assert.Equal(2, ids.Length);
            Exec("delete from s_grupa_rabatowa where nazwa = 'GRUPA913'");
            // The group name is upper-cased on import, so the count is done against GRUPA913.
            Assert.Empty(ie.ImportGrupRabatowych(new[] { "grupa913" }, false, 1));
            Assert.Equal(1, Scalar<int>("select count(*) from s_grupa_rabatowa where nazwa = 'GRUPA913'"));
            // An update whose key value matches no contractor is reported as "skrot;message"
            // instead of throwing.
            Assert.Equal(new[] { "BRAK913;Nie znaleziono klucza skrot" }, ie.AktualizacjaKontrahentow(pola, typy, new[] { "BRAK913|x|1|1" }, 1, "skrot"));
            // a row that fails (a NIP too long for its column) is reported alone; the rows before it stay updated
            Assert.StartsWith("KONTR913|", Assert.Single(ie.AktualizacjaKontrahentow(pola, typy, new[] { "IMP913A|Firma a2||", "KONTR913||" + new string('1', 40) + "|" }, 1, "skrot")));
            Assert.Equal("FIRMA A2", Scalar<string>("select nazwa from kontrahent where skrot = 'IMP913A'"));
            // a field name that is no plain column name is refused before anything is written
            Assert.Throws<System.ArgumentException>(() => ie.ImportKontrahentow(new[] { "nazwa", "termin platnosci" }, new[] { "string", "int" }, new[] { "imp913b|Firma b|14" }, false, 1));
            Assert.Equal(0, Scalar<int>("select count(*) from kontrahent where skrot = 'IMP913B'"));
        }

        [Fact]
        public void AktualizacjaKontrahentow_DecimalWithCommaIsUpdated()
        {
            Base();
            // The decimal value is written with a comma and is expected to be stored as 2.5.
            Assert.Empty(new SVImportEksport().AktualizacjaKontrahentow(new[] { "skonto" }, new[] { "decimal" }, new[] { "KONTR913|2,5" }, 1, "skrot"));
            Assert.Equal(2.5m, Scalar<decimal>("select skonto from kontrahent where kontr_id = 913001"));
        }

        [Fact]
        public void ZwrocZastepniki_FullListAndTodaysChanges()
        {
            Base();
            Exec(@"delete from artykul where art_id = 913002; delete from zastepniki_przyrost where art_id in (913001, 913002);
                   insert into artykul (art_id, prefiks, indeks, prefiks_indeks, nazwa) values (913002, 'T13', 'A2', 'T13A2', 'Filtr 13 zam');
                   update artykul set id_zastepnika = 913002, mpp = 'T' where art_id = 913001");
            var ie = new SVImportEksport();
            var przyrost = new List<string>();
            // The full list has one "prefix;index;name;substitute prefix;index;name" line per
            // article. The change list passed in gets the same line with more fields after it.
            var pelna = ie.ZwrocZastepniki(przyrost, out var komunikat);
            Assert.Null(komunikat);
            Assert.Contains("T13;A1;Filtr 13;T13;A2;Filtr 13 zam", pelna);
            Assert.Contains(przyrost, x => x.StartsWith("T13;A1;Filtr 13;T13;A2;Filtr 13 zam;"));
            Exec("update artykul set id_zastepnika = null where art_id = 913001");
            przyrost.Clear();
            ie.ZwrocZastepniki(przyrost, out komunikat);
            // After the substitute is removed, the change table stores a null substitute for the
            // article, and the change list again has a line for it.
            Assert.Null(Scalar<int?>("select id_zastepnika from zastepniki_przyrost where art_id = 913001"));
            Assert.Contains(przyrost, x => x.StartsWith("T13;A1;Filtr 13;"));
            SalesDoc(913891, "F", "FA 891/13", new System.DateTime(2003, 4, 14));
            // The invoice is expected to be reported as containing an MPP article, the 913001
            // article flagged above.
            Assert.True(ie.CheckDocumentWithMpp(913891));
        }
    }
}
