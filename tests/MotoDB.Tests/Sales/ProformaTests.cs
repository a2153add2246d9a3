/*
 * Creates a proforma for customer 92001, adds a line with the Plus variant, and checks the number,
 * line sum and net total before and after editing the line.
 */
using System;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Sales.Db;

namespace MotoDB.Tests.Sales
{
    /// <summary>
    /// The only test needs its own numbering row of kind '6' and one payment method; the document
    /// inherits the rest from Base.
    /// </summary>
    public class ProformaTests
    {
        [Fact]
        public void ProformaPlusGetsLinesAndTotals()
        {
            Base();
            // A payment method is inserted only when the table is empty, so existing ones are
            // kept.
            Exec(@"delete from pozycja where doksp_id in (select doksp_id from dokument_sp where kontr_id = 92001); delete from dokument_sp where kontr_id = 92001;
                   delete from dokumenty_numeracja where rodzaj = '6' and num_id = 0;
                   insert into dokumenty_numeracja(rodzaj, numer, format, num_id, zerowanie) values ('6', 0, 'PF/{NR}/{RRRR} X', 0, 'N');
                   insert into s_sposob_platnosci(nr_sposobu_platnosci, nazwa) select 92, 'Got92' where not exists (select 1 from s_sposob_platnosci)");
            var sv = new SVSprzedaz();
            // Returns the new document id, or a value not above 0 when creation fails.
            int doksp = sv.UtworzNowaProforme(92, 92001, 1, 1m, 1, 0);
            Assert.True(doksp > 0, Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            // While being prepared, the number keeps the numbering format's placeholders unfilled.
            Assert.StartsWith("PF/{NR}/{RRRR} PRZYGOTOWANIE", Scalar<string>("select numer from dokument_sp where doksp_id = :doksp", new { doksp }));
            // Adds 2 × 10 of article 92001; the returned id is positive on success.
            int poz = sv.NowaPozycjaProformyPlus(doksp, 92001, 92001, 1, 2m, 10m, 0m, 92, 1, 92, "", 0, 'N', true, 'F');
            Assert.True(poz > 0, Scalar<string>("select opis from log_bledow order by data desc limit 1"));
            Assert.Equal(20m, Scalar<decimal>("select sum(ilosc * cena) from pozycja where doksp_id = :doksp", new { doksp }));
            Assert.Equal(20m, Scalar<decimal>("select netto from dokument_sp where doksp_id = :doksp", new { doksp }));
            // Quantity 3 at 12 with VAT 8.28, which is 23% of 36.
            Assert.True(new SVPozycje().UpdatePozycjiNaProformiePlus(poz, 12m, 8.28m, 0m, 3m, "Inna", 1, 0, 92, 'T'));
            // The document net follows the edited line: 3 × 12 = 36.
            Assert.Equal(36m, Scalar<decimal>("select netto from dokument_sp where doksp_id = :doksp", new { doksp }));
            Assert.Equal("Inna|T", Scalar<string>("select zmieniona_nazwa || '|' || sztywna_cena from pozycja where poz_id = :poz", new { poz }));
        }
    }
}
