/*
 * Drives a whole inter-warehouse transfer through the database. Prepare builds two branches with
 * their main warehouses, a shared numbering register, a contractor, a receipt line of 10 pieces in
 * warehouse 966 and an empty stock row in 967, then saves a draft and reserves 4 pieces on it.
 * Each test starts from that draft and finalises it differently: directly into an issue and a
 * receipt, through a receipt draft whose arrived quantity is checked before a PZ is made, or by
 * filling orders into the reused draft. All tests share the same ids, so Prepare deletes dependent
 * rows before their parents on every run.
 */
using System.Collections.Generic;
using SelroTro.MotoDB;
using SelroTro.MotoDB.MaterialMovment;
using SelroTro.MotoDB.MaterialMovment.Helpers;
using SelroTro.Ogolne.FeatureSwitch;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Inter-warehouse transfer (MM), whole document: branch 961 (warehouse 966) -> branch 962 (warehouse 967),
    // numbering register 96200, article 96201 with receipt 96201 (line 96201), contractor/user 96201.
    public class MaterialMovementFlowTests
    {
        /// <summary>
        /// Returns the draft id; every test must call it first because it resets all the rows the
        /// assertions count on.
        /// </summary>
        static int Prepare()
        {
            Db.User(96201, "MM");
            Db.Exec("delete from s_filia where filia_id in (961, 962); delete from s_magazyn where nr_magazynu in (966, 967)");
            Db.Exec("insert into s_filia (filia_id, nazwa, num_id) values (961, 'F961', 96200), (962, 'F962', 96200)");
            Db.Exec("insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii) values (966, 'M966', 961, 'T'), (967, 'M967', 962, 'T')");
            Db.Exec("delete from dokumenty_numeracja where num_id = 96200");
            // One numbering row for each document kind M, W, A, * and X, formatted as kind
            // followed by 'X {NR}' and starting at 0, so the first numbers issued are predictable,
            // e.g. 'MX 1'.
            Db.Exec("insert into dokumenty_numeracja (rodzaj, format, zerowanie, numer, num_id) select r, r || 'X {NR}', 'N', 0, 96200 from unnest(array['M','W','A','*','X']) r");
            Db.Exec("delete from kontrahent where kontr_id = 96201; insert into kontrahent (kontr_id, skrot) values (96201, 'MM96')");
            // Source links and target rows go before the lines and headers they refer to.
            Db.Exec("delete from pozycja_zrodlo where poz_id in (select poz_id from pozycja where art_id = 96201)");
            Db.Exec("delete from dok_sp_mm_docelowy where doksp_id in (select doksp_id from dokument_sp where kontr_id = 96201)");
            Db.Exec("delete from pozycja where art_id = 96201; delete from dokument_sp where kontr_id = 96201; delete from dokument_mag where kontr_id = 96201 or dokmag_id = 96201");
            Db.Article(96201, 966, 10);
            Db.Exec("insert into magazyn (mag_id, art_id, nr_magazynu, stan_calkowity) values (96202, 96201, 967, 0)");
            // Reservation and issue counts start at zero, so the later figures depend only on this
            // flow.
            Db.Exec("update magazyn set stan_rezerwacji = 0, stan_wz = 0 where art_id = 96201");
            Db.Exec("insert into dokument_mag (dokmag_id, numer, rodzaj, status, nr_magazynu, kurs, data_wystawienia) values (96201, 'PZ/96201', 'P', 'O', 966, 1, now())");
            Db.Exec("insert into pozycja (poz_id, dokmag_id, art_id, ilosc, ilosc_na_stanie, cena, status, nr_stawki_vat, data_modyfikacji) values (96201, 96201, 96201, 10, 10, 5, 'O', 1, now() - interval '1 day')");
            // Saving with id 0 creates a new header; the assertion shows it lands with status Z
            // and a number starting 'MX PRZYGOTOWANIE' rather than a sequential one.
            var draft = new MaterialMovmentBase().ZapiszNowyDokumentMM(0, 96201, 1, 1, 0, 0, "", 'N', 96201, 966, 967, 0, true, false, 'N', "", 961, 962, 0, false);
            Assert.StartsWith("Z|MX PRZYGOTOWANIE", Db.Scalar<string>("select status || '|' || numer from dokument_sp where doksp_id = :id", new { id = draft.MaterialMovementId }));
            // The result is '|'-separated and its second field is the quantity placed: here all 4
            // requested out of the 10 on stock.
            Assert.Equal("4", new SVPozycje().StworzPozycjeMM(draft.MaterialMovementId, 96201, 966, 4, 5m, 1, 96201, 0).Split('|')[1]);
            return draft.MaterialMovementId;
        }

        [Fact]
        public void DirectMode_DraftBecomesMmWithIssueAndReceipt()
        {
            int draft = Prepare();
            // Passing the draft id with the last flag set converts it: the draft header is removed
            // and a new MM numbered 'MX 1' is written, linked to issue 'WX 1' and receipt 'AX 1'.
            var mm = new MaterialMovmentBase().ZapiszNowyDokumentMM(draft, 96201, 1, 1, 0, 0, "", 'N', 96201, 966, 967, 0, false, false, 'N', "", 961, 962, 0, true);
            Assert.Equal(0, Db.Scalar<int>("select count(*) from dokument_sp where doksp_id = :draft", new { draft }));
            Assert.Equal("MX 1|WX 1-AX 1|8192", Db.Scalar<string>("select numer || '|' || nr_dok_powiazanego || '|' || znacznik from dokument_sp where doksp_id = :id", new { id = mm.MaterialMovementId }));
            // Source stock goes from 10 to 10 - 4 = 6, and the draft's reservation of 4 is
            // released to 0.
            Assert.Equal("6|0|0", Db.Scalar<string>("select trim_scale(stan_calkowity) || '|' || trim_scale(stan_rezerwacji) || '|' || trim_scale(stan_wz) from magazyn where mag_id = 96201"));
            // Ordering by rodzaj descending puts the issue 'W' from 966 before the receipt 'A'
            // into 967, each for 4 pieces.
            Assert.Equal("W|966|4,A|967|4", Db.Scalar<string>("select string_agg(d.rodzaj || '|' || d.nr_magazynu || '|' || trim_scale(p.ilosc), ',' order by d.rodzaj desc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.art_id = 96201 and d.kontr_id = 96201"));
            Assert.Equal("4", Db.Scalar<string>("select trim_scale(stan_calkowity)::text from magazyn where mag_id = 96202"));
        }

        [Fact]
        public void DeliveryCheckingMode_MakesReceiptDraftThenPzWithReservationForShortage()
        {
            int draft = Prepare();
            // The switch selects delivery-checking mode only inside this block and is dropped when
            // the block ends.
            using (FeatureSwitch.Temporarily<MaterialMovmentMode>().Activate())
            {
                var mm = new MaterialMovmentBase().ZapiszNowyDokumentMM(draft, 96201, 1, 1, 0, 0, "", 'N', 96201, 966, 967, 0, false, false, 'N', "", 961, 962, 0, false);
                // In this mode the transfer spawns a receipt draft of kind '*' that points back to
                // it through id_powiazanego.
                int pwm = Db.Scalar<int>("select doksp_id from dokument_sp where rodzaj = '*' and id_powiazanego = :id", new { id = mm.MaterialMovementId });
                Assert.Equal(967, new MaterialMovemenWithDeliveryCheckingMode().ZwrocMagazynDocelowy(pwm));
                // Stock leaves 966 at once (6 remain), no issue count is held, and the receipt
                // draft carries all 4 pieces.
                Assert.Equal("6|0|4", Db.Scalar<string>("select trim_scale(m.stan_calkowity) || '|' || trim_scale(m.stan_wz) || '|' || trim_scale(p.ilosc) from magazyn m, pozycja p where m.mag_id = 96201 and p.doksp_id = :pwm", new { pwm }));
                Db.Exec("update pozycja set ilosc_w_dostawie = 3 where doksp_id = :pwm", new { pwm });   // one piece missing on arrival
                // Ensures a settings row exists, so the update below has a row to change.
                Db.Exec("insert into ustawienia (kontrola_reg) select 'N' where not exists (select 1 from ustawienia)");
                var tech = Db.Scalar<string>("select kontr_id_tech from ustawienia");
                Db.Exec("update ustawienia set kontr_id_tech = '96201'");   // the shortage reservation goes to the technical contractor
                // The finally block restores the original technical contractor even if UtworzPz
                // throws, because later runs read the same settings row.
                try { new MaterialMovemenWithDeliveryCheckingMode().UtworzPz(pwm, 96201, "", 0, 967, 962, true); }
                finally { Db.Exec("update ustawienia set kontr_id_tech = :tech", new { tech }); }
                // Only 3 arrived, yet target stock shows 4 with 1 reserved: the missing piece is
                // booked and held.
                Assert.Equal("4|1", Db.Scalar<string>("select trim_scale(stan_calkowity) || '|' || trim_scale(stan_rezerwacji) from magazyn where mag_id = 96202"));
                // The shortage goes on a separate document of kind X for 1 piece, with the
                // transfer number in its remark.
                Assert.Equal("X|1", Db.Scalar<string>("select d.rodzaj || '|' || trim_scale(p.ilosc) from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id where p.art_id = 96201 and d.uwagi = 'Braki przy przyjęciu MX 1'"));
            }
        }

        // Orders to fill by a transfer: the contractor's open draft is reused, lines get what stock allows, the rest is reported short.
        [Fact]
        public void PreparationFromOrders_ReservesFreeStockAndReportsShortage()
        {
            int draft = Prepare();   // draft of contractor 96201 already holds 4 reserved pieces, 6 are free
            var zam = new SelroTro.MotoDB.Cls.CLZamowienie { NrCyvedor = "W6I96201", IloscZamawiana = 9, IloscZamowionaPH = 1, LoginId = 96201 };
            using (var c = new SVMagazyn().GetConnectionPostG())
                Assert.True(new MaterialMovmentBase().UtworzMMPrzygotowanie(c, 966, 967, 961, 962, 96201, new List<SelroTro.MotoDB.Cls.CLZamowienie> { zam }, false, 96201));
            // The figures fit 9 ordered with 1 already on order: 6 are taken from free stock, 9 -
            // 1 - 6 = 2 are short, and 1 + 6 = 7 are now on order.
            Assert.Equal(new[] { 6m, 2m, 7m }, new[] { zam.IloscOczekujacychDoZalozenia, zam.IloscDoZamowieniaMP, zam.IloscZamowionaPH });
            Assert.Equal(draft, Db.Scalar<int>("select doksp_id from pozycja where poz_id = :p", new { p = zam.PozIdMM }));
            // The draft now holds 4 + 6 = 10 pieces, and the whole stock of 10 is reserved.
            Assert.Equal("10|10", Db.Scalar<string>("select trim_scale(sum(p.ilosc)) || '|' || trim_scale(max(m.stan_rezerwacji)) from pozycja p, magazyn m where p.doksp_id = :draft and m.mag_id = 96201", new { draft }));
            new MaterialMovmentBase().UsunDokumentMM(draft, 96201);   // removes the header for good (lines are not touched)
            Assert.Equal(0, Db.Scalar<int>("select count(*) from dokument_sp where doksp_id = :draft", new { draft }));
        }
    }
}
