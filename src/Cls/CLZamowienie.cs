/*
 * Holds one order or stock-and-price query line and renders it either as pipe-separated text rows
 * or as an API contract object. Sentinel values mark special states: -2 from BrakArtykulu means no
 * article, -1 from ArtykulNieaktywny means an inactive article, and the API renderer turns these
 * into error codes. Price setters are ignored while NieZmieniajCen is true. Row builders also
 * store their output in WierszOdpowiedz, and the static list methods map a list to rows in order,
 * some adding a GUID trailer or an index prefix.
 */
using System;
using System.Collections.Generic;
using SelroTro.MotoDB.API.Model;
using SelroTro.MotoDB.Online;

namespace SelroTro.MotoDB.Cls
{
	public class CLZamowienie
	{
		/// <summary>
		/// Key into the per-storehouse stock dictionary in ZwrocListeStanCenyAPI, so each line in a
		/// list needs an Lp that is present in that dictionary.
		/// </summary>
		public int Lp = 0;

		public string NrCyvedorZastepnika { get; set; } = "";

		public string StanyFiliePH = "";

		public string NrCyvedor = "";

		public string PrefiksZast { get; set; } = "";

		public string IndeksZast { get; set; } = "";

		public string NazwaZast { get; set; } = "";

		public int OpId = 0;

		//Do odpowiedzi
		// 'M' - dostawa wewnętrzna - magazyn styków, 'H' - firma styków Hurt, 'O' - firmy inne
		public string Wlasnosc = "M";

		public decimal IloscSprzedazna { get; set; }

		public decimal IloscZamowionaMP;

		public decimal IloscZamowionaPH { get; set; }

		//Do zamówienie
		public decimal IloscDoZamowieniaMP;

		private string _blokada = "";

		/// <summary>
		/// Blokada == "A" ustawiana jest tylko w CLZamowienia.ustaw_cena_SGSiPH. W zewnetrznych interfejsach ta wartość ma być raportowana jako PZ.
		/// </summary>
		public string Blokada { 
			get { return _blokada; }
			set 
			{ 
				_blokada = value;
				// A stored "A" is rewritten to "Z", so the getter never returns "A". Any other
				// value, null included, is kept as given.
				if(_blokada == "A")
				{
					_blokada = "Z";
				}
			}
		}

		public decimal IloscOczekujacychDoZalozenia;

		public decimal StanLokalnyPH;

		public decimal StanCentralnyPH;

		private decimal _cenaDet;

		private decimal _cenaDetPLN;

		private decimal _cenaKontr;

		private decimal _cenaKontrPLN;

		private decimal _vat;

		//ustawiane na starcie na fałsz. Przy wiersz paczki ustawiane na true, dzięki czemu zabezpieczone sa ceny
		//pzy kopiowaniu gdy cena pojedycnza jest i 0, i -1 i -1 jest kopiowane na paczke
		public bool NieZmieniajCen = false;

		/// <summary>
		/// Like the other four price setters, a write is dropped silently while NieZmieniajCen is
		/// true.
		/// </summary>
		public decimal CenaDetaliczna
		{
			set { if(!NieZmieniajCen) _cenaDet = value; }
			get { return _cenaDet; }
		}

		public decimal CenaDetPLN
		{
			set { if (!NieZmieniajCen) _cenaDetPLN = value; }
			get { return _cenaDetPLN; }
		}

		public decimal CenaKontrahent
		{
			set { if (!NieZmieniajCen) _cenaKontr = value; }
			get { return _cenaKontr; }
		}

		public decimal CenaKontrPLN
		{
			set { if (!NieZmieniajCen) _cenaKontrPLN = value; }
			get { return _cenaKontrPLN; }
		}

		public decimal Vat
		{
			set { if (!NieZmieniajCen) _vat = value; }
			get { return _vat; }
		}

		public string WierszPytanie = "";

		public string WierszOdpowiedz = "";

		private string docelowo = "F";

		public int PozIdMM = 0;

		public int PozIdWiazanieOczek = 0;

		public decimal SkontoGodzina;

		public int PozId = 0;

		public decimal IloscZamawiana;

		public string Docelowo
		{
			get { return docelowo; }
			set
			{
				docelowo = value;
				// "N" is kept, "P" and "Z" become "G", and anything else, null included, becomes
				// "F"; for example, "X" is stored as "F".
				if (docelowo != "N")
				{
					if (docelowo == "P" || docelowo == "Z")
						docelowo = "G";
					else
						docelowo = "F";
				}
			}
		}

