using System.Configuration;

namespace SelroTro.Ogolne
{
    /// <summary>
    /// Process-wide settings of the application. The CEIDG settings are read from appSettings
    /// (CEIDGBaseURL, CEIDGRequestURL, CEIDGToken) and may be set at run time.
    /// </summary>
    public static class CLOgolne
    {
        /// <summary>Global minimum margin (ustawienia.marza_minimalna), loaded by KontrahentMinMarza.</summary>
        public static decimal MarzaMinimalna;

        /// <summary>Base address of the CEIDG company registry REST service.</summary>
        public static string CEIDGBaseURL = ConfigurationManager.AppSettings["CEIDGBaseURL"];

        /// <summary>Path of the company lookup; the NIP is appended to it.</summary>
        public static string CEIDGRequestURL = ConfigurationManager.AppSettings["CEIDGRequestURL"] ?? "/api/ceidg/v2/firmy?nip=";

        /// <summary>JWT token for the CEIDG service.</summary>
        public static string CEIDGToken = ConfigurationManager.AppSettings["CEIDGToken"];

        /// <summary>How document totals are summed (passed on as sposob_podsumowania); set by the application at start.</summary>
        public static int SposobPodsumowania;

        /// <summary>The branch the user works in; set by the application at login.</summary>
        public static int AktualnieWybranaFilia;

        /// <summary>Documents issued from this date on take the exact purchase cost from their source receipts, older ones the average cost.</summary>
        public static System.DateTime DataNowePrzeliczeniaPz = System.DateTime.MinValue;

        /// <summary>Whether delivery selling prices are computed as a margin or a markup; set per delivery by SVDostawa.</summary>
        public static MarzaNarzut MarzaNarzut = MarzaNarzut.Marza;
    }
}
