using System;

namespace SelroTro.MotoDB.DanePodmiotu.Models
{
    /// <summary>
    /// One row of s_filia. Flag columns are read into string *Proxy properties and exposed as bools
    /// that are true only for the exact value "T".
    /// </summary>
    public class FiliaDto
    {
        /// <summary>
        /// Czy filia obsluguje automat do wz
        /// </summary>
        public char AutomatWz { get; set; }

        /// <summary>
        /// Czy filia obsluguje komis
        /// </summary>
        public char Komis { get; set; }

        /// <summary>
        /// Opis dostępu do filii
        /// </summary>
        public string InfoPunkt { get; set; }

        /// <summary>
        /// Nadrzedna filia
        /// </summary>
        public int? FiliaIdNadrzedna { get; set; }

        /// <summary>
        /// Kontrola dostaw w skanerach
        /// </summary>
        public string KontrolaDostaw_Skan_Proxy { get; set; }
        /// <summary>
        /// Only "T" counts as enabled. Null, an empty string, lowercase "t" or any other value
        /// reads as false.
        /// </summary>
        public bool KontrolaDostaw_Skan
        {
            get
            {
                // Ordinal, case-sensitive comparison, so a padded value such as "T " is also
                // false.
                return this.KontrolaDostaw_Skan_Proxy == "T";
            }
        }

        /// <summary>
        /// Sterowanie częśćią metod skanującą WZ
        /// </summary>
        public string SkanowanieWzWlaczoneProxy { get; set; }
        /// <summary>
        /// Same "T"-only rule as the other flags. A null proxy gives false and does not throw.
        /// </summary>
        public bool SkanowanieWzWlaczone
        {
            get
            {
                return this.SkanowanieWzWlaczoneProxy == "T";
            }
        }

        /// <summary>
        /// Sterowanie metodą pobierania WZ dla komisu
        /// </summary>
        public string PobieranieWzKomisProxy { get; set; }
        /// <summary>
        /// True only when the proxy holds exactly "T". Anything else, null included, is false.
        /// </summary>
        public bool PobieranieWzKomis
        {
            get
            {
                return this.PobieranieWzKomisProxy == "T";
            }
        }

        /// <summary>
        /// adres www jednostki
        /// </summary>
        public string WWW { get; set; }

        /// <summary>
        /// numer telefonu
        /// </summary>
        public string Telefon { get; set; }

        /// <summary>
        /// adres e-mail
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// poziom dostępu: co wolno w podmiocie
        /// </summary>
        public string Uprawnienie { get; set; }

        /// <summary>
        /// identyfikator jednostki, np. oddziału (filii) lub centrali
        /// </summary>
        public int FiliaId { get; set; }

        /// <summary>
        /// nazwa jednostki, np. oddziału (filii) lub centrali
        /// </summary>
        public string Nazwa { get; set; }

        /// <summary>
        /// skrót jednostki, np. oddziału (filii) lub centrali
        /// </summary>
        public string Skrot { get; set; }

        /// <summary>
        /// ulica, przy której zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Ulica { get; set; }

        /// <summary>
        /// numer domu, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string NrDomu { get; set; }

        /// <summary>
        /// numer lokalu, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string NrLokalu { get; set; }

        /// <summary>
        /// ulica, numer domu i lokalu przy którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string UlicaNr
        {
            // Read-only, so Dapper cannot fill it from the query alias. Its value always comes
            // from Ulica, NrDomu and NrLokalu.
            get
            {
                // For example, Ulica "Polna", NrDomu "5" and NrLokalu "2" give "Polna 5/2".
                // Without NrDomu it gives "Polna/2", and a null Ulica with no numbers gives an
                // empty string.
                return Ulica + (string.IsNullOrEmpty(NrDomu) ? string.Empty : $" {NrDomu}") + (string.IsNullOrEmpty(NrLokalu) ? string.Empty : $"/{NrLokalu}");
            }
        }

        /// <summary>
        /// kod miasta, w którym zlokalizowana jest jednostka, np. oddział lub centrala; 5 znaków
        /// </summary>
        public string Kod { get; set; }

        /// <summary>
        /// poczta, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Poczta { get; set; }

        /// <summary>
        /// miasto, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Miasto { get; set; }

        /// <summary>
        /// gmina, do której należy miasto, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Gmina { get; set; }

