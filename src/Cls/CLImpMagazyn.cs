/*
 * Holds warehouse article data as plain objects and converts it to and from pipe-separated text.
 * ArtykulMF carries one article and writes its twelve values as a single '|'-joined line.
 * ArtykulMFarr turns a list of such articles into parallel per-field arrays, where index i in
 * every array describes the same article. CLImpMagazyn holds one stock position for an index and
 * location, and DajMagazyn builds it from a '|'-separated text line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Cls
{
    /// <summary>
    /// Plain mutable carrier for one article with no validation: string fields stay null until set,
    /// and decimal fields default to 0.
    /// </summary>
    public class ArtykulMF
    {
        private decimal id_artykulu, nrGrupyRabatowej, nrJednostkiMiary, nrStawkiVat;
        private string prefiks, indeks, nazwa, opis, nrCyvedor, nrOrginalu;
        private decimal cenaDetal, cenaKontr;

        public decimal Id_artykulu
        {
            get { return id_artykulu; }
            set { id_artykulu = value; }
        }

        public string Prefiks
        {
            get { return prefiks; }
            set { prefiks = value; }
        }

        public string Indeks
        {
            get { return indeks; }
            set { indeks = value; }
        }

        public string Nazwa
        {
            get { return nazwa; }
            set { nazwa = value; }
        }

        public string Opis
        {
            get { return opis; }
            set { opis = value; }
        }

        public decimal Nr_grupy_rabatowej
        {
            get { return nrGrupyRabatowej; }
            set { nrGrupyRabatowej = value; }
        }

        public decimal Nr_jednostki_miary
        {
            get { return nrJednostkiMiary; }
            set { nrJednostkiMiary = value; }
        }

        public string Nr_cyvedor
        {
            get { return nrCyvedor; }
            set { nrCyvedor = value; }
        }

        public string Nr_orginalu
        {
            get { return nrOrginalu; }
            set { nrOrginalu = value; }
        }

        public decimal Nr_stawki_vat
        {
            get { return nrStawkiVat; }
            set { nrStawkiVat = value; }
        }

        public decimal CenaDetal
        {
            get { return cenaDetal; }
            set { cenaDetal = value; }
        }

        public decimal CenaKontr
        {
            get { return cenaKontr; }
            set { cenaKontr = value; }
        }
		/// <summary>
		/// Joins all twelve values in a fixed order separated by '|', from id through CenaKontr.
		/// Only the two prices have any comma replaced by a dot, so a culture that formats 12,50
		/// still yields 12.50, while the other decimals keep the current culture's format. Null
		/// strings become empty segments, so the line always has twelve segments.
		/// </summary>
		public override string ToString()
		{
			return Id_artykulu.ToString() + "|" + Prefiks + "|" + Indeks + "|" + Nazwa + "|" + opis + "|" + Nr_grupy_rabatowej.ToString() + "|" + Nr_jednostki_miary.ToString() + "|" + Nr_cyvedor + "|" + Nr_orginalu + "|" + Nr_stawki_vat.ToString() + "|" + CenaDetal.ToString().Replace(',', '.') + "|" + CenaKontr.ToString().Replace(',', '.');
		}
    }
    /// <summary>
    /// Column-wise view of a list of articles: each private list holds one field, and position i in
    /// every list belongs to the i-th article of the source list.
    /// </summary>
    public class ArtykulMFarr
    {
        private List<decimal> id_artykulu;
        private List<string> prefiks;
        private List<string> indeks;
        private List<string> nazwa;
        private List<string> opis;
        private List<decimal> nr_grupy_rabatowej;
        private List<decimal> nr_jednostki_miary;
        private List<string> nr_cyvedor;
        private List<string> nr_orginalu;
        private List<decimal> nr_stawki_vat;
        private List<decimal> cenaDetal;
        private List<decimal> cenaKontr;
        /// <summary>
        /// Copies each field of every article once, in list order, and keeps no reference to the
        /// articles. An empty list yields twelve empty columns. Setting a property on a source
        /// article afterwards is not reflected here.
        /// </summary>
        public ArtykulMFarr(List<ArtykulMF> lista)
        {
            id_artykulu = new List<decimal>();
            prefiks = new List<string>();
            indeks = new List<string>();
            nazwa = new List<string>();
            opis = new List<string>();
            nr_grupy_rabatowej = new List<decimal>();
            nr_jednostki_miary = new List<decimal>();
            nr_cyvedor = new List<string>();
            nr_orginalu = new List<string>();
            nr_stawki_vat = new List<decimal>();
            cenaDetal = new List<decimal>();
            cenaKontr = new List<decimal>();
            foreach (ArtykulMF art in lista)
            {
                id_artykulu.Add(art.Id_artykulu);
                prefiks.Add(art.Prefiks);
                indeks.Add(art.Indeks);
                nazwa.Add(art.Nazwa);
                opis.Add(art.Opis);
                nr_grupy_rabatowej.Add(art.Nr_grupy_rabatowej);
                nr_jednostki_miary.Add(art.Nr_jednostki_miary);
                nr_cyvedor.Add(art.Nr_cyvedor);
                nr_orginalu.Add(art.Nr_orginalu);
                nr_stawki_vat.Add(art.Nr_stawki_vat);
                cenaDetal.Add(art.CenaDetal);
                cenaKontr.Add(art.CenaKontr);
            }
        }
        /// <summary>
        /// Each getter builds a new array on every call, so callers may change the returned array
        /// without affecting this object. Reading a column inside a loop copies the whole column on
        /// each access.
        /// </summary>
        public decimal[] Id_artykulu { get { return id_artykulu.ToArray(); } }
        public string[] Prefiks { get { return prefiks.ToArray(); } }
        public string[] Indeks { get { return indeks.ToArray(); } }
        public string[] Nazwa { get { return nazwa.ToArray(); } }
        public string[] Opis { get { return opis.ToArray(); } }
        public decimal[] Nr_grupy_rabatowej { get { return nr_grupy_rabatowej.ToArray(); } }
        public decimal[] Nr_jednostki_miary { get { return nr_jednostki_miary.ToArray(); } }
        public string[] Nr_cyvedor { get { return nr_cyvedor.ToArray(); } }
        public string[] Nr_orginalu { get { return nr_orginalu.ToArray(); } }
        public decimal[] Nr_stawki_vat { get { return nr_stawki_vat.ToArray(); } }
        public decimal[] CenaDetal { get { return cenaDetal.ToArray(); } }
        public decimal[] CenaKontr { get { return cenaKontr.ToArray(); } }
    }

    /// <summary>
	/// Zarządza pozycją w magazynie. Aktualna reprezentuje jeden indeks oraz magazyn.
	/// </summary>
	public class CLImpMagazyn
	{

		private string prefiks, indeks, lokalizacja;
		private decimal stanMinimalny, stanMaksymalny;
        private decimal cena_fifo, cena_ostatnia, cena_srednia;
		/// <summary>
		/// Zwraca lub ustawia prefiks artykułu.
		/// </summary>
		public string Prefiks
		{
			get { return prefiks; }
			set { prefiks = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia indeks artykułu.
		/// </summary>
		public string Indeks
		{
			get { return indeks; }
			set { indeks = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia lokalizację magazynu.
		/// </summary>
		public string Lokalizacja
		{
			get { return lokalizacja; }
			set { lokalizacja = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia stan minimalny artykułu.
		/// </summary>
		public decimal StanMinimalny
		{
			get { return stanMinimalny; }
			set { stanMinimalny = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia stan maksymalny artykułu.
		/// </summary>
		public decimal StanMaksymalny
		{
			get { return stanMaksymalny; }
			set { stanMaksymalny = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia cenę FIFO artykułu.
		/// </summary>
		public decimal CenaFifo
		{
			get { return cena_fifo; }
			set { cena_fifo = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia cenę ostatnia artykułu.
		/// </summary>
		public decimal CenaOstatnia
		{
			get { return cena_ostatnia; }
			set { cena_ostatnia = value; }
		}
		/// <summary>
		/// Zwraca lub ustawia cenę średnia (stała) artykułu.
		/// </summary>
		public decimal CenaSrednia
		{
			get { return cena_srednia; }
			set { cena_srednia = value; }
		}
		/// <summary>
		/// Concatenates the three keys without a separator, so prefix "AB" with index "C" gives the
		/// same text as prefix "A" with index "BC" at the same location.
		/// </summary>
		public override string ToString()
		{
			return Prefiks + Indeks + Lokalizacja;
		}
		/// <summary>
		/// Metoda zwraca opis magazynu, dzieląc tekst znakiem pionowej kreski.
		/// </summary>
		/// <param name="zrodlo">Tekst w postaci prefiks|indeks|lokalizacja|stan minimalny|stan maksymalny|cena</param>
		/// <returns>CLImpMagazyn</returns>
		public static CLImpMagazyn DajMagazyn(string zrodlo)
		{
			// A null source throws at Split. The line needs at least six '|'-separated segments,
			// or the index access below throws IndexOutOfRangeException; any extra segments are
			// ignored.
			string[] podzial = zrodlo.Split('|');
			CLImpMagazyn magazyn = new CLImpMagazyn();
			magazyn.Prefiks = podzial[0];
			magazyn.Indeks = podzial[1];
			magazyn.Lokalizacja = podzial[2];
			// Numbers are parsed with the current culture. A segment that does not parse leaves
			// the field at its default 0 instead of failing.
			decimal tmp;
			if (decimal.TryParse(podzial[3], out tmp))
			{
				magazyn.StanMinimalny = tmp;
			}
			decimal tmp2;
			if (decimal.TryParse(podzial[4], out tmp2))
			{
				magazyn.StanMaksymalny = tmp2;
			}
			decimal tmp3;
			// The single price segment sets the FIFO, last and average price alike. For example,
			// "A|123|M1|5|20|x" gives a minimum of 5, a maximum of 20 and all three prices 0.
			if (decimal.TryParse(podzial[5], out tmp3))
			{
				magazyn.CenaFifo = tmp3;
				magazyn.CenaOstatnia = tmp3;
				magazyn.CenaSrednia = tmp3;

			}
			return magazyn;
		}
	}
}
