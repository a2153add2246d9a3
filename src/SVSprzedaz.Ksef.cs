/*
 * Reads what a KSeF invoice needs for one sales document: the header with its annotations, the
 * issuing branch as seller, the contractor as buyer, the lines and the stored VAT table; it also
 * stores the invoice XML and queues the document for sending. Each method opens its own PostgreSQL
 * connection and closes it before returning, so no transaction spans two calls. Reads go through
 * Tabela, which binds name/value pairs and sends null values as DBNull. The loaders are
 * independent: a missing document gives null, an empty array or an empty dictionary, so a caller
 * building an invoice must check each result.
 */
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
	/// <summary>KSeF members of SVSprzedaz (built with the KSeF structures).</summary>
	public partial class SVSprzedaz
	{
		#region KSeF

		/// <summary>Header data of a sales document for its KSeF invoice; null when there is no such document.</summary>
		public KSeF.Structures.InvoiceData LoadInvoiceDataFromDatabase(int doksp_id)
		{
			// The connection lives only for this call; Adnotacje below reuses it for its extra
			// queries.
			using (var conn = GetConnectionPostG())
			{
				// Left joins keep the row when the currency or branch is missing; symbol and
				// miasto then read as empty strings.
				var t = Tabela(conn, @"select d.*, w.symbol, f.miasto from dokument_sp d left join s_waluta w on w.nr_waluty=d.nr_waluty
					left join s_filia f on f.filia_id=d.filia_id where d.doksp_id=:did", "did", doksp_id);
				// An unknown doksp_id gives null, not an exception.
				if (t.Rows.Count == 0)
					return null;
				DataRow d = t.Rows[0];
				string rodzaj = d["rodzaj"].ToString();
				// K and T count as corrections, the same pair PodsumujDokument and WystawKorekte
				// use.
				bool korekta = rodzaj == "K" || rodzaj == "T";
				// Empty columns get fallbacks: issue date and payment date become now, transaction
				// date takes the issue date, kurs becomes 1, skonto 0, payment method 0. An empty
				// rodzaj gives ' '.
				var inv = new KSeF.Structures.InvoiceData
				{
					SymbolWaluty = d["symbol"].ToString(),
					DataWystawienia = d["data_wystawienia"].IsNotEmpty() ? d["data_wystawienia"].ToDateTime() : DateTime.Now,
					DataTransakcji = d["data_transakcji"].IsNotEmpty() ? d["data_transakcji"].ToDateTime() : d["data_wystawienia"].ToDateTime(),
					MiejsceWystawienia = d["miasto"].ToString(),
					NumerFa = d["numer"].ToString(),
					IDPowiazanego = d["id_powiazanego"].ToString(),
					Uwagi = d["uwagi"].ToString(),
					TytulKorekty = d["tytul_korekty"].ToString(),
					Kurs = d["kurs"].IsNotEmpty() ? d["kurs"].ToDecimal() : 1m,
					NrKSeF = d["numerksef"].ToString(),
					Rodzaj = rodzaj.Length > 0 ? rodzaj[0] : ' ',
					TerminPlatnosci = d["termin_platnosci"].IsNotEmpty() ? d["termin_platnosci"].ToDateTime() : DateTime.Now,
					NrSposobuPlatnosci = d["nr_sposobu_platnosci"].IsNotEmpty() ? d["nr_sposobu_platnosci"].ToInt() : 0,
					Skonto = d["skonto"].IsNotEmpty() ? d["skonto"].ToDecimal() : 0m,
					SposobPrzeliczProxy = d["sposob_przelicz"].ToString(),
					RodzajFaktury = KSeF.Structures.InvoiceData.WybierzRodzajFaktury(korekta),
					AdnotacjeGALBEVIA = Adnotacje(conn, doksp_id)
				};
				// The split-payment mark of a correction comes from the corrected document's
				// annotations, not its own. Example: correction 12 linked to 7, where 7 has one
				// annotation with splitpayment_pln 'T', so MPPKorekta becomes "T".
				if (korekta && d["id_powiazanego"].IsNotEmpty()
					&& Adnotacje(conn, d["id_powiazanego"].ToInt()).Any(a => a.splitpayment_pln == "T" || a.splitpayment_waluta == "T"))
					inv.MPPKorekta = "T";
				return inv;
			}
		}

		/// <summary>
		/// Joins the per-document annotation rows to their dictionary entries in adn_id order; a
		/// document without annotations gives an empty list.
		/// </summary>
		private static List<KSeF.Structures.AdnotacjaGALBEVIAModel> Adnotacje(PgSqlConnection conn, int doksp_id)
		{
			return Tabela(conn, "select sa.nazwa, sa.tekst, sa.splitpayment_pln, sa.splitpayment_waluta from s_adnotacja sa join adnotacja a on a.adn_id=sa.adn_id where a.doksp_id=:did order by sa.adn_id", "did", doksp_id)
				.Rows.Cast<DataRow>().Select(r => new KSeF.Structures.AdnotacjaGALBEVIAModel
				{ nazwa = r["nazwa"].ToString(), tekst = r["tekst"].ToString(), splitpayment_pln = r["splitpayment_pln"].ToString(), splitpayment_waluta = r["splitpayment_waluta"].ToString() }).ToList();
		}

		/// <summary>The issuing branch (s_filia of the document) as the seller of a KSeF invoice.</summary>
		public KSeF.Structures.Contrahent LoadBranchData(int doksp_id)
		{
			using (var conn = GetConnectionPostG())
			{
				// The inner join yields no row when either the document or its branch is missing,
				// and the method then returns null.
				var t = Tabela(conn, "select f.* from s_filia f join dokument_sp d on d.filia_id=f.filia_id where d.doksp_id=:did", "did", doksp_id);
				if (t.Rows.Count == 0)
					return null;
				DataRow f = t.Rows[0];
				// RodzajKraj is always "K" for the seller. Ulica_Nr is filled from column ulica,
				// and the street without number from its own column.
				return new KSeF.Structures.Contrahent
				{
					NIP = f["nip"].ToString(), Nazwa = f["nazwa"].ToString(), Ulica_bez_numeru = f["ulica_bez_numeru"].ToString(), Ulica_Nr = f["ulica"].ToString(),
					NrDomu = f["nr_domu"].ToString(), Miejscowosc = f["miasto"].ToString(), KodPocztowy = f["kod"].ToString(), EMail = f["email"].ToString(),
					Telefon = f["nr_telefonu"].ToString(), RodzajKraj = "K", NrKontaBankowego = f["rachunek"].ToString(), Bank = f["bank"].ToString(),
					Panstwo = f["kraj"].ToString(), InfoPunkt = f["info_punkt"].ToString()
				};
			}
		}

		/// <summary>The buyer (the document's contractor) of a KSeF invoice, with its recipient (kontr_odbiorca) when it has one.</summary>
		public KSeF.Structures.Contrahent LoadContrahentData(int doksp_id)
		{
			using (var conn = GetConnectionPostG())
			{
				// Only the first row is read. The recipient comes from a left join, so a
				// contractor without kontr_odbiorca still has a row.
				var t = Tabela(conn, @"select k.kontr_id, k.nip, k.nazwa, k.ulica_nr, k.miejscowosc, k.kod, k.telefon, k.rodzaj_kraj, k.panstwo,
					o.o_nazwa, o.o_miejscowosc, o.o_kod, o.o_ulica_nr, o.jst, o.nip as o_nip, o.nrksef, o.inny_numer
					from dokument_sp d join kontrahent k on k.kontr_id=d.kontr_id left join kontr_odbiorca o on o.kontr_id=k.kontr_id where d.doksp_id=:did", "did", doksp_id);
				if (t.Rows.Count == 0)
					return null;
				DataRow k = t.Rows[0];
				var c = new KSeF.Structures.Contrahent
				{
					KontrId = k["kontr_id"].ToInt(), NIP = k["nip"].ToString(), Nazwa = k["nazwa"].ToString(), Ulica_Nr = k["ulica_nr"].ToString(),
					Miejscowosc = k["miejscowosc"].ToString(), KodPocztowy = k["kod"].ToString(), Telefon = k["telefon"].ToString(),
					RodzajKraj = k["rodzaj_kraj"].ToString(), Panstwo = k["panstwo"].ToString()
				};
				// A recipient is attached only when o_nazwa is not empty, and a missing jst
				// becomes "N".
				if (k["o_nazwa"].IsNotEmpty())
					c.Odbiorca = new KSeF.Structures.KontrOdbiorca
					{
						Nazwa = k["o_nazwa"].ToString(), Miejscowosc = k["o_miejscowosc"].ToString(), Kod = k["o_kod"].ToString(), Ulica_Nr = k["o_ulica_nr"].ToString(),
						JST = k["jst"].IsNotEmpty() ? k["jst"].ToString() : "N", Nip = k["o_nip"].ToString(), IDKsef = k["nrksef"].ToString(), InnyNumer = k["inny_numer"].ToString()
					};
				return c;
			}
		}

		/// <summary>
		/// Lines of a KSeF invoice: the original lines ('O'), or for a correction its correction
		/// lines ('K') with the quantity and price before (UU_ID_Przed is the corrected line).
		/// </summary>
		public KSeF.Structures.InvoiceLine[] LoadInvoicePositions(int doksp_id, bool korekta)
		{
			using (var conn = GetConnectionPostG())
			{
				// Line status 'K' selects correction lines, 'O' original ones. A non-empty
				// zmieniona_nazwa overrides the article name, missing before-values read as 0, and
				// the inner joins leave out lines without an article or VAT rate.
				var t = Tabela(conn, @"select p.poz_id, p.koryg_id, coalesce(nullif(p.zmieniona_nazwa,''), a.nazwa) as nazwa, a.indeks, a.kod_gtu, p.ilosc, p.cena,
					coalesce(p.ilosc_przed,0) as ilosc_przed, coalesce(p.cena_przed,0) as cena_przed, sv.procent_vat,
					(select j.oznaczenie from s_jednostka_miary j where j.nr_jednostki_miary=a.nr_jednostki_miary) as jm
					from pozycja p join artykul a on a.art_id=p.art_id join s_stawka_vat sv on sv.nr_stawki_vat=p.nr_stawki_vat
					where p.doksp_id=:did and p.status=:st order by p.poz_id", "did", doksp_id, "st", korekta ? "K" : "O");
				// lp is raised inside Select; ToArray runs it once, so row numbers are 1..n in
				// poz_id order.
				int lp = 0;
				// The before-values are filled only for corrections and are 0 otherwise;
				// UU_ID_Przed takes koryg_id as text.
				return t.Rows.Cast<DataRow>().Select(r => new KSeF.Structures.InvoiceLine
				{
					UU_ID = r["poz_id"].ToString(), UU_ID_Przed = r["koryg_id"].ToString(), NrWiersza = (++lp).ToString(), Nazwa = r["nazwa"].ToString(),
					Indeks = r["indeks"].ToString(), JednostkaMiary = r["jm"].ToString(), Ilosc = r["ilosc"].ToDecimal(), CenaNetto = r["cena"].ToDecimal(),
					ProcentVat = r["procent_vat"].ToDecimal(), GTU = r["kod_gtu"].ToString(), PozId = r["poz_id"].ToInt(),
					IloscPrzed = korekta ? r["ilosc_przed"].ToDecimal() : 0m, CenaNettoPrzed = korekta ? r["cena_przed"].ToDecimal() : 0m
				}).ToArray();
			}
		}

		/// <summary>The stored VAT table of a sales document (dokument_tabela_vat) per rate; empty when it has none.</summary>
		public Dictionary<decimal, KSeF.Structures.TabelaVat> ZwrocTabeleVat(int doksp_id)
		{
			// Dapper maps the columns by name. ToDictionary throws on a repeated rate, but
			// PodsumujDokument deletes and rewrites this table with one row per rate.
			using (var conn = GetConnectionPostG())
				return conn.Query<KSeF.Structures.TabelaVat>(@"select procent_vat, netto_wal, vat_wal, brutto_wal, netto_pln, vat_pln, brutto_pln
					from dokument_tabela_vat where doksp_id=:did order by procent_vat", new { did = doksp_id }).ToDictionary(x => x.procent_vat);
		}

		/// <summary>Stores the KSeF XML of an invoice under its number (the newest row counts).</summary>
		public void SaveXMLInvoice(string numer, string xml)
		{
			// Each call adds a row; earlier rows under the same number stay.
			using (var conn = GetConnectionPostG())
				conn.Execute("insert into ksef_faktura_xml(numer, xml, data_utworzenia) values (:numer, :xml, current_timestamp)", new { numer, xml });
		}

		/// <summary>Queues a sales document for sending to KSeF (kolejka_ksef, status 'N').</summary>
		public void ZapiszDokumentDoKolejkiKsef(int doksp_id)
		{
			// Nothing checks for an earlier entry, so each call queues the document again with
			// status 'N'.
			using (var conn = GetConnectionPostG())
				conn.Execute("insert into kolejka_ksef(doksp_id, status, data_utworzenia) values (:did, 'N', current_timestamp)", new { did = doksp_id });
		}

		#endregion
	}
}
