/*
 * Covers the lifecycle of a customer complaint through SVReklamacjeRynek, and moving a
 * regeneration line onto a new WzD. Both tests first call Branch and Article from Deliveries.Db,
 * which rebuild branch 985, its numbering register, supplier and user 98500, and the articles.
 * Every later check reads the rows back directly with SQL.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using static MotoDB.Tests.Deliveries.Db;

namespace MotoDB.Tests.Deliveries
{
    /// <summary>Customer complaints (reklamacje rynek) and splitting a regeneration line onto its own WzD.</summary>
    public class ComplaintTests
    {
        /// <summary>
        /// Only the line and the contractor vary; the rest are fixed values, including document
        /// 98501 and the branch and user from Db.
        /// </summary>
        static int New(SVReklamacjeRynek sv, int poz, int kontr) => sv.UtworzReklamacjeRynek(poz, "NF1", "VW", "Golf", "2010", "WVW", "S1", "Warsztat", "Adres", DateTime.Today.AddYears(-1), 1000,
            "Warsztat 2", "Adres 2", DateTime.Today, 2000, "stuka", "jazda", "uw", "W", 0m, 1m, "T", kontr, "op", 98501, "F/985/1", DateTime.Today.AddMonths(-2), DateTime.Today.AddDays(14), Filia, Uzyt);

        [Fact]
        public void ComplaintIsCreatedEditedLockedPrintedAndDeleted()
        {
            Branch(); Article(98501);
            Exec(@"update artykul set id_dostawcy_wiodacego = 98500 where art_id = 98501; delete from kolejka_wydruku where pc_id = 'PC985R';
                   delete from reklamacje_rynek_historia where rekl_id in (select rekl_id from reklamacje_rynek where filia_id = 985); delete from reklamacje_rynek where filia_id = 985;
                   insert into pozycja (poz_id, art_id, ilosc, status) values (98520, 98501, 1, 'O')");
            var sv = new SVReklamacjeRynek();
            int id = New(sv, 98520, Kontr);
            // On failure, the message shows the last logged error for UtworzReklamacje.
            Assert.True(id > 0, Err("UtworzReklamacje"));
            // The number comes from the ')' register format ")985 {NR}" with the counter at 0,
            // giving ")985 1"; edycja_id 98500 is the creating user.
            Assert.Equal(")985 1|98500|T|98500", Scalar<string>("select numer_reklamacji || '|' || dostawca_id || '|' || status || '|' || edycja_id from reklamacje_rynek where rekl_id = :id", new { id }));
            Assert.Equal("DOST985", sv.ZwrocDostawceReklRyn(98520));

            Assert.Equal("Uzyt 985", sv.ZablokujReklamacjeRynkDoEdycji(id, Uzyt));   // a new complaint is held by its author
            sv.ZwolnijReklamacjeRynkDoEdycji(id);
            Assert.Equal("", sv.ZablokujReklamacjeRynkDoEdycji(id, Uzyt));
            // A negative complaint id gives "ADMINISTRATOR".
            Assert.Equal("ADMINISTRATOR", sv.ZablokujReklamacjeRynkDoEdycji(-98500, Uzyt));

            Assert.True(sv.EdytujReklamacjeRynek(id, "NF2", "VW", "Golf", "2010", "WVW", "S1", "W", "A", DateTime.Today, 1, "W2", "A2", DateTime.Today, 2, "pęka", "post", "uw2", "K", 10m, "N", "op2", DateTime.Today.AddDays(7), 2, "Z"));
            DataRow r = sv.ZaladujReklamacjeRynek(id, 0, "O").Rows.Cast<DataRow>().Single();
            Assert.Equal("NF2|D98|DOST985", r["numer_fabryczny"] + "|" + r["prefiks"] + "|" + r["dostawca_skrot"]);
            // Filtering by status "D" gives nothing, while "O" gives the complaint.
            Assert.Empty(sv.ZaladujReklamacjeRynek(id, 0, "D").Rows);
            // History holds T from creation and then Z from the edit, in that order.
            Assert.Equal(new[] { "T", "Z" }, sv.ZwrocHistorieReklamacji(id).Rows.Cast<DataRow>().Select(h => h["status"].ToString()).ToArray());

            // Printing queues a row for the PC, carrying branch 985.
            Assert.True(sv.DrukujReklamacjeRynek(id, "PC985R", Uzyt, Filia));
            Assert.Equal(985, Scalar<int>("select filia_id from kolejka_wydruku where pc_id = 'PC985R' and dok_id = :id", new { id }));
            Assert.True(sv.ZmienStatusReklamacjiRynek(id, "T"));
            Assert.True(sv.UsunReklamacjeRynek(id, Uzyt));
            // Deletion keeps the row: its status becomes S and the deleting user is recorded.
            Assert.Equal("S|98500", Scalar<string>("select status || '|' || uzyt_id_skasowal from reklamacje_rynek where rekl_id = :id", new { id }));
        }

        [Fact]
        public void RegenerationLineMovesToACopiedWzD()
        {
            Branch(); Article(98501); Article(98502);
            Exec(@"delete from reklamacje_rozbite_pozycje_regeneracyjne where id_pierwotnego_dokumentu = 98530; delete from kolejka_wydruku where pc_id = 'PC985R';
                   insert into dokument_mag (dokmag_id, numer, rodzaj, status, kontr_id, kontr_skrot, nr_magazynu, filia_id, nr_waluty, kurs, uwagi, nr_fakt_dostawcy, znacznik_mag)
                       values (98530, 'V985 X', 'V', 'Z', 98500, 'DOST985', 985, 985, 1, 1, 'zwrot', 'FV/985', 0);
                   insert into pozycja (poz_id, dokmag_id, art_id, ilosc, cena, wartosc_vat, status, reg_id) values
                       (98530, 98530, 98501, 1, 100, 23, 'O', null), (98531, 98530, 98502, 1, 40, 9.2, 'O', 98530)");
            // The V register starts at 0, so the new document is numbered "V985 1".
            string nr = new SVReklamacjeRynek().UtworzNowyDokWzDTylkoDlaReg(98530, 98531, 98530, Uzyt, "PC985R", "N", Filia);
            Assert.Equal("V985 1", nr);
            int nowy = Scalar<int>("select dokmag_id from dokument_mag where numer = 'V985 1' and filia_id = 985");
            // The header is copied from the source, but net and VAT come only from the moved line:
            // 40 and 9.2.
            Assert.Equal("V|Z|DOST985|zwrot|40|9.2", Scalar<string>("select rodzaj || '|' || status || '|' || kontr_skrot || '|' || uwagi || '|' || trim_scale(netto) || '|' || trim_scale(vat) from dokument_mag where dokmag_id = :nowy", new { nowy }));
            // The line is moved by changing its dokmag_id, not copied.
            Assert.Equal(nowy, Scalar<int>("select dokmag_id from pozycja where poz_id = 98531"));
            Assert.Equal("98530|98530|98531", Scalar<string>("select id_pierwotnego_dokumentu || '|' || id_pozycji_artykulu || '|' || id_pozycji_regeneracji from reklamacje_rozbite_pozycje_regeneracyjne where id_nowego_dokumentu = :nowy", new { nowy }));
        }
    }
}