        /// <summary>
        /// powiat, do którego należy miasto, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Powiat { get; set; }

        /// <summary>
        /// województwo, do którego należy miasto, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Wojewodztwo { get; set; }

        /// <summary>
        /// kraj, w którym zlokalizowana jest jednostka, np. oddział lub centrala
        /// </summary>
        public string Kraj { get; set; }

        /// <summary>
        /// Filled from the centrala column as an untyped string, with no "T" conversion.
        /// </summary>
        public string Centrala { get; set; }

        /// <summary>
        /// Non-nullable, so a NULL in kasa_id cannot be stored here as null.
        /// </summary>
        public int Kasa_id { get; set; }

        /// <summary>
        /// Filled from the num_id column under a different name.
        /// </summary>
        public int Rejnum_id { get; set; }

        public string SkrotKatalog { get; set; }

        /// <summary>
        /// nip
        /// </summary>
        public string Nip { get; set; }

        /// <summary>
        /// Filled from regon. It is kept as text, so leading zeros survive.
        /// </summary>
        public string Regon { get; set; }

        /// <summary>
        /// kod_us
        /// </summary>
        public string KodUS { get; set; }

        /// <summary>
        /// numer fax
        /// </summary>
        public string Fax { get; set; }

        public string Bank { get; set; }

        /// <summary>
        /// numer rachunku bankowego
        /// </summary>
        public string Rachunek { get; set; }

        /// <summary>
        /// czy jest kasy_stanowisowe
        /// </summary>
        public string KasyStanowiskoweProxy { get; set; }
        /// <summary>
        /// True only for "T". Any other value of kasy_stanowiskowe means no station tills.
        /// </summary>
        public bool KasyStanowiskowe
        {
            get
            {
                return this.KasyStanowiskoweProxy == "T";
            }
        }

        /// <summary>
        /// czy jest obsluga_magazyn
        /// </summary>
        public string ObslugaMagazynProxy { get; set; }
        /// <summary>
        /// True only for "T"; null means no warehouse handling.
        /// </summary>
        public bool ObslugaMagazyn
        {
            get
            {
                return this.ObslugaMagazynProxy == "T";
            }
        }

        /// <summary>
        /// czy jest lp_bez_obsl_mag
        /// </summary>
        public string LpBezObslugiMagazynuProxy { get; set; }
        /// <summary>
        /// True only for "T".
        /// </summary>
        public bool LpBezObslugiMagazynu
        {
            get
            {
                return this.LpBezObslugiMagazynuProxy == "T";
            }
        }

        /// <summary>
        /// czy jest rozdzielanie_wz_obsluga_magazyn
        /// </summary>
        public string RozdzielanieWzObslugaMagazynowaProxy { get; set; }
        /// <summary>
        /// True only for "T".
        /// </summary>
        public bool RozdzielanieWzObslugaMagazynowa
        {
            get
            {
                return this.RozdzielanieWzObslugaMagazynowaProxy == "T";
            }
        }

        /// <summary>
        /// Godzina od kiedy dla podmiotu mozna zlozyc zamowienie
        /// </summary>
        public TimeSpan ZamowienieOd { get; set; }

        /// <summary>
        /// Godzina do kiedy dla podmiotu mozna zlozyc zamowienie
        /// </summary>
        public TimeSpan ZamowienieDo { get; set; }

        /// <summary>
        /// Godzina od kiedy dla podmiotu mozna zlozyc zamowienie w weekend
        /// </summary>
        public TimeSpan WeekendZamowienieOd { get; set; }

        /// <summary>
        /// Godzina do kiedy dla podmiotu mozna zlozyc zamowienie w weekend
        /// </summary>
        public TimeSpan WeekendZamowienieDo { get; set; }

        /// <summary>
        /// Czy realizowane jest zamawianie godzinowe
        /// </summary>
        public string ObslugaZamawianiaGodzinowegoString { get; set; }
        /// <summary>
        /// True only for "T", so a NULL column disables hourly ordering. The ZamowienieOd/Do
        /// windows are separate fields and are read whatever this flag says.
        /// </summary>
        public bool ObslugaZamawianiaGodzinowego
        {
            get
            {
                return ObslugaZamawianiaGodzinowegoString == "T";
            }
        }
    }
}
