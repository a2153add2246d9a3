/*
 * Holds one row of the user turnover details. Fill first builds Input through
 * TurnoverCalculationInput.Fill, then reads indeks, numer, data_modyfikacji and, when present,
 * nazwisko_imie from the same current record. Fill never sets Output.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using System;
using System.Data;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.Reports.UserTurnovers.Models
{
    public class UserTurnoverReportDetailsCalculationRow : ITurnoverCalculationRow
    {
        #region Implementation of ITurnoverCalculationRow

        public TurnoverCalculationInput Input { get; private set; }
        public TurnoverCalculationOutput Output { get; set; }
        public string Indeks { get; private set; }
        public string Wystawil { get; set; }
        public string NumerDokumentu { get; private set; }
        public DateTime DataModyfikacji { get; private set; }

        public void Fill(IDataReader dataReader)
        {
            Input = TurnoverCalculationInput.Fill(dataReader);

            // GetOrdinal throws if the column is absent, and a DBNull value becomes an empty
            // string.
            Indeks = dataReader.GetValue(dataReader.GetOrdinal("indeks")).ToString();
            NumerDokumentu = dataReader.GetValue(dataReader.GetOrdinal("numer")).ToString();
            // The value goes through ToString and DateTime.Parse, so parsing follows the current
            // culture. A DBNull gives an empty string, which makes Parse throw FormatException.
            DataModyfikacji = DateTime.Parse(dataReader.GetValue(dataReader.GetOrdinal("data_modyfikacji")).ToString());
            // When the HasColumn extension does not report nazwisko_imie, Wystawil is set to an
            // empty string rather than null.
            Wystawil = dataReader.HasColumn("nazwisko_imie") ? dataReader.GetValue(dataReader.GetOrdinal("nazwisko_imie")).ToString() : string.Empty;
        }

        #endregion
    }
}
