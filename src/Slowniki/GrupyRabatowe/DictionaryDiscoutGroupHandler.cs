/*
 * Exposes the discount-group dictionary operations through two interfaces. Every member forwards
 * unchanged to a single DictionaryDiscoutGroupSource built over the given connection handler, so
 * all the behaviour, validation and errors come from that source.
 */
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Slowniki.Abstract;
using SelroTro.Ogolne.Slowniki.Models;
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class DictionaryDiscoutGroupHandler : IDictionaryDiscoutGroupHandler, IDictionaryDiscoutGroupExtensions
    {
        /// <summary>
        /// Created once in the constructor and shared by every call on this handler instance.
        /// </summary>
        private readonly DictionaryDiscoutGroupSource _source;

        public DictionaryDiscoutGroupHandler(IConnectionHandler conn)
        {
            // The handler builds its own source instead of taking one by injection, so tests
            // cannot swap it out through the constructor.
            _source = new DictionaryDiscoutGroupSource(conn);
        }

        public void Edit(DiscoutGroupsUnit position) => _source.Edit(position);
        public void Edit(DiscoutGroupUnitName position) => _source.Edit(position);

        /// <summary>
        /// The result is the source's result, passed back as is.
        /// </summary>
        public bool RemoveDiscoutGroupFromDictionary(DiscoutGroupsUnit.DiscoutGroupPosition id, DictionaryPositionType positionType) 
            => _source.RemoveDiscountGroup(id, positionType);

        public List<DiscoutGroupsUnit> GetAll() => _source.GetAll();

        public decimal GetMinMarginByPosition(string position) => _source.GetMinMarginByPosition(position);

        /// <summary>
        /// profileNo is set only by the source; this wrapper adds nothing to it.
        /// </summary>
        public List<DiscoutGroupsUnit> GetPositionByDiscoutName(string discoutName, out int profileNo) => _source.GetPositionByDiscoutName(discoutName, out profileNo);

        public void SaveNew(DiscoutGroupsUnit position) => _source.SaveNew(position);

        public bool SaveNewBasedOnParentValue(object additionalData,
            DictionaryPositionType positionType,
            DiscoutGroupsUnit.DiscoutGroupPosition parent)
            => _source.SaveNewBasedOnParentValue(additionalData, positionType, parent);

        /// <summary>
        /// The odd method name is kept as it is, because it is part of the interface contract.
        /// </summary>
        public List<Tuple<DiscoutGroupsUnit.DiscoutGroupPosition, KeyValuePair<int, decimal>>> GetValuesFrom_slowniki_grupy_rabatowe(int profileId)
            => _source.GetValuesFrom_slowniki_grupy_rabatowe(profileId);
    }
}
