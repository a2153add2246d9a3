using SelroTro.Ogolne.FeatureSwitch;

namespace SelroTro.MotoDB.RODO
{
    /// <summary>
    /// Klasa odpowiadająca za źródła danych dla zapytań RODO.
    /// </summary>
    public class RodoDataSources
    {
        /// <summary>
        /// Each pair is one choice: the first name is returned while Anonimize is true, the second
        /// while it is false.
        /// </summary>
        private const string AnonimizedContractorsSource = "anonimized_contractors";
        private const string OriginalContractorsSource = "kontrahent";

        private const string AnonimizedContractorsHistorySource = "anonimized_contractors_history";
        private const string OriginalContractorsHistorySource = "kontrahent_hist";

        private const string AnonimizedContractorsPeselSource = "anonimized_contractors_pesel";
        private const string OriginalContractorsPeselSource = "kontr_pesel";

        private const string AnonimizedContractorsRecipientSource = "anonimized_contractors_recipient";
        private const string OriginalContractorsRecipientSource = "kontr_odbiorca";

        /// <summary>
        /// Pobiera lub ustawia flagę włączenia zapytań RODO.
        /// </summary>
        public static bool Anonimize { get; set; } = FeatureSwitch.IsActive<RodoFeature>();

        /// <summary>
        /// Pobiera źródło danych dla kontrahentów.
        /// </summary>
        public static string Contractors
        {
            get
            {
                // The static flag is read on every get, so a change made by RodoFeature.Init or
                // ReInit affects later reads across the whole process. A name a caller has already
                // taken keeps the earlier choice. Before either runs, the flag holds
                // FeatureSwitch's value from type initialization.
                if (!Anonimize)
                    return OriginalContractorsSource;

                return AnonimizedContractorsSource;
            }
        }

        /// <summary>
        /// Pobiera źródło danych dla historii zmian kontrahentów.
        /// </summary>
        public static string ContractorsHistory
        {
            get
            {
                // Same rule as Contractors.
                if (!Anonimize)
                    return OriginalContractorsHistorySource;

                return AnonimizedContractorsHistorySource;
            }
        }

        /// <summary>
        /// Pobiera źródło danych dla peseli kontrahentów.
        /// </summary>
        public static string ContractorsPesel
        {
            get
            {
                // Same rule as Contractors.
                if (!Anonimize)
                    return OriginalContractorsPeselSource;

                return AnonimizedContractorsPeselSource;
            }
        }

        /// <summary>
        /// Pobiera źródło danych dla odbiorców kontrahentów.
        /// </summary>
        public static string ContractorsRecipient
        {
            get
            {
                // Same rule as Contractors.
                if (!Anonimize)
                    return OriginalContractorsRecipientSource;

                return AnonimizedContractorsRecipientSource;
            }
        }
    }
}
