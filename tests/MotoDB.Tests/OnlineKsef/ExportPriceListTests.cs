/*
 * Writes a contractor's price list for one prefix to a CSV file in a temporary folder and checks
 * the file's header lines, ordering, quoting and filtering.
 */
using System.IO;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    public class ExportPriceListTests
    {
        [Fact]
        public void A_contractors_price_list_is_written_as_csv_per_prefix()
        {
            // Of the four articles, two should be exported. 97503 has a different prefix and 97504
            // has price 0.
            Db.Exec(@"delete from artykul where art_id between 97500 and 97599; delete from s_prefiks where prefiks in ('EX97', 'EY97');
                delete from kontrahent where kontr_id = 97500; delete from s_waluta where nr_waluty = 97;
                insert into s_waluta(nr_waluty, symbol) values (97, 'X97');
                insert into kontrahent(kontr_id, skrot, nazwa) values (97500, 'EXP97', 'Eksport 97');
                insert into s_prefiks(prefiks, oferowany) values ('EX97', 'T'), ('EY97', 'T');
                insert into artykul(art_id, prefiks, indeks, nazwa, podstawowa_cena_zbytu, nr_waluty_zbytu, aktywny, rodzaj, stan_mp) values
                    (97501, 'EX97', 'B2', 'Pasek ""GT""', 10, 97, 'T', 'T', 4), (97502, 'EX97', 'A1', 'Linka', 5, 97, 'T', 'T', 0),
                    (97503, 'EY97', 'C3', 'Inny prefiks', 5, 97, 'T', 'T', 0), (97504, 'EX97', 'Z9', 'Bez ceny', 0, 97, 'T', 'T', 0)");
            string dir = Path.Combine(Path.GetTempPath(), "exp97");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Cennik_EXP97.csv");
            // Removing an old file first keeps a file left by an earlier run from passing the
            // checks.
            File.Delete(file);
            new SelroTro.MotoDB.ExportPriceList.ExportPriceList(dir).ExportPriceListToFile(97500, 1, true, false, "X97", false, true, "EX97");
            var lines = File.ReadAllLines(file);
            Assert.Equal("Kontrahent: EXP97", lines[1]);
            Assert.Equal(";Prefiks;Indeks;Nazwa;Cena netto;Cena detaliczna netto;Kontrahent;Stan MP", lines[2]);
            // Six lines in total: four header lines and the two EX97 articles that have a price.
            Assert.Equal(6, lines.Length);
            // Rows are sorted by indeks, so A1 comes before B2 even though B2 was inserted first.
            Assert.StartsWith(";\"EX97\";\"A1\";\"Linka\";", lines[4]);
            // Quote marks inside the name are doubled within the quoted field.
            Assert.StartsWith(";\"EX97\";\"B2\";\"Pasek \"\"GT\"\"\";", lines[5]);
            // The last column is the article's stan_mp value, 4.
            Assert.EndsWith(";\"EXP97\";4", lines[5]);
        }
    }
}
