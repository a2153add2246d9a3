/*
 * Exercises SVRabaty on the s_grupa_rabatowa and s_profil_rabatowy tables: profiles and their
 * per-group values, per-customer individual discounts with history and margin-guard rows, and
 * discount groups with their edit flag and minimum margin. Groups() resets two fixed groups before
 * each test, one editable and one not. Service results come back as '|'-separated lines, which the
 * tests normalize with N before comparing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class DiscountTests
    {
        /// <summary>A '|' line with its numbers written without trailing zeros.</summary>
        internal static string N(string l) => string.Join("|", l.Split('|').Select(f => decimal.TryParse(f.Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d)
            ? (d / 1.000000000000000000000000000000000m).ToString(System.Globalization.CultureInfo.InvariantCulture) : f));

        /// <summary>
        /// 96701 is editable ('T') and 96702 is not ('N'), which drives the individual-discount
        /// cases. Old T96 profiles and the two groups' profile values are removed as well.
        /// </summary>
        static void Groups()
        {
            Db.Exec(@"delete from s_grupa_rabatowa where nr_grupy_rabatowej in (96701, 96702) or nazwa like 'T96%';
                      insert into s_grupa_rabatowa (nr_grupy_rabatowej, nazwa, edycja) values (96701, 'T96 G1', 'T'), (96702, 'T96 G2', 'N');
                      delete from s_profil_rabatowy where nazwa like 'T96%'; delete from rabat_profil where nr_grupy_rabatowej in (96701, 96702)");
        }

        [Fact]
        public void CustomerDiscountsMergeProfileIndividualGuardAndMinimumMargin()
        {
            Groups();
            var sv = new SVRabaty();
            Assert.True(sv.DodajProfilRabatowy("T96 P", "Z"));
            int prof = Db.Scalar<int>("select nr_profilu from s_profil_rabatowy where nazwa = 'T96 P'");
            // Profile values: 5 on 96701 and -3 on 96702.
            Assert.True(sv.EdytujWartoscRabatu(96701, prof, 5m));
            Assert.True(sv.EdytujWartoscRabatu(96702, prof, -3m));
            Db.Exec(@"delete from kontrahent where kontr_id = 96700; insert into kontrahent (kontr_id, skrot, nr_profilu_rabat) values (96700, 'K96700', :prof);
                      delete from rabat where kontr_id = 96700; delete from historia_rabat where kontr_id = 96700; delete from bezpiecznik_brak where kontr_id = 96700; delete from kontr_min_marza where kontr_id = 96700", new { prof });

            // Group 96702 may not be edited, so its individual discount is not stored.
            var rabaty = new Dictionary<int, string> { { 96701, "12,5|T|5|2026-01-02|3" }, { 96702, "7|N" } };
            // The third argument lists the groups exempt from margin control, and the fourth gives
            // group|minimum-margin pairs. The 5 and 3 in the 96701 entry reappear as the previous
            // value and the user id of the history row.
            Assert.True(sv.ZapiszRabatyKontrahenta(96700, rabaty, new[] { 96702 }, new[] { "96701|15", "96702|0" }));
            Assert.Equal(5m, Db.Scalar<decimal>("select rabat_stan_poprzedni from historia_rabat where kontr_id = 96700 and uzyt_id = 3"));
            Assert.Equal(new[] { 96702 }, new SVCeny().ZaladujGrupyBezKontroliMarzy(96700));
            // Filters to this test's groups and sorts them so that 96701 comes first.
            var lines = sv.ZwrocRabatyKontrahenta(96700, 0, false).Where(l => l.StartsWith("9670")).OrderBy(l => l).ToList();
            // R marks the stored individual 12.5, while P on the next line marks the profile's -3
            // used for the non-editable group. The last field is the minimum margin passed in.
            Assert.Equal("96701|12.5|T|R|T|15", N(lines[0]));
            Assert.Equal("96702|-3|N|P|N|0", N(lines[1]));
            // With the last argument true, the non-editable group reports 0 instead of the
            // profile's -3.
            Assert.StartsWith("96702|0|", N(sv.ZwrocRabatyKontrahenta(96700, 0, true).Single(l => l.StartsWith("96702|"))));

            // previous value and date but no user: saved without a history entry
            Assert.True(sv.ImportujRabatyKontrahenta(96700, new Dictionary<int, string> { { 96701, "2|N|12,5|2026-01-03" } }));
            // The imported 2 replaced the individual 12.5.
            Assert.Equal(2m, Db.Scalar<decimal>("select rabat_procentowy from rabat where kontr_id = 96700"));
            // The history still holds only the first entry.
            Assert.Equal(1, Db.Scalar<long>("select count(*) from historia_rabat where kontr_id = 96700"));
            // After the import no guard row remains for the customer, although 96702 was stored as
            // exempt before.
            Assert.Equal(0, Db.Scalar<long>("select count(*) from bezpiecznik_brak where kontr_id = 96700"));
            sv.UsunRabatyIndywidualne(96700);
            Assert.Equal(0, Db.Scalar<long>("select count(*) from rabat where kontr_id = 96700"));
        }

        [Fact]
        public void DiscountProfilesAndGroupsAreMaintained()
        {
            Groups();
            var sv = new SVRabaty();
            Assert.True(sv.DodajProfilRabatowy("T96 Q", "D"));
            int prof = Db.Scalar<int>("select nr_profilu from s_profil_rabatowy where nazwa = 'T96 Q'");
            Assert.True(sv.EdytujProfilRabatowy(prof, "T96 Q2", "W"));
            Assert.Equal("W", sv.ZwrocZnacznik("T96 Q2"));
            // The basket list formats entries as id|name, while ZwrocProfileRabatowe uses name|id.
            Assert.Contains(prof + "|T96 Q2", sv.ZwrocProfileRabatoweDlaKoszyka());
            Assert.Contains("T96 Q2|" + prof, sv.ZwrocProfileRabatowe(true, "W"));

            // Each unknown group name yields a message while the known ones are still stored, and
            // values accept a decimal comma.
            Assert.Equal(new[] { "Brak grupy: T96 NONE" }, sv.ZapiszRabatyDoProfilu(prof, new[] { "T96 G1;4,5", "T96 NONE;1" }));
            Assert.Empty(sv.ZapiszRabatyDoProfilu(prof, new[] { "T96 G1;6" }));
            // A second save for the same group replaces 4.5 with 6.
            Assert.Equal(6, sv.ZwrocWartoscRabatu(96701, prof));
            Assert.True(sv.EdytujWartoscRabatu(96701, prof, 0m));
            // Once its only value is set to zero, the profile has no listed values.
            Assert.Empty(sv.ZwrocWartoscRabatowDlaProfili(prof));

            Assert.True(sv.ZapiszGrupeRabatowa("T96 NEW", 3m));
            int gr = Db.Scalar<int>("select nr_grupy_rabatowej from s_grupa_rabatowa where nazwa = 'T96 NEW'");
            Assert.True(sv.EdytujGrupeRabatowa(gr, "T96 NEW2"));
            // The char overload sets the edit flag, which SprawdzPrawoDoEdycjiRabatu then reports,
            // either by id or by name.
            Assert.True(sv.EdytujGrupeRabatowa(gr, 'N'));
            Assert.False(sv.SprawdzPrawoDoEdycjiRabatu(gr));
            Assert.True(sv.SprawdzPrawoDoEdycjiRabatu("T96 G1"));
            Assert.True(sv.s_EdytujMinMarzeNaGrupie(gr, 12m));
            // The fields are id, name, default discount 3, edit flag N and the minimum margin 12
            // set on s_grupa_rabatowa just above.
            Assert.Contains(gr + "|T96 NEW2|3|N|12", sv.ZwrocGrupyRabatowe().Select(N));
            Db.Article(96701, "T9J", "G"); Db.Exec("update artykul set nr_grupy_rabatowej = :gr where art_id = 96701", new { gr });
            Assert.True(sv.EdytujWartoscRabatu(gr, prof, 1m));
            // With one article on gr and one profile value, the check reads 1|0|1. After
            // UsunGrupeRabatowa returns 'o' it reads 0|0|0.
            Assert.Equal("1|0|1", sv.SprawdzPodpiecieGrupyRabatowej(gr));
            Assert.Equal('o', sv.UsunGrupeRabatowa(gr));
            Assert.Equal("0|0|0", sv.SprawdzPodpiecieGrupyRabatowej(gr));
            Assert.True(sv.UsunProfilRabatowy(prof));

            // Price-shaping groups: new ones are counted, and their minimum margin is kept on grupa_rabatowa.
            Db.Exec("delete from grupa_rabatowa where nazwa_grupy = 'T96 PS'");
            int ps = Db.Scalar<int>("insert into grupa_rabatowa (nazwa_grupy, czy_nowa) values ('T96 PS', true) returning gr_id");
            // Other groups may also be flagged new, so only a lower bound is checked.
            Assert.True(sv.CountNewDiscountGroups() >= 1);
            Assert.True(sv.EdytujMinMarzeNaGrupie(ps, 9m));
            Assert.Equal(9m, Db.Scalar<decimal>("select min_marza from grupa_rabatowa where gr_id = :ps", new { ps }));
            // The profile was deleted above, so looking up its marker gives null.
            Assert.Null(sv.ZwrocZnacznik("T96 Q2"));
        }
    }
}