		public int LoginId = 0;

		public int DostawcaId = 0;

		public void BrakArtykulu()
		{
			IloscSprzedazna = -2;
			IloscZamowionaMP = -2;
			IloscZamowionaPH = -2;
			IloscDoZamowieniaMP = -2;
			// While NieZmieniajCen is true these price and VAT assignments are ignored, but the
			// quantities and stock are still set. CenaDetPLN and CenaKontrPLN are never touched.
			CenaDetaliczna = -2;
			CenaKontrahent = -2;
			Vat = -2;
			StanLokalnyPH = -2;
			StanCentralnyPH = -2;
		}

		public void ArtykulNieaktywny()
		{
			IloscSprzedazna = -1;
			IloscZamowionaMP = -1;
			IloscZamowionaPH = -1;
			IloscDoZamowieniaMP = -1;
			CenaDetaliczna = -1;
			CenaKontrahent = -1;
			Vat = -1;
			StanLokalnyPH = -1;
			StanCentralnyPH = -1;
		}

		public void Zeruj()
		{
			IloscSprzedazna = 0;
			IloscZamowionaMP = 0;
			IloscZamowionaPH = 0;
			IloscDoZamowieniaMP = 0;
			CenaDetaliczna = 0;
			CenaKontrahent = 0;
			Vat = 0;
			StanLokalnyPH = 0;
			StanCentralnyPH = 0;
		}

		public string ZwrocWierszStanCenyPH()
		{
            // A non-empty block code becomes the leading field; otherwise the row starts with the
            // local stock. For example, Blokada "Z", stocks 5 and 12, prices 10.5 and 8, and VAT
            // 23 give "Z|5|12|10.5|8|23".
            string wiersz = Blokada;
            if (Blokada != 
                "")
            {
                wiersz = wiersz + "|";
            }
			
			// ToString follows the current culture, and replacing the comma forces a dot as the
			// decimal separator.
			wiersz = wiersz + StanLokalnyPH.ToString().Replace(',', '.') + "|"
				+ StanCentralnyPH.ToString().Replace(',', '.') + "|"
				+ CenaDetaliczna.ToString().Replace(',', '.') + "|"
				+ CenaKontrahent.ToString().Replace(',', '.') + "|"
				+ Vat.ToString().Replace(',', '.');
			// The four replacement fields are appended only when NrCyvedorZastepnika is set.
			// Readers must therefore accept both line lengths.
			wiersz += DodajZastepnikDoWiersza();
			WierszOdpowiedz = wiersz;
			return  wiersz;
		}

		public PriceAndQuantityElemContract ZwrocWierszStanCenyAPI(List<StockQuantity> stockQuantity)
		{
			var przekazanaPozycja = new PriceAndQuantityElemContract();
			
			przekazanaPozycja.NrCyvedor = this.NrCyvedor;

            // Sentinels are matched on their text; the values set by ArtykulNieaktywny and
            // BrakArtykulu print as "-1" and "-2".
            if (this.CenaDetaliczna.ToString() == "-1")
            {
				przekazanaPozycja.Error = "ArticleInactive";
				return przekazanaPozycja;
			}

			if (this.CenaDetaliczna.ToString() == "-2")
			{
				przekazanaPozycja.Error = "ArticleNotFound";
				return przekazanaPozycja;
			}
			
			// Reached only for a real article. Availability comes from the caller, not from
			// StanLokalnyPH or StanCentralnyPH.
			przekazanaPozycja.RetailPrice = this.CenaDetaliczna;
			przekazanaPozycja.Price = this.CenaKontrahent;
			przekazanaPozycja.VatRate = this.Vat;
			przekazanaPozycja.Replacement = (NrCyvedorZastepnika != "") ? new PriceAndQuantityElemReplacement
			{
				NrCyvedor = this.NrCyvedorZastepnika,
				Prefiks = this.PrefiksZast,
				Indeks = this.IndeksZast,
				Name = this.NazwaZast
			} : null;
			przekazanaPozycja.Availability = stockQuantity;
			return przekazanaPozycja;
		}

