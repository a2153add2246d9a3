/*
 * Tests contractor access for the e-shop, user accounts, permissions, contractor discounts and
 * minimum margins against the test database. Each test uses its own 91xxx ids and deletes its rows
 * before inserting them, so tests do not share state. Tests that change shared settings or static
 * caches restore them in finally blocks. Several tests use one service to write and then read its
 * own results back, so the order of calls inside a test matters.
 */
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
            // The contractor is then looked up by the two codes F91101 and C91101.
            Db.Contractor(91101, "T91101");
            Db.Exec("delete from address where kontr_id = 91101");
            var cmd = new ContractorECommerceDBCommands();
            Assert.NotNull(cmd.CreateNewAddress(new AddressBase { Name = "Dom", City = "Kraków", PostCode = "30-001", StreetName = "Długa" }, 91101, AddressType.DELIVERY));
            var c = cmd.GetContractor("F91101", "C91101");
            Assert.Equal(91101, c.Id);
            // Only a delivery address exists, so the invoice address is present but has no city.
            Assert.Equal("Kraków", c.DeliveryAddress.City);
            Assert.Null(c.InvoiceAddress.City);

            c.Email = "a@b.pl";
            c.CommonAddress = new AddressBase { City = "Tarnów" };
            // UpdateContractor returns 1 for the one contractor row it changes.
            Assert.Equal(1, cmd.UpdateContractor(c));
            Assert.Equal("a@b.pl", Db.Scalar<string>("select email_1 from kontrahent where kontr_id = 91101"));
            // The common address city is written into kontrahent and also into an address row of
            // type 'C'.
            Assert.Equal("Tarnów", Db.Scalar<string>("select miejscowosc from kontrahent where kontr_id = 91101"));
            Assert.Equal("C", Db.Scalar<string>("select address_type from address where kontr_id = 91101 and city = 'Tarnów'"));
            Assert.Equal(new[] { 91101 }, cmd.GetContractorIdsByShortName("T91101"));
        }

        [Fact]
        public void EShopContractorWithValidAddressesPassesUpdateValidation()
        {
            Db.Contractor(91103, "T91103");
            var c = new ContractorECommerceDBCommands().GetContractor("F91103", "C91103");
            c.CommonAddress = new AddressBase { City = "Tarnów" };
            // An empty string from ValidateForUpdate means no validation message.
            Assert.Equal("", SelroTro.MotoDB.Extensions.ECommerceExtension.ValidateForUpdate(c));
        }

        [Fact]
        public void GroupPermissionChangeClearsOverridesOfGroupMembersOnly()
        {
            // Profile 91200 is the group. User 91201 belongs to it, and user 91202 belongs to
            // another profile, 91299.
            Db.Exec("delete from uzytkownik where uzyt_id in (91201, 91202); delete from u_uprawnienie_uzytkownik where uzyt_id in (91201, 91202); delete from u_uprawnienie_profil where nr_profilu_uzyt = 91200");
            Db.Exec("insert into uzytkownik (uzyt_id, login, nazwisko_imie, nr_profilu_uzyt) values (91201, 'u91201', 'U 91201', 91200), (91202, 'u91202', 'U 91202', 91299)");
            // Both users start with their own override row for permission 91250.
            Db.Exec("insert into u_uprawnienie_uzytkownik values (91201, 91250, 1), (91202, 91250, 1)");
            new PermissionListConnectionHandler().SaveGroupPermissionInDb(new List<ModifiedGroupPermissions>
            {
                new ModifiedGroupPermissions { Action = ModifiedGroupPermissions.ActionType.Add, GroupID = 91200, Number = 91250 }
            });
            Assert.Equal(1, Db.Scalar<int>("select count(*) from u_uprawnienie_profil where nr_profilu_uzyt = 91200 and nr_uprawnienia = 91250"));
            // Granting 91250 to the group removes the override of its member 91201 only. The
            // override of 91202, outside the group, stays.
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
            // SaveContractorPositions adds the second subgroup's row without touching the first.
            h.SaveContractorPositions(new List<ContractorDiscout> { new ContractorDiscout { ContractorId = 91301, DiscoutPosition = p2, DiscoutPercentageValue = 8, SpecialRate = true } });
            Assert.Equal(5m, h.GetContractorDiscout(91301, p1));
            // A position with no stored discount gives 0 rather than null or an error.
            Assert.Equal(0m, h.GetContractorDiscout(91301, new DiscoutGroupPosition { DiscoutGroupId = 7, SubGroupId = 3 }));
            Assert.Equal(2, h.GetAllContractorDiscouts(91301).Count);
            Assert.True(h.GetAllContractorDiscouts(91301).Single(x => x.DiscoutPosition.SubGroupId == 2).SpecialRate);
            // A position with only the group id set updates every subgroup row of that group for
            // the contractor.
            Assert.True(h.SetValueForAllChildren(new DiscoutGroupPosition { DiscoutGroupId = 7 }, "3", true, 91301));
            Assert.All(h.GetAllContractorDiscouts(91301), x => Assert.Equal(3m, x.DiscoutPercentageValue));
            // text that is not a number leaves the rates as they are
            Assert.False(h.SetValueForAllChildren(new DiscoutGroupPosition { DiscoutGroupId = 7 }, "", true, 91301));
            Assert.All(h.GetAllContractorDiscouts(91301), x => Assert.Equal(3m, x.DiscoutPercentageValue));
            // a save the database does not take is reported to the caller
            Assert.ThrowsAny<System.Exception>(() => new DiscoutGroupHandler(new UnreachableDb()).SaveContractorPositions(new List<ContractorDiscout> { new ContractorDiscout { ContractorId = 91301, DiscoutPosition = p1, DiscoutPercentageValue = 5 } }));
        }

        /// <summary>
        /// An IConnectionHandler whose connection points at port 1 on the loopback address, so
        /// opening it fails. Close and Dispose do nothing.
        /// </summary>
        class UnreachableDb : IConnectionHandler
        {
            public Devart.Data.PostgreSql.PgSqlConnection Open() => new Devart.Data.PostgreSql.PgSqlConnection("Host=127.0.0.1;Port=1;Database=motodb;User Id=motodb;Password=motodb");
            public void Close() { }
            public void Dispose() { }
        }

        [Fact]
        public void UserIdIsFoundByLoginElseTheDefaultUser()
        {
            Db.Exec("delete from uzytkownik where uzyt_id = 91401");
            // The login is stored with a trailing space.
            Db.Exec("insert into uzytkownik (uzyt_id, login, haslo, nazwisko_imie) values (91401, 'TEST91401 ', 'X', 'Test')");
            var sv = new SVUzytkownik();
            // The lookup without the space still finds the user.
            Assert.Equal(91401, sv.ZwrocIDUzytkownika("TEST91401"));
            // An unknown login gives the default user id 2000.
            Assert.Equal(2000, sv.ZwrocIDUzytkownika("NIEMA91401"));
        }

        [Fact]
        public void UserIsCreatedLogsInAndItsSessionIsTracked()
        {
            Db.Exec("delete from mb_zalogowani where uzyt_id in (select uzyt_id from uzytkownik where login = 'JAN91611'); delete from uzytkownik where login = 'JAN91611'");
            // Sets the id sequence to the highest existing uzyt_id, so that the generated id
            // cannot clash with the ids other tests insert by hand.
            Db.Exec("select setval('uzytkownik_uzyt_id_seq', greatest((select max(uzyt_id) from uzytkownik), 1))");
            var sv = new SVUzytkownik();
            // Fields are passed as column|value|type strings. A new user gives 'o' and puts the
            // new id in the out parameter.
            Assert.Equal('o', sv.ZapiszUzytkownika(new[] { "login|JAN91611|s", "haslo|SEKRET|s", "nazwisko_imie|Jan Test|s" }, "JAN91611", "SEKRET", out int id));
            // Saving the same login a second time gives 's'.
            Assert.Equal('s', sv.ZapiszUzytkownika(new[] { "login|JAN91611|s" }, "JAN91611", "SEKRET", out _));
            // The user's row is found by login and password, with the second argument empty.
            var row = Assert.Single(sv.ZwrocDaneUzytkownika("JAN91611", "", "SEKRET").Rows.Cast<System.Data.DataRow>());
            Assert.Equal(id, System.Convert.ToInt32(row["uzyt_id"]));
            // The bar code is UZ followed by 13 digits.
            Assert.Matches("^UZ[0-9]{13}$", row["kod_kreskowy"].ToString());
            Assert.Empty(sv.ZwrocDaneUzytkownika("JAN91611", "", "ZLE").Rows);
            // The first login records the session and returns null.
            Assert.Null(sv.ZapiszSprawdzLogowanieUzytkownika(id, "Jan", "PC1", "g91611"));
            // A second login from another PC returns the existing session, whose pc is still PC1.
            Assert.Equal("PC1", sv.ZapiszSprawdzLogowanieUzytkownika(id, "Jan", "PC2", "g2").Rows[0]["pc"]);
            Assert.False(sv.CzyUzytkownikUbity(id, "g91611"));
            sv.UsunLogowanieUzytkownika(id);
            // After the session is removed, the same session id counts as ended.
            Assert.True(sv.CzyUzytkownikUbity(id, "g91611"));
            // The update accepts both a raw column=value string and the column|value|type form,
            // with the date given day first.
            Assert.Equal('o', sv.AktualizujUzytkownika(new[] { "nazwisko_imie='Jan Nowy'", "data_waznosci_hasla|31-12-2030|d" }, id, "JAN91611", "SEKRET", true));
            Assert.True(sv.ZmienHasloUzytkownika(id, "NOWE"));
            // After the password change, only the new password finds the row.
            row = Assert.Single(sv.ZwrocDaneUzytkownika("JAN91611", "", "NOWE").Rows.Cast<System.Data.DataRow>());
            Assert.Equal(("Jan Nowy", new System.DateTime(2030, 12, 31)), (row["nazwisko_imie"], (System.DateTime)row["data_waznosci_hasla"]));
            Assert.True(sv.UsunUzytkownika(id));
            Assert.Equal(0, sv.ZwrocUzytkownika(id).Rows.Count);
        }

        [Fact]
        public void PermissionIsProfileRightToggledByBranchOverrideAndAlwaysGrantedToAdmin()
        {
            Db.Exec("delete from uzytkownik where uzyt_id in (91621, 91622); delete from u_uprawnienie_uzytkownik where uzyt_id in (91621, 91622); delete from u_uprawnienie_profil where nr_profilu_uzyt = 91620");
            Db.Exec("delete from u_s_uprawnienie where nr_uprawnienia between 91621 and 91623; delete from u_s_profil where nr_profilu_uzyt = 91620");
            Db.Exec("insert into u_s_profil values (91620, 'P91620'); insert into u_s_uprawnienie (nr_uprawnienia, identyfikator, kod) values (91621, 'A', 'K91621'), (91622, 'B', 'K91622'), (91623, 'C', 'K91623')");
            Db.Exec("insert into uzytkownik (uzyt_id, login, nazwisko_imie, nr_profilu_uzyt, admin) values (91621, 'u91621', 'U 91621', 91620, 'N'), (91622, 'u91622', 'U 91622', 91620, 'T')");
            var sv = new SVUprawnienia();
            // Permissions 91621 and 91622 are added to profile 91620.
            Assert.True(sv.ZapiszUprawnienia(new[] { "91621", "91622" }, new string[0], 91620, 1));
            // Overrides have the form permission_branch: 91623 is added and 91622 removed, both
            // for branch 5 only.
            Assert.True(sv.ZapiszUprawnieniaUzytkownika(new[] { "91623_5" }, new[] { "91622_5" }, 91621));
            Assert.True(sv.SprawdzUprawnienie(91621, "K91621", 5));
            // The removal of K91622 applies at branch 5, while branch 6 still follows the profile.
            Assert.False(sv.SprawdzUprawnienie(91621, "K91622", 5));
            Assert.True(sv.SprawdzUprawnienie(91621, "K91622", 6));
            Assert.True(sv.SprawdzUprawnienie(91621, "K91623", 5));
            // The added K91623 holds only at branch 5.
            Assert.False(sv.SprawdzUprawnienie(91621, "K91623", 6));
            // User 91622 has admin 'T' and is granted K91623 at branch 6 without any override.
            Assert.True(sv.SprawdzUprawnienie(91622, "K91623", 6));
            using (var c = new SVDBManager().GetConnectionPostG())
            {
                // The checker is built for branch 5 and uses the minimal User class at the end of
                // this class.
                var checker = new SelroTro.MotoDB.Permissions.PermissionCheckerFactory(new User { CurrentUserId = 91621 }, c).Create(5);
                Assert.True(checker.HasPermission("K91621", "K91623"));
                // One denied code, K91622, is enough to make the combined check false.
                Assert.False(checker.HasPermission("K91621", "K91622"));
            }
            Assert.True(new SVUzytkownik().KopiujUprawnienia(91621, 91622, 5, 5));
            // After copying 91621's branch-5 overrides, user 91622 also has K91622 removed at
            // branch 5, and the check is false.
            Assert.False(sv.SprawdzUprawnienie(91622, "K91622", 5));
            Assert.True(sv.ZapiszUprawnienia(new string[0], new[] { "91621" }, 91620, 1));
            // Once the profile loses 91621, the user no longer has K91621.
            Assert.False(sv.SprawdzUprawnienie(91621, "K91621", 5));
        }

        [Fact]
        public void EShopContractorIsCreatedWithNewFiksBranchFromSettingsAndAddresses()
        {
            Db.Exec("delete from kontrahent where skrot = 'E91131'; delete from ecommerce_settings where setting_key = 'filia_id_new_kontr'");
            // The branch for new contractors is read from ecommerce_settings, so the test sets it
            // and removes it in finally.
            Db.Exec("insert into ecommerce_settings (setting_key, setting_value) values ('filia_id_new_kontr', '91131')");
            try
            {
                var cmd = new ContractorECommerceDBCommands();
                var c = cmd.CreateNewContractor(new SelroTro.MotoCls.Models.Contractor.Contractor
                {
                    Name = "E-sklep 91131", ShortName = "E91131", NIP = "913-113-11-31", Document = "F",
                    CommonAddress = new AddressBase { City = "Radom", PostCode = "26-600", StreetName = "Krótka", BuildingNumber = "5", FlatNumber = "" },
                    InvoiceAddress = new AddressBase { Name = "Fak", City = "Kielce", PostCode = "25-001" }
                });
                // The new contractor gets a fiks number starting with I.
                Assert.StartsWith("I", c.FiksNumber);
                // nipx keeps only the digits of the NIP, filia_id comes from the setting,
                // filia_glowna is 'T', and ulica_nr joins street and building number.
                Assert.Equal("9131131131|91131|T|Krótka 5", Db.Scalar<string>("select nipx || '|' || filia_id || '|' || filia_glowna || '|' || ulica_nr from kontrahent where kontr_id = :id", new { id = c.Id }));
                // Ordered by address_type, the common address (Radom) comes before the invoice
                // address (Kielce).
                Assert.Equal("Radom,Kielce", Db.Scalar<string>("select string_agg(city, ',' order by address_type) from address where kontr_id = :id", new { id = c.Id }));
                Assert.True(cmd.ContractorShortNameExists("E91131"));
                // The address rows are deleted here because the finally block removes only the
                // contractor and the setting.
                Db.Exec("delete from address where kontr_id = :id", new { id = c.Id });
            }
            finally { Db.Exec("delete from ecommerce_settings where setting_key = 'filia_id_new_kontr'; delete from kontrahent where skrot = 'E91131'"); }
        }

        [Fact]
        public void MinMarginIsContractorsUnlessUncontrolledThenGroupsThenGlobal()
        {
            Db.Exec("delete from kontr_min_marza where kontr_id = 91701; delete from bezpiecznik_brak where kontr_id = 91701; delete from s_grupa_rabatowa where nr_grupy_rabatowej between 91701 and 91703");
            Db.Exec("insert into kontr_min_marza values (91701, 91701, 8); insert into s_grupa_rabatowa (nr_grupy_rabatowej, nazwa, min_marza) values (91701, 'G91701', 3), (91702, 'G91702', 6)");
            try
            {
                // The margins are held in a static cache, so Odswiez must run after the inserts
                // for them to be seen.
                KontrahentMinMarza.Odswiez();
                using (var c = new SVDBManager().GetConnectionPostG())
                {
                    // A contractor row for the group wins: 8.
                    Assert.Equal(8m, KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(91701, 91701, c));
                    // A group with no contractor row gives the group's own min_marza: 6.
                    Assert.Equal(6m, KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(91701, 91702, c));
                    // A group with no rows at all falls back to the global minimum margin.
                    Assert.Equal(SelroTro.Ogolne.CLOgolne.MarzaMinimalna, KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(91701, 91703, c));
                    Db.Exec("insert into bezpiecznik_brak (kontr_id, nr_grupy_rabatowej) values (91701, 91701)");
                    KontrahentMinMarza.Odswiez();
                    // A bezpiecznik_brak row for the contractor and group makes the group value 3
                    // apply instead of the contractor's 8.
                    Assert.Equal(3m, KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(91701, 91701, c));
                }
            }
            finally { KontrahentMinMarza.Odswiez(); }
        }

        [Fact]
        public void ExtendedModeMinMarginIsLoadedForEachContractor()
        {
            Db.Exec("delete from kontr_min_marza_ksztaltowanieceny where kontr_id in (91711, 91712); delete from bezpiecznik_brak where kontr_id in (91711, 91712)");
            // In extended mode the group key is a JSON object, and each contractor has its own
            // margin for the same group.
            Db.Exec("insert into kontr_min_marza_ksztaltowanieceny values (91711, '{\"DiscoutGroupId\": 91711}', 7), (91712, '{\"DiscoutGroupId\": 91711}', 9)");
            // Creates a settings row only when none exists, so that the update below has a row to
            // change.
            Db.Exec("insert into ustawienia (ksztaltowanie_ceny_rabaty) select 'N' where not exists (select 1 from ustawienia)");
            // The old flag is kept so that the finally block can restore it.
            string stary = Db.Scalar<string>("select ksztaltowanie_ceny_rabaty from ustawienia");
            Db.Exec("update ustawienia set ksztaltowanie_ceny_rabaty = 'T'");
            try
            {
                KontrahentMinMarza.Odswiez();
                using (var c = new SVDBManager().GetConnectionPostG())
                {
                    Assert.Equal(7m, KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(91711, 91711, c));
                    Assert.Equal(9m, KontrahentMinMarza.ZwrocMarzeDlaKontrahenta(91712, 91711, c));
                }
            }
            finally
            {
                Db.Exec("update ustawienia set ksztaltowanie_ceny_rabaty = :stary", new { stary });
                // After the flag is restored, the cache is reloaded to match it.
                KontrahentMinMarza.Odswiez();
            }
        }

        [Fact]
        public void DiscountSyncCopiesOldDiscountsToEveryPositionOfTheGroup()
        {
            Db.Exec("delete from rabat where kontr_id = 91801; delete from rabat_ksztaltowanieceny where kontr_id = 91801; delete from slowniki_grupy_rabatowe where slgr_id ->> 'DiscoutGroupId' = '91801'");
            // An old-style discount row for group 91801 with rate 4.5.
            Db.Exec("insert into rabat values (91801, 91801, 4.5, 'T')");
            Db.Exec(@"insert into slowniki_grupy_rabatowe (slgr_id) values ('{""DiscoutGroupId"":91801,""SubGroupId"":1,""RotationId"":0,""PriceIntervalId"":0}'),
                ('{""DiscoutGroupId"":91801,""SubGroupId"":2,""RotationId"":0,""PriceIntervalId"":0}')");
            var conn = new SimpleConnectionHandler();
            var h = new DiscoutGroupHandler(conn);
            // Synchronize copies the old discount onto every dictionary position of the group.
            new DiscoutSynchronizationSource(conn, h).Synchronize();
            var all = h.GetAllContractorDiscouts(91801);
            Assert.Equal(new[] { 1, 2 }, all.Select(x => x.DiscoutPosition.SubGroupId).OrderBy(x => x).ToArray());
            // Each copied row has rate 4.5 and SpecialRate set.
            Assert.All(all, x => Assert.True(x.SpecialRate && x.DiscoutPercentageValue == 4.5m));
            Db.Exec("delete from rabat where kontr_id = 91801; delete from slowniki_grupy_rabatowe where slgr_id ->> 'DiscoutGroupId' = '91801'");
        }

        [Fact]
        public void DiscountProfileChangeIsStoredAndListed()
        {
            Db.Contractor(91802, "T91802");
            var sv = new SVKontrahent();
            // Sets discount profile 7 for the contractor.
            sv.ZmienProfilRabatKontr(91802, 7, 1, 0);
            var row = sv.ReturnContractorDiscountProfile(false).Rows.Cast<System.Data.DataRow>().Single(r => System.Convert.ToInt32(r["kontr_id"]) == 91802);
            Assert.Equal(7, System.Convert.ToInt32(row["nr_profilu_rabat"]));
            sv.ZmienProfilRabatKontr(91802, 0, 1, 7);
            // Setting profile 0 removes the contractor from the profile list.
            Assert.DoesNotContain(sv.ReturnContractorDiscountProfile(false).Rows.Cast<System.Data.DataRow>(), r => System.Convert.ToInt32(r["kontr_id"]) == 91802);
        }

        [Fact]
        public void PermissionProfilesAndPrefixRightsAreSaved()
        {
            Db.Exec("delete from u_s_profil where nazwa like 'P9163%'; delete from u_prefiks_uzytkownik where uzyt_id = 91631");
            var sv = new SVUprawnienia();
            Assert.True(sv.ZapiszProfilUprawnien("P91631"));
            int nr = Db.Scalar<int>("select nr_profilu_uzyt from u_s_profil where nazwa = 'P91631'");
            // A new profile gets the highest profile number.
            Assert.Equal(nr, Db.Scalar<int>("select max(nr_profilu_uzyt) from u_s_profil"));
            Assert.True(sv.EdytujProfilUprawnien(nr, "P91632"));
            // Profiles are listed as number|name.
            Assert.Contains(nr + "|P91632", sv.ZwrocSlownikUprawnien());
            Assert.True(sv.UsunProfilUprawnien(nr));
            Assert.DoesNotContain(nr + "|P91632", sv.ZwrocSlownikUprawnien());
            // A prefix containing an apostrophe is stored without error.
            Assert.True(sv.ZapiszUprawnieniaPrefiks(91631, new List<string> { "AB", "C'D" }));
            Assert.True(sv.ZapiszUprawnieniaPrefiks(91631, new List<string> { "AB", "EF" }));
            // A second save replaces the earlier prefix list instead of adding to it.
            Assert.Equal(new[] { "AB", "EF" }, sv.ZwrocUprawnieniaPrefiks(91631).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void EShopFindsContractorsByNipMainBranchAndDocumentsAndReadsLockInfo()
        {
            // Two contractors share one NIP, and only 91141 is marked as the main branch.
            Db.Contractor(91141, "T91141", "nipx = '9114100000', filia_glowna = 'T', max_kwota_niesplacona = 500, rodzaj_blokady = 'Z'");
            Db.Contractor(91142, "T91142", "nipx = '9114100000', filia_glowna = 'N'");
            Db.Exec("delete from dokument_mag where numer = 'WZ/91141'; delete from dokument_sp where numer = 'FV/91142'");
            Db.Exec("insert into dokument_mag (kontr_id, numer, rodzaj, status) values (91141, 'WZ/91141', 'W', 'Z'); insert into dokument_sp (kontr_id, numer) values (91142, 'FV/91142')");
            var cmd = new ContractorECommerceDBCommands();
            // A NIP with dashes is matched by its digits, and by default only the main-branch
            // contractor is returned.
            Assert.Equal(new[] { 91141 }, cmd.GetContractorIdsByNip("911-410-00-00"));
            // With false, the contractor marked 'N' is returned instead.
            Assert.Equal(new[] { 91142 }, cmd.GetContractorIdsByNip("9114100000", false));
            // A NIP with no digits throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => cmd.GetContractorIdsByNip("brak"));
            // Document numbers are looked up in both the WZ and the invoice tables.
            Assert.Equal(new[] { 91141, 91142 }, cmd.GetContractorsByDocumentNumbers(new[] { "WZ/91141", "FV/91142" }).Select(c => c.Id).OrderBy(x => x).ToArray());
            var l = cmd.GetContractorLockInfo(91141);
            Assert.Equal(("9114100000", "Z", 500m), (l.NIP, l.LockKind, l.MaxDebtAmount));
            Db.Exec("delete from dokument_mag where numer = 'WZ/91141'; delete from dokument_sp where numer = 'FV/91142'");
        }

        /// <summary>
        /// A settable user id that lets the permission checker factory run outside a logged-in
        /// session.
        /// </summary>
        class User : SelroTro.Ogolne.Abstractions.Uzytkownik.ICurrentUserProvider { public int CurrentUserId { get; set; } }
    }
}
