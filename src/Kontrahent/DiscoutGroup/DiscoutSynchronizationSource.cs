/*
 * Rebuilds contractor discount positions from two reads: per-contractor discount rows from
 * mbiz.rabat and discount-group positions from slowniki_grupy_rabatowe. Synchronize expands each
 * contractor row into one entry per position of its group and passes the list to the modification
 * handler to save. IsSynchronized only counts rows in rabat_ksztaltowanieceny. Errors during
 * synchronization are logged and not rethrown to the caller.
 */
using Dapper;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.MotoDB.Kontrahent.Models;
using SelroTro.MotoDB.Kontrahent.DiscoutGroup.Abstract;


namespace SelroTro.MotoDB.Kontrahent.DiscoutGroup
{
    public class DiscoutSynchronizationSource : Ogolne.Abstractions.Slowniki.ISynchronized
    {
        /// <summary>
        /// Opens a new connection for each query; each method disposes its own connection.
        /// </summary>
        private IConnectionHandler _conn;
        private readonly IDiscoutModificationHandler _discoutModificationHandler;

        public DiscoutSynchronizationSource(IConnectionHandler conn, 
            IDiscoutModificationHandler discoutModificationHandler)
        {
            _conn = conn;
            _discoutModificationHandler = discoutModificationHandler;
        }

        /// <summary>
        /// Returns true only when the count is above zero, so an empty table gives false.
        /// </summary>
        public bool IsSynchronized()
        {
            int? contractorCount = 0;
            var qu = @"SELECT COUNT(*) FROM rabat_ksztaltowanieceny";
            using (var conn = _conn.Open())
            {
                contractorCount = conn.QuerySingle<int?>(qu);
            }
            return contractorCount.HasValue && contractorCount.Value > 0;
        }
        public void Synchronize()
        {
            try
            {
                // Both reads are fully buffered in memory before merging begins.
                var units = GetDiscoutGroupsUnits();
                var basic = GetBasicContractorDiscouts();
                var contractorDiscoutsUnits = MergeUnits(units, basic);

                 // Runs only if both reads and the merge succeed; any exception skips the save and
                 // goes to the log below.
                 _discoutModificationHandler.SaveContractorPositions(contractorDiscoutsUnits);
            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("DiscoutSynchronizationSource/Synchronize", "Synchronizacja tabeli rabat_ksztaltowanieceny", e);
            }
        }

        /// <summary>
        /// Joins on DiscoutGroupId equal to the row's group number. For example, row (contractor 7,
        /// group 3, 10.5, false) with two positions in group 3 gives two entries sharing 7, 10.5
        /// and false. A row whose group has no positions adds nothing. The full unit list is
        /// scanned for each row.
        /// </summary>
        private IList<ContractorDiscout> MergeUnits(IList<DiscoutGroupPosition> units, IList<Tuple<int, int, decimal, bool>> basic)
        {
            var result = new List<ContractorDiscout>();
            foreach (var el in basic)
            {
                var matchingUnits = units
                                .Where(f => f.DiscoutGroupId == el.Item2)
                                .ToList();
                if (matchingUnits != null)
                {
                    matchingUnits.ForEach(f =>
                    {
                        result.Add(new ContractorDiscout
                        {
                            ContractorId = el.Item1,
                            SpecialRate = el.Item4,
                            DiscoutPercentageValue = el.Item3,
                            DiscoutPosition = f
                        });
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Tuple items in order: contractor id, discount group number, percentage value,
        /// special-rate flag.
        /// </summary>
        private IList<Tuple<int, int, decimal, bool>> GetBasicContractorDiscouts()
        {
            var list = new List<Tuple<int, int, decimal, bool>>();
            var qu = @"SELECT kontr_id, nr_grupy_rabatowej, rabat_procentowy, kurs_specjalny FROM mbiz.rabat";
            using (var conn = _conn.Open())
            {
                // kurs_specjalny 'T' maps to true; any other value, including NULL, becomes false.
                list = conn.Query(qu, buffered: true)
                           .Select(s => new Tuple<int, int, decimal, bool>((int)s.kontr_id, (int)s.nr_grupy_rabatowej, (decimal)s.rabat_procentowy, (s.kurs_specjalny == "T")))
                           .ToList();
            }
            return list;
        }


        private IList<DiscoutGroupPosition> GetDiscoutGroupsUnits()
        {
            var list = new List<DiscoutGroupPosition>();
            // The ids are read as text from the slgr_id JSON column with PostgreSQL's ->> operator
            // and cast to numeric.
            var qu = @"SELECT 
                                CAST(slgr_id ->> 'DiscoutGroupId' as numeric) as dg,  
                                CAST(slgr_id ->> 'SubGroupId' as numeric) as sg,  
                                CAST(slgr_id ->> 'RotationId' as numeric) as rot,  
                                CAST(slgr_id ->> 'PriceIntervalId' as numeric) as pi,
                                edit
                            FROM slowniki_grupy_rabatowe; ";
            using (var conn = _conn.Open())
            {
                // A missing SubGroupId, RotationId or PriceIntervalId becomes 0. DiscoutGroupId
                // and edit have no fallback and are cast directly.
                list = conn.Query(qu, buffered: true)
                           .Select(s => new DiscoutGroupPosition
                            {
                                DiscoutGroupId = (int)s.dg,
                                SubGroupId = (int?)s.sg ?? 0,
                                RotationId = (int?)s.rot ?? 0,
                                PriceIntervalId = (int?)s.pi ?? 0,
                                CanBeEdited = (bool)s.edit
                            }).ToList();
            }
            return list;
        }
    }
}
