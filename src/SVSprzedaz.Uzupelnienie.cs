using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Extensions;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;

namespace SelroTro.MotoDB
{
	/// <summary>
	/// Members of SVSprzedaz that the rest of the library calls: document totals, stock
	/// reservations, waiting lines, margins, corrections and cancellation.
	/// </summary>
	public partial class SVSprzedaz
	{
		/// <summary>dokument_sp.rodzaj values used by the reports.</summary>
		public enum DokumentRodzaj { Faktura = 'F', FakturaKorekta = 'K', Paragon = 'G', PozycjaKorekty = 'T' }

		/// <summary>dokument_sp.status values: issued, cancelled, in preparation.</summary>
		public enum DokumentStatus { NieAnulowany = 'W', Anulowany = 'S', Przygotowanie = 'Z' }

		private static DataTable Tabela(PgSqlConnection conn, string sql, params object[] nazwaWartosc)
		{
			var cmd = new PgSqlCommand(sql, conn);
			for (int i = 0; i + 1 < nazwaWartosc.Length; i += 2)
				cmd.Parameters.AddWithValue((string)nazwaWartosc[i], nazwaWartosc[i + 1] ?? DBNull.Value);
			var ds = new DataSet();
			new PgSqlDataAdapter(cmd).Fill(ds);
			return ds.Tables[0];
		}

