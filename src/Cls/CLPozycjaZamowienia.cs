using System;
using System.Data;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB.Cls
{
	/// <summary>
	/// Zawiera dane pozycji zamówienia
	/// </summary>
	public class CLPozycjaZamowienia
	{
		/// <summary>
		/// Numeric values match the integer stored in the status column; the constructor casts that
		/// integer directly, so an unknown number still becomes a STATUS value without error.
		/// </summary>
		public enum STATUS { skasowany = -1, zamówiony = 0, niezamówiony = 1, brak_w_ofercie = 2 }
		private int poz_id;
		private int zam_id;
		private int art_id;
		private string prefiks;
		private string indeks;
		private string nr_dostawcy;
		private string nazwa;
		private decimal iloscZamawiana;
		private decimal cena;
		private decimal iloscZrealizowana;
		private decimal iloscZamowiona;
		private decimal iloscZamowionaMP;
		private decimal cenaZakupu;
		private STATUS status;
		private int? zastepnik_id;
		private string zastepnik_prefiks;
		private string zastepnik_indeks;
		private string zrodlo;
		/// <summary>
		/// Ustawia lub podaje wartość pozycji w zamówieniu
		/// </summary>
		public int Poz_id
		{
			get { return poz_id; }
			set { poz_id = value; }
		}
		/// <summary>
		/// Ustawia lub podaje wartość zamówienia
		/// </summary>
		public int Zam_id
		{
			get { return zam_id; }
			set { zam_id = value; }
		}
		/// <summary>
		/// Ustawia lub podaje wartość artykułu
		/// </summary>
		public int Art_id
		{
			get { return art_id; }
			set { art_id = value; }
		}
		/// <summary>
		/// Waga towaru
		/// </summary>
		private decimal _waga = 0;
		public decimal Waga
		{
			get { return _waga; }
			set { _waga = value; }
		}
		/// <summary>
		/// Ustawia lub podaje prefiks artykułu
		/// </summary>
		public string Prefiks
		{
			get { return prefiks; }
			set { prefiks = value; }
		}
		/// <summary>
		/// Ustawia lub podaje indeks artykułu
		/// </summary>
		public string Indeks
		{
			get { return indeks; }
			set { indeks = value; }
		}
		/// <summary>
		/// Ustawia lub podaje nr artykułu kontrahenta
		/// </summary>
		public string Nr_dostawcy
		{
			get { return nr_dostawcy; }
			set { nr_dostawcy = value; }
		}
		/// <summary>
		/// Nazwa towaru
		/// </summary>
		public string Nazwa
		{
			get { return nazwa; }
			set { nazwa = value; }
		}
		/// <summary>
		/// Ilość zamówiona
		/// </summary>
		public decimal IloscZamawiana
		{
			get { return iloscZamawiana; }
			set { iloscZamawiana = value; }
		}
		/// <summary>
		/// Cena artykułu
		/// </summary>
		public decimal Cena
		{
			get { return cena; }
			set { cena = value; }
		}
		/// <summary>
		/// Ilość zrealizowana
		/// </summary>
		public decimal IloscZrealizowana
		{
			get { return iloscZrealizowana; }
			set { iloscZrealizowana = value; }
		}
		/// <summary>
		/// Ilość zamówiona u dostawcy - magazyn centralny
		/// </summary>
		public decimal IloscZamowiona
		{
			get { return iloscZamowiona; }
			set { iloscZamowiona = value; }
		}
		/// <summary>
		/// Ilość zamówiona u dostawcy - magazyn producenta
		/// </summary>
		public decimal IloscZamowionaMP
		{
			get { return iloscZamowionaMP; }
			set { iloscZamowionaMP = value; }
		}
		/// <summary>
		/// Cena zakupu
		/// </summary>
		public decimal CenaZakupu
		{
			get { return cenaZakupu; }
			set { cenaZakupu = value; }
		}
		/// <summary>
		/// Status pozycji zamówienia
		/// </summary>
		public STATUS Status
		{
			get { return status; }
			set { status = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia id zastępnika dla artykułu, null jeżeli brak
		/// </summary>
		public int? Zastepnik_id
		{
			get { return zastepnik_id; }
			set { zastepnik_id = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia refiks zastępnika dla artykułu, null jeżeli brak
		/// </summary>
		public string Zastepnik_prefiks
		{
			get { return zastepnik_prefiks; }
			set { zastepnik_prefiks = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia indeks zastępnika dla artykułu, null jeżeli brak
		/// </summary>
		public string Zastepnik_indeks
		{
			get { return zastepnik_indeks; }
			set { zastepnik_indeks = value; }
		}
		/// <summary>
		/// Rozszerzona nazwa dostawcy
		/// </summary>
		public string Zrodlo
		{
			get { return zrodlo  ; }
			set { zrodlo = value; }
		}
		/// <summary>
		/// Minimalna wartość stanu magazynowego
		/// </summary>
		public static int stanLimit = 25;
		/// <summary>
		/// Podaje lub ustawia uwagi
		/// </summary>
		public string Uwagi { get; set; }
		/// <summary>
		/// Podaje lub ustawia ID pracownika z karty RZO
		/// </summary>
		public int UzytIdRZO { get; set; }
		/// <summary>
		/// Podaje lub ustawia imie i nazwisko pracownika RZO
		/// </summary>
		public string UzytNazwaRZO { get; set; }
		/// <summary>
		/// Sprzedaz za ostatnie 36 miesięcy
		/// </summary>
		public decimal IloscSprzedazna { get; set; }
		/// <summary>
		/// Cena detal brutto
		/// </summary>
		public decimal CenaBrutto { get; set; }
		/// <summary>
		/// Cena detal brutto
		/// </summary>
		public string CenaBruttoText { get { return CenaBrutto.ToString("### ### ##0.00"); } }
		/// <summary>
		/// Stan magazynu lokalnego
		/// </summary>
		public decimal StanLokalny { get; set; }
		/// <summary>
		/// Stan magazynu centralnego
		/// </summary>
		public decimal StanCentralny { get; set; }
		/// <summary>
		/// Dodanie artykułu do zamówienia. Pobieranie danych: Prefiks, Indeks, Nazwa, Nr_dostawcy, IloscZamawiana, Cena, IloscZrealizowana, Status, Uwagi, UzytIdRZO, UzytNazwaRZO, IloscSprzedazna
		/// </summary>
		/// <param name="dr">Datarow</param>
		public CLPozycjaZamowienia(DataRow dr)
		{
			// Numeric columns go through ToString and Parse, so a DBNull in any of them throws,
			// and parsing follows the current culture's decimal separator.
			Poz_id = int.Parse(dr["id"].ToString());
			Zam_id = int.Parse(dr["zam_id"].ToString());
			Art_id = int.Parse(dr["art_id"].ToString());
			Prefiks = dr["prefiks"].ToString();
			Indeks = dr["indeks"].ToString();
			Nazwa = dr["nazwa"].ToString();
			Nr_dostawcy = dr["nr_dostawcy"].ToString();
			IloscZamawiana = decimal.Parse(dr["ilosc"].ToString());
			Cena = decimal.Parse(dr["cena"].ToString());
			IloscZrealizowana = decimal.Parse(dr["ilosc_zrealizowana"].ToString());
			IloscZamowiona = decimal.Parse(dr["ilosc_zamowiona"].ToString());
			IloscZamowionaMP = decimal.Parse(dr["ilosc_zamowiona_mp"].ToString());
			cenaZakupu = decimal.Parse(dr["cena_zakupu"].ToString());
			status = (STATUS)int.Parse(dr["status"].ToString());
			// Substitute fields are filled only when zastepnik_id is present; otherwise all three
			// stay null.
			if (!dr.IsNull("zastepnik_id")) { zastepnik_id = int.Parse(dr["zastepnik_id"].ToString());
				                                zastepnik_prefiks = dr["zast_prefiks"].ToString();                                  
				                                zastepnik_indeks = dr["zast_indeks"].ToString();
			}
			Uwagi = dr.IsNull("uwagi") ? "" : (string)dr["uwagi"];
			UzytIdRZO = dr.IsNull("uzyt_id_rzo") ? 0 : dr["uzyt_id_rzo"].ToInt();
			UzytNazwaRZO = dr.IsNull("uzyt_nazwa_rzo") ? "" : dr["uzyt_nazwa_rzo"].ToString();
			IloscSprzedazna = decimal.Parse(dr["ilosc_sprzedazna"].ToString());
			Zrodlo = "";
			// The direct cast needs waga to be a non-null decimal; DBNull or another numeric type
			// throws InvalidCastException.
			Waga = (decimal)dr["waga"];
			StanLokalny = dr.IsNull("stanLokalny") ? 0 : (decimal)dr["stanLokalny"];
			StanCentralny = dr.IsNull("stanCentralny") ? 0 : (decimal)dr["stanCentralny"];
			decimal vat = dr["procent_vat"].ToDecimal();
			// Gross price is net times (1 + VAT/100), rounded to 2 places with halves away from
			// zero. Example: 10.00 at 23% gives 12.30; 0.125 at 0% gives 0.13.
			CenaBrutto = Math.Round(Cena * (1 + vat / 100), 2, MidpointRounding.AwayFromZero);
		}
		/// <summary>
		/// Dodanie artykułu do zamówienia. 
		/// </summary>
		/// <param name="_art_id">Id artykułu</param>
		/// <param name="_zam_id">Id zamówienia</param>
		/// <param name="_ilosc">Ilość </param>
		/// <param name="_iloscZreal">Ilość zrealizowana</param>
		/// <param name="_cena">Cena</param>
		/// <param name="_zrodlo">Źródło zamówienia</param>
		/// <param name="_uwagi">Uwagi</param>
		/// <param name="_uzyt_id_rzo">Id użytkownika</param>
		/// <param name="iloscSprzedazna">Sprzedaż w ostatnich 36 miesiącach</param>
		public CLPozycjaZamowienia(int _art_id, int _zam_id, decimal _ilosc, decimal _iloscZreal, decimal _cena, string _zrodlo, string _uwagi, int _uzyt_id_rzo, decimal iloscSprzedazna)
		{
			Zam_id = _zam_id;
			Art_id = _art_id;
			IloscZamawiana = _ilosc;
			Cena = _cena;
			IloscZrealizowana = _iloscZreal;
			// A line built in code starts as not yet ordered. Poz_id stays 0 and the stock, weight
			// and gross price fields stay at their defaults until set.
			Status = STATUS.niezamówiony;
			Zrodlo = _zrodlo;
			Uwagi = _uwagi;
			UzytIdRZO = _uzyt_id_rzo;
			IloscSprzedazna = iloscSprzedazna;
		}
	}
}
