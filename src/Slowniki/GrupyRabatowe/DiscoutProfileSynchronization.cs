/*
 * Fills the rabat_profil_ksztaltowanieceny table from the discount-group positions and the rows of
 * mbiz.rabat_profil. The public DiscoutProfileSynchronization only forwards both calls to an
 * internal DiscoutProfileSource built from the same connection handler and group service.
 * Synchronize reads all group units, reads every (group, profile, value) row, pairs each unit with
 * the rows of its group, and inserts one row per pair in a single transaction. IsSynchronized
 * reports true once the target table holds any row.
 */
using Dapper;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Slowniki.Abstract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class DiscoutProfileSynchronization : ISynchronized
    {
        private readonly ISynchronized _source;

        public DiscoutProfileSynchronization(IConnectionHandler conn, IDictionaryDiscoutGroupHandler treePositionService)
        {
            _source = new DiscoutProfileSource(conn, treePositionService);
        }

        public bool IsSynchronized()
        {
            return _source.IsSynchronized();
        }

        public void Synchronize()
        {
            _source.Synchronize();
        }
    }

    internal class DiscoutProfileSource : ISynchronized
    {
        const string Table = "rabat_profil_ksztaltowanieceny";
        private readonly IConnectionHandler _conn;
        private readonly IDictionaryDiscoutGroupHandler _treePositionService;

        public DiscoutProfileSource(IConnectionHandler conn, IDictionaryDiscoutGroupHandler treePositionService)
        {
            _conn = conn;
            _treePositionService = treePositionService;
        }

        public bool IsSynchronized()
        {
            // Returns true as soon as the table holds a single row; it does not compare the
            // table's contents with rabat_profil.
            int? count = 0;

            string selectQuery = "SELECT COUNT(*) FROM rabat_profil_ksztaltowanieceny";

            using (var con = _conn.Open())
            {
                count = con.QuerySingle<int?>(selectQuery);
            }

            if (count != null) {
                return count > 0;
            }

            return false;
        }

        /// <summary>
        /// The steps run in this order because each one feeds the next; if reading rabat_profil
        /// fails, it yields an empty list, so nothing is inserted.
        /// </summary>
        public void Synchronize()
        {
            //Pobranie pozycji grupy rabatowej 
            var dg = _treePositionService.GetAll();

            //Pobranie wszystkich danych z tabeli rabat_profil
            var t = GetDataFrom_rabat_profil();

            //Przygotowanie pozycji nowych do zapisu
            var positions = ConvertToPosition(dg, t);

            //Zapis danych w bazie
            SaveInDB(positions);
        }

        /// <summary>
        /// Inserts one row per position on a single connection within one transaction; on failure,
        /// no rows are kept and false is returned.
        /// </summary>
        private bool SaveInDB(List<dynamic> positions)
        {
            bool isSaved = false;

            try 
            {
                using(var con = _conn.Open())
                using(var tran = con.BeginTransaction())
                {
                    for (int i = 0; i < positions.Count; i++)
                    {
                        // The INSERT names no columns, so it depends on the table's column order:
                        // serialized position JSON first, then profile number, then value.
                        string insertQuery = $"INSERT INTO mbiz.{Table} VALUES(:pos1, :pos2, :pos3)";
                        // Entries are anonymous objects typed dynamic, so UnitPosition, ProfileId
                        // and Value are resolved at run time, and the whole DiscoutGroupPosition
                        // is stored as JSON text.
                        var dataToInsert = JsonConvert.SerializeObject(positions[i].UnitPosition);
                        con.Execute(insertQuery, new { pos1 = dataToInsert, pos2 = positions[i].ProfileId, pos3 = positions[i].Value }, transaction: tran);
                    }
                    tran.Commit();
                }
                isSaved = true;
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad($"SaveInDB", $"Zapis nowych pozycji do tabeli {Table}", ex);
            }

            return isSaved;
        }

        /// <summary>
        /// Joins units to profile rows on group number: a unit whose Position.DiscoutGroupId is 5,
        /// with rows (5, 1, 10.0) and (5, 2, 12.5), yields two entries that share that position,
        /// with profile ids 1 and 2. Units with no matching row yield nothing, and a unit listed
        /// twice yields its entries twice.
        /// </summary>
        private List<dynamic> ConvertToPosition(IList<Ogolne.Slowniki.Models.DiscoutGroupsUnit> dg, IList<Tuple<int, int, decimal>> t)
        {
            var result = new List<dynamic>();

            foreach (var item in dg)
            {
                var groupsByProfil = t.Where(w => w.Item1 == item.Position.DiscoutGroupId);

                if (groupsByProfil.Any())
                {
                    foreach (var pr in groupsByProfil)
                    {
                        result.Add(new
                        {
                            UnitPosition = item.Position,
                            ProfileId = pr.Item2,
                            Value = pr.Item3
                        });
                    }
                }
            }

            return result;
        }

        private IList<Tuple<int, int, decimal>> GetDataFrom_rabat_profil()
        {
            var result = new List<Tuple<int, int, decimal>>();

            var selectQuery = "SELECT nr_grupy_rabatowej, nr_profilu, wartosc FROM mbiz.rabat_profil";

            try
            {
                using (var con = _conn.Open())
                {
                    // Each dynamic column is converted when it is passed to the Tuple constructor;
                    // a failed query or conversion is logged, and the empty list is returned
                    // instead.
                    result = con.Query<dynamic>(selectQuery).Select(s => new Tuple<int, int, decimal>(s.nr_grupy_rabatowej, s.nr_profilu, s.wartosc)).ToList();
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad($"GetDataFrom_rabat_profil", $"Pobranie wartosci z tabeli rabat_profil", ex);
            }

            return result;
        }
    }
}