		private static decimal Zaokr(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

		#region Podsumowanie dokumentu

		/// <summary>
		/// Sums the lines of a warehouse (mag_sp true, dokument_mag) or sales (dokument_sp) document
		/// into its netto and vat. A sales document also gets its VAT table (dokument_tabela_vat) per
		/// rate, in gross mode when its sposob_przelicz is 'G', net mode otherwise; a correction
		/// (rodzaj K/T) is summed as a correction of the document it corrects.
		/// </summary>
		public void PodsumujDokument(int docId, bool mag_sp, int sposobPodsumowania, int uzyt_id, PgSqlConnection conn)
		{
			PodsumujDokument(docId, mag_sp, sposobPodsumowania, false, uzyt_id, conn);
		}

		/// <summary>
		/// As the 5-argument form; with przeliczPozycje the VAT value stored on each line
		/// (pozycja.wartosc_vat) is recalculated as well.
		/// </summary>
		public void PodsumujDokument(int docId, bool mag_sp, int sposobPodsumowania, bool przeliczPozycje, int uzyt_id, PgSqlConnection conn)
		{
			try
			{
				var dok = Tabela(conn, mag_sp ? "select netto, vat, kurs, skonto, 'F' as sposob_przelicz, '' as rodzaj, 0 as id_powiazanego, status from dokument_mag where dokmag_id=:id"
											  : "select netto, vat, kurs, skonto, sposob_przelicz, rodzaj, id_powiazanego, status from dokument_sp where doksp_id=:id", "id", docId);
				if (dok.Rows.Count == 0)
					return;
				DataRow d = dok.Rows[0];
				string rodzaj = d["rodzaj"].ToString();
				if (!mag_sp && (rodzaj == "K" || rodzaj == "T") && d["id_powiazanego"].IsNotEmpty() && d["id_powiazanego"].ToInt() > 0)
				{
					new SVPozycje().PodsumujKorekte(docId, d["id_powiazanego"].ToInt(), uzyt_id, conn);
					return;
				}

				bool brutto = d["sposob_przelicz"].ToString() == "G";
				decimal skonto = mag_sp ? 1m : 1m - (d["skonto"].IsNotEmpty() ? d["skonto"].ToDecimal() : 0m) / 100m;
				decimal kurs = d["kurs"].IsNotEmpty() && d["kurs"].ToDecimal() != 0 ? d["kurs"].ToDecimal() : 1m;

				var poz = Tabela(conn, "select p.cena, p.ilosc, sv.procent_vat from pozycja p join s_stawka_vat sv on sv.nr_stawki_vat=p.nr_stawki_vat where p.status <> 'S' and p."
										+ (mag_sp ? "dokmag_id" : "doksp_id") + "=:id", "id", docId);
				var stawki = new SortedDictionary<decimal, decimal>();
				foreach (DataRow r in poz.Rows)
				{
					decimal pv = r["procent_vat"].ToDecimal(), cena = r["cena"].ToDecimal(), il = r["ilosc"].ToDecimal();
					decimal wart = brutto ? Zaokr(Zaokr(cena * skonto * (1 + pv / 100m)) * il) : Zaokr(Zaokr(cena * skonto) * il);
					stawki[pv] = (stawki.TryGetValue(pv, out var s) ? s : 0m) + wart;
				}

				decimal netto = 0, vat = 0;
				if (!mag_sp)
					conn.Execute("delete from dokument_tabela_vat where doksp_id=:did", new { did = docId });
				foreach (var st in stawki)
				{
					decimal n, v, b;
					if (brutto) { b = st.Value; n = Zaokr(b / (1 + st.Key / 100m)); v = b - n; }
					else { n = st.Value; v = Zaokr(n * st.Key / 100m); b = n + v; }
					netto += n; vat += v;
					if (!mag_sp)
					{
						decimal npln = Zaokr(n * kurs), vpln = Zaokr(v * kurs);
						conn.Execute(@"insert into dokument_tabela_vat(doksp_id, kurs, procent_vat, netto_wal, vat_wal, brutto_wal, netto_pln, vat_pln, brutto_pln)
							values (:doksp_id, :kurs, :procent_vat, :netto_wal, :vat_wal, :brutto_wal, :netto_pln, :vat_pln, :brutto_pln)",
							new { doksp_id = docId, kurs, procent_vat = st.Key, netto_wal = n, vat_wal = v, brutto_wal = b, netto_pln = npln, vat_pln = vpln, brutto_pln = npln + vpln });
					}
				}

				string tabela = mag_sp ? "dokument_mag" : "dokument_sp", klucz = mag_sp ? "dokmag_id" : "doksp_id";
				conn.Execute("update " + tabela + " set netto=:netto, vat=:vat where " + klucz + "=:id", new { netto, vat, id = docId });
				var zmiany = new List<string>();
				decimal nettoPop = d["netto"].IsNotEmpty() ? d["netto"].ToDecimal() : 0m, vatPop = d["vat"].IsNotEmpty() ? d["vat"].ToDecimal() : 0m;
				if (nettoPop != netto) zmiany.Add("netto=" + netto + "|" + nettoPop);
				if (vatPop != vat) zmiany.Add("vat=" + vat + "|" + vatPop);

				if (przeliczPozycje)
					conn.Execute("update pozycja p set wartosc_vat=round(round(p.cena*:sk,2)*p.ilosc*(select procent_vat from s_stawka_vat sv where sv.nr_stawki_vat=p.nr_stawki_vat)/100,2) where p.status <> 'S' and p." + klucz + "=:id",
						new { sk = skonto, id = docId });
				if (zmiany.Count > 0)
					new SVHistoria().ZapiszWHistorii(uzyt_id, mag_sp ? "DOKUMENT_MAG" : "DOKUMENT_SP", docId, zmiany, conn);
			}
			catch (Exception ex)
			{
				new SVLog().ZapiszBlad("PodsumujDokument", "dok_id=" + docId + ", mag_sp=" + mag_sp, ex);
				throw;
			}
		}

		/// <summary>Ids of the WZ documents whose lines are on the given invoice.</summary>
		public List<int> PobierzListeWZPoNumerzeFA(int doksp_id)
		{
			using (var conn = GetConnectionPostG())
				return conn.Query<int>(@"select distinct dm.dokmag_id from pozycja p join dokument_mag dm on dm.dokmag_id=p.dokmag_id
					where p.doksp_id=:did and dm.rodzaj='W' order by dm.dokmag_id", new { did = doksp_id }).ToList();
		}

		#endregion

		#region Znaczniki i powiązania pozycji

		/// <summary>True when regeneration (twin line) control is switched on in ustawienia.kontrola_reg.</summary>
		public bool SprawdzKontroleReg(PgSqlConnection conn)
		{
			object w = new PgSqlCommand("select kontrola_reg from ustawienia limit 1", conn).ExecuteScalar();
			return w != null && w != DBNull.Value && w.ToString() == "T";
		}

		/// <summary>Links a line to its regeneration (twin) line through pozycja.reg_id.</summary>
		internal void OznaczRegIdNaPozycji(int poz_id, int poz_id_reg, PgSqlConnection conn)
		{
			conn.Execute("update pozycja set reg_id=:rid where poz_id=:pid", new { rid = poz_id_reg, pid = poz_id });
		}

		/// <summary>Sets (lada true) or clears the shop-counter flag (bit 2048) on a line.</summary>
		internal void UstawZnacznikLadaNaPozycji(int poz_id, bool lada, PgSqlConnection conn)
		{
			int bit = (int)ZnacznikPozycja.LADA;
			conn.Execute(lada ? "update pozycja set znacznik=(coalesce(znacznik,0) | " + bit + ") where poz_id=:pid"
							  : "update pozycja set znacznik=(coalesce(znacznik,0) & ~" + bit + ") where poz_id=:pid", new { pid = poz_id });
		}

		/// <summary>Marks a line whose article name was changed by the customer's order (bit 8).</summary>
		internal void OznaczZmianaNazwyNaPozycji(int poz_id, PgSqlConnection conn)
		{
			conn.Execute("update pozycja set znacznik=(coalesce(znacznik,0) | 8) where poz_id=:pid", new { pid = poz_id });
		}

		/// <summary>Sets the temporary unlock flag (bit 4 of znacznik_mag) on a reservation.</summary>
		internal void UstawOdblokCzasoweNaRezerwacji(int dokmag_id, PgSqlConnection conn)
		{
			conn.Execute("update dokument_mag set znacznik_mag=(coalesce(znacznik_mag,0) | 4) where dokmag_id=:did", new { did = dokmag_id });
		}

		/// <summary>Records which lines were added for an xParts basket (guid).</summary>
		internal void ZapiszPowiazaniePozycjaGuidXParts(PgSqlConnection conn, List<int> pozIds, string guid)
		{
			foreach (int poz in pozIds)
				conn.Execute("insert into pozycja_guid_xparts(poz_id, guid) values (:poz, :guid)", new { poz, guid });
		}

		/// <summary>Article prefixes whose purchase price is not checked against the customer price.</summary>
		public List<string> OdczytajPrefiksyBezKontroliCeny(PgSqlConnection conn)
		{
			return conn.Query<string>("select prefiks from s_prefiks where bez_kontroli_ceny='T'").ToList();
		}

		/// <summary>
		/// Records a reservation line (or the part of it) that was deleted: ilosc 0 records the whole
		/// line, a positive ilosc that quantity; a negative one (a raise) records nothing.
		/// </summary>
		internal void ZapiszSkasowanaPozycjeRez(int poz_id, int uzyt_id, decimal ilosc, PgSqlConnection conn)
		{
			if (ilosc < 0)
				return;
			conn.Execute(@"insert into pozycja_skasowana_rez(poz_id, art_id, ilosc, dokmag_id, kontr_id, uzyt_id, uzyt_id_skasowal, data_skasowania)
				select p.poz_id, p.art_id, case when :ilosc = 0 then p.ilosc else :ilosc end, p.dokmag_id, dm.kontr_id, p.uzyt_id, :uzyt, current_timestamp
				from pozycja p left join dokument_mag dm on dm.dokmag_id=p.dokmag_id where p.poz_id=:pid", new { ilosc, uzyt = uzyt_id, pid = poz_id });
		}

		/// <summary>
		/// Adds one deposit-note item (nota_pozycja, status 'W') per whole unit for each line of the
		/// document whose article carries a deposit (artykul.kaucja) and has no note items yet.
		/// </summary>
		internal void UtworzPozycjeNotyKaucyjnej(int dokmag_id, PgSqlConnection conn)
		{
			var poz = Tabela(conn, @"select p.poz_id, p.ilosc, a.kaucja from pozycja p join artykul a on a.art_id=p.art_id
				where p.dokmag_id=:did and coalesce(a.kaucja,0) > 0 and p.status <> 'S'
				and not exists (select 1 from nota_pozycja np where np.poz_id=p.poz_id)", "did", dokmag_id);
			var sd = new SVDostawa();
			foreach (DataRow r in poz.Rows)
				sd.UtworzPozycjeNotyPrzyDostawie(r["poz_id"].ToInt(), r["ilosc"].ToDecimal(), r["kaucja"].ToDecimal(), conn);
		}

		#endregion

		#region Marża

		/// <summary>
		/// Stores margin and markup (percent, MarginCalculator) on a line: net selling price in the
		/// home currency (after the sales document's cash discount) against the purchase price.
		/// </summary>
		internal void ZapiszMarzeNaPozycji(int poz_id, PgSqlConnection conn)
		{
			var r = Tabela(conn, @"select p.cena, coalesce(dm.kurs, ds.kurs, 1) as kurs, coalesce(ds.skonto,0) as skonto
				from pozycja p left join dokument_mag dm on dm.dokmag_id=p.dokmag_id left join dokument_sp ds on ds.doksp_id=p.doksp_id
				where p.poz_id=:pid", "pid", poz_id);
			if (r.Rows.Count == 0)
				return;
			decimal zakup = new Sprzedaz.PurchasePriceRepository(conn).QueryEntryPurchasePrice(poz_id);
			decimal sprzedaz = Zaokr(r.Rows[0]["cena"].ToDecimal() * (1 - r.Rows[0]["skonto"].ToDecimal() / 100m) * r.Rows[0]["kurs"].ToDecimal());
			var mc = new SelroTro.Ogolne.Sales.MarginCalculator();
			conn.Execute("update pozycja set marza_wz=:m, narzut_wz=:n where poz_id=:pid",
				new { m = mc.CalculateMargin(zakup, sprzedaz), n = mc.CalculateMarkUp(zakup, sprzedaz), pid = poz_id });
		}

		/// <summary>
		/// Recalculates the margins of all lines of a document: rodzaj "F" means a sales document
		/// (dokument_sp, whose marza and narzut are then stored too), any other a warehouse document.
		/// </summary>
		internal void ObliczMarzeDokumentu(int dok_id, int uzyt_id, string rodzaj, PgSqlConnection conn)
		{
			bool sp = rodzaj == "F";
			var poz = conn.Query<int>("select poz_id from pozycja where status <> 'S' and " + (sp ? "doksp_id" : "dokmag_id") + "=:id", new { id = dok_id }).ToList();
			foreach (int p in poz)
				ZapiszMarzeNaPozycji(p, conn);
			if (!sp || poz.Count == 0)
				return;
			var sumy = Tabela(conn, @"select coalesce(sum(round(p.cena*(1-coalesce(d.skonto,0)/100)*d.kurs,2)*p.ilosc),0) as sprzedaz,
				coalesce(sum(p.srednia_cena_zakupu*p.ilosc),0) as zakup
				from pozycja p join dokument_sp d on d.doksp_id=p.doksp_id where p.status <> 'S' and p.doksp_id=:id", "id", dok_id).Rows[0];
			var mc = new SelroTro.Ogolne.Sales.MarginCalculator();
			decimal s = sumy["sprzedaz"].ToDecimal(), z = sumy["zakup"].ToDecimal();
			conn.Execute("update dokument_sp set marza=:m, narzut=:n where doksp_id=:id", new { m = mc.CalculateMargin(z, s), n = mc.CalculateMarkUp(z, s), id = dok_id });
		}

		#endregion

		#region Rezerwacje

		/// <summary>
		/// Reserves an article on a reservation document: the quantity free in the warehouse
		/// (stan_calkowity - stan_rezerwacji - stan_wz; all of it with force_issue or for a service)
		/// becomes a line of dokmag_id and is added to stan_rezerwacji. With skads the part that is
		/// not in stock goes to a waiting line of the contractor (kontr_id above 0), also added to stan_rezerwacji. With check_reg
		/// the article's regeneration article is reserved too and linked through reg_id. Returns
		/// "poz_id|reserved quantity" and, when a waiting line was made, "poz_id|waiting quantity".
		/// </summary>
		internal string[] RezerwacjaArtykuluNaMagazynie(int art_id, int nr_magazynu, decimal ilosc, bool check_reg, bool force_issue, int kontr_id,
			decimal cena, decimal cena_pln, int dokmag_id, int nr_waluty, decimal rabat, char sztywna_cena, int uzyt_id, char docelowo,
			string zmieniona_nazwa, int filia_id, string symbol_waluty, int sposob_podsumowania, bool skads, int skad,
			bool mamZablokowanyWiersz, bool czyPowstalyZKonwersji, decimal kurs, bool konieczneZablokowanyMagazyn, PgSqlConnection conn,
			decimal cena_bez_wyprzedazy = -1m, string uwagi = null)
		{
			var art = Tabela(conn, "select nr_stawki_vat, regeneracja_id, rodzaj, podstawowa_cena_zbytu from artykul where art_id=:aid", "aid", art_id);
			if (art.Rows.Count == 0)
				throw new Exception("Brak artykułu art_id=" + art_id);
			DataRow a = art.Rows[0];
			bool usluga = a["rodzaj"].ToString() == "U";
			var mag = Tabela(conn, "select stan_calkowity, stan_rezerwacji, stan_wz, cena_zakupu_srednia from magazyn where art_id=:aid and nr_magazynu=:nrm"
				+ (mamZablokowanyWiersz ? "" : " for update"), "aid", art_id, "nrm", nr_magazynu);
			if (mag.Rows.Count == 0 && konieczneZablokowanyMagazyn)
				throw new Exception("Brak artykułu art_id=" + art_id + " w magazynie " + nr_magazynu);
			decimal wolne = 0, srednia = 0;
			if (mag.Rows.Count > 0)
			{
				DataRow m = mag.Rows[0];
				wolne = m["stan_calkowity"].ToDecimal() - m["stan_rezerwacji"].ToDecimal() - m["stan_wz"].ToDecimal();
				srednia = m["cena_zakupu_srednia"].IsNotEmpty() ? m["cena_zakupu_srednia"].ToDecimal() : 0m;
			}
			// taken from stock without the stock's trailing zeros (2, not 2.0000), like the order's own quantity
			decimal iloscRez = force_issue || usluga ? ilosc : Math.Max(0m, Math.Min(ilosc, wolne)) / 1.0000000000000000000000000000m;
			int nrVat = a["nr_stawki_vat"].ToInt();
			decimal cenaBezWyp = cena_bez_wyprzedazy < 0 ? cena : cena_bez_wyprzedazy;
			var svp = new SVPozycje();
			int pozId = 0;
			if (iloscRez > 0)
			{
				pozId = svp.UtworzNowaPozycje(dokmag_id, art_id, -1, iloscRez, iloscRez, cena, nrVat, rabat, sztywna_cena, -1m, DateTime.MinValue, -1,
					uzyt_id, -1, 'O', docelowo, zmieniona_nazwa ?? "", 'W', nr_magazynu, 0, -1m, uwagi ?? "", -1m, -1m, srednia, cenaBezWyp, conn);
				if (!usluga)
					conn.Execute("update magazyn set stan_rezerwacji=stan_rezerwacji + :ile where nr_magazynu=:nrm and art_id=:aid", new { ile = iloscRez, nrm = nr_magazynu, aid = art_id });
			}
			var wynik = new List<string> { pozId + "|" + iloscRez };
			decimal reszta = ilosc - iloscRez;
			if (skads && reszta > 0 && kontr_id > 0)
			{
				int dokOczek = JezeliNieIstniejeDokumentOczekujacyToStworzGo(uzyt_id, kontr_id, nr_waluty, nr_magazynu, filia_id, conn);
				int pozOczek = svp.UtworzNowaPozycje(dokOczek, art_id, -1, reszta, 0m, cena, nrVat, rabat, sztywna_cena, -1m, DateTime.MinValue, -1,
					uzyt_id, -1, 'O', docelowo, zmieniona_nazwa ?? "", 'W', nr_magazynu, 0, -1m, uwagi ?? "", -1m, -1m, srednia, cenaBezWyp, conn);
				conn.Execute("update magazyn set stan_rezerwacji=stan_rezerwacji + :ile where nr_magazynu=:nrm and art_id=:aid", new { ile = reszta, nrm = nr_magazynu, aid = art_id });
				wynik.Add(pozOczek + "|" + reszta);
			}
			if (check_reg && pozId > 0 && a["regeneracja_id"].IsNotEmpty() && a["regeneracja_id"].ToInt() > 0 && SprawdzKontroleReg(conn))
			{
				int regArt = a["regeneracja_id"].ToInt();
				var reg = Tabela(conn, "select podstawowa_cena_zbytu, nazwa from artykul where art_id=:aid", "aid", regArt);
				decimal cenaReg = reg.Rows.Count > 0 && reg.Rows[0]["podstawowa_cena_zbytu"].IsNotEmpty() ? reg.Rows[0]["podstawowa_cena_zbytu"].ToDecimal() : 0m;
				string[] r = RezerwacjaArtykuluNaMagazynie(regArt, nr_magazynu, iloscRez, false, true, kontr_id, cenaReg, cenaReg, dokmag_id, nr_waluty, 0m, 'N', uzyt_id, docelowo,
					reg.Rows.Count > 0 ? reg.Rows[0]["nazwa"].ToString() : "", filia_id, symbol_waluty, sposob_podsumowania, false, skad, mamZablokowanyWiersz, czyPowstalyZKonwersji, kurs, false, conn);
				OznaczRegIdNaPozycji(pozId, int.Parse(r[0].Split('|')[0]), conn);
			}
			return wynik.ToArray();
		}

		/// <summary>The reservation of one article described by a parameter object (IRezerwacjaRepozytorium).</summary>
		internal SelroTro.Ogolne.Abstractions.Sprzedaz.Results.RezerwacjaArtykuluNaMagazynieResult RezerwacjaArtykuluNaMagazynie(
			SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters.RezerwacjaArtykuluNaMagazynieParams p, PgSqlConnection conn)
		{
			string[] w = RezerwacjaArtykuluNaMagazynie(p.ArtykulId, p.NrMagazynu, p.Ilosc, true, false, p.KontrahentId, p.CenaNetto, p.CenaNettoWalutaDomyslna,
				p.RezerwacjaId, p.NrWalutyRezerwacji, p.Rabat, 'N', p.UzytkownikId, (char)p.DocelowyTypDokumentuSprzedazy, p.NazwaArtykulu, p.FiliaId, "",
				CLOgolne.SposobPodsumowania, true, 0, false, false, 0m, false, conn);
			string[] rez = w[0].Split('|');
			return new SelroTro.Ogolne.Abstractions.Sprzedaz.Results.RezerwacjaArtykuluNaMagazynieResult
			{
				PozycjaId = int.Parse(rez[0]),
				PozycjaIlosc = decimal.Parse(rez[1]),
				PozycjaOczekujacaId = w.Length > 1 ? int.Parse(w[1].Split('|')[0]) : 0
			};
		}

		/// <summary>
		/// Releases stock booked for lines given as "art_id|nr_magazynu|ilosc|rodzaj|..." (the form
		/// ZbudujStringDoListy builds): rodzaj 'W' (a line of an issue document) lowers stan_wz, any
		/// other (a reservation line deleted or corrected) stan_rezerwacji. With analizuj_oczekujace
		/// the waiting lines are then checked for coverage again.
		/// </summary>
		internal void UsunRezerwacjeArtykuluNaMagazynie(string[] artykuly, int uzyt_id, int sposob_podsumowania, int filia_id, bool analizuj_oczekujace, PgSqlConnection conn)
		{
			foreach (string wiersz in artykuly)
			{
				string[] pola = wiersz.Split('|');
				decimal ilosc = decimal.Parse(pola[2].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
				if (ilosc == 0)
					continue;
				string kolumna = pola.Length > 3 && pola[3] == "W" ? "stan_wz" : "stan_rezerwacji";
				conn.Execute("update magazyn set " + kolumna + "=" + kolumna + " - :ilosc where art_id=:aid and nr_magazynu=:nrm",
					new { ilosc, aid = int.Parse(pola[0]), nrm = int.Parse(pola[1]) });
			}
			if (analizuj_oczekujace)
				AnalizujStatusOczekujacych(filia_id, conn);
		}

		/// <summary>
		/// Moves the stock of a new issue document's lines from reserved to issued
		/// (stan_rezerwacji down, stan_wz up), per article and warehouse.
		/// </summary>
		internal void PrzeniesStanRezNaStanWZ(int dokmag_id, int uzyt_id, int sposob_podsumowania, int filia_id, PgSqlConnection conn)
		{
			var poz = Tabela(conn, @"select p.art_id, coalesce(p.nr_magazynu_poz, dm.nr_magazynu) as nr_magazynu, sum(p.ilosc) as ilosc
				from pozycja p join dokument_mag dm on dm.dokmag_id=p.dokmag_id join artykul a on a.art_id=p.art_id
				where p.dokmag_id=:did and p.status <> 'S' and a.rodzaj <> 'U' group by p.art_id, coalesce(p.nr_magazynu_poz, dm.nr_magazynu)", "did", dokmag_id);
			foreach (DataRow r in poz.Rows)
				conn.Execute("update magazyn set stan_rezerwacji=stan_rezerwacji - :ilosc, stan_wz=stan_wz + :ilosc where art_id=:aid and nr_magazynu=:nrm",
					new { ilosc = r["ilosc"].ToDecimal(), aid = r["art_id"].ToInt(), nrm = r["nr_magazynu"].ToInt() });
		}

		/// <summary>
		/// The newest waiting document (dokument_mag rodzaj 'O') of the contractor in the branch and
		/// warehouse; when there is none a new one is created, numbered from the 'O' register.
		/// </summary>
		internal int JezeliNieIstniejeDokumentOczekujacyToStworzGo(int uzyt_id, int kontr_id, int nr_waluty, int nr_magazynu, int filia_id, PgSqlConnection conn)
		{
			int? dok = conn.ExecuteScalar<int?>("select max(dokmag_id) from dokument_mag where rodzaj='O' and kontr_id=:k and filia_id=:f and nr_magazynu=:m",
				new { k = kontr_id, f = filia_id, m = nr_magazynu });
			if (dok.HasValue && dok.Value > 0)
				return dok.Value;
			string numer = PobierzNumer('O', filia_id, conn);
			return new SVDokument().UtworzNowyDokumentMag('O', 'Z', numer, "", 'N', uzyt_id, 1m, kontr_id, 0m, 0m, nr_waluty, nr_magazynu, "", -1, "",
				'N', 'N', 0m, filia_id, "", ZnacznikDokMag.BRAK, 'N', conn);
		}

		private void AnalizujStatusOczekujacych(int filia_id, PgSqlConnection conn)
		{
			// Same coverage rule as the public AnalizujStatusOczekujacych, on the caller's connection.
			var oczek = Tabela(conn, @"select p.poz_id, p.art_id, p.ilosc, p.znacznik from dokument_mag dm, pozycja p
				where dm.dokmag_id=p.dokmag_id and dm.filia_id=:f and dm.rodzaj='O' and (p.znacznik & 4)=0 order by p.data_modyfikacji", "f", filia_id);
			var pula = new Dictionary<int, decimal>();
			foreach (DataRow r in oczek.Rows)
			{
				int art = r["art_id"].ToInt();
				if (!pula.ContainsKey(art))
					pula[art] = conn.ExecuteScalar<decimal?>(@"select sum(s) from (select sum(ilosc_zamowiona - ilosc_zrealizowana) as s from pozycja_zamowienia zp, zamowienie z
						where art_id=:a and status='0' and zp.zam_id=z.zam_id and z.filia_id=:f and z.uzyt_id <> 2000
						union all select sum(ilosc) from pozycja_zamowienia zp, zamowienie z where art_id=:a and status='1' and zp.zam_id=z.zam_id
						and z.status_zamowienia in (0, 1, 2) and z.filia_id=:f and z.uzyt_id <> 2000) q", new { a = art, f = filia_id }) ?? 0m;
				decimal ilosc = r["ilosc"].ToDecimal();
				int znacznik = r["znacznik"].ToInt();
				znacznik = pula[art] - ilosc < 0 ? znacznik & 0xFFFD : znacznik | 2;
				pula[art] -= ilosc;
				conn.Execute("update pozycja set znacznik=:z where poz_id=:p", new { z = znacznik, p = r["poz_id"].ToInt() });
			}
		}

		#endregion

		#region Oczekujące i zamówienia PH

		/// <summary>Waiting lines for the given order lines, without a logged-in user.</summary>
		public bool ZalozRezerwacjeOczekujace(List<CLZamowienie> oczekujace, DataRow dr_kontr, bool odblok_gotowka, string uwagiMco, bool odbiorOsobisty)
		{
			return ZalozRezerwacjeOczekujace(oczekujace, dr_kontr, odblok_gotowka, uwagiMco, odbiorOsobisty, 0);
		}

		/// <summary>
		/// Puts each order line with IloscOczekujacychDoZalozenia above 0 as a waiting line on the
		/// contractor's waiting document (in the main warehouse of its branch) at the customer price,
		/// its quantity added to stan_rezerwacji.
		/// The new line id goes to PozId, and the line named by PozIdWiazanieOczek and the MM line
		/// PozIdMM get it in poz_id_oczek. All in one transaction; false (and nothing kept) on any error.
		/// </summary>
		public bool ZalozRezerwacjeOczekujace(List<CLZamowienie> oczekujace, DataRow dr_kontr, bool odblok_gotowka, string uwagiMco, bool odbiorOsobisty, int login_id, out int dokMagIdOczek)
		{
			dokMagIdOczek = 0;
			using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();
				try
				{
					dokMagIdOczek = ZalozRezerwacjeOczekujace(oczekujace, dr_kontr, odblok_gotowka, uwagiMco, odbiorOsobisty, login_id, conn);
					ts.Commit();
					return true;
				}
				catch (Exception ex)
				{
					ts.Rollback();
					dokMagIdOczek = 0;
					new SVLog().ZapiszBlad("ZalozRezerwacjeOczekujace", "kontr_id=" + dr_kontr["kontr_id"], ex);
					return false;
				}
			}
		}

		private int ZalozRezerwacjeOczekujace(List<CLZamowienie> oczekujace, DataRow dr_kontr, bool odblok_gotowka, string uwagiMco, bool odbiorOsobisty, int login_id, PgSqlConnection conn)
		{
			int kontr = dr_kontr["kontr_id"].ToInt(), filia = dr_kontr["filia_id"].ToInt(), waluta = dr_kontr["nr_waluty"].ToInt();
			int nrMag = new SVMagazyn().ZwrocGlownyMagazynFilii(filia, conn);
			var svp = new SVPozycje();
			int dok = 0;
			foreach (var zam in oczekujace.Where(z => z.IloscOczekujacychDoZalozenia > 0))
			{
				var art = Tabela(conn, "select art_id, nr_stawki_vat, nazwa from artykul where nr_cyvedor=:nc", "nc", zam.NrCyvedor);
				if (art.Rows.Count == 0)
					continue;
				if (dok == 0)
					dok = JezeliNieIstniejeDokumentOczekujacyToStworzGo(login_id, kontr, waluta, nrMag, filia, conn);
				int uzyt = zam.LoginId > 0 ? zam.LoginId : login_id;
				zam.PozId = svp.UtworzNowaPozycje(dok, art.Rows[0]["art_id"].ToInt(), -1, zam.IloscOczekujacychDoZalozenia, 0m, zam.CenaKontrahent,
					art.Rows[0]["nr_stawki_vat"].ToInt(), 0m, 'N', -1m, DateTime.MinValue, -1, uzyt, -1, 'O', zam.Docelowo[0], "", 'W', nrMag, 0, -1m,
					uwagiMco ?? "", -1m, -1m, 0m, zam.CenaKontrahent, conn);
				conn.Execute("update magazyn set stan_rezerwacji=stan_rezerwacji + :ile where nr_magazynu=:nrm and art_id=:aid", new { ile = zam.IloscOczekujacychDoZalozenia, nrm = nrMag, aid = art.Rows[0]["art_id"].ToInt() });
				if (zam.PozIdWiazanieOczek > 0 && zam.PozIdWiazanieOczek != zam.PozId)
					conn.Execute("update pozycja set poz_id_oczek=:o where poz_id=:p", new { o = zam.PozId, p = zam.PozIdWiazanieOczek });
				if (zam.PozIdMM > 0)
					PolaczPozycjeMMOczek(conn, zam.PozId, zam.PozIdMM);
			}
			if (dok > 0)
			{
				if (odblok_gotowka)
					UstawOdblokCzasoweNaRezerwacji(dok, conn);
				new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn)).ZaktualizujInformacjeDotyczaceOdbioruOsobistego(dok, odbiorOsobisty);
				PodsumujDokument(dok, true, CLOgolne.SposobPodsumowania, login_id, conn);
			}
			return dok;
		}

		/// <summary>
		/// Places a rep/internet order: a reservation for the contractor in the main warehouse of
		/// its branch, each line with IloscZamowionaMP (or else IloscZamawiana) reserved from the
		/// free stock at the customer price (IloscZamowionaPH), and the rest left to order from the
		/// supplier (IloscDoZamowieniaMP); the caller books the waiting lines for what the supplier
		/// sells. The basket guid is tied to the reservation in
		/// dokument_mag_koszyk. One transaction; false on any error.
		/// </summary>
		public bool ZlozZamowieniePH(List<CLZamowienie> zamowienia, DataRow dr_kontr, bool odblok_czas, string adres, string guid, string uwagiMco,
			bool odbiorOsobisty, List<CLZamowienie> zamowieniaOdpowiedz, bool wystawWz, List<Price> ceny)
		{
			using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();
				try
				{
					new SVCeny().PrzeliczCenyDlaKlienta(zamowienia, dr_kontr, true, ceny);
					int kontr = dr_kontr["kontr_id"].ToInt(), filia = dr_kontr["filia_id"].ToInt(), waluta = dr_kontr["nr_waluty"].ToInt();
					int nrMag = new SVMagazyn().ZwrocGlownyMagazynFilii(filia, conn);
					int login = zamowienia.Select(z => z.LoginId).FirstOrDefault();
					string uwagi = string.IsNullOrEmpty(adres) ? (uwagiMco ?? "") : ((uwagiMco ?? "") + " " + adres).Trim();
					int rez = UtworzNowaRezerwacje(filia, kontr, 'N', login, 1m, waluta, nrMag, -1, 'F', uwagi, conn);
					foreach (var zam in zamowienia)
					{
						decimal ilosc = zam.IloscZamowionaMP > 0 ? zam.IloscZamowionaMP : zam.IloscZamawiana;
						var art = Tabela(conn, "select art_id from artykul where nr_cyvedor=:nc", "nc", zam.NrCyvedor);
						if (ilosc <= 0 || art.Rows.Count == 0)
							continue;
						string[] w = RezerwacjaArtykuluNaMagazynie(art.Rows[0]["art_id"].ToInt(), nrMag, ilosc, true, false, kontr, zam.CenaKontrahent, zam.CenaKontrPLN,
							rez, waluta, 0m, 'N', zam.LoginId, zam.Docelowo[0], "", filia, "", CLOgolne.SposobPodsumowania, false, 0, false, false, 0m, false, conn);
						string[] r = w[0].Split('|');
						zam.IloscZamowionaPH = decimal.Parse(r[1]);
						if (int.Parse(r[0]) > 0)
							zam.PozIdWiazanieOczek = int.Parse(r[0]);
						// the shortfall is what the caller orders further from its supplier (MP)
						zam.IloscDoZamowieniaMP = ilosc - zam.IloscZamowionaPH;
					}
					if (odblok_czas)
						UstawOdblokCzasoweNaRezerwacji(rez, conn);
					new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn)).ZaktualizujInformacjeDotyczaceOdbioruOsobistego(rez, odbiorOsobisty);
					PodsumujDokument(rez, true, CLOgolne.SposobPodsumowania, login, conn);
					if (!string.IsNullOrEmpty(guid))
						conn.Execute("insert into dokument_mag_koszyk(guid, dokmag_rez_id, kontr_id) values (:guid, :rez, :kontr)", new { guid, rez, kontr });
					ts.Commit();
					return true;
				}
				catch (Exception ex)
				{
					ts.Rollback();
					new SVLog().ZapiszBlad("ZlozZamowieniePH", "guid=" + guid, ex);
					return false;
				}
			}
		}

		/// <summary>
		/// For a branch that orders from its parent branch: what the branch's own stock lacks
		/// (IloscDoZamowieniaMP) is put on a transfer (MM) in preparation, for the technical contractor
		/// drKontrTech, from the parent's main warehouse (its branch) to this branch's main warehouse;
		/// UtworzMMPrzygotowanie leaves the covered part in IloscOczekujacychDoZalozenia and the rest in
		/// IloscDoZamowieniaMP. The caller books the waiting lines, which links each MM line (PozIdMM)
		/// to its waiting line. False when a line got no MM line.
		/// </summary>
		public bool ZlozZamowieniePHFiliaNadrzedna(List<CLZamowienie> zamowienia, DataRow drKontrTech, bool odblok_czas, string adres, string guid,
			string uwagiMco, bool odbiorOsobisty, int kontr_id_techWiodaca, int filia_id)
		{
			var doMM = zamowienia.Where(z => z.IloscDoZamowieniaMP > 0).ToList();
			if (doMM.Count == 0)
				return true;
			using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();
				try
				{
					var svMag = new SVMagazyn();
					int filiaNadrz = drKontrTech["filia_id"].ToInt();
					int magZrodlo = svMag.ZwrocGlownyMagazynFilii(filiaNadrz, conn), magDocel = svMag.ZwrocGlownyMagazynFilii(filia_id, conn);
					new MaterialMovment.MaterialMovmentBase().UtworzMMPrzygotowanie(conn, magZrodlo, magDocel, filiaNadrz, filia_id, drKontrTech["kontr_id"].ToInt(), doMM, false,
						doMM[0].LoginId);
					if (doMM.Any(z => z.PozIdMM <= 0))
						throw new Exception("Nie utworzono pozycji MM dla wszystkich oczekujących");
					ts.Commit();
					return true;
				}
				catch (Exception ex)
				{
					ts.Rollback();
					new SVLog().ZapiszBlad("ZlozZamowieniePHFiliaNadrzedna", "guid=" + guid, ex);
					return false;
				}
			}
		}

		/// <summary>
		/// After a transfer for a branch order: a waiting line whose article has a regeneration
		/// article and no linked twin gets a waiting twin line (same quantity and document) linked
		/// through reg_id, when regeneration control is on.
		/// </summary>
		internal void CheckRegensInReservationsAndHandleUnattached(PgSqlConnection conn, int magZrodlowy, int magDocelowy, List<CLZamowienie> pozycje, int kontrId)
		{
			if (!SprawdzKontroleReg(conn))
				return;
			var svp = new SVPozycje();
			foreach (var z in pozycje.Where(p => p.PozId > 0))
			{
				var r = Tabela(conn, @"select p.dokmag_id, p.ilosc, p.uzyt_id, p.docelowo, p.nr_stawki_vat, a.regeneracja_id, ar.nazwa, ar.podstawowa_cena_zbytu
					from pozycja p join artykul a on a.art_id=p.art_id join artykul ar on ar.art_id=a.regeneracja_id where p.poz_id=:pid and p.reg_id is null", "pid", z.PozId);
				if (r.Rows.Count == 0)
					continue;
				DataRow d = r.Rows[0];
				decimal cena = d["podstawowa_cena_zbytu"].IsNotEmpty() ? d["podstawowa_cena_zbytu"].ToDecimal() : 0m;
				int reg = svp.UtworzNowaPozycje(d["dokmag_id"].ToInt(), d["regeneracja_id"].ToInt(), -1, d["ilosc"].ToDecimal(), 0m, cena, d["nr_stawki_vat"].ToInt(), 0m, 'N',
					-1m, DateTime.MinValue, -1, d["uzyt_id"].ToInt(), -1, 'O', d["docelowo"].ToString()[0], d["nazwa"].ToString(), 'W', magDocelowy, 0, -1m, "", -1m, -1m, 0m, cena, conn);
				OznaczRegIdNaPozycji(z.PozId, reg, conn);
			}
		}

		#endregion

		#region Wydanie, korekty i anulowanie

		/// <summary>
		/// Deletes lines of an issue document (WZ): their stock leaves stan_wz, their receipt sources give the stock back, the returned quantity
		/// is booked on the returns location (outputMagLokalizacja), the deletion is recorded in
		/// poz_skasowane_wzd_zd, and the WZ and the given sales documents are summed again. With
		/// zwolnijNumer a WZ left without lines is removed. Returns 0.
		/// </summary>
		internal int SkasujPozycjeWZ(int[] poz_ids, int[] doksp_ids, int dokmag_id, int sposob_podsumowania, int uzyt_id, int filia_id, bool zwolnijNumer,
			bool wyslijDoSerwera, PgSqlConnection connection, List<int> magLocations, out LokalizacjaZwroty[] outputMagLokalizacja)
		{
			var zwroty = new List<LokalizacjaZwroty>();
			var svp = new SVPozycje();
			if (poz_ids.Length > 0)
				ZapiszAdnotacjePozycjiWzdJakoSkasowana(connection, string.Join(",", poz_ids), uzyt_id);
			foreach (int poz in poz_ids)
			{
				var r = Tabela(connection, @"select p.art_id, p.ilosc, p.nr_magazynu_poz, p.poz_id_pz, a.rodzaj from pozycja p join artykul a on a.art_id=p.art_id where p.poz_id=:pid", "pid", poz);
				if (r.Rows.Count == 0)
					continue;
				DataRow d = r.Rows[0];
				decimal ilosc = d["ilosc"].ToDecimal();
				if (d["rodzaj"].ToString() != "U")
				{
					UsunRezerwacjeArtykuluNaMagazynie(new[] { ZbudujStringDoListy(d["art_id"].ToString(), d["nr_magazynu_poz"].ToString(), ilosc.ToString(System.Globalization.CultureInfo.InvariantCulture), "W", "0") },
						uzyt_id, sposob_podsumowania, filia_id, false, connection);
					int pozPz = d["poz_id_pz"].IsNotEmpty() ? d["poz_id_pz"].ToInt() : 0;
					var zrodlo = pozPz != 0 ? new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaDostawaWskazana, pozPz, poz)
											: new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaArtykulu, poz);
					var zwrot = new Lokalizacje.WarehouseReturnsLocalization(false).UpdateWarehouseReturnsLocalization(zrodlo, ilosc, connection, uzyt_id);
					if (zwrot != null)
						zwroty.Add(zwrot);
				}
				connection.Execute("delete from nota_pozycja where poz_id=:pid", new { pid = poz });
				svp.UsunZrodloSprzedazy(poz, connection);
				svp.UsunPozycje(poz, connection);
			}
			bool pusty = connection.ExecuteScalar<long>("select count(*) from pozycja where dokmag_id=:did", new { did = dokmag_id }) == 0;
			if (pusty && zwolnijNumer)
				connection.Execute("delete from dokument_mag where dokmag_id=:did", new { did = dokmag_id });
			else
				PodsumujDokument(dokmag_id, true, sposob_podsumowania, uzyt_id, connection);
			foreach (int dsp in doksp_ids.Where(x => x > 0).Distinct())
				PodsumujDokument(dsp, false, sposob_podsumowania, uzyt_id, connection);
			outputMagLokalizacja = zwroty.ToArray();
			return 0;
		}

		/// <summary>
		/// Takes the lines of a sales document (an MM with mm) off stock (not the lines bound for a receipt, docelowo 'D'): a goods line without
		/// sources is linked first-in-first-out to receipt lines with stock left (pozycja_zrodlo; throws when they do not cover it), a line
		/// that already has its sources (a return or shortage line) keeps them; each gets the weighted purchase price and its receipt line
		/// (poz_id_pz), and its quantity, held in stan_wz since its issue, leaves stan_calkowity and stan_wz. A line with sources and
		/// poz_id_pz is off stock already and is skipped.
		/// </summary>
		internal void ZdejmijPozycjeZeStanuIZapiszDostawe(int doksp_id, bool mm, int uzyt_id, PgSqlConnection conn)
		{
			var svp = new SVPozycje();
			var poz = Tabela(conn, @"select p.poz_id, p.art_id, p.ilosc, coalesce(p.nr_magazynu_poz, dm.nr_magazynu) as nr_magazynu,
				exists (select 1 from pozycja_zrodlo z where z.poz_id=p.poz_id) as ma_zrodla from pozycja p
				join artykul a on a.art_id=p.art_id left join dokument_mag dm on dm.dokmag_id=p.dokmag_id
				where p.doksp_id=:did and p.status='O' and a.rodzaj <> 'U' and coalesce(p.docelowo, '') <> 'D'
				and (p.poz_id_pz is null or not exists (select 1 from pozycja_zrodlo z where z.poz_id=p.poz_id))", "did", doksp_id);
			foreach (DataRow r in poz.Rows)
			{
				int pozId = r["poz_id"].ToInt(), art = r["art_id"].ToInt(), nrMag = r["nr_magazynu"].ToInt();
				decimal potrzeba = r["ilosc"].ToDecimal(), wartosc = 0m, ilosc = potrzeba;
				int pierwszaPz = 0;
				bool maZrodla = (bool)r["ma_zrodla"];
				var dostawy = maZrodla ? Tabela(conn, @"select z.pz_id as poz_id, z.ilosc as ilosc_na_stanie, z.data_pz as data_modyfikacji, p.cena*coalesce(dm.kurs,1) as cena
					from pozycja_zrodlo z join pozycja p on p.poz_id=z.pz_id left join dokument_mag dm on dm.dokmag_id=p.dokmag_id where z.poz_id=:pid order by z.pozzr_id", "pid", pozId)
					: Tabela(conn, @"select p.poz_id, p.ilosc_na_stanie, p.data_modyfikacji, p.cena*coalesce(dm.kurs,1) as cena from dokument_mag dm
					join pozycja p on dm.dokmag_id=p.dokmag_id and p.art_id=:aid and dm.rodzaj in ('P','B','A','4','(') and dm.nr_magazynu=:nrm
					where p.ilosc_na_stanie > 0 order by p.data_modyfikacji, p.poz_id", "aid", art, "nrm", nrMag);
				foreach (DataRow dst in dostawy.Rows)
				{
					if (potrzeba <= 0)
						break;
					decimal bierz = Math.Min(potrzeba, dst["ilosc_na_stanie"].ToDecimal());
					int pz = dst["poz_id"].ToInt();
					if (!maZrodla)
						svp.ZapiszZrodloSprzedazy(pozId, pz, dst["data_modyfikacji"].IsNotEmpty() ? dst["data_modyfikacji"].ToDateTime() : DateTime.Now, bierz, conn);
					wartosc += bierz * dst["cena"].ToDecimal();
					potrzeba -= bierz;
					if (pierwszaPz == 0) pierwszaPz = pz;
				}
				if (potrzeba > 0 && !maZrodla)
					throw new Exception("Brak dostaw dla pozycji poz_id=" + pozId + (mm ? " (MM)" : ""));
				conn.Execute("update pozycja set srednia_cena_zakupu=:sc, poz_id_pz=:pz where poz_id=:pid",
					new { sc = ilosc == 0 ? 0m : Math.Round(wartosc / ilosc, 4, MidpointRounding.AwayFromZero), pz = pierwszaPz, pid = pozId });
				conn.Execute("update magazyn set stan_calkowity=stan_calkowity - :ilosc, stan_wz=stan_wz - :ilosc where art_id=:aid and nr_magazynu=:nrm", new { ilosc, aid = art, nrm = nrMag });
			}
		}

		/// <summary>
		/// Creates a correction of doksp_id_koryg in preparation (status 'Z'): kind rodzaj, the
		/// corrected document's branch, discount and conversion method, with the given title text
		/// (tytul_korekty) and origin (pochodzenie_korekty). With zablokuj it is locked for editing by
		/// uzyt_id. Returns its id.
		/// </summary>
		internal int UtworzDokumentKorektaPrzygot(string rodzaj, int doksp_id_koryg, int kontr_id, int nr_waluty, decimal kurs, int id_tabeli_kursu,
			string uwagi, char drukowanie_uwag, int uzyt_id, int tytul_korekty_id, int nr_faktora, int nr_sposobu_platnosci, DateTime termin_platnosci,
			int sposob_podsumowania, string tytul_korekty, string pochodzenie_korekty, bool zablokuj, PgSqlConnection conn)
		{
			DataRow k = Tabela(conn, "select numer, filia_id, skonto, sposob_przelicz from dokument_sp where doksp_id=:did", "did", doksp_id_koryg).Rows[0];
			int id = new SVDokument().UtworzNowyDokumentSp(kontr_id, rodzaj + " PRZYGOTOWANIE", rodzaj[0], doksp_id_koryg, DateTime.Now, nr_waluty, kurs,
				k["skonto"].IsNotEmpty() ? k["skonto"].ToDecimal() : 0m, 0m, 0m, nr_sposobu_platnosci, termin_platnosci, 'N', uwagi, drukowanie_uwag, uzyt_id, nr_faktora,
				'Z', k["numer"].ToString(), id_tabeli_kursu, tytul_korekty_id, 0m, "", k["filia_id"].ToInt(), conn);
			conn.Execute("update dokument_sp set tytul_korekty=:t, pochodzenie_korekty=:p, sposob_przelicz=:s where doksp_id=:id",
				new { t = tytul_korekty, p = pochodzenie_korekty, s = k["sposob_przelicz"].ToString(), id });
			if (zablokuj)
				new SVDokument().ZablokujDokumentDoEdycji(id, rodzaj, uzyt_id, conn);
			return id;
		}

		/// <summary>
		/// Issues a full-return correction of a sales document: every line is corrected to quantity
		/// 0 from what is left after earlier corrections, the returned goods are booked on the
		/// returns location, and the correction gets its number ('K', or 'T' for a receipt 'G') and
		/// status 'W'. Returns the correction id as text, "" on error (logged).
		/// </summary>
		internal string WystawKorekte(int doksp_id, int sposob_podsumowania, int tytul_korekty_id, string uwagi, out int dokspIdKorekty, bool calosc,
			out LokalizacjaZwroty[] lokalizacjaZwroty, bool korektyZbiorcze, PgSqlConnection conn)
		{
			dokspIdKorekty = 0;
			lokalizacjaZwroty = null;
			try
			{
				DataRow d = Tabela(conn, "select * from dokument_sp where doksp_id=:did", "did", doksp_id).Rows[0];
				string rodzaj = d["rodzaj"].ToString() == "G" ? "T" : "K";
				int uzyt = d["uzyt_id"].IsNotEmpty() ? d["uzyt_id"].ToInt() : 0;
				int id = UtworzDokumentKorektaPrzygot(rodzaj, doksp_id, d["kontr_id"].ToInt(), d["nr_waluty"].ToInt(), d["kurs"].ToDecimal(),
					d["id_tabeli_kursu"].IsNotEmpty() ? d["id_tabeli_kursu"].ToInt() : -1, uwagi, 'N', uzyt, tytul_korekty_id, 0,
					d["nr_sposobu_platnosci"].IsNotEmpty() ? d["nr_sposobu_platnosci"].ToInt() : -1,
					d["termin_platnosci"].IsNotEmpty() ? d["termin_platnosci"].ToDateTime() : DateTime.Now, sposob_podsumowania, "Zwrot", korektyZbiorcze ? "Z" : "K", false, conn);
				var svp = new SVPozycje();
				var zwroty = new List<LokalizacjaZwroty>();
				foreach (int poz in conn.Query<int>("select poz_id from pozycja p where p.doksp_id=:did and p.status='O' and not exists (select 1 from pozycja r where r.reg_id=p.poz_id) order by p.poz_id", new { did = doksp_id }).ToList())
				{
					decimal cena, ilosc;
					if (!svp.ZwrocCeneIloscPoKorektach(poz, 0, out cena, out ilosc, true, conn) || ilosc <= 0 || !calosc)
						continue;
					svp.UtworzPozycjeKorekty(id, doksp_id, poz, 0m, cena, ilosc, uzyt, cena, ilosc, false, false, conn);
					var zwrot = new Lokalizacje.WarehouseReturnsLocalization(false).UpdateWarehouseReturnsLocalization(
						new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaArtykulu, poz), ilosc, conn, uzyt);
					if (zwrot != null)
						zwroty.Add(zwrot);
				}
				svp.PodsumujKorekte(id, doksp_id, uzyt, conn);
				string numer = PobierzNumer(rodzaj[0], d["filia_id"].ToInt(), conn);
				conn.Execute("update dokument_sp set numer=:n, status='W', data_wystawienia=current_timestamp where doksp_id=:id", new { n = numer, id });
				dokspIdKorekty = id;
				lokalizacjaZwroty = zwroty.ToArray();
				return id.ToString();
			}
			catch (Exception ex)
			{
				new SVLog().ZapiszBlad("WystawKorekte", "doksp_id=" + doksp_id, ex);
				return "";
			}
		}

		/// <summary>
		/// Cancels a sales document on the caller's connection: status 'S' and the cancelled flag
		/// (znacznik 4), remarks kept. Its lines leave it: a WZ line's stock leaves stan_wz and its receipt sources get it back, the warehouse documents they came from are
		/// freed and summed again, and with utworz_rezerwacje the goods are put back on a new
		/// reservation of the contractor (its ids are returned). For an invoice made from a receipt
		/// (faktura_paragonowa) the receipt is unlinked and keeps its lines.
		/// </summary>
		internal int[] AnulujDokumentSp(int doksp_id_anul, string numer, int kontr_id, string uwagi, int sposob_podsumowania, int filia_id,
			int uzyt_id, bool utworz_rezerwacje, bool faktura_paragonowa, PgSqlConnection conn)
		{
			DataRow d = Tabela(conn, "select status, nr_waluty, kurs, uwagi from dokument_sp where doksp_id=:did", "did", doksp_id_anul).Rows[0];
			var rezerwacje = new List<int>();
			if (faktura_paragonowa)
				conn.Execute("update dokument_sp set id_powiazanego=null, znacznik=(coalesce(znacznik,0) & ~2) where id_powiazanego=:did and rodzaj='G'", new { did = doksp_id_anul });
			else
			{
				var poz = Tabela(conn, @"select p.poz_id, p.art_id, p.ilosc, p.cena, p.rabat_procentowy, p.zmieniona_nazwa, p.sztywna_cena, p.docelowo, p.dokmag_id,
					coalesce(p.nr_magazynu_poz, dm.nr_magazynu) as nr_magazynu, dm.rodzaj as rodzaj_mag, a.rodzaj as rodzaj_art from pozycja p left join dokument_mag dm on dm.dokmag_id=p.dokmag_id
					left join artykul a on a.art_id=p.art_id where p.doksp_id=:did and p.status='O' order by p.poz_id", "did", doksp_id_anul);
				int rez = 0;
				foreach (DataRow r in poz.Rows)
				{
					if (r["rodzaj_mag"].ToString() == "W")
					{
						if (r["rodzaj_art"].ToString() != "U")
							UsunRezerwacjeArtykuluNaMagazynie(new[] { ZbudujStringDoListy(r["art_id"].ToString(), r["nr_magazynu"].ToString(), r["ilosc"].ToDecimal().ToString(System.Globalization.CultureInfo.InvariantCulture), "W", "0") },
								uzyt_id, sposob_podsumowania, filia_id, false, conn);
						new SVPozycje().UsunZrodloSprzedazy(r["poz_id"].ToInt(), conn);
					}
					if (!utworz_rezerwacje)
						continue;
					if (rez == 0)
					{
						rez = UtworzNowaRezerwacje(filia_id, kontr_id, 'N', uzyt_id, d["kurs"].ToDecimal(), d["nr_waluty"].ToInt(), r["nr_magazynu"].ToInt(), -1, 'F', "Anulowanie " + numer, conn);
						rezerwacje.Add(rez);
					}
					RezerwacjaArtykuluNaMagazynie(r["art_id"].ToInt(), r["nr_magazynu"].ToInt(), r["ilosc"].ToDecimal(), false, true, kontr_id, r["cena"].ToDecimal(), r["cena"].ToDecimal(),
						rez, d["nr_waluty"].ToInt(), r["rabat_procentowy"].ToDecimal(), r["sztywna_cena"].ToString()[0], uzyt_id, r["docelowo"].ToString()[0],
						r["zmieniona_nazwa"].ToString(), filia_id, "", sposob_podsumowania, false, 0, false, false, 0m, false, conn);
				}
				conn.Execute("update pozycja set status='S' where doksp_id=:did", new { did = doksp_id_anul });
				foreach (int dm in poz.Rows.Cast<DataRow>().Where(r => r["dokmag_id"].IsNotEmpty()).Select(r => r["dokmag_id"].ToInt()).Distinct())
				{
					conn.Execute("update dokument_mag set dok_sprzedazy='N', docelowo='N' where dokmag_id=:dm", new { dm });
					PodsumujDokument(dm, true, sposob_podsumowania, uzyt_id, conn);
				}
				foreach (int rz in rezerwacje)
					PodsumujDokument(rz, true, sposob_podsumowania, uzyt_id, conn);
			}
			conn.Execute("update dokument_sp set status='S', znacznik=(coalesce(znacznik,0) | 4), uwagi=:u where doksp_id=:did",
				new { u = string.IsNullOrEmpty(uwagi) ? d["uwagi"].ToString() : uwagi, did = doksp_id_anul });
			new SVHistoria().ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id_anul, new List<string> { "status=S|" + d["status"] }, conn);
			return rezerwacje.ToArray();
		}

		/// <summary>
		/// Books the goods of the cancelled document's lines that were issued on a WZ back on the
		/// returns location; the booked quantities are handed out.
		/// </summary>
		internal void ZapiszAnulowaneNaLokalizacjeZwroty(int doksp_id, int uzyt_id, PgSqlConnection conn, out LokalizacjaZwroty[] lokalizacjaZwroty)
		{
			var zwroty = new List<LokalizacjaZwroty>();
			var poz = Tabela(conn, @"select p.poz_id, p.ilosc from pozycja p join dokument_mag dm on dm.dokmag_id=p.dokmag_id join artykul a on a.art_id=p.art_id
				where p.doksp_id=:did and dm.rodzaj='W' and a.rodzaj <> 'U'", "did", doksp_id);
			foreach (DataRow r in poz.Rows)
			{
				var zwrot = new Lokalizacje.WarehouseReturnsLocalization(false).UpdateWarehouseReturnsLocalization(
					new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaArtykulu, r["poz_id"].ToInt()), r["ilosc"].ToDecimal(), conn, uzyt_id);
				if (zwrot != null)
					zwroty.Add(zwrot);
			}
			lokalizacjaZwroty = zwroty.ToArray();
		}

		#endregion

		#region Dokument sprzedaży w przygotowaniu

		/// <summary>
		/// Creates a sales document of kind rodzaj in preparation (status 'Z', "rodzaj PRZYGOTOWANIE"
		/// with its id) for the contractor, with the contractor's payment date.
		/// </summary>
		internal int UtworzDokumentSpPrzygotowanie(char rodzaj, int kontr_id, int nr_waluty, decimal kurs, int liczba_miejsc_po_przecinku, decimal skonto,
			int nr_sposobu_platnosci, DateTime termin_platnosci, char elektroniczny, string nr_zamowienia, char drukowanie_uwag, int uzyt_id, int nr_faktora,
			int id_tabeli_kursu, string uwagi, DateTime data_transakcji, int filia_id, int id_powiazanego, int sposob_podsumowania, PgSqlConnection conn,
			string nr_dok_powiazanego)
		{
			int id = new SVDokument().UtworzNowyDokumentSp(kontr_id, rodzaj + " PRZYGOTOWANIE", rodzaj, id_powiazanego, data_transakcji, nr_waluty,
				Math.Round(kurs, 4), skonto, 0m, 0m, nr_sposobu_platnosci, termin_platnosci, elektroniczny, uwagi ?? "", drukowanie_uwag,
				uzyt_id, nr_faktora, 'Z', nr_dok_powiazanego ?? nr_zamowienia ?? "", id_tabeli_kursu, -1, 0m, "", filia_id, conn);
			return id;
		}

		/// <summary>
		/// Attaches lines to a sales document and then lets each of their warehouse documents
		/// (dokmag_ids) take the link summary again.
		/// </summary>
		internal void PodepnijPozycjeDoSp(int[] poz_ids, int[] dokmag_ids, int doksp_id, string rodzaj, int sposob_podsumowania, bool przelicz, int uzyt_id, PgSqlConnection conn)
		{
			foreach (int p in poz_ids)
				conn.Execute("update pozycja set doksp_id=:ds where poz_id=:p", new { ds = doksp_id, p });
			var svp = new SVPozycje();
			foreach (int dm in dokmag_ids.Distinct())
				svp.AnalizujPodpieciePozycji(dm, 0, true, uzyt_id, conn);
		}

		/// <summary>
		/// Locks a contractor for editing by uzyt_id. Returns the name of the user already holding
		/// the lock, or "" when the lock was taken.
		/// </summary>
		public string ZablokujKontrahentaDoEdycji(int kontr_id, int uzyt_id)
		{
			using (var conn = GetConnectionPostG())
			{
				string kto = conn.ExecuteScalar<string>("select u.nazwisko_imie from uzytkownik u join kontrahent k on k.edycja_id=u.uzyt_id where k.kontr_id=:k and k.edycja_id <> :u",
					new { k = kontr_id, u = uzyt_id });
				if (!string.IsNullOrEmpty(kto))
					return kto;
				conn.Execute("update kontrahent set edycja_id=:u where kontr_id=:k", new { u = uzyt_id, k = kontr_id });
				return "";
			}
		}

		/// <summary>Releases the contractor's edit lock.</summary>
		public void ZwolnijKontrahentaDoEdycji(int kontr_id)
		{
			using (var conn = GetConnectionPostG())
				conn.Execute("update kontrahent set edycja_id=null where kontr_id=:k", new { k = kontr_id });
		}

		#endregion

	}
}
