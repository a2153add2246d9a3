namespace SelroTro.MotoDB.Settings
{
    /// <summary>
    /// Ustawienia.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Dodatkowa strefa wydruków dla automatycznego drukowania na drukarkach lokalnych.
        /// </summary>
        public string Auto_wydruk_strefa { get; set; }

        /// <summary>
        /// Baza MC online.
        /// </summary>
        public string Baza_mc_online { get; set; }

        /// <summary>
        /// Liczba dni wymaganych do usunięcia blokady.
        /// </summary>
        public int? Blokada_dni { get; set; }

        /// <summary>
        /// Wysokoś zablokowanej kwoty dla dok. kredytowych.
        /// </summary>
        public decimal? Blokada_kwota { get; set; }

        /// <summary>
        /// Dodatkowe wymagane liczba stanowisk konieczna do usunięcia blokady.
        /// </summary>
        public short? Blokada_stanowiska { get; set; }

        /// <summary>
        /// Adres URL aplikacji Cedig.
        /// </summary>
        public string Cedig_adres_1 { get; set; }

        /// <summary>
        /// Zastępczy adres URL aplikacji Cedig.
        /// </summary>
        public string Cedig_adres_2 { get; set; }

        /// <summary>
        /// Hasło do aplikacji Cedig.
        /// </summary>
        public string Cedig_haslo { get; set; }

        /// <summary>
        /// Użytkownik do aplikacji Cedig.
        /// </summary>
        public string Cedig_uzytkownik { get; set; }

        /// <summary>
        /// Data ważności oferty sprzedaży mp.
        /// </summary>
        public string Data_oferty_mp { get; set; }

        /// <summary>
        /// Adres serwisu dokumentów.
        /// </summary>
        public string Dokumentysvc { get; set; }

        /// <summary>
        /// Identyfikator magazynu.
        /// </summary>
        public string Identyfikator_mag { get; set; }

        /// <summary>
        /// Identyfikator pdfa.
        /// </summary>
        public string Identyfikator_pdf { get; set; }

        /// <summary>
        /// Maksymalny okres bezczynności.
        /// </summary>
        public string Inactivity_period { get; set; }

        /// <summary>
        /// Klucz produktu.
        /// </summary>
        public string Klucz_produktu { get; set; }

        /// <summary>
        /// Standardowy kontrahent techniczny ( uslugowy).
        /// </summary>
        public string Kontr_id_tech { get; set; }

        /// <summary>
        /// Standardowy kontr. part dla portalu.
        /// </summary>
        public int? Kontr_parts { get; set; }

        /// <summary>
        /// Korekty zbiorcze od jakiej daty.
        /// </summary>
        public string Korekty_zbiorcze_data_od { get; set; }

        /// <summary>
        /// Listy przewozowe od jakiej daty.
        /// </summary>
        public string Listy_przewozowe_data_od { get; set; }

        /// <summary>
        /// Logo firmy.
        /// </summary>
        public byte[] Logo { get; set; }

        /// <summary>
        /// Adres e-mail nadawcy.
        /// </summary>
        public string Mail_adres_od { get; set; }

        /// <summary>
        /// Nazwa nadawcy e-mail.
        /// </summary>
        public string Mail_adres_od_opis { get; set; }

        /// <summary>
        /// Hasło do skrzynki nadawczej e-mail.
        /// </summary>
        public string Mail_smtp_haslo { get; set; }

        /// <summary>
        /// Adres serwera SMTP.
        /// </summary>
        public string Mail_smtp_serwer { get; set; }

        /// <summary>
        /// Login do skrzynki nadawczej e-mail.
        /// </summary>
        public string Mail_smtp_uzytkownik { get; set; }

        /// <summary>
        /// Magazyn obsługi dla danej sieci.
        /// </summary>
        public string Obsluga_magazyn { get; set; }

        /// <summary>
        /// Adres strony pobierającej wydruki z magazynu plików PDF.
        /// </summary>
        public string Pobieranie_pdf_wcf_adres { get; set; }

        /// <summary>
        /// Powiadomienia o internetowych dokumentach RZ.
        /// </summary>
        public string Powiadomienia_o_rz_internetowych { get; set; }

        /// <summary>
        /// Priorytet sprzedaży.
        /// </summary>
        public string Priorytet_sprzedazy { get; set; }

        /// <summary>
        /// Domyślny katalog drukowania reklamacji.
        /// </summary>
        public string Reklamacje_sciezka_pdf { get; set; }

        /// <summary>
        /// Katalog magazynu plików PDF.
        /// </summary>
        public string Sciezka_pdf { get; set; }

        /// <summary>
        /// Adres URL serwera Linfo.
        /// </summary>
        public string Serwerlinfourl { get; set; }

        /// <summary>
        /// Daty od kiedy podatnicy bedą zaokrąglać cenę zakupu w PLN zgodnie z interpretacją UCS.
        /// </summary>
        public string Zmiana_obliczen_pz_w_pln_dataod { get; set; }

        /// <summary>
        /// Ilość w paczce oferta cen.
        /// </summary>
        public string Akt_cennik_oferta_ilosc_w_paczce { get; set; } = string.Empty;

        /// <summary>
        /// Format numeru artykułu.
        /// </summary>
        public string Artykul_fr { get; set; } = "TTTT";

        /// <summary>
        /// Automatyczne dokumenty WZD.
        /// </summary>
        public string Automatyczne_wzd { get; set; } = "N";

        /// <summary>
        /// Blokada wystawiania drugiego dokumentu kredytowego aż do opłacenia.
        /// </summary>
        public string Blokada_terminowa { get; set; } = "T";

        /// <summary>
        /// Buforowanie tabeli CENA.
        /// </summary>
        public string Buforcen { get; set; } = "N";

        /// <summary>
        /// Narzut na cenę zakupu.
        /// </summary>
        public string Cena_zakupu_narzut { get; set; } = "S";

        /// <summary>
        /// Gotówka na dokumentach sprzedaży.
        /// </summary>
        public string Doksp_gotowka { get; set; } = "N";

        /// <summary>
        /// Edycja dostaw elektronicznych.
        /// </summary>
        public string Edycja_dostawy_elektr { get; set; } = "T";

        /// <summary>
        /// Obsługa korekty do dokumentów gotówkowych.
        /// </summary>
        public string Gotowka_korekta { get; set; } = "N";

        /// <summary>
        /// Obsługa formatek POLCARD.
        /// </summary>
        public string Kasa_polcard { get; set; } = "N";

        /// <summary>
        /// Kasa obsługiwana na podstawie użytkownika.
        /// </summary>
        public string Kasa_uzyt { get; set; } = "N";

        /// <summary>
        /// Kontrahent komis.
        /// </summary>
        public string Komis { get; set; } = "N";

        /// <summary>
        /// Kontrahent kasy PG.
        /// </summary>
        public string Kontr_kasa_pg { get; set; } = "T";

        /// <summary>
        /// Obsługa nieistniejącego kontrahenta.
        /// </summary>
        public string Kontr_nie_istnieje { get; set; } = "N";

        /// <summary>
        /// Kontrola numeru ewidencji.
        /// </summary>
        public string Kontrola_reg { get; set; } = "T";

        /// <summary>
        /// Korekty zbiorcze dla vatowców miesięcznych.
        /// </summary>
        public string Korekty_zbiorcze { get; set; } = "N";

        /// <summary>
        /// Listy przewozowe do WZ.
        /// </summary>
        public string Listy_przewozowe { get; set; } = "N";

        /// <summary>
        /// Domyślna marża.
        /// </summary>
        public string Marza_domyslna { get; set; } = "10";

        /// <summary>
        /// Minimalna marża.
        /// </summary>
        public string Marza_minimalna { get; set; } = "0";

        /// <summary>
        /// Miesięczne rozliczanie VAT.
        /// </summary>
        public string Miesiac_vat { get; set; } = "T";

        /// <summary>
        /// Liczba dni, przez które towar jest oznaczany jako nowość.
        /// </summary>
        public int Nowosc_ile_dni { get; set; } = 14;

        /// <summary>
        /// Obsługa PNA.
        /// </summary>
        public string Obsluga_pna { get; set; } = "N";

        /// <summary>
        /// Obsługa terminali sprzedaży.
        /// </summary>
        public string Obsluga_terminali { get; set; } = "N";

        /// <summary>
        /// Ostatni numer CyveDor.
        /// </summary>
        public string Ostatni_cyvedor { get; set; } = "0000";

        /// <summary>
        /// Pokaz logo firmy na czele dokumentu.
        /// </summary>
        public string Pokaz_logo { get; set; } = "N";

        /// <summary>
        /// Dostawa jako pośrednik.
        /// </summary>
        public string Posrednik { get; set; } = "N";

        /// <summary>
        /// Ustawienie PostgreSQL.
        /// </summary>
        public string Postgresql { get; set; } = string.Empty;

        /// <summary>
        /// Przeliczanie ceny detalicznej przy dostawie.
        /// </summary>
        public string Przelicz_detal_dostawa { get; set; } = "N";

        /// <summary>
        /// Sposób przeliczania dokumentu.
        /// </summary>
        public string Przeliczanie_dok { get; set; } = "F";

        /// <summary>
        /// Przeterminowanie dokumentu WZ w dniach.
        /// </summary>
        public short Przeterminowanie_wz_dni { get; set; } = 30;

        /// <summary>
        /// Rabat wyliczany na podstawie narzutu.
        /// </summary>
        public string Rabat_wg_narzutu { get; set; } = "N";

        /// <summary>
        /// Przypomnienie o reklamacjach.
        /// </summary>
        public short Rekl_przypomnienie { get; set; } = 3;

        /// <summary>
        /// Obsługa remanentu odbiorczego.
        /// </summary>
        public string Remanent { get; set; } = "N";

        /// <summary>
        /// Sprawdzanie poprawności pola PESEL.
        /// </summary>
        public string Sprawdzajpesel { get; set; } = "N";

        /// <summary>
        /// Faktury eksportowe bez limitu dla kontrahenta.
        /// </summary>
        public string Taxfree_bez_limitu { get; set; } = "N";

        /// <summary>
        /// Wydruk faktury bez podziału na dostawy.
        /// </summary>
        public string Wydruk_fa_bez_podzialu_dost { get; set; } = "N";

        /// <summary>
        /// Zaokrąglenie ceny detalicznej.
        /// </summary>
        public string Zaokr_detal { get; set; } = "2";

        /// <summary>
        /// Set only by SettingsRepository.Get through reflection, which looks it up by this exact
        /// name as a non-public instance property. Renaming it, or turning it into a field, makes
        /// that lookup return null and Get fail. Keeping it non-public also keeps it out of the
        /// update statement, which is built from public properties only; made public, it would be
        /// written as a column. A Settings created with new has no repository, so only an instance
        /// returned by Get can be saved.
        /// </summary>
        private ISettingsRepository _repository { get; set; }

        /// <summary>
        /// Zapisuje ustawienia w bazie.
        /// </summary>
        public void Save()
        {
            // Writes every public property back in one update, so the stored row takes all of this
            // object's values, not only those changed since Get. If two instances are loaded and
            // saved, the later save wins for every column. The statement has no WHERE clause and
            // relies on the table holding a single row, which Get already requires. Column and
            // parameter names are taken from property names, so every public property here needs a
            // column of the same name in ustawienia; adding a property without one makes each save
            // fail. Nullable properties such as Blokada_dni are sent as NULL when unset, while
            // non-nullable ones such as Przeterminowanie_wz_dni always send a number. Logo is
            // included, so the whole image is sent on every save.
            _repository.Save(this);
        }
    }
}
