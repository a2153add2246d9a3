using static SelroTro.Ogolne.Slowniki.Models.DiscoutGroupsUnit;
using System;
using System.Web;

namespace SelroTro.MotoDB.Kontrahent.Models
{
    /// <summary>
    /// Merges the individual discount from kontrahent_powiaz with the customer's position in a
    /// discount group and the audit data of its last change.
    /// </summary>
    public class ContractorDiscout : ContractorDiscoutExtension, ICloneable
    {
        /// <summary>
        /// Id kontrahenta
        /// </summary>
        public int ContractorId { get; set; }

        /// <summary>
        /// Wysokość rabatu indywidualnego z tabeli kontrahent_powiaz - dotyczy rabatu indywidualnego
        /// </summary>
        public decimal DiscoutPercentageValue { get; set; }

        /// <summary>
        /// Stawka specjalna
        /// </summary>
        public bool SpecialRate { get; set; }

        /// <summary>
        /// % rabatu indywidualnego z kolumny "rabat" kontrahent_powiaz przypisany na poziomie ceny sprzedaży
        /// </summary>
        public decimal PrivateDiscout { get; set; }

        /// <summary>
        /// Pozycja kontrahenta w grupie rabatowej
        /// </summary>
        public DiscoutGroupPosition DiscoutPosition { get; set; }

        /// <summary>
        /// Poprzedni rabat indywidualny z kontrahent_powiaz.old_rabat
        /// </summary>
        public decimal? PreviousDiscountPercentageValue { get; set; }

        /// <summary>
        /// Data ostatniej zmiany wartości rabatu indywidualnego z kontrahent_powiaz.data_oz_rabat
        /// </summary>
        public DateTime? DateOfLastChangeToDiscountGroupValue { get; set; }

        /// <summary>
        /// Id użytkownika, który ostatnio modyfikował rabat indywidualny z kontrahent_powiaz.who_oz_rabat
        /// </summary>
        public int? UserWhoMadeChangeToDiscountGroupValueId { get; set; }

        /// <summary>
        /// Nazwisko i imię użytkownka, który ostatnio modyfikował rabat indywidualny
        /// </summary>
        public string UserWhoMadeLastChangeToDiscountGroupSurnameName { get; set; }

        /// <summary>
        /// Only the id, the individual discount value and a copy of the group position are carried
        /// over; the other discount fields and the extension fields keep their defaults.
        /// </summary>
        public object Clone()
        {
            return new ContractorDiscout
            {
                ContractorId = ContractorId,
                DiscoutPercentageValue = DiscoutPercentageValue,
                DiscoutPosition = (DiscoutGroupPosition)DiscoutPosition.Clone()
            };
        }
    }

    /// <summary>
    /// Base-class fields are not copied by Clone.
    /// </summary>
    public class ContractorDiscoutExtension
	{
        public string ForAll { get; set; }
        public bool IndividualDiscout { get; set; }
    }

    public class ProfileMargin
    {
        /// <summary>
        /// Id profilu
        /// </summary>
        public int ProfileId { get; set; }
        public DiscoutGroupPosition GroupPosition { get; set; }

        /// <summary>
        /// Wartość marży z tabeli profile
        /// </summary>
        public decimal MarginValue { get; set; }
    }

    /// <summary>
    /// Rows are mapped by column aliases in the branch lookup, so property names must match ID,
    /// Skrot, Centrala and Nazwa.
    /// </summary>
    public class KontrahentFilie
    {
        public string Skrot { get; set; }
        /// <summary>
        /// Filled as text from filia_glowna.
        /// </summary>
        public string Centrala { get; set; }
        public int ID { get; set; }
        public string Nazwa { get; set; }
    }
}
