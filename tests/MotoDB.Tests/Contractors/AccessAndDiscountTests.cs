using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoCls.Models.Contractor;
using SelroTro.MotoCls.Models.Entities;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Kontrahent.Commands;
using SelroTro.MotoDB.Kontrahent.DiscoutGroup;
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Models;
using Xunit;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;

namespace MotoDB.Tests.Contractors
{
    public class AccessAndDiscountTests
    {
        [Fact]
        public void EShopContractorIsReadWithItsAddressesAndUpdated()
        {
            Db.Contractor(91101, "T91101");
            Db.Exec("delete from address where kontr_id = 91101");
            var cmd = new ContractorECommerceDBCommands();
            Assert.NotNull(cmd.CreateNewAddress(new AddressBase { Name = "Dom", City = "Kraków", PostCode = "30-001", StreetName = "Długa" }, 91101, AddressType.DELIVERY));
            var c = cmd.GetContractor("F91101", "C91101");
            Assert.Equal(91101, c.Id);
            Assert.Equal("Kraków", c.DeliveryAddress.City);
            Assert.Null(c.InvoiceAddress.City);

            c.Email = "a@b.pl";
            c.CommonAddress = new AddressBase { City = "Tarnów" };
            Assert.Equal(1, cmd.UpdateContractor(c));
            Assert.Equal("a@b.pl", Db.Scalar<string>("select email_1 from kontrahent where kontr_id = 91101"));
            Assert.Equal("Tarnów", Db.Scalar<string>("select miejscowosc from kontrahent where kontr_id = 91101"));
            Assert.Equal("C", Db.Scalar<string>("select address_type from address where kontr_id = 91101 and city = 'Tarnów'"));
            Assert.Equal(new[] { 91101 }, cmd.GetContractorIdsByShortName("T91101"));
        }

        [Fact]
        public void GroupPermissionChangeClearsOverridesOfGroupMembersOnly()
        {
            Db.Exec("delete from uzytkownik where uzyt_id in (91201, 91202); delete from u_uprawnienie_uzytkownik where uzyt_id in (91201, 91202); delete from u_uprawnienie_profil where nr_profilu_uzyt = 91200");
            Db.Exec("insert into uzytkownik (uzyt_id, login, nr_profilu_uzyt) values (91201, 'u91201', 91200), (91202, 'u91202', 91299)");
            Db.Exec("insert into u_uprawnienie_uzytkownik values (91201, 91250, 1), (91202, 91250, 1)");
            new PermissionListConnectionHandler().SaveGroupPermissionInDb(new List<ModifiedGroupPermissions>
            {
                new ModifiedGroupPermissions { Action = ModifiedGroupPermissions.ActionType.Add, GroupID = 91200, Number = 91250 }
            });
            Assert.Equal(1, Db.Scalar<int>("select count(*) from u_uprawnienie_profil where nr_profilu_uzyt = 91200 and nr_uprawnienia = 91250"));
            Assert.Equal(new[] { 91202 }, Db.Scalar<int[]>("select array_agg(uzyt_id) from u_uprawnienie_uzytkownik where nr_uprawnienia = 91250"));
        }

        [Fact]
        public void ContractorDiscountsAreKeyedByGroupPosition()
        {
            Db.Exec("delete from rabat_ksztaltowanieceny where kontr_id = 91301");
            var h = new DiscoutGroupHandler(new SimpleConnectionHandler());
            var p1 = new DiscoutGroupPosition { DiscoutGroupId = 7, SubGroupId = 1 };
            var p2 = new DiscoutGroupPosition { DiscoutGroupId = 7, SubGroupId = 2 };
            h.AddNewContractorDiscout(new ContractorDiscout { ContractorId = 91301, DiscoutPosition = p1, DiscoutPercentageValue = 5 });
            h.SaveContractorPositions(new List<ContractorDiscout> { new ContractorDiscout { ContractorId = 91301, DiscoutPosition = p2, DiscoutPercentageValue = 8, SpecialRate = true } });
            Assert.Equal(5m, h.GetContractorDiscout(91301, p1));
            Assert.Equal(2, h.GetAllContractorDiscouts(91301).Count);
            Assert.True(h.GetAllContractorDiscouts(91301).Single(x => x.DiscoutPosition.SubGroupId == 2).SpecialRate);
            Assert.True(h.SetValueForAllChildren(new DiscoutGroupPosition { DiscoutGroupId = 7 }, "3", true, 91301));
            Assert.All(h.GetAllContractorDiscouts(91301), x => Assert.Equal(3m, x.DiscoutPercentageValue));
        }

        [Fact]
        public void UserIdIsFoundByLoginElseTheDefaultUser()
        {
            Db.Exec("delete from uzytkownik where uzyt_id = 91401");
            Db.Exec("insert into uzytkownik (uzyt_id, login, haslo, nazwisko_imie) values (91401, 'TEST91401 ', 'X', 'Test')");
            var sv = new SVUzytkownik();
            Assert.Equal(91401, sv.ZwrocIDUzytkownika("TEST91401"));
            Assert.Equal(2000, sv.ZwrocIDUzytkownika("NIEMA91401"));
        }
    }
}
