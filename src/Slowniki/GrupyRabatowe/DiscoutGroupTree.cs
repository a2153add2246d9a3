/*
 * Builds a flat list of discount-group tree positions from four sources read through one
 * connection handler: discount groups, subgroups, rotations and price intervals. Each position
 * holds four ids, and 0 marks a level the position does not reach, so a bare discount group is
 * (dg,0,0,0). Subgroups and rotations are attached through their parent id fields. A price
 * interval's parent ids are instead parsed out of its data text. GetTreeWithName also sorts the
 * positions and joins each level's name into a dotted label.
 */
using SelroTro.MotoDB.KsztaltowanieCeny.Services;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using SelroTro.Ogolne.Models;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class DiscoutGroupTree
    {
        /// <summary>
        /// Passed to each of the four source readers created in GetRawData.
        /// </summary>
        private readonly IConnectionHandler _conn;

        public DiscoutGroupTree(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// Positions come back in build order, unsorted, and each call reads all four sources
        /// again.
        /// </summary>
        public List<DiscoutGroupPosition> GetTree()
        {
            return GenerateTree();
        }

        public List<USGrupaRabatowaOnView> GetTreeWithName()
        {
            // The sources are read once, and the same arrays both build and name the tree, so
            // every label is looked up against the data the tree came from.
            GetRawData(out DiscountGroupDTO[] dgSource, out PodgrupaRabatowaDTO[] sgSource, out RotacjaDTO[] rotSource, out List<PrzedzialCenowyDTO> piSource);
            List<DiscoutGroupPosition> result = GenerateTreeFromSourceData(dgSource, sgSource, rotSource, piSource);
            return SetNamesToTree(result, dgSource, sgSource, rotSource, piSource);
        }

        private List<USGrupaRabatowaOnView> SetNamesToTree(List<DiscoutGroupPosition> tree, DiscountGroupDTO[] dgSource,
            PodgrupaRabatowaDTO[] sgSource, RotacjaDTO[] rotSource, List<PrzedzialCenowyDTO> piSource)
        {
            List<USGrupaRabatowaOnView> result = new List<USGrupaRabatowaOnView>(tree.Count);
            string nameDet = string.Empty;
            // Sorting on all four ids keeps each branch together; a shorter branch has zeros in
            // its trailing ids and so sorts ahead of its children whenever their ids are above 0.
            foreach (var el in tree.OrderBy(o => o.DiscoutGroupId).ThenBy(p => p.SubGroupId).ThenBy(t => t.RotationId).ThenBy(p => p.PriceIntervalId))
            {
                // First throws when an id has no entry in its source, so every nonzero id in the
                // tree must exist there. Example: group "A", subgroup "B", rotation 0, interval 0
                // gives "A.B." at this point.
                nameDet = dgSource.First(f => f.ID == el.DiscoutGroupId).GroupName + ".";
                if (el.SubGroupId != 0) nameDet += sgSource.First(f => f.gr_id == el.SubGroupId).nazwa_grupy + ".";
                if (el.RotationId != 0) nameDet += rotSource.First(f => f.rot_id == el.RotationId).nazwa_rotacji + ".";
                if (el.PriceIntervalId != 0)
                    nameDet += ConvertToPriceName(piSource.First(f => f.przedzial_cenowy_id == el.PriceIntervalId).data);
                // Only the price text is added without a trailing dot, so this trims the last dot
                // when the position ends above the price level; "A.B." becomes "A.B".
                if (nameDet.EndsWith(".")) nameDet = nameDet.Substring(0, nameDet.Length - 1);
                result.Add(new USGrupaRabatowaOnView { Position = el, FullName = nameDet });
            }
            return result;
        }

        private string ConvertToPriceName(string data)
        {
            // Builds the Polish label "Cena od X do Y" from the PriceFrom and PriceTO values in
            // the interval's data text.
            return "Cena od " + GetPartOfString(data, "PriceFrom") + " do " + GetPartOfString(data, "PriceTO");
        }

        private string GetPartOfString(string raw, string lookingValue)
        {
            // Returns the text between the first ':' and the first ',' that follow lookingValue;
            // for "PriceFrom:10,PriceTO:20," and "PriceFrom" that is "10".
            string det = raw.Substring(raw.IndexOf(lookingValue));
            int start = det.IndexOf(':') + 1;
            int end = det.IndexOf(',');
            return det.Substring(start, end - start);
        }

        private List<DiscoutGroupPosition> GenerateTree()
        {
            GetRawData(out DiscountGroupDTO[] dgSource, out PodgrupaRabatowaDTO[] sgSource, out RotacjaDTO[] rotSource, out List<PrzedzialCenowyDTO> piSource);
            return GenerateTreeFromSourceData(dgSource, sgSource, rotSource, piSource);
        }

        private void GetRawData(out DiscountGroupDTO[] dgSource, out PodgrupaRabatowaDTO[] sgSource, out RotacjaDTO[] rotSource,
            out List<PrzedzialCenowyDTO> piSource)
        {
            dgSource = new DiscountGroupSource(_conn).GetAllPositions();
            sgSource = new SubGroupSource(_conn).GetAllPositions();
            rotSource = new RotationSource(_conn).GetAllPositions();
            piSource = new PriceIntervalSource(_conn).GetAllPositions();
        }

        private List<DiscoutGroupPosition> GenerateTreeFromSourceData(DiscountGroupDTO[] dgSource, 
            PodgrupaRabatowaDTO[] sgSource, RotacjaDTO[] rotSource, List<PrzedzialCenowyDTO> piSource)
        {
            List<DiscoutGroupPosition> result = new List<DiscoutGroupPosition>();
            // Parsed once up front, so the nested loops below filter on ids and do not parse the
            // text again.
            List<DiscoutGroupPosition> allPiPositions = Decompose(piSource);

            // Each group is emitted first, then its subgroups with their rotations and intervals,
            // then rotations directly under it, then intervals directly under it.
            foreach (var gr in dgSource)
            {
                AddToResult(result, gr.ID, 0, 0, 0);
                // DG to SG
                foreach (var sgItem in sgSource.Where(w => w.rodzic_id == gr.ID))
                {
                    AddToResult(result, gr.ID, sgItem.gr_id, 0, 0);
                    // DG to SG to ROT
                    foreach (var sg_rot_item in rotSource.Where(w => w.grupa_id == sgItem.gr_id))
                    {
                        AddToResult(result, gr.ID, sgItem.gr_id, sg_rot_item.rot_id, 0);
                        // DG to SG to ROT to PI
                        foreach (var cp in allPiPositions.Where(w => w.SubGroupId == sgItem.gr_id
                            && w.DiscoutGroupId == gr.ID && w.RotationId == sg_rot_item.rot_id))
                        {
                            AddToResult(result, gr.ID, sgItem.gr_id, sg_rot_item.rot_id, cp.PriceIntervalId);
                        }
                    }
                    // DG to SG to PI
                    foreach (var cp in allPiPositions.Where(w => w.DiscoutGroupId == gr.ID
                        && w.SubGroupId == sgItem.gr_id && w.RotationId == 0))
                    {
                        AddToResult(result, gr.ID, sgItem.gr_id, 0, cp.PriceIntervalId);
                    }
                }
                // DG to ROT
                foreach (var dg_rot_item in rotSource.Where(w => w.grupa_id == gr.ID))
                {
                    AddToResult(result, gr.ID, 0, dg_rot_item.rot_id, 0);
                    // DG to ROT to PI
                    foreach (var cp in allPiPositions.Where(w => w.DiscoutGroupId == gr.ID
                            && w.SubGroupId == 0 && w.RotationId == dg_rot_item.rot_id))
                    {
                        AddToResult(result, gr.ID, 0, dg_rot_item.rot_id, cp.PriceIntervalId);
                    }
                }
                // DG to PI
                foreach (var cp in allPiPositions.Where(w => w.DiscoutGroupId == gr.ID
                    && w.SubGroupId == 0 && w.RotationId == 0))
                {
                    AddToResult(result, gr.ID, 0, 0, cp.PriceIntervalId);
                }
            }
            return result;
        }

        private void AddToResult(List<DiscoutGroupPosition> result, int dg, int sg, int rot, int pi)
        {
            result.Add(new DiscoutGroupPosition { DiscoutGroupId=dg, SubGroupId = sg, RotationId =rot, PriceIntervalId = pi });
        }

        private List<DiscoutGroupPosition> Decompose(List<PrzedzialCenowyDTO> piSource)
        {
            List<DiscoutGroupPosition> result = new List<DiscoutGroupPosition>(piSource.Count);
            foreach (var items in piSource)
            {
                // The data text must name all three branches; a parsed value of 0 means the
                // interval is not under that level.
                int dg = GetBranchValue("DiscoutGroup", items.data);
                int sg = GetBranchValue("SubGroup", items.data);
                int rot = GetBranchValue("Rotation", items.data);
                result.Add(new DiscoutGroupPosition { DiscoutGroupId = dg, SubGroupId = sg, RotationId = rot, PriceIntervalId = items.przedzial_cenowy_id });
            }
            return result;
        }

        private int GetBranchValue(string lookingBranch, string rawData)
        {
            // Takes a 30-character window starting at the branch name, so at least 30 characters
            // must follow it. For "SubGroup:12,...", ':' is at 8 and ',' at 11, so end is 10 and
            // Substring(9, 2) yields "12".
            string det = rawData.Substring(rawData.IndexOf(lookingBranch), 30);
            int start = det.IndexOf(':');
            int end = det.IndexOf(',') - 1;
            return int.Parse(det.Substring(start+1, end - start));
        }
    }
}
