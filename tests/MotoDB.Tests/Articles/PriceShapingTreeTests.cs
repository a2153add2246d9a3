/*
 * Builds one discount tree through the dictionary services, level by level: group, subgroup,
 * rotation, price interval and discount range, checking create, edit and read at each level, then
 * removes it from the bottom up. Each level is linked to its parent by the id read back from the
 * level before, so the steps have to run in this order. Between building and removing, the
 * SVRabaty lists and DiscoutGroupTree are checked to show the same rows.
 */
using System;
using System.Linq;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Services;
using SelroTro.MotoDB.Slowniki.GrupyRabatowe;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using SelroTro.Ogolne.Slowniki.Models;
using Xunit;

namespace MotoDB.Tests.Articles
{
    public class PriceShapingTreeTests
    {
        [Fact]
        public void GroupSubgroupRotationIntervalAndRangeMakeOneTree()
        {
            // Cleanup matches names starting with T96T and JSON rows whose Tag is T96, which is
            // why the JSON written below carries that tag.
            Db.Exec(@"delete from rotacja where nazwa_rotacji like 'T96T%'; delete from grupa_rabatowa where nazwa_grupy like 'T96T%';
                      delete from przedzial_cenowy where data->>'Tag' = 'T96'; delete from grupa_rabatowa_widelki where data->>'Tag' = 'T96'");
            var groups = new DiscountGroupSource();
            groups.CreateNew(new DiscountGroupDTO { GroupName = "T96T G", DefaultValue = 30m });
            // The group is read back by name to learn its generated ID.
            var g = groups.GetPositionByGroupName("T96T G");
            Assert.Equal(30m, g.DefaultValue);
            g.DefaultValue = 35m; groups.EditPosition(g);
            Assert.Equal(35m, groups.GetAllPositions().Single(x => x.ID == g.ID).DefaultValue);

            var subs = new SubGroupSource();
            subs.CreateNew(new PodgrupaRabatowaDTO { nazwa_grupy = "T96T S", domyslny_rabat = 20m, rodzic_id = g.ID });
            // Given a parent id, GetAllPositions lists that group's subgroups; exactly one exists,
            // and it gives the subgroup id.
            var s = groups.GetAllPositions(g.ID).Single();
            // The edit passes every field again, including rodzic_id, and renames the subgroup to
            // T96T S2 with default 25.
            subs.EditPosition(new PodgrupaRabatowaDTO { gr_id = s.ID, nazwa_grupy = "T96T S2", domyslny_rabat = 25m, rodzic_id = g.ID });
            Assert.Equal("T96T S2", subs.GetAllPositions(g.ID).Single().nazwa_grupy);

            var rots = new RotationSource();
            rots.CreateNew(new RotacjaDTO { nazwa_rotacji = "T96T R", wartosc_domyslna = 10m, grupa_id = s.ID });
            // Rotations are listed by the subgroup id they were created under.
            var r = rots.GetAllPositions(s.ID).Single();
            rots.EditPosition(new RotacjaDTO { rot_id = r.rot_id, nazwa_rotacji = "T96T R2", wartosc_domyslna = 12m, grupa_id = s.ID });
            Assert.Equal(12m, rots.GetAllPositions(s.ID).Single().wartosc_domyslna);

            var pis = new PriceIntervalSource();
            // The interval's links to group, subgroup and rotation live only inside this JSON,
            // with prices from 0 to 100 and default value 5.
            string json = $"{{\"DiscoutGroup\":{g.ID},\"SubGroup\":{s.ID},\"Rotation\":{r.rot_id},\"PriceFrom\":0,\"PriceTO\":100,\"DefaultValue\":5,\"Tag\":\"T96\"}}";
            pis.CreateNew(new PrzedzialCenowyDTO { data = json, last_modified = DateTime.Now });
            // GetPositions finds the interval by the same three ids, and Single shows that exactly
            // one interval matches that path.
            var pi = pis.GetPositions(new DiscoutGroupsUnit.DiscoutGroupPosition { DiscoutGroupId = g.ID, SubGroupId = s.ID, RotationId = r.rot_id }).Single();
            Assert.Equal(pi.przedzial_cenowy_id, pis.GetPriceInterval(pi.przedzial_cenowy_id).przedzial_cenowy_id);

            var rabaty = new SelroTro.MotoDB.SVRabaty();
            // The SVRabaty lists return the edited names, not the original ones.
            Assert.Contains(rabaty.ZwrocGrupyRabatoweKsztaltowanieCeny().Rows.Cast<System.Data.DataRow>(), x => x["nazwa_grupy"].ToString() == "T96T S2");
            Assert.Contains(rabaty.ZwrocRotacjeKsztaltowanieCeny().Rows.Cast<System.Data.DataRow>(), x => x["nazwa_rotacji"].ToString() == "T96T R2");
            Assert.Contains(rabaty.ZwrocPrzedzialyCenoweKsztaltowanieCeny().Rows.Cast<System.Data.DataRow>(), x => Convert.ToInt32(x["przedzial_cenowy_id"]) == pi.przedzial_cenowy_id);

            // GetTree yields path entries; for this group there are 4, and one of them reaches
            // down to the interval.
            var tree = new DiscoutGroupTree(new SimpleConnectionHandler()).GetTree().Where(p => p.DiscoutGroupId == g.ID).ToList();
            Assert.Equal(4, tree.Count);
            Assert.Contains(tree, p => p.SubGroupId == s.ID && p.RotationId == r.rot_id && p.PriceIntervalId == pi.przedzial_cenowy_id);

            var ranges = new DiscountRangeSource();
            // The range is tied to group and subgroup through its Data JSON and is tagged so the
            // lookup below can pick it out.
            ranges.CreateNew(new DiscountRangeDTO { Data = $"{{\"Tag\": \"T96\", \"DiscountGroup\": {g.ID}, \"SubGroup\": {s.ID}, \"Rotation\": 0, \"PriceIntervals\": 0}}", MinValue = 1m, MaxValue = 9m });
            var range = ranges.GetAllPositions().Single(x => x.Data != null && x.Data.Contains("T96"));
            range.MaxValue = 8m; ranges.EditPosition(range);
            Assert.Equal(8m, ranges.GetDiscountRange(range.Id).MaxValue);
            // A position with only group and subgroup set finds this range.
            Assert.Equal(range.Id, ranges.GetPosition(new DiscoutGroupsUnit.DiscoutGroupPosition { DiscoutGroupId = g.ID, SubGroupId = s.ID }).Id);
            ranges.RemovePosition(range.Id);

            // Removal runs from interval up to group, the reverse of creation; at the end the
            // group name no longer resolves and no subgroups remain under its id.
            pis.RemovePositions(new[] { pi.przedzial_cenowy_id });
            rots.RemovePositions(new[] { r.rot_id });
            Assert.Empty(rots.GetAllPositions(s.ID));
            subs.RemovePositions(new[] { s.ID });
            groups.RemovePositions(new[] { g.ID });
            Assert.Null(groups.GetPositionByGroupName("T96T G"));
            Assert.Empty(groups.GetAllPositions(g.ID));
        }
    }
}
