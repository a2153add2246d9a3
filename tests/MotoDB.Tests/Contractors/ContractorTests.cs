using System;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Contractors
{
    public class ContractorTests
    {
        [Fact]
        public void LoadsOneContractorByIdAndOnlyActiveByFiksAndCyvedor()
        {
            Db.Contractor(91001, "T91001", "aktywny = 'N'");
            var sv = new SVKontrahent();
            var dt = sv.ZaladujKontrahenta(91001);
            Assert.Equal("T91001", dt.Rows[0]["skrot"]);
            Assert.Equal(91001, Convert.ToInt32(dt.Rows[0]["id_kontrahenta"]));
            Assert.Equal(0, sv.ZaladujKontrahentaAktywny("F91001", "C91001").Rows.Count);
            Assert.Equal(91001, sv.ZwrocKontrahentId("F91001", "C91001", new SVDBManager().GetConnectionPostG()));
        }

        [Fact]
        public void DeletesContractorWithItsDeliveryLinks()
        {
            Db.Contractor(91002, "T91002");
            Db.Exec("insert into kontr_dostawy (kontr_id, dost_id) values (91002, 1)");
            Assert.True(new SVKontrahent().UsunKontrahenta(91002));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from kontrahent where kontr_id = 91002"));
            Assert.Equal(0, Db.Scalar<int>("select count(*) from kontr_dostawy where kontr_id = 91002"));
        }

        [Fact]
        public void LockCodeFollowsActiveFlagImmediateLockAndLockKind()
        {
            var sv = new SVKontrahent();
            Db.Contractor(91003, "T91003", "aktywny = 'N'");
            Assert.Equal("A", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
            Db.Contractor(91003, "T91003", "blokada_sprzedazy = 'TN'");
            Assert.Equal("D", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
            Db.Contractor(91003, "T91003", "rodzaj_blokady = 'Z'");
            Assert.Equal("Z", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
            Db.Contractor(91003, "T91003", "rodzaj_blokady = 'O'");
            Assert.Equal("", sv.ZwrocBlokadeKontrahenta(sv.ZwrocKontrahenta(91003), out _));
        }

        [Fact]
        public void SubContractorsAreLinkedToTheirCentral()
        {
            Db.Contractor(91004, "T91004");
            Db.Contractor(91005, "T91005");
            var sv = new SVKontrahent();
            sv.AddSubContrahent(91004, 91005);
            Assert.Equal(new[] { 91005 }, sv.GetSubContrahents(91004).ToArray());
            Assert.Equal(91004, sv.GetCentral(91005));
            sv.DeleteSubContrahent(91005);
            Assert.Empty(sv.GetSubContrahents(91004));
        }

        [Fact]
        public void PeselNumbersAreReplacedAsAWhole()
        {
            Db.Contractor(91006, "T91006");
            Db.Exec("delete from kontr_pesel where kontr_id = 91006");
            var sv = new SVKontrahent();
            Assert.True(sv.ZapiszNumeryPesel(91006, new[] { "0|80010112345|Jan|Nowak", "0|90020254321|Anna|Kowal" }, 1));
            var first = sv.ZwrocNumeryPesel(91006);
            Assert.Equal(2, first.Length);
            var keep = first.Single(x => x.Contains("Anna"));
            Assert.True(sv.ZapiszNumeryPesel(91006, new[] { keep }, 1));
            Assert.Equal(new[] { keep }, sv.ZwrocNumeryPesel(91006));
        }

        [Fact]
        public void RecipientIsUpsertedAndRemoved()
        {
            Db.Contractor(91007, "T91007");
            var sv = new SVKontrahent();
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                sv.ZapiszOdbiorce(c, 91007, 1, new SelroTro.MotoCls.Kontrahent.DcKontrOdbiorca { Nazwa = "Odb", Miejscowosc = "Łódź", Kod = "90-001", UlicaNr = "A 1" });
                sv.ZapiszOdbiorce(c, 91007, 1, new SelroTro.MotoCls.Kontrahent.DcKontrOdbiorca { Nazwa = "Odb2", Miejscowosc = "Łódź", Kod = "90-001", UlicaNr = "A 1", Nip = "123" });
            }
            var o = sv.ZwrocDaneOdbiorcy(91007);
            Assert.Equal("Odb2", o.Nazwa);
            Assert.Equal("123", o.Nip);
            using (var c = new SVDBManager().GetConnectionPostG()) sv.UsunOdbiorce(c, 91007, 1);
            Assert.Null(sv.ZwrocDaneOdbiorcy(91007));
        }

        [Fact]
        public void EdiPartnerIsInsertedThenUpdatedAndTransmissionsLogged()
        {
            Db.Contractor(91008, "T91008");
            Db.Exec("delete from edikontrahent where kontr_id = 91008; delete from editransmisja where unb_0020 = 'U91008'");
            var sv = new SVKontrahent();
            Assert.Equal(0, sv.ZapiszEdiKontrahenta(91999, "x", "x", "1", "14", "", "", "", "", "", true, "", "", "", "", "", "", "", "", ""));
            Assert.Equal(2, sv.ZapiszEdiKontrahenta(91008, "T91008", "N", "5900000000001", "14", "M", "00-001", "U 1", "PL", "1", true, "5900", "14", "", "API", "l", "h", "a", "k", "host"));
            Assert.Equal(1, sv.ZapiszEdiKontrahenta(91008, "T91008", "N2", "5900000000001", "14", "M", "00-001", "U 1", "PL", "1", false, "5900", "14", "", "API", "l", "h", "a", "k", "host"));
            Assert.Equal("N2", sv.ZwrocEdiKontrahenta(91008).Rows[0]["nazwa"]);
            int id = sv.ZapiszEdiTransmisja("U91008", "D96A", DateTime.Now, DateTime.Now, 91008, 1, "ORDERS", "UNA", "N", 0, 0, 1);
            Assert.True(id > 0);
            Assert.Equal(1, sv.ZwrocEdiTransmisje(0, "U91008", 0, 0, null, null, 0, 0).Rows.Count);
        }

        [Fact]
        public void PostalCodesAreAddedCheckedPagedAndDeleted()
        {
            Db.Exec("delete from s_pna where pna like '99-9%'");
            var sv = new SVKontrahent();
            Assert.True(sv.ZapiszNowyPna("99-901", "Testowo", "Gm", "Pow", "woj"));
            Assert.False(sv.ZapiszNowyPna("99-901", "Testowo", "Gm", "Pow", "woj"));
            Assert.Equal(0, sv.SprawdzPoprawnoscKodMiejscowosc("99-901", "Testowo"));
            Assert.Equal(2, sv.SprawdzPoprawnoscKodMiejscowosc("99-901", "Inne"));
            Assert.Equal(1, sv.SprawdzPoprawnoscKodMiejscowosc("99-999", "Inne"));
            Assert.Equal("99-901", sv.ZwrocStronePna(1, 10, "pna", "asc", "99-90").Rows[0]["pna"]);
            Assert.Equal(1, sv.ZwrocListeKodowDlaMiejscowosci("Testowo").Rows.Count);
            Assert.True(sv.UsunPna("99-901", "Testowo", "Gm"));
        }

        [Fact]
        public void MotoProfitIsSetForAllBranchesOfANipWithHistory()
        {
            Db.Contractor(91009, "T91009", "nipx = '9100900000'");
            Db.Exec("delete from kontrahent_motoprofit_historia where kontr_id = 91009");
            var sv = new SVKontrahent();
            sv.SaveMotoProfit("9100900000", new DateTime(2024, 1, 1), "A", 1.5m);
            sv.SaveMotoProfit("9100900000", new DateTime(2024, 2, 1), "B", 2m);
            Assert.Equal("B", sv.ZwrocMotoProfitSegment(91009));
            Assert.Equal(2m, sv.ZwrocMotoProfitMnoznik(91009));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from kontrahent_motoprofit_historia where kontr_id = 91009 and data_do is null"));
            Assert.Equal(2, Db.Scalar<int>("select count(*) from kontrahent_motoprofit_historia where kontr_id = 91009"));
        }

        [Fact]
        public void ListPageFiltersByCriteriaAndNamesListFiltersByServiceUser()
        {
            Db.Contractor(91010, "T91010", "nazwa = 'Zz91010 Unikat', nr_obslugi = 91010");
            var sv = new SVKontrahent();
            var page = sv.ZaladujKontrahentowStrona("skrot", "", 0, 50, true, false, 0, 0, false, "",
                new SelroTro.MotoDB.Dtos.ContractorSearchCriteria(null, "Zz91010", null, null, null, null));
            Assert.Single(page);
            Assert.StartsWith("91010|", page[0]);
            var names = sv.ZaladujNazwyWszystkichKontrahentow(91010);
            Assert.Equal("T91010", Assert.Single(names.Rows.Cast<System.Data.DataRow>())["skrot"]);
        }
    }
}
