/*
 * Abstract contract that every PZ parameter set implements. Each subclass either fixes a value or
 * accepts it in its constructor. Values a subclass does not supply come from the nested Default
 * class. sposob_podsumowania is the only concrete member, and every subclass shares it.
 */
using SelroTro.Ogolne;

namespace SelroTro.MotoDB.PzParamModel
{
    public abstract class PzParamBaseModel
    {
        /// <summary>
        /// This value is read from CLOgolne.SposobPodsumowania and cast to int on every access, so
        /// it follows the current setting rather than one captured at construction.
        /// </summary>
        public int sposob_podsumowania => (int)CLOgolne.SposobPodsumowania;
        public abstract int doksp_id { get;}
        public abstract string uwagi { get;}
        public abstract char drukowanie_uwag { get;}
        public abstract int uzyt_id { get;}
        public abstract decimal kurs { get;}
        public abstract int kontr_id { get;}
        public abstract decimal netto { get;}
        public abstract decimal vat { get;}
        public abstract int nr_waluty { get;}
        public abstract int nr_magazynu { get;}
        public abstract string numerDost { get;}
        public abstract int id_tabeli_kursu { get; }
        public abstract bool aktualizacja_cenZak { get;}
        public abstract bool aktualizacja_stanow { get; }
        public abstract char aktualizacja_zamowien { get;}
        public abstract int filia_id { get; }
        public abstract string nr_fakt_dostawcy { get; }
        public abstract char rodzaj_pz { get; }
        public abstract bool zakoncz_pz { get; }
        public abstract bool aktualizacja_oczekujacych { get; }
        public abstract bool aktualizacja_standostawy { get; }
        public abstract bool komis_przyjecie { get; }
        public abstract bool aktualizacja_cenBazowych { get; }

        /// <summary>
        /// Shared fallback values for the subclasses. Kontr_id and UzytId are 0, Id_tabeli_kursu is
        /// -1, and the strings are empty rather than null.
        /// </summary>
        public static class Default
        {
            /// <summary>
            /// Kurs is an int, so decimal kurs overrides that return it get 1 through implicit
            /// conversion.
            /// </summary>
            public static int Kurs => 1;
            public static decimal Netto => 0.0m;
            public static decimal Vat => 0.0m;
            public static int Kontr_id => 0;
            public static int Id_tabeli_kursu => -1;
            public static string nr_fakt_dostawcy => string.Empty;
            public static int UzytId => 0;
            public static string Uwagi => string.Empty;
        }
    }
}