		public string ZwrocWierszStanCenyMP()
		{
			string wiersz = Blokada;
			if (Blokada != "")
			{
				wiersz = wiersz + "|";
			}
			// Unlike the PH row, this row has no central stock field.
			wiersz = wiersz + StanLokalnyPH.ToString().Replace(',', '.') + "|"
							+ CenaDetaliczna.ToString().Replace(',', '.') + "|"
							+ CenaKontrahent.ToString().Replace(',', '.') + "|"
							+ Vat.ToString().Replace(',', '.');
			wiersz += DodajZastepnikDoWiersza();

			// A positive SkontoGodzina adds a "U" pair after the replacement fields, so 2.5
			// appends "|U|2.5"; zero or a negative value adds nothing.
			if (SkontoGodzina > 0)
			{
				wiersz = wiersz + "|U|" + SkontoGodzina.ToString().Replace(',', '.');
			}

			WierszOdpowiedz = wiersz;
			return wiersz; }

		/// <summary>
		/// Returns either an empty string or four fields, each led by a pipe, so callers append it
		/// directly to a row that does not end in a pipe.
		/// </summary>
		private string DodajZastepnikDoWiersza()
		{
			string wiersz = "";

			if (NrCyvedorZastepnika != "")
			{
				wiersz = "|" + NrCyvedorZastepnika
							+ "|" + PrefiksZast
							+ "|" + IndeksZast
							+ "|" + NazwaZast;
			}

			return wiersz;
		}

		public string ZwrocWierszZapytanieZamowienie()
		{
			// Uses IloscZamawiana and the raw docelowo field. The quantity is not comma-replaced,
			// so its decimal separator follows the current culture.
			return (NrCyvedor + "|" + IloscZamawiana.ToString() + "|" + docelowo);
		}

		public string ZwrocWierszZapytanieZamowieniePrzekierowanie()
		{
			// When a replacement number is set, it is ordered instead of the original, and the
			// destination is always "F"; for example, replacement "X1" with quantity 3.5 gives
			// "X1|3.5|F".
			return (((NrCyvedorZastepnika == "") ? NrCyvedor : NrCyvedorZastepnika) + "|" + IloscDoZamowieniaMP.ToString().Replace(',', '.') + "|F");
		}

		public string ZwrocWierszZapytanieZamowienieOnlineSuppliers()
		{
			return (((NrCyvedorZastepnika == "") ? NrCyvedor : NrCyvedorZastepnika) + "|" + 
				IloscDoZamowieniaMP.ToString().Replace(',', '.') + "|F");
		}

		public string ZwrocWierszZamowieniePH() 
		{
			// Fields in order are retail price, customer price, VAT, PH ordered, MP ordered, MP to
			// order and sellable quantity, followed by the optional replacement fields. Vat alone
			// skips the comma replacement.
			string wiersz = CenaDetaliczna.ToString().Replace(',','.') + "|"
						  + CenaKontrahent.ToString().Replace(',', '.') + "|"
						  + Vat.ToString() + "|"
						  + IloscZamowionaPH.ToString().Replace(',', '.') + "|"
						  + IloscZamowionaMP.ToString().Replace(',', '.') + "|"
						  + IloscDoZamowieniaMP.ToString().Replace(',', '.') + "|"
						  + IloscSprzedazna.ToString().Replace(',', '.');
			wiersz += DodajZastepnikDoWiersza();

			WierszOdpowiedz = wiersz;
			return wiersz;
		}

		public string ZwrocWierszZamowienieMP()
		{
			string wiersz = CenaDetaliczna.ToString().Replace(',', '.') + "|"
						  + CenaKontrahent.ToString().Replace(',', '.') + "|"
						  + Vat.ToString() + "|"
						  + IloscZamowionaMP.ToString().Replace(',', '.') + "|"
						  + IloscSprzedazna.ToString().Replace(',', '.');
			wiersz += DodajZastepnikDoWiersza();

			WierszOdpowiedz = wiersz;
			return wiersz;
		}

		public string ZwrocWierszRollback()
		{
			// VAT is always written as "0", and no replacement fields are appended.
			string wiersz = CenaDetaliczna.ToString().Replace(',', '.') + "|"
						  + CenaKontrahent.ToString().Replace(',', '.') + "|"
						  + "0" + "|"
						  + IloscSprzedazna.ToString();

			WierszOdpowiedz = wiersz;
			return wiersz;
		}

