/*
 * Contract that returns, for one profile id, tree positions each paired with an int and a decimal
 * value.
 */
using System;
using System.Collections.Generic;
using SelroTro.Ogolne.Slowniki.Models;
namespace SelroTro.Ogolne.Slowniki.Abstract
{
    public interface IDictionaryDiscoutGroupExtensions
    {
        List<Tuple<DiscoutGroupsUnit.DiscoutGroupPosition, KeyValuePair<int, decimal>>> GetValuesFrom_slowniki_grupy_rabatowe(int profileId);
    }
}
