/*
 * Reads one turnover row from a data reader: the turnover input, contractor id, article index and
 * name, contractor abbreviation and fiks number, with VAT number and service agent abbreviation
 * read only when those columns exist. The second Fill also reads an optional responsible-staff
 * number and records in a caller-owned dictionary whether that column is present, so the column
 * check runs once per result set instead of once per row. Output is left unset by both Fill
 * methods and is written through its public setter.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales.Models
{
    using System.Collections.Generic;
    using GeneratorObrotow.Abstraction;
    using System.Data;
    using Ogolne;
    using Ogolne.Extensions;
    using GeneratorObrotow.Models;

    public class ProductGroupsSalesReportTurnoverCalculationRow : ITurnoverCalculationRow
    {
        /// <summary>
        /// Filled from the same reader row by TurnoverCalculationInput.Fill before any column of
        /// this row is read.
        /// </summary>
        public TurnoverCalculationInput Input { get; private set; }
        public TurnoverCalculationOutput Output { get; set; }

        public int ContractorId { get; private set; }
        public string RelatedArticleIndex { get; private set; }
        public string RelatedArticleName { get; private set; }
        public string ContractorVatNumber { get; private set; }
        public string ServiceAgentAbbreviation { get; private set; }
        public string ContractorAbbreviation { get; private set; }
        public string FiksNumber { get; private set; }
        /// <summary>
        /// Null both when the column is absent and when it holds DBNull; only the second Fill
        /// overload sets it.
        /// </summary>
        public int? ResponsibleStaff { get; set; }

        public void Fill(IDataReader dataReader)
        {
            Input = TurnoverCalculationInput.Fill(dataReader);
            ContractorId = dataReader.GetInt(dataReader.GetOrdinal("kontr_id"));
            RelatedArticleIndex = dataReader.GetString(dataReader.GetOrdinal("indeks"));
            RelatedArticleName = dataReader.GetString(dataReader.GetOrdinal("nazwa"));
            // The "nip" and "obsluga" columns are optional, so an absent column gives an empty
            // string instead of a lookup failure.
            ContractorVatNumber = dataReader.HasColumn("nip") ? dataReader.GetString("nip", string.Empty) : string.Empty;
            ServiceAgentAbbreviation = dataReader.HasColumn("obsluga") ? dataReader.GetString("obsluga", string.Empty) : string.Empty;
            ContractorAbbreviation = dataReader.GetString(dataReader.GetOrdinal("skrot"));
            FiksNumber = dataReader.GetString("fiks", string.Empty);
        }

        /// <summary>
        /// The dictionary must be the same instance for every row of one reader; it holds the
        /// cached presence of the "nr_obslugi" column.
        /// </summary>
        public void Fill(IDataReader dataReader, ref IDictionary<string, bool> hasColumn)
        {
            Input = TurnoverCalculationInput.Fill(dataReader);
            ContractorId = dataReader.GetInt(dataReader.GetOrdinal("kontr_id"));
            RelatedArticleIndex = dataReader.GetString(dataReader.GetOrdinal("indeks"));
            RelatedArticleName = dataReader.GetString(dataReader.GetOrdinal("nazwa"));
            ContractorVatNumber = dataReader.HasColumn("nip") ? dataReader.GetString("nip", string.Empty) : string.Empty;
            ServiceAgentAbbreviation = dataReader.HasColumn("obsluga") ? dataReader.GetString("obsluga", string.Empty) : string.Empty;
            ContractorAbbreviation = dataReader.GetString(dataReader.GetOrdinal("skrot"));
            FiksNumber = dataReader.GetString("fiks", string.Empty);

            ResponsibleStaff = TryGetResponsibleStaff(dataReader, hasColumn);
        }

        /// <summary>
        /// On the first row the key is missing, so HasColumn runs and its answer is stored; on
        /// later rows only the stored answer is checked. For example, a reader without the column
        /// stores false once, and every following row returns null without probing the reader.
        /// </summary>
        private int? TryGetResponsibleStaff(IDataReader dr, IDictionary<string, bool> hasColumn)
        {
            int? responsibleStaff = null;
            if (hasColumn.ContainsKey("nr_obslugi"))
            {
                if (hasColumn["nr_obslugi"])
                {
                    responsibleStaff = GetIntValue(dr);
                }
            }
            else
            {
                var responsibleStaffColumnExisted = dr.HasColumn("nr_obslugi");
                hasColumn.Add("nr_obslugi", responsibleStaffColumnExisted);

                if (responsibleStaffColumnExisted)
                {
                    responsibleStaff = GetIntValue(dr);
                }
            }

            return responsibleStaff;
        }

        /// <summary>
        /// Returns null for a DBNull value, so a row with no staff number is kept apart from a
        /// staff number of zero.
        /// </summary>
        private int? GetIntValue(IDataReader dr)
        {
            int? result = null;
            if (!dr.IsDBNull(dr.GetOrdinal("nr_obslugi")))
            {
                result = dr.GetInt(dr.GetOrdinal("nr_obslugi"));
            }

            return result;
        }
    }
}