		public string ZwrocWierszStanCenyFiliePH()
		{
			// Replacement fields are never appended here, and WierszOdpowiedz is left unchanged.
			return (StanyFiliePH + "|"
						+ CenaDetaliczna.ToString().Replace(',', '.') + "|"
						+ CenaKontrahent.ToString().Replace(',', '.') + "|"
						+ Vat.ToString());
		}

		/// <summary>
		/// Each row builder also overwrites the item's WierszOdpowiedz as a side effect.
		/// </summary>
		public static List<string> ZwrocListeStanCenyPH(List<CLZamowienie> lista_zam)
		{
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add(zam.ZwrocWierszStanCenyPH());
			}

			return Odpowiedz;
		}

		public static List<PriceAndQuantityElemContract> ZwrocListeStanCenyAPI(List<CLZamowienie> lista_zam)
		{
			List<PriceAndQuantityElemContract> Odpowiedz = new List<PriceAndQuantityElemContract>();
			// Stock is fetched once for the whole list and looked up by Lp. A line whose Lp is
			// missing from the dictionary makes the indexer throw.
			Dictionary<int, List<StockQuantity>> magazyny = new SVMagazyn().GetQuantityInEachStorehouse(lista_zam);

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add(zam.ZwrocWierszStanCenyAPI(magazyny[zam.Lp]));
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeStanCenyMP(List<CLZamowienie> lista_zam)
		{
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add(zam.ZwrocWierszStanCenyMP());
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeZamowieniePH(List<CLZamowienie> lista_zam)
		{
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add(zam.ZwrocWierszZamowieniePH());
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeZamowienieMP(List<CLZamowienie> lista_zam)
		{
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add(zam.ZwrocWierszZamowienieMP());
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeZamowieniePH_decorator(List<CLZamowienie> lista_zam, object ppo)
		{
			// The cast throws unless ppo is a PurchaseProductOnlineCommandExtension.
			// ProcessedPositionsWithIndex is read by position, so it needs at least as many
			// entries as the list, in the same order.
			PurchaseProductOnlineCommandExtension cppo = (PurchaseProductOnlineCommandExtension) ppo;

			int ite = 0;
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				// For example, a first tuple item of 7 and a PH row "10|8|23|..." give
				// "7|10|8|23|...".
				Odpowiedz.Add($"{cppo.ProcessedPositionsWithIndex[ite].Item1}|" + zam.ZwrocWierszZamowieniePH());
				ite++;
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeZamowienieMP_decorator(List<CLZamowienie> lista_zam, object ppo)
		{
			// Same pairing rule as the PH decorator, applied to MP rows.
			PurchaseProductOnlineCommandExtension cppo = (PurchaseProductOnlineCommandExtension)ppo;

			int ite = 0;
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add($"{cppo.ProcessedPositionsWithIndex[ite].Item1}|" + zam.ZwrocWierszZamowienieMP());
				ite++;
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeZapytanieZamowienie(List<CLZamowienie> lista_zam)
		{
			List<string> Odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				Odpowiedz.Add(zam.ZwrocWierszZapytanieZamowienie());
			}

			return Odpowiedz;
		}

		public static List<string> ZwrocListeZapytanieZamowieniePrzekierowanie(List<CLZamowienie> lista_zam, string guid)
		{
			List<string> odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				odpowiedz.Add(zam.ZwrocWierszZapytanieZamowieniePrzekierowanie());
			}

			// The trailer row is added after all items, even for an empty list, which then yields
			// only the GUID row.
			odpowiedz.Add("GUID|" + guid + "|G");

			return odpowiedz;
		}

		public static List<string> ZwrocListeZapytanieZamowieniOnlineSuppliers(List<CLZamowienie> lista_zam, string guid)
		{
			List<string> odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				odpowiedz.Add(zam.ZwrocWierszZapytanieZamowienieOnlineSuppliers());
			}

			odpowiedz.Add("GUID|" + guid + "|G");

			return odpowiedz;
		}

		public static List<string> ZwrocListeRollback(List<CLZamowienie> lista_zam)
		{
			List<string> odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				odpowiedz.Add(zam.ZwrocWierszRollback());
			}

			return odpowiedz;
		}

		public static List<string> ZwrocListeStanCenyFiliePH(List<CLZamowienie> lista_zam)
		{
			List<string> odpowiedz = new List<string>();

			foreach (var zam in lista_zam)
			{
				odpowiedz.Add(zam.ZwrocWierszStanCenyFiliePH());
			}

			return odpowiedz;
		}
	}
}
