using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Cls
{
	/// <summary>
	/// One cancelled request line, kept internal to this assembly.
	/// </summary>
	class CLPoz
	{
		public int art_id;
		public string prefiks = "";
		public string indeks = "";
		public string nazwa = "";
		public decimal ilosc;
		public decimal cena;
		/// <summary>
		/// Zwraca dostępnę informację o pozycji RZO
		/// </summary>
		/// <returns>Wiersz z danymi o pozycji</returns>
		public string ZwrocWiersz()
		{
			// Semicolon-separated with quantity before name; numbers use the current culture, so a
			// comma decimal separator is possible, and a semicolon in the name shifts the columns.
			return prefiks + ";" + indeks + ";" + ilosc.ToString() + ";" + nazwa + ";" + cena.ToString();
		}
	}
	/// <summary>
	/// Zawiera dane do wysłania o skasowanej RZO
	/// </summary>
	public class CLSkasowanaRZ
	{
		/// <summary>
		/// Numer RZO
		/// </summary>
		public string numer = "";
		/// <summary>
		/// Kontrahent
		/// </summary>
		public int kontr_id;
		/// <summary>
		/// Adres email
        /// </summary>
		public string email = "";
		/// <summary>
		/// Uzytkownik
		/// </summary>
		public int uzyt_id;
		/// <summary>
		/// data wystawienia
		/// </summary>
		public DateTime data_wystawienia;

		/// <summary>
		/// Counterparty short name, kept next to kontr_id.
		/// </summary>
		public string kontr_skrot = "";

		private List<CLPoz> lista_poz = new List<CLPoz>();

		/// <summary>
		/// Dodaje pozycję do RZO
		/// </summary>
		/// <param name="_art_id">Id artykułu</param>
		/// <param name="_prefiks">Prefiks</param>
		/// <param name="_indeks">Indeks</param>
		/// <param name="_nazwa">Nazwa</param>
		/// <param name="_ilosc">Ilość</param>
		/// <param name="_cena">Cena</param>
		public void DodajPozycje(int _art_id, string _prefiks, string _indeks, string _nazwa, decimal _ilosc, decimal _cena)
		{
			CLPoz poz = new CLPoz();
			poz.art_id = _art_id;
			poz.prefiks = _prefiks;
			poz.indeks = _indeks;
			poz.ilosc = _ilosc;
			poz.cena = _cena;
			poz.nazwa = _nazwa;
			// No duplicate check: adding the same article twice gives two lines.
			lista_poz.Add(poz);
		}
		/// <summary>
		/// Zwraca listę pozycji o formacie: prefiks;indeks;ilosc;nazwa;cena
		/// </summary>
		/// <returns>Lista pozycji w postaci tablicy string</returns>
		public string[] ZwrocListePozycji()
		{
			// Keeps insertion order; with no lines added the array is empty.
			List<string> lista = new List<string>();
			foreach (CLPoz poz in lista_poz)
			{
				lista.Add(poz.ZwrocWiersz());
			}
			return lista.ToArray();
		}
	}
}
