/*
 * Checks two lookups against their tables: ZwrocDateZakupu of SVMotoHistoriaZakupuIlosciCen, and
 * SprawdzCzyJuzIstnieje on two complaint-number classes. Each test first deletes its own fixed ids
 * so reruns start clean.
 */
using System;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.OnlineKsef
{
    public class ProfilWMTests
    {
        [Fact]
        public void Purchase_date_is_the_newest_group3_document_with_a_pm2_item()
        {
            Db.Exec("delete from doc_pozycje where doc_id between 97001 and 97009; delete from dok where doc_id between 97001 and 97009; delete from tw_zklast where tw_id in (97001, 97002)");
            Db.Exec("insert into tw_zklast values (97001, 2), (97002, 1)");
            // Only 97001 fits for customer 97100. 97002's item has 1 in tw_zklast rather than 2,
            // 97003 has 2 instead of 3 in the second column, and 97004 belongs to 97101.
            Db.Exec(@"insert into dok values (97001, 3, 97100, '2024-03-01 10:00'), (97002, 3, 97100, '2024-05-01'), (97003, 2, 97100, '2024-06-01'),
                (97004, 3, 97101, '2024-07-01')");
            Db.Exec("insert into doc_pozycje(doc_id, tw_id) values (97001, 97001), (97002, 97002), (97003, 97001), (97004, 97001)");
            var sv = new SVMotoHistoriaZakupuIlosciCen();
            // The document time 10:00 is not in the expected value, so only the date comes back.
            Assert.Equal(new DateTime(2024, 3, 1), sv.ZwrocDateZakupu(97100));
            // A customer without documents gives null.
            Assert.Null(sv.ZwrocDateZakupu(97199));
        }

        [Fact]
        public void Complaint_number_is_taken_once_a_card_has_it()
        {
            Db.Exec("delete from sv_kr_karty where numer_reklamacji_karty like 'R97/%'");
            Db.Exec("insert into sv_kr_karty(numer_reklamacji_karty) values ('R97/1')");
            // The number inserted just before is found.
            Assert.True(new SVMotoKonfigNumerowReklamacji().SprawdzCzyJuzIstnieje("R97/1"));
            // The grid variant answers false for a number no card has.
            Assert.False(new SVMotoKonfigNumerowReklamacjiDataGrid().SprawdzCzyJuzIstnieje("R97/2"));
        }
    }
}
