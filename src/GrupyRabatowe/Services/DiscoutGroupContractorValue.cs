/*
 * Collects four discount figures for one contractor and one discount group and returns them,
 * together with the group position, as a ContractorDiscouts object. The two public overloads run
 * the same four lookups in the same order: minimum margin, individual percentage discount, profile
 * discount, and the "default value for subgroups" flag. The overload that takes a
 * DiscoutGroupPosition first serializes it to JSON with Newtonsoft, so both overloads pass a
 * string to the lookups. Each lookup builds named parameters through QueryAndCommandHelper on the
 * shared connection handler and reads one value with SingleQueryResult.
 */
using Dapper;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.GrupyRabatowe.Services
{
    public class DiscoutGroupContractorValue
    {
        /// <summary>
        /// Injected handler shared by every query and parameter call in this class.
        /// </summary>
        readonly IConnectionHandler _conn;
        public DiscoutGroupContractorValue(IConnectionHandler conn)
        {
            _conn = conn;
        }
        /// <summary>
        /// The position stored in the result is rebuilt from the same string by
        /// DiscoutGroupPosition.CreateFromDynamic, while each lookup binds the unchanged string as
        /// its :dgp parameter.
        /// </summary>
        public ContractorDiscouts GetContractorDiscoutByArticleId(int contractorId, int profile, string json)
        {
            var minMargin = GetMinMarginValue(contractorId, json);
            var individual = GetIndividualDiscout(contractorId, json);
            var profileDiscout = GetProfileDiscout(profile, json);
            var isOverrided = GetDataAboutForAllOption(contractorId, profile, json);
            return new ContractorDiscouts(
                marginValue: minMargin,
                individualValue: individual,
                profileDiscoutValue: profileDiscout,
                isOverridedDiscout: isOverrided,
                DiscoutGroupPosition.CreateFromDynamic(json)
            );
        }
        public ContractorDiscouts GetContractorDiscoutByArticleId(int contractorId, int profile, DiscoutGroupPosition dgp)
        {
            // Serializing makes this overload feed the lookups the same kind of string as the JSON
            // overload; the dgp object itself goes into the result as it was passed in.
            var json = JsonConvert.SerializeObject(dgp);
            var minMargin = GetMinMarginValue(contractorId, json);
            var individual = GetIndividualDiscout(contractorId, json);
            var profileDiscout = GetProfileDiscout(profile, json);
            var isOverrided = GetDataAboutForAllOption(contractorId, profile, json);
            return new ContractorDiscouts(marginValue: minMargin, individualValue: individual, profileDiscoutValue: profileDiscout, isOverridedDiscout: isOverrided, dgp: dgp);
        }
        /// <summary>
        /// Reads the flag for one contractor, profile and group triple. Only the exact string "T"
        /// gives true; any other value, including a null result, gives false.
        /// </summary>
        private bool GetDataAboutForAllOption(int contractorId, int profile, string dgp)
        {
            string query = @"SELECT domyslna_wartosc_dla_podgrup FROM grupy_rabatowe_informacje gri WHERE gri.kontr_id = :contractorId AND gri.profil_no = :profileNo AND gri.nr_grupy_rabatowej = :dgp";
            var par = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
            {
                {"contractorId" , contractorId },
                {"dgp", dgp },
                {"profileNo", profile }
            });
            return QueryAndCommandHelper.SingleQueryResult<string>(_conn, query, par) == "T" ? true : false;
        }
        /// <summary>
        /// Minimum margin for the contractor within the group; whatever SingleQueryResult yields
        /// for this contractor and group is returned unchanged.
        /// </summary>
        private decimal GetMinMarginValue(int contractorId, string dgp)
        {
            string query = @"SELECT min_marza FROM kontr_min_marza_ksztaltowanieceny WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :dgp";
            var par = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
            {
                {"contractorId" , contractorId },
                {"dgp", dgp }
            });
            return QueryAndCommandHelper.SingleQueryResult<decimal>(_conn, query, par);
        }
        /// <summary>
        /// Profile discounts for a group are kept as one JSON list in the dictionary row, not as
        /// separate rows, so the profile is picked in code after the list is deserialized.
        /// </summary>
        private decimal GetProfileDiscout(int profile, string dgp)
        {
            // Stays 0 when the row has no stored data or the list has no entry for the profile.
            decimal value = 0;
            string query = @"SELECT stored FROM slowniki_grupy_rabatowe slgr WHERE slgr.slgr_id = :dgp";
            var par = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
            {
                {"dgp", dgp }
            });
            var dataValue = QueryAndCommandHelper.SingleQueryResult<string>(_conn, query, par);
            if (dataValue != null)
            {
                // The first entry whose ProfileId matches wins, e.g. a list of {ProfileId 1, Value
                // 5} and {ProfileId 2, Value 10} with profile 2 gives 10, and profile 3 gives 0.
                Slowniki.GrupyRabatowe.DictionaryDiscoutGroupSource.ProfileValue valueFromJson = JsonConvert.DeserializeObject<
                System.Collections.Generic.List<Slowniki.GrupyRabatowe.DictionaryDiscoutGroupSource.ProfileValue>>(dataValue).FirstOrDefault(w => w.ProfileId == profile);
                if (valueFromJson != null)
                {
                    value = valueFromJson.Value;
                }
            }
            return value;
        }
        /// <summary>
        /// Individual percentage discount for the contractor in the group, keyed the same way as
        /// the minimum margin.
        /// </summary>
        private decimal GetIndividualDiscout(int contractorId, string dgp)
        {
            string query = @"SELECT rabat_procentowy FROM rabat_ksztaltowanieceny WHERE kontr_id = :contractorId AND nr_grupy_rabatowej = :dgp";
            var par = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
            {
                {"contractorId" , contractorId },
                {"dgp", dgp }
            });
            return QueryAndCommandHelper.SingleQueryResult<decimal>(_conn, query, par);
        }
        /// <summary>
        /// Result carrier. The parameterless constructor leaves the decimals at zero, the flag
        /// false and the position null.
        /// </summary>
        public class ContractorDiscouts
        {
            public ContractorDiscouts()
            {

            }
            public ContractorDiscouts(decimal marginValue, decimal individualValue, decimal profileDiscoutValue, bool isOverridedDiscout, DiscoutGroupPosition dgp)
            {
                MarginValue = marginValue;
                IndividualValue = individualValue;
                ProfileDiscoutValue = profileDiscoutValue;
                IsOverridedDiscout = isOverridedDiscout;
                DiscoutGroupPosition = dgp;
            }
            public decimal MarginValue { get; set; }
            public decimal IndividualValue { get; set; }
            public decimal ProfileDiscoutValue { get; set; }
            public bool IsOverridedDiscout { get; set; }
            public DiscoutGroupPosition DiscoutGroupPosition { get; set; }
        }
    }
}
