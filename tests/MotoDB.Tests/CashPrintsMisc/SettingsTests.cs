using System;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Connection;
using SelroTro.MotoDB.Settings;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    /// <summary>The single ustawienia row and payment methods; every changed value is put back.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// These are the only columns WithSettingsRestored snapshots and restores, so a test that
        /// writes any other settings column leaves its change behind unless the column is added
        /// here.
        /// </summary>
        const string Cols = "external_services_address, przeliczanie_dok, mail_adres_od_opis, drukuj_kod_gtu, automatyczne_zamawianie_bl, logo_krd, komunikat_wersja, komunikat_data, nowosc_ile_dni";

        static void WithSettingsRestored(Action body)
        {
            // Inserts a row only when the table is empty, so the snapshot and the restoring update
            // below always have a row to work on.
            Db.Exec("insert into ustawienia (kontrola_reg) select 'T' where not exists (select 1 from ustawienia)");
            // Dropping first clears a scratch table left by an interrupted run;
            // create-table-as-select then holds the current values of exactly the listed columns.
            Db.Exec($"drop table if exists cpm_ust; create table cpm_ust as select {Cols} from ustawienia");
            // The finally block runs whether the body passes or throws: one row-value update
            // copies every listed column back from the snapshot, then the snapshot is dropped.
            try { body(); }
            finally { Db.Exec($"update ustawienia set ({Cols}) = (select {Cols} from cpm_ust); drop table cpm_ust"); }
        }

        [Fact]
        public void SettingValuesAreWrittenQuotedReadBackAndSavedThroughTypedSettings()
        {
            WithSettingsRestored(() =>
            {
                var sv = new SVInne();
                // A value containing a single quote is expected back unchanged, so the write must
                // carry the quote through to the column intact.
                sv.ZapiszWartoscUstawienia("mail_adres_od_opis", "O'Neil");
                Assert.Equal("O'Neil", sv.OdczytajWartoscUstawienia("mail_adres_od_opis"));
                // A whitespace-only value is stored as SQL null, which the direct read of the
                // table confirms.
                sv.ZapiszWartoscUstawienia("mail_adres_od_opis", "  ");
                Assert.Null(Db.Scalar<string>("select mail_adres_od_opis from ustawienia"));
                // Reading a column that does not exist gives an empty string rather than an
                // exception.
                Assert.Equal("", sv.OdczytajWartoscUstawienia("brak_takiej_kolumny"));
                // A column name with extra SQL appended must throw instead of running the appended
                // statement.
                Assert.ThrowsAny<Exception>(() => sv.OdczytajWartoscUstawienia("logo from ustawienia; delete from ustawienia --"));

                // Settings are loaded, changed and saved through the typed object; the
                // concatenated read proves both columns were written, e.g. "Biuro CPM|14".
                var s = new SettingsRepository(new DbConnectionFactory()).Get();
                s.Mail_adres_od_opis = "Biuro CPM";
                s.Nowosc_ile_dni = 14;
                s.Save();
                Assert.Equal("Biuro CPM|14", Db.Scalar<string>("select mail_adres_od_opis||'|'||nowosc_ile_dni from ustawienia"));
            });
        }

        [Fact]
        public void FlagsGtuLogoAndSubscriptionNotice()
        {
            WithSettingsRestored(() =>
            {
                var sv = new SVInne();
                // Known starting values: the GTU flag 'X', a null auto-ordering flag, and a set
                // notice flag with its date.
                Db.Exec("update ustawienia set drukuj_kod_gtu='X', automatyczne_zamawianie_bl=null, komunikat_wersja='T', komunikat_data='2026-12-31'");
                // The two calls show the rule: 'X' is kept as it is, while 'C' is replaced by the
                // passed value 'T'.
                sv.UzupelnijUstawienieDrukGtu("T");
                Assert.Equal("X", sv.OdczytajWartoscUstawienia("drukuj_kod_gtu"));
                Db.Exec("update ustawienia set drukuj_kod_gtu='C'");
                sv.UzupelnijUstawienieDrukGtu("T");
                Assert.Equal("T", sv.OdczytajWartoscUstawienia("drukuj_kod_gtu"));

                // A null automatyczne_zamawianie_bl counts as enabled; only an explicit 'N' turns
                // it off.
                Assert.True(sv.SprawdzAutomatyczneZamawianieBL());
                sv.ZapiszWartoscUstawienia("automatyczne_zamawianie_bl", "N");
                Assert.False(sv.SprawdzAutomatyczneZamawianieBL());

                // Logo bytes saved through SVInne come back both from SVInne and from the print
                // settings; saving null clears the logo again.
                Assert.True(sv.ZapiszLogoKrd(new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, sv.ZwrocLogoKrd());
                var ps = new SelroTro.MotoDB.Prints.SVPrintSettings().GetSettings();
                Assert.Equal(new byte[] { 1, 2, 3 }, ps.LogoKrd);
                // The print flag is true exactly when wydruk_fa_bez_podzialu_dost holds 'T'.
                Assert.Equal(Db.Scalar<string>("select wydruk_fa_bez_podzialu_dost from ustawienia") == "T", ps.WydrukFaBezPodzialuNaDostawy);
                Assert.True(sv.ZapiszLogoKrd(null));
                Assert.Null(sv.ZwrocLogoKrd());

                sv.ZapiszWartoscUstawienia("external_services_address", "http://127.0.0.1:9/ext");
                sv.ZapiszWartoscUstawienia("przeliczanie_dok", "S");
                // The external services address is expected as the last element of the returned
                // configuration.
                Assert.Equal("http://127.0.0.1:9/ext", sv.ReturnEksternalServicesConfig().Last());
                Assert.Equal("S", sv.GetDocumentConversionMethod());

                // The notice reports the stored end date and a true Message flag, which follows
                // komunikat_wersja='T' set above.
                var os = sv.CheckIfUserInTableOperationSystem();
                Assert.Equal("2026-12-31|True", os.EndOfSubscription + "|" + os.Message);
            });
        }

        [Fact]
        public void PaymentMethodIsAddedEditedAndMadeTheOnlyCashOne()
        {
            // Ids of the current cash methods as a comma list, or null when there are none; the
            // finally block turns null into "", which matches no row.
            string cash = Db.Scalar<string>("select string_agg(nr_sposobu_platnosci::text, ',') from s_sposob_platnosci where gotowka='T'");
            // Clears rows left by earlier runs, found by the CPM- name prefix.
            Db.Exec("delete from s_sposob_platnosci where nazwa like 'CPM-%'");
            try
            {
                var sv = new SVInne();
                sv.ZapiszNowySposobPlatnosci("CPM-P1", true, false, 14, true, false, true, false, "R", false, true, false);
                int nr = Db.Scalar<int>("select nr_sposobu_platnosci from s_sposob_platnosci where nazwa='CPM-P1'");
                // The new payment method takes the highest number in the table.
                Assert.Equal(nr, Db.Scalar<int>("select max(nr_sposobu_platnosci) from s_sposob_platnosci"));
                sv.EdytujSposobPlatnosci(nr, "CPM-P2", false, true, 7, false, true, false, true, "N", true, false, true);
                // Traces the edit's arguments: false→N, true→T, 7 stays 7, "N" for rozliczenia
                // stays N; faktura 'N' is shown as 'F' by the case expression (any other value
                // becomes null and concat_ws drops it), giving CPM-P2|N|T|7|N|T|F|T|N|T|N|T.
                Assert.Equal("CPM-P2|N|T|7|N|T|F|T|N|T|N|T", Db.Scalar<string>(@"select concat_ws('|',nazwa,zadluzajacy,odblok_gotowka,odroczenie,kasa,wydruk_ekofa,
                    case faktura when 'N' then 'F' end,paragon,rozliczenia,korekta_fa,korekta_pg,natychmiastowy) from s_sposob_platnosci where nr_sposobu_platnosci=@nr", new { nr }));
                // Marking this method as cash must leave it as the only row with gotowka='T'.
                sv.UstawPlatnoscGotowka(nr);
                Assert.Equal(nr.ToString(), Db.Scalar<string>("select string_agg(nr_sposobu_platnosci::text, ',') from s_sposob_platnosci where gotowka='T'"));
            }
            finally
            {
                // Removes the test rows and sets gotowka back to 'T' for each id in the saved
                // list.
                Db.Exec("delete from s_sposob_platnosci where nazwa like 'CPM-%'; update s_sposob_platnosci set gotowka='T' where nr_sposobu_platnosci::text = any(string_to_array(@cash, ','))", new { cash = cash ?? "" });
            }
        }
    }
}

namespace MotoDB.Tests.CashPrintsMisc
{
    public class ServiceTestTests
    {
        [Fact]
        public void TestWSAsksTheCustomerServiceForTheTestArticle()
        {
            using (var ws = Stubs.WSMotoKlient.WSMotoKlientStandIn.StartAtSetting())
            {
                ws.AddClient("98888", "9999", "p");
                ws.AddArticle(new Stubs.WSMotoKlient.WSMotoKlientStandIn.Article { Prefiks = "FEB", Indeks = "01079", Nazwa = "Filtr CPM", CenaBrutto = 9.5m, ArtId = 7 });
                // TestWS must return exactly one pipe-delimited line whose first four fields are
                // prefix, index, name and the price with two decimals (9.5 becomes "9.50").
                var r = Assert.Single(new SVInne().TestWS());
                Assert.Equal(new[] { "FEB", "01079", "Filtr CPM", "9.50" }, r.Split('|').Take(4));
            }
        }
    }
}
