/*
 * Copies discount-group data into storage by reading a tree of group positions through the
 * connection, pulling per-profile values from the dictionary source, and pairing them by group id.
 * Each position becomes one unit carrying its matching profile values, and the units are saved one
 * by one through the handler. Whether work is needed is decided by the source alone. Converters
 * turn dynamic source rows into profile records, mapping null or unparsable values to zero.
 */
using SelroTro.MotoDB.Slowniki.GrupyRabatowe.Abstract;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Slowniki.Abstract;
using SelroTro.Ogolne.Slowniki.Models;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class DictionarySynchronizationDBHanlder : ISynchronized
    {
        private readonly IDictionaryDiscoutGroupHandler _service;
        private readonly IConnectionHandler _conn;
        private readonly IDictionaryDiscoutGroupSource _dictionarySource;


        public DictionarySynchronizationDBHanlder(IDictionaryDiscoutGroupHandler service, IConnectionHandler conn, IDictionaryDiscoutGroupSource source)
        {

            _service = service;
            _conn = conn;
            _dictionarySource = source;
        }

        public bool IsSynchronized()
        {
           return _dictionarySource.IsSynchronized();
        }

        public void Synchronize()
        {
            // The position tree is read fresh on every call, so each run saves whatever positions
            // the connection returns at that moment.
            var diskWork = new  DiscoutGroupTree(_conn);
            var rawDgp = diskWork.GetTree();
            var profDto = _dictionarySource.GetProfiles().ConverToProfiles();
            var merged = MergeRawObjects(ref rawDgp, ref profDto);
            SaveUnitsInDB(merged);
        }

        /// <summary>
        /// Produces exactly one unit per raw position, in input order; a position whose group id
        /// matches no profile row still yields a unit with an empty value list. For example, a
        /// position in group 5 with two profile rows for group 5 gets two values, one per profile
        /// number.
        /// </summary>
        private List<DiscoutGroupsUnit> MergeRawObjects(ref List<DiscoutGroupsUnit.DiscoutGroupPosition> rawDgp, ref List<ProfileDiscoutDTO> profileDiscoutDTOs)
        {
            List<DiscoutGroupsUnit> unit = new List<DiscoutGroupsUnit>();
            foreach( var item in rawDgp)
            {
                List<DiscoutGroupsUnit.DiscoutGroupValues> pos = new List<DiscoutGroupsUnit.DiscoutGroupValues>();

                var r = profileDiscoutDTOs.Where(w=>w.GroupID==item.DiscoutGroupId).ToList();
                if (r.Any())
                    r.ForEach(f => pos.Add(new DiscoutGroupsUnit.DiscoutGroupValues() { ProfileId = f.ProfileNo, Value = f.Value }));

                unit.Add(new DiscoutGroupsUnit()
                {
                    Position = new DiscoutGroupsUnit.DiscoutGroupPosition()
                    {
                        DiscoutGroupId = item.DiscoutGroupId,
                        PriceIntervalId = item.PriceIntervalId,
                        RotationId = item.RotationId,
                        SubGroupId = item.SubGroupId
                    },
                    PositionValues = pos
                }); ;
            }
            return unit;
        }
        private void SaveUnitsInDB( List<DiscoutGroupsUnit> units )
        {
            // Units are saved in list order; an exception from SaveNew stops the loop, leaving
            // earlier units saved and later ones not.
            units.ForEach(f => _service.SaveNew(f));
        }

        public struct ProfileDiscoutDTO
        {
           public int GroupID;

            public int ProfileNo;

            public float Value;

           public ProfileDiscoutDTO(int groupID, int profileNo, float value)
            {
                GroupID = groupID;
                ProfileNo = profileNo;
                Value = value;
            }

        }
        public struct DiscoutGroupOldDTO
        {
            public int ID;

            public float DefaultDiscout;

            public float MinMargin;

            public DiscoutGroupOldDTO(int id, float defaultDiscout,   float minMargin )
            {
                this.ID = id;
                this.DefaultDiscout = defaultDiscout;
                this.MinMargin = minMargin;
            }
        }
    }

    public static class DiscoutGroupConverters
    {
        public static List<DictionarySynchronizationDBHanlder.ProfileDiscoutDTO> ConverToProfiles(this IList<dynamic> d)
        {
            // The group and profile numbers are cast from dynamic members, so a row lacking them
            // or holding a value not convertible to int fails at run time.
            return d.Select(s => new DictionarySynchronizationDBHanlder.ProfileDiscoutDTO(
                (int)s.nr_grupy_rabatowej,
                (int)s.nr_profilu,
                ConvertToFloat(s.wartosc))).ToList();

        }

        static float ConvertToFloat(dynamic s)
        {
            // Parsing uses the current culture; a failed parse leaves the out value at zero, so
            // "abc" becomes 0f just like null.
            if (s == null) return 0f;           
            float d;
            float.TryParse(s.ToString(), out d);          
            return d;
        }
        public static int ConvertToInt(string d)
        {
            // Null, empty and unparsable input all return 0, so "12a" gives 0.
            if (string.IsNullOrEmpty(d))
                return 0;           
            int i;
            int.TryParse(d, out i);         
            return i;
        }
    }
}
