/*
 * Handles consignment releases and supplier delivery documents for SVDostawa. A scanned release
 * line enters through PrzypiszDostaweKomis, which opens one connection and transaction and takes
 * one of three paths: a line whose source receipt is of the consignment kind, a line that already
 * has source rows and is capped by the repository's available quantity, or a FIFO split of the
 * line across free stock lines. Supplier symbol-to-article mappings are upserted, updated and read
 * in df_artykul_mapowanie. PrzyjmijPzDMotoFactory reuses or creates a sales-side header, adds
 * positions parsed from pipe-separated strings and sets bit 256 on the document, which
 * ZwrocNiezakonczonePzD filters on. UtworzCzesciowePZMotoFactory splits partially delivered
 * positions and builds a PZ from the delivered parts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Exceptions;
using SelroTro.MotoDB.Dtos;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.PzParamModel;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
namespace SelroTro.MotoDB
{
	public partial class SVDostawa : SVDBManager
	{

        /// <summary>
        /// Entry point for one scan; returns the part of the scanned quantity that could not be
        /// booked against consignment stock, so the caller can release it elsewhere.
        /// </summary>
        public decimal PrzypiszDostaweKomis(
            int magId, int lokalizacjaId, 
            int poz_id, decimal ilosc_skan, int uzyt_id)
        {
            try
            {
                using (var conn = GetConnectionPostG())
                using (var transaction = conn.BeginTransaction())
                {
                    // The repository is given uzyt_id as its current user and shares the same
                    // connection, so its queries see this transaction's changes.
                    var depotReleaseRepository = new DepotReleaseRepository(conn, new SimpleCurrentUserProvider { CurrentUserId = uzyt_id }, new SVMagazyn());

                    decimal result = PrzypiszDostaweKomisInternal(magId, lokalizacjaId, poz_id, ilosc_skan, uzyt_id, depotReleaseRepository, conn);

                    // Commit happens only after the whole internal path succeeds; on any exception
                    // the transaction is disposed without a commit.
                    transaction.Commit();
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and rethrown unchanged, so callers
                // still see the original exception.
                new SVLog().ZapiszBlad(nameof(PrzypiszDostaweKomis), "", ex);
                throw;
            }
        }

        /// <summary>
        /// All three lookups run before any branch is chosen. rodzProdukcji is the rodzaj of the
        /// document that owns the receipt line reached through poz_id_pz; it is null when that
        /// chain does not exist, and only then are the other two paths considered.
        /// </summary>
        private static decimal PrzypiszDostaweKomisInternal(
            int magId, int lokalizacjaId, int poz_id, decimal ilosc_skan, int uzyt_id, DepotReleaseRepository depotReleaseRepository, PgSqlConnection conn)
        {

            // Starts equal to the scanned quantity; each path subtracts what it actually booked,
            // and the remainder is returned.
            decimal iloscNierozlozona = ilosc_skan;
            SVMagazyn svm = new SVMagazyn();
            var rodzProdukcji = conn.QuerySingleOrDefault<string>(@"
SELECT rodzaj
FROM dokument_mag d
JOIN pozycja ppz on d.dokmag_id = ppz.dokmag_id 
JOIN pozycja p ON ppz.poz_id = p.poz_id_pz
WHERE p.poz_id = :pozId", new { pozId = poz_id });
            // True as soon as at least one pozycja_zrodlo row exists for this position.
            var czyMaPodWtorne = conn.ExecuteScalar<bool>(@"SELECT COUNT(*) > 0 FROM pozycja_zrodlo where poz_id = :pozId", new {pozId = poz_id});
            
            // Fetched on every call, but only the czyMaPodWtorne path uses it.
            var ilosciProd = depotReleaseRepository.QueryAvailableCommissionQuantityToRelease(poz_id);

            if (rodzProdukcji != null)
            {
                // A receipt of any other kind stops the scan with a business error before anything
                // is written.
                if (!rodzProdukcji.Is(DocumentType.BOR_KOMISOWY))
                {
                    throw new BusinessLogicException("Dla pozycji została wybrana dostawa zwykła - nie komisowa. Proszę wydać towar ze zwykłej lokalizacji");
                }
                // The whole scan is booked here without a delivery link, so this path always
                // returns 0; for example a scan of 5 gives 5 - 5 = 0.
                AktualizujStanyMagazynoweBezPrzypisywaniaDostawy(magId, lokalizacjaId, poz_id, ilosc_skan, uzyt_id, svm, conn);
                iloscNierozlozona -= ilosc_skan;
                return iloscNierozlozona;
            }

            if (czyMaPodWtorne)
            {
                // Zero available means nothing more can be released from consignment for this
                // position, so the scan is rejected.
                if (ilosciProd == 0)
                {
                    throw new BusinessLogicException("Pozycja ma już przypisane źródła sprzedaży które nie pochodzą z komisu lub wydano już maksymalną ilość towaru z komisu dla tej pozycji. Proszę wydać towar ze zwykłej lokalizacji");
                }
                // The scan is capped by the available quantity: available 3 and scan 5 books 3 and
                // returns 2 to the caller.
                ilosc_skan = Math.Min(ilosciProd, ilosc_skan);
                AktualizujStanyMagazynoweBezPrzypisywaniaDostawy(magId, lokalizacjaId, poz_id, ilosc_skan, uzyt_id, svm, conn);
                iloscNierozlozona -= ilosc_skan;
                return iloscNierozlozona;
            }

            // No receipt link and no existing source rows: stock lines are assigned in FIFO order.
            return PrzypiszDostawyKomisoweWgFifo(magId, lokalizacjaId, poz_id, ilosc_skan, uzyt_id, iloscNierozlozona, conn);
        }

        /// <summary>
        /// Books a quantity without linking it to a delivery line: it sets the scanned quantity on
        /// the position, writes the scan record with the location, and lowers the location stock,
        /// in that order.
        /// </summary>
        private static void AktualizujStanyMagazynoweBezPrzypisywaniaDostawy(int magId, int lokalizacjaId, 
            int poz_id, decimal ilosc_skan, int uzyt_id, SVMagazyn svm, PgSqlConnection conn)
        {
            svm.AktualizujIloscZeskanowanaNaPozycji(conn, poz_id, ilosc_skan);
            svm.ZapiszSkanPozycjiWydaniaWzZPolaczeniem(conn, poz_id, ilosc_skan, uzyt_id, lokalizacjaId);
            svm.DecreaseLocationStock(conn, magId, lokalizacjaId, ilosc_skan, uzyt_id);
        }

        /// <param name="magId">nr magazynu z dokumentu pozycji skasowanej</param>
        /// <returns>ilość, która pozostaje nierozłożona</returns>
        private static decimal PrzypiszDostawyKomisoweWgFifo(int magId, int lokalizacjaId, 
            int poz_id, decimal ilosc_skan, int uzyt_id, decimal iloscNierozlozona, PgSqlConnection conn)
        {
            //teraz pobieramy dane pozycji wydania (artykuł, ilość, cenę, vat, rabat, filię),
            //aby wiedzieć ile można wydać z dostaw
            PgSqlCommand cmd = new PgSqlCommand(@"select p.art_id, p.ilosc, p.cena, sv.procent_vat, p.rabat_procentowy, p.zmieniona_nazwa, p.sztywna_cena, p.docelowo, d.filia_id, p.reg_id
						from pozycja p, s_stawka_vat sv, dokument_mag d where p.poz_id=:pozid and p.dokmag_id=d.dokmag_id and p.nr_stawki_vat=sv.nr_stawki_vat", conn);
            // Reads the release position together with its VAT rate and document branch; these
            // values are copied onto every split-off piece below.
            cmd.Parameters.Add("pozid", poz_id);

            DataSet ds = new DataSet();
            new PgSqlDataAdapter(cmd).Fill(ds);

            // The query must return a row for poz_id; with no matching position, VAT rate or
            // document, Rows[0] throws and the caller's transaction is not committed.
            DataRow dr = ds.Tables[0].Rows[0];
            int art_id = dr["art_id"].ToInt();
            decimal pozycjaIlosc = dr["ilosc"].ToDecimal();

            //pobieramy iloscTowaruNaStanie aby wiedzieć ile można przypisać do pozycji wydania
            PgSqlCommand cmd2 = new PgSqlCommand(@"SELECT 
                            (p.ilosc_na_stanie - p.ilosc_na_stanie_blokada) AS ilosc_na_stanie, 
                            p.poz_id
						FROM pozycja p, dokument_mag d 
                        WHERE d.dokmag_id = p.dokmag_id 
                            AND d.rodzaj = '(' 
                            AND p.art_id = :aid 
                            AND (p.ilosc_na_stanie-p.ilosc_na_stanie_blokada) > 0 
                            AND p.nr_magazynu_poz = (SELECT poz.nr_magazynu_poz FROM pozycja poz WHERE poz.poz_id = :pozid)
                            ORDER BY d.data_wystawienia", conn);
            // Candidate stock lines: same article, same warehouse as the release position,
            // documents of kind '(' only, free quantity (on stock minus blocked) above zero,
            // oldest issue date first, which is what makes the assignment FIFO.
            cmd2.Parameters.Add("aid", art_id);
            cmd2.Parameters.Add("pozid", poz_id);

            ds = new DataSet();
            new PgSqlDataAdapter(cmd2).Fill(ds);

            int pozDostId;
            decimal iloscTowaruNaStanie;

            SVPozycje svp = new SVPozycje();
            int idDoRozdzielenia;
            // iloscPo tracks how much is still left on the original position as pieces are split
            // off, and is passed to RozdzielPozycje as its current quantity.
            decimal iloscPo = pozycjaIlosc;
            SVMagazyn svm = new SVMagazyn();
            foreach (DataRow drr in ds.Tables[0].Rows)
            {
                iloscTowaruNaStanie = drr["ilosc_na_stanie"].ToDecimal();
                pozDostId = drr["poz_id"].ToInt();

                //sprawdzić czy wszystko na pozycji wydania zostało wydane a dostawa nie przekracza możliwości
                if (ilosc_skan == pozycjaIlosc && pozycjaIlosc <= iloscTowaruNaStanie)
                {
                    svm.AktualizujIloscZeskanowanaNaPozycji(conn, poz_id, ilosc_skan);
                    svp.PowiazPozycjeZDostawa(poz_id, ilosc_skan, pozDostId, conn, uzyt_id);
                    svm.ZapiszSkanPozycjiWydaniaWzZPolaczeniem(conn, poz_id, ilosc_skan, uzyt_id, lokalizacjaId);
                    svm.DecreaseLocationStock(conn, magId, lokalizacjaId, ilosc_skan, uzyt_id);
                    iloscNierozlozona -= ilosc_skan;
                    ilosc_skan = 0;
                    break;
                }
                //przypisać pozycje dostaw przy rozdzielaniu pozycji w dokumencie wydania
                if (ilosc_skan >= iloscTowaruNaStanie)
                {

                    svp.RozdzielPozycje(poz_id, iloscPo, iloscTowaruNaStanie, dr["cena"].ToDecimal(),
                        dr["procent_vat"].ToDecimal(), dr["rabat_procentowy"].ToDecimal(),
                        dr["zmieniona_nazwa"].ToString(), dr["sztywna_cena"].ToString()[0],
                        dr["docelowo"].ToString()[0], 1, uzyt_id,
                        dr["filia_id"].ToInt(), conn, out idDoRozdzielenia);

                    // Each split piece gets the same four steps as the whole-position case, but on
                    // idDoRozdzielenia instead of poz_id.
                    svm.ZapiszIloscZeskanowanaNaPozycji(idDoRozdzielenia, iloscTowaruNaStanie, conn);
                    svp.PowiazPozycjeZDostawa(idDoRozdzielenia, iloscTowaruNaStanie, pozDostId, conn, uzyt_id);
                    svm.ZapiszSkanPozycjiWydaniaWzZPolaczeniem(conn, idDoRozdzielenia, iloscTowaruNaStanie, uzyt_id, lokalizacjaId);
                    svm.DecreaseLocationStock(conn, magId, lokalizacjaId, iloscTowaruNaStanie, uzyt_id);
                    iloscNierozlozona -= iloscTowaruNaStanie;
                    ilosc_skan -= iloscTowaruNaStanie;
                    iloscPo -= iloscTowaruNaStanie;
                }
                else
                {
                    // The remaining scan is smaller than this stock line, so only that remainder
                    // is split off and the scan is used up; in the example above the second row
                    // splits off the last 6.
                    svp.RozdzielPozycje(poz_id, iloscPo, ilosc_skan, dr["cena"].ToDecimal(),
                        dr["procent_vat"].ToDecimal(), dr["rabat_procentowy"].ToDecimal(),
                        dr["zmieniona_nazwa"].ToString(), dr["sztywna_cena"].ToString()[0],
                        dr["docelowo"].ToString()[0], 1, uzyt_id,
                        dr["filia_id"].ToInt(), conn, out idDoRozdzielenia);

                    svm.ZapiszIloscZeskanowanaNaPozycji(idDoRozdzielenia, ilosc_skan, conn);
                    svp.PowiazPozycjeZDostawa(idDoRozdzielenia, ilosc_skan, pozDostId, conn, uzyt_id);
                    svm.ZapiszSkanPozycjiWydaniaWzZPolaczeniem(conn, idDoRozdzielenia, ilosc_skan, uzyt_id, lokalizacjaId);
                    svm.DecreaseLocationStock(conn, magId, lokalizacjaId, ilosc_skan, uzyt_id);
                    iloscNierozlozona -= ilosc_skan;
                    ilosc_skan = 0;
                }

                // Stop once the scan is consumed. If the stock lines run out first the loop simply
                // ends: scan 10 against lines of 4 and 3 returns 3 as still unassigned.
                if (ilosc_skan <= 0)
                {
                    break;
                }
            }

            // Runs even when no stock line matched, so the original position is always checked
            // after splitting.
            SkasujPozycjeZIlosciaZero(poz_id, conn);
			return iloscNierozlozona;
        }

        /// <summary>
        /// Reads the release position after splitting; when its quantity has dropped to zero or
        /// below, its marza_wz and narzut_wz are copied to every position of the same document and
        /// article, and the position is marked with status 'S'. QueryFirst throws if the position
        /// row is missing.
        /// </summary>
        private static void SkasujPozycjeZIlosciaZero(int poz_id, PgSqlConnection conn)
        {
            // dotyczy sytuacji, gdy na stanie cała mniejsza niż nasza skasowana ilość
            PositionDto posDto = conn.QueryFirst<PositionDto>("select art_id, dokmag_id, poz_id, marza_wz, narzut_wz, ilosc from pozycja where poz_id = :PozId", new { PozId = poz_id });
            if (posDto.ilosc <= 0)
            {
                // The margin copy must run before the status change; the update matches on
                // document and article, so it reaches the split-off pieces of this position as
                // well as the position itself.
                conn.Execute("update pozycja set marza_wz = :MarzaWz, narzut_wz = :NarzutWz where dokmag_id = :DokMagId and art_id = :ArtId", new { MarzaWz = posDto.marza_wz, NarzutWz = posDto.narzut_wz, DokMagId = posDto.dokmag_id, ArtId = posDto.art_id });
                conn.Execute("update pozycja set status='S' where poz_id = :PozId", new { PozId = poz_id });
            }
        }

        /// <summary>
        /// Upserts each mapping on the (kontr_id, symbol) conflict key, so an existing symbol for
        /// this contractor is repointed to the new art_id instead of creating a duplicate. One
        /// command is reused and only its values change per item.
        /// </summary>
        public void ZapiszMapowania(int kontrId, DostawcaArtMapDto[] mapowanie)
		{
			using (var conn = GetConnectionPostG())
			{
				
				using (var cmd = new PgSqlCommand(@"
			insert into df_artykul_mapowanie(kontr_id, art_id, symbol)
			values(:kontrId, :artId, :symbol)
			ON CONFLICT  (kontr_id, symbol)
			DO UPDATE  SET art_id = EXCLUDED.art_id", conn))
				{
					cmd.Parameters.Add("kontrId", kontrId);
					// The artId and symbol parameters are declared with types once and filled for
					// each item inside the loop.
					cmd.Parameters.Add("artId", PgSqlType.Int);
					cmd.Parameters.Add("symbol", PgSqlType.VarChar);
					foreach (var item in mapowanie)
					{
						// Items with ArtId -1 are skipped, so they neither insert a row nor
						// overwrite an existing mapping.
						if (item.ArtId != -1)
						{
							cmd.Parameters["artId"].Value = item.ArtId;
							cmd.Parameters["symbol"].Value = item.Symbol;
							cmd.ExecuteNonQuery();
						}
					}
				}
			}
		}

        /// <summary>
        /// Same upsert as ZapiszMapowania for a single pair, with no -1 check on artId.
        /// </summary>
        public void ZapiszMapowaniePojedyncze(int kontrId, int artId, string symbol)
        {
            using (var conn = GetConnectionPostG())
            {

                using (var cmd = new PgSqlCommand(@"
			insert into df_artykul_mapowanie(kontr_id, art_id, symbol)
			values(:kontrId, :artId, :symbol)
			ON CONFLICT  (kontr_id, symbol)
			DO UPDATE  SET art_id = EXCLUDED.art_id", conn))
                {
                    cmd.Parameters.Add("kontrId", kontrId);
                    cmd.Parameters.Add("artId", artId);
                    cmd.Parameters.Add("symbol", symbol);
                    cmd.ExecuteNonQuery();
                    
                }
            }
        }

        /// <summary>
        /// A plain UPDATE: when the contractor and symbol pair has no row, nothing is changed and
        /// nothing is inserted, unlike ZapiszMapowaniePojedyncze.
        /// </summary>
        public void AktualizujMapowaniePojedyncze(int kontrId, int artId, string symbol)
        {
            string updateSQL = "UPDATE df_artykul_mapowanie SET art_id= " +
                ":artId WHERE kontr_id = :kontrId AND symbol = :symbol";

            using (var conn = GetConnectionPostG())
            {
                using (var cmd = new PgSqlCommand(updateSQL, conn))
                {
                    cmd.Parameters.Add("kontrId", kontrId);
                    cmd.Parameters.Add("artId", artId);
                    cmd.Parameters.Add("symbol", symbol);
                    cmd.ExecuteNonQuery();
                }
            }
        }


		/// <summary>
		/// Returns the mapped article as "prefiks|indeks", for example "ABC" and "123" give
		/// "ABC|123", or null when the contractor has no mapping for the symbol; only the first row
		/// is read.
		/// </summary>
		public string ZwrocArtykulNaPodstawieSymbolu(int kontrId, string symbol)
		{
			using (var conn = GetConnectionPostG())
			using (var cmd = new PgSqlCommand("select a.prefiks, a.indeks from df_artykul_mapowanie d join artykul a on a.art_id = d.art_id where d.kontr_id = :kontrId and d.symbol = :symbol", conn))
			{
				cmd.Parameters.Add("kontrId", kontrId);
				cmd.Parameters.Add("symbol", symbol);
				using (var reader = cmd.ExecuteReader())
				{
					return (reader.Read()) ? reader.GetString(0) + "|" + reader.GetString(1) : null;
				}
			}
		}

		/// <summary>
		/// Opens its own connection for callers outside a transaction; PrzyjmijPzDMotoFactory calls
		/// the private overload with its transaction's connection.
		/// </summary>
		public int ZwrocNiezakonczonePzD(int kontrId, out string numerPzd)
		{
			using (var conn = GetConnectionPostG())
			{
				return ZwrocNiezakonczonePzD(conn,kontrId,out numerPzd);
			}
		}

		/// <summary>
		/// Finds the newest sales document of this contractor with bit 256 set, nr_dok_powiazanego
		/// equal to 'PZ częściowe' and an issue date after current_date - 1, taking the highest
		/// doksp_id. A header created by PrzyjmijPzDMotoFactory starts with an empty
		/// nr_dok_powiazanego, so it only becomes reusable once UtworzCzesciowePZMotoFactory has
		/// written that text.
		/// </summary>
		private int ZwrocNiezakonczonePzD(PgSqlConnection polaczenie, int kontrId, out string numerPzd)
		{
			string sql = string.Format(@"select coalesce(max(doksp_id),0),  d.numer from dokument_sp d where kontr_id = :kontrId and (znacznik & {0}) > 0
				and d.data_wystawienia > current_date -1 and nr_dok_powiazanego = 'PZ częściowe' and filia_id = :filiaId
				group by d.numer
				order by coalesce(max(doksp_id),0) desc limit 1", 256);
			
			numerPzd = null;
			using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczenie))
			{
				cmd.Parameters.Add("kontrId", kontrId);
				// The branch comes from the global CLOgolne.AktualnieWybranaFilia, not from a
				// parameter.
				cmd.Parameters.Add("filiaId", CLOgolne.AktualnieWybranaFilia);
				using (PgSqlDataReader reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
					{
						// No match returns 0 with numerPzd left null, which tells the caller to
						// create a new header.
						return 0;
					}
					numerPzd = reader.GetString(1);
					return reader.GetInt(0);
				}
			}
		}

		/// <summary>
		/// Imports supplier positions into one sales document inside a single transaction and
		/// returns its doksp_id. On any exception everything is rolled back, the error is logged
		/// and 0 is returned instead of throwing.
		/// </summary>
		public int PrzyjmijPzDMotoFactory(string[] pozycje, int kontr_id, DateTime dataTrans, int nr_waluty, decimal kurs, int nr_sposobu_platnosci, DateTime termin_platnosci, string uwagi, char drukowanie_uwag, int uzyt_id, string numer_fakDost, int id_tabeli_kursu, decimal wartosc, int sposob_podsumowania, char elektroniczny, int filia_id, char rodzaj_pz, bool marza_narzut, out string numerPzD)
		{
			numerPzD = "";
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction trans = conn.BeginTransaction();
				Dictionary<int[], decimal[]> dozwolonyRabatCenaInicjalna = new Dictionary<int[], decimal[]>();
				SVDokument svDo = new SVDokument();
				SVPozycje svp = new SVPozycje();
				// Sets global state before the try block, so it stays changed even when the import
				// fails.
				CLOgolne.MarzaNarzut = (marza_narzut) ? MarzaNarzut.Marza : MarzaNarzut.Narzut;
				try
				{
					// An open document from ZwrocNiezakonczonePzD is reused; otherwise a new
					// header of type 'D' with a fresh number for filia_id is created, and numerPzD
					// carries that number.
					int dokspid = ZwrocNiezakonczonePzD(conn, kontr_id, out numerPzD);

					//Tworzenie nagłówka do dokumentów sprzedaży IN
					if (dokspid == 0)
					{
						string strNrDokSp = PobierzNumer('D', filia_id, conn);
						numerPzD = strNrDokSp;
						dokspid = svDo.UtworzNowyDokumentSp(kontr_id, //int kontr_id,
							strNrDokSp, //string numer,
							'D', //char typ_dok,
							0,
							dataTrans, //DateTime data_wystawienia,
							nr_waluty, // int nr_waluty,
							kurs, //decimal kurs,
							0, //decimal   udzial_cz_wplacona, 
							0, //decimal wartosc_wplacona, 
							0, //decimal wartosc_proc_zapl, 
							nr_sposobu_platnosci, //int nr_sposobu_platnosci,
							termin_platnosci, //DateTime termin_platnosci,
							elektroniczny,
							uwagi, //string uwagi,
							drukowanie_uwag, //char drukuj_uwagi,
							uzyt_id, //int uzyt_id,
							0, //int id_org_wz,
							'P', // char jednostronna,
							"", //string nr_dok_powiazanego,
							id_tabeli_kursu, //int id_tabeli_kursu,
							-1, //int doksp_id_komisu,
							wartosc, //decimal wartosc_dokumentu,
							numer_fakDost,//numer faktury dostawcy
							filia_id,
							conn);
					}

					//comendy sql do dokonania transakcji
					//dodanie do tabeli pozycja_pz_komis info o podwyższeniu ilości regeneracji
					PgSqlCommand comZwrocDaneRegenKomis = new PgSqlCommand("insert into pozycja_pz_komis (poz_id_org, pozzr_id) values (:pozidorg, :pozzrid)", conn);
					// The starting values are replaced with the position id and each return id
					// before every execution.
					comZwrocDaneRegenKomis.Parameters.AddWithValue("pozidorg", 1);
					comZwrocDaneRegenKomis.Parameters.AddWithValue("pozzrid", 1);

					//pobieranie art_id i nr_waluty_zbytu
					PgSqlCommand comArtDaneRegen = new PgSqlCommand("select art_id, nr_waluty_zbytu from artykul where prefiks=:pref and indeks=:ind", conn);
					comArtDaneRegen.Parameters.Add("pref", PgSqlType.VarChar);
					comArtDaneRegen.Parameters.Add("ind", PgSqlType.VarChar);

					//pobiera marzę z s_prefiksu
					PgSqlCommand comMarza = new PgSqlCommand("select marza from s_prefiks where prefiks=:pref", conn);
					comMarza.Parameters.AddWithValue("pref", "aaa");

					//te 2 słowniki służa do przypadków gdy regeneracja i rdzeń znajdują się w tej sprzedaży
					//dlatego trzeba będzie zaaktualizować pole pozid_regen w tabeli pozycja w polu rdzenia
					//dlatego trzeba będzie zaaktualizować pole pozid_dost w tabeli pozycja w polu regeneracji
					Dictionary<int, int> posTablica = new Dictionary<int, int>();
					Dictionary<int, int> posTablicaNowe = new Dictionary<int, int>();

					foreach (string pozycja in pozycje)
					{
						// Each entry is split on "<=>" and its second part on '|'. Fields used: 2
						// discount, 3 price, 4 VAT rate number, 5 marza_wz, 6 narzut_wz, 7 and 8
						// the prefiks and indeks of the article, 9 id, 10 id_org, 11
						// colon-separated return ids. An entry with fewer fields throws, which
						// rolls back the whole import.
						string[] pozycjaTablica = (pozycja.Split(new string[] { "<=>" }, StringSplitOptions.None))[1].Split('|');

						var ean = pozycjaTablica[7];
						var symbol = pozycjaTablica[8];

						comArtDaneRegen.Parameters["pref"].Value = ean;
						comArtDaneRegen.Parameters["ind"].Value = symbol;
						PgSqlDataReader readerArtDaneRegen = comArtDaneRegen.ExecuteReader();
						// An article not found by prefiks and indeks is skipped without error and
						// gets no position or id mapping.
						if (!readerArtDaneRegen.HasRows)
						{
							readerArtDaneRegen.Close();
							continue;
						}
						readerArtDaneRegen.Read();
						int art_id = readerArtDaneRegen.GetInt32("art_id");
						readerArtDaneRegen.Close();

						int id = int.Parse(pozycjaTablica[9]);
						//id_org mówi jakie id ma pozycja z która ma zostać podłączona = ewentualne znalezienie w tej samą     
						//sprzedaż która została otwarta
						//jeżeli jest to oznacza ze trzeba przypiąć wtedy regenerację i rdzeń 
						int id_org = int.Parse(pozycjaTablica[10]);
						//id zwrotu 
						string id_zwrotu = pozycjaTablica[11];
						// One pozycja_pz_komis row is written per return id, pairing it with the
						// input id; "15:16" writes two rows.
						if (id_zwrotu != "")
						{
							string[] zwPodzialTablica = id_zwrotu.Split(':');
							foreach (string zw in zwPodzialTablica)
							{
								comZwrocDaneRegenKomis.Parameters["pozidorg"].Value = id;
								comZwrocDaneRegenKomis.Parameters["pozzrid"].Value = zw;
								comZwrocDaneRegenKomis.ExecuteNonQuery();
							}
						}

						// posTablica pairs input ids only; they are translated to new position ids
						// after the loop, once every position exists.
						if (id_org > 0)
						{
							posTablica[id] = id_org;
						}

						decimal marza_wz = decimal.Parse(pozycjaTablica[5], nfi);
						decimal narzut_wz = decimal.Parse(pozycjaTablica[6], nfi);

						SVMagazyn svm = new SVMagazyn();
						int nr_magazynu_poz = svm.ZwrocGlownyMagazynFilii(filia_id, conn);

						decimal rabat = pozycjaTablica[2].ToDecimal();

						var pozid = svp.UtworzNowaPozycje(-1, //int poz_id_pz,
							art_id, //int art_id,
							-1, //int pozspr_id,
							marza_wz, //decimal marza_wz,
							narzut_wz, //decimal narzut_wz,
							rabat, //decimal rabat_procentowy,
							int.Parse(pozycjaTablica[4].ToString()), //int nr_stawki_vat,
							0, //decimal cena_dost,
							'N', //char zmieniona_nazwa,
							0, //decimal koszt_uslug,
							new DateTime(), //DateTime termin_przydatnosci,
							-1, //int nr_serii,
							uzyt_id, //int uzyt_id,
							dokspid, //int doksp_id,
							'O', //char zrodlo,
							'D', //char uzyt_do_kat, 
							"", //string oznaczenie_kat,
							'F', //char sztywna_cena,
							nr_magazynu_poz, //int nr_magazynu_poz,
							kontr_id,
							decimal.Parse(pozycjaTablica[3], nfi),//decimal cena
							"", //string uwagi,
							-1,
							-1,
							0,
							0,
							conn);

						PrzypiszPozIdOrg(pozid, id, conn);

						if (id > 0)
						{
							// posTablicaNowe maps each positive input id to the poz_id just
							// created for it.
							posTablicaNowe[id] = pozid;
						}

						decimal cenaSkorygowana = decimal.Parse(pozycjaTablica[2], nfi) * kurs;
						if (decimal.Parse(pozycjaTablica[6], nfi) != 0)
						{
							//zabezpieczenia na udzielone rabaty.
							dozwolonyRabatCenaInicjalna.Add(new int[] { pozid, int.Parse(pozycjaTablica[1]) }, new decimal[] { decimal.Parse(pozycjaTablica[6], nfi), cenaSkorygowana });
						}
					}

					//przypisujemy pozid_regen i pozid_dost oraz sekcje w tabeli pozycja dla pozycji które przyszły z przyjęcia PZD
					if (posTablica.Count > 0)
					{
						// Both ids of each pair are translated through posTablicaNowe: input 7
						// with id_org 5, created as 100 and 101, calls
						// PrzypiszMapowanieRegeneracji(100, 101). An id not created in this batch
						// has no entry, which throws and rolls back the import.
						foreach (int i in posTablica.Keys)
						{
							int val = posTablica[i];

							int pozRdzenCzescioweId = posTablicaNowe[i];
							int pozRegenCzescioweId = posTablicaNowe[val];

							svp.PrzypiszMapowanieRegeneracji(pozRdzenCzescioweId, pozRegenCzescioweId, conn);
						}
					}

					SVSprzedaz svsp = new SVSprzedaz();
					// The document is summarised only after all positions and links exist.
					svsp.PodsumujDokument(dokspid, false, sposob_podsumowania, false, uzyt_id, conn);
					
					// ORs in bit 256, keeping the other flag bits; this is the bit
					// ZwrocNiezakonczonePzD looks for.
					string sqlZnacz = "update dokument_sp set znacznik=(znacznik | " + 256 + ") where doksp_id=" + dokspid;
					new PgSqlCommand(sqlZnacz, conn).ExecuteNonQuery();

                    trans.Commit();

					return dokspid;
				}
				catch (Exception e)
				{
					// Rolls back, logs and returns 0, so callers must treat 0 as failure rather
					// than as a document id.
					trans.Rollback();
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad(nameof(PrzyjmijPzDMotoFactory), "", e);
					return 0;
				}
			}
		}

		/// <summary>
		/// Splits partially delivered positions of PZD pzdId and builds a PZ from their delivered
		/// parts. A position qualifies when 0 &lt; ilosc_w_dostawie &lt; ilosc and it has no
		/// dokmag_id; an empty listaPozidpzd means every such position. Returns the PZ number, an
		/// empty string when nothing was delivered, or "BŁĄD" after a rollback.
		/// </summary>
		public string UtworzCzesciowePZMotoFactory(int[] listaPozidpzd, int pzdId, int nr_magazynu, out int dokpzId)
		{
			int nr_oddzialu = 0;
			bool przepisano = false;
			string numerpz = "";
			string statusDok = "C";
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			{

				dokpzId = 0;
				PgSqlTransaction trans = polaczenie.BeginTransaction();

				try
				{
					PgSqlCommand cmd2 = null;

					//jeżeli mamy 0 -czyli ze jest to dokument bez niedostarczonych pozycji
					//to wstawiamy wszystkie poz_id z dokumentu PZD
					//0 albo 0-x oznacza, że wszystko jest do przerzucenia
					string sql_daneczesciowe;
					string andpozfilt = "";
					if (listaPozidpzd.Length > 0)
					{
						// Builds the optional filter: ids [4, 9] give " and p.poz_id in (4,9) "
						// once the trailing comma is cut off.
						andpozfilt = listaPozidpzd.Aggregate(" and p.poz_id in (",
							(current, pozid) => current + (pozid + ","));

						andpozfilt = andpozfilt.Substring(0, andpozfilt.Length - 1);

						andpozfilt += ") ";
					}

					string tab_do_wyrzucenia = "ld_rozdost" + DateTime.Now.Millisecond;
					// Copies each qualifying row into a working table named with the current
					// millisecond, so the undelivered remainder can be reinserted as a new
					// position.
					sql_daneczesciowe = "create table " + tab_do_wyrzucenia + " as select p.*" +
						" from pozycja p where p.ilosc_w_dostawie > 0 and p.ilosc_w_dostawie < p.ilosc" +
						" and p.dokmag_id is null and p.doksp_id=" + pzdId + andpozfilt;

					cmd2 = new PgSqlCommand(sql_daneczesciowe, polaczenie);
					cmd2.ExecuteNonQuery();


					//zmiana w pobranej pozycji przez update
					cmd2 = new PgSqlCommand("update " + tab_do_wyrzucenia +
						" set ilosc=ilosc-ilosc_w_dostawie, ilosc_w_dostawie=0, poz_id=nextval('pozycja_poz_id_seq') ", polaczenie);
					cmd2.ExecuteNonQuery();


					//insert zmienionej pozycji
					cmd2 = new PgSqlCommand("insert into pozycja select * from " + tab_do_wyrzucenia, polaczenie);
					cmd2.ExecuteNonQuery();

					//drop tymczasowej tabel
					cmd2 = new PgSqlCommand("drop table " + tab_do_wyrzucenia, polaczenie);
					cmd2.ExecuteNonQuery();


					//aktualizacjap ilości w rzeczywistym dokumencie
					cmd2 = new PgSqlCommand("update pozycja p set ilosc=ilosc_w_dostawie where ilosc_w_dostawie > 0 and ilosc_w_dostawie <> ilosc" +
						" and dokmag_id is null and doksp_id=" + pzdId + andpozfilt, polaczenie);
					cmd2.ExecuteNonQuery();

					// Only positions with a delivered quantity go onto the PZ.
					string andpozspr = andpozfilt + " and p.ilosc_w_dostawie > 0 ";


					//tworzenei dokumentu pz na pozycjach częściowych
					cmd2 = new PgSqlCommand(@"select p.poz_id, p.ilosc, p.ilosc_w_dostawie, d.kurs, d.kontr_id, d.nr_waluty, d.numer, d.nr_fakt_dostawcy, d.status	, d.filia_id
									from dokument_sp d, pozycja p where d.doksp_id=p.doksp_id
									and p.dokmag_id is null and p.ilosc > 0 and d.doksp_id=" + pzdId + andpozspr, polaczenie);

					PgSqlDataAdapter da = new PgSqlDataAdapter(cmd2);

					
					DataSet ds = new DataSet();
					da.Fill(ds);


					if (ds.Tables[0].Rows.Count > 0)
					{

						// Header values are taken from the first row; every row comes from the
						// same document pzdId, so they match across rows.
						DataRow drHead = ds.Tables[0].Rows[0];

						decimal kurs = drHead["kurs"].ToDecimal();
						int kontr_id = drHead["kontr_id"].ToInt();
						int nr_waluty = drHead["nr_waluty"].ToInt();
						string numerpzd = drHead["numer"].ToString();
						string nrfaktdos = drHead["nr_fakt_dostawcy"].ToString();
						int filia_id = drHead["filia_id"].ToInt();


						statusDok = drHead["status"].ToString();

						//Pobranie listy pozycji dostawy, aby dalej pobrać powiązanie gdybyu chodziło o dokument z powiązaniami
						List<int> listaPozId = ds.Tables[0].Rows.Cast<DataRow>().Select(dr => dr["poz_id"].ToInt()).ToList();

						var parametry = new PzCzescioweMotoFactoryCreationParam(pzdId, nr_oddzialu, kurs, kontr_id, nr_waluty, nr_magazynu, numerpzd, filia_id,  nrfaktdos
							 ,przepisano );
						// StworzDokumentPZ receives the delivered position ids and returns the new
						// document id, with the PZ number in numerpz.
						dokpzId = StworzDokumentPZ(parametry, listaPozId, out numerpz, polaczenie);
					}



					// With przepisano false as set at the start, the PZD gets status 'C' and
					// nr_dok_powiazanego 'PZ częściowe', which is the value ZwrocNiezakonczonePzD
					// filters on.
					cmd2 = new PgSqlCommand("update dokument_sp set status=:status, nr_dok_powiazanego=:nrdok where doksp_id=" + pzdId, polaczenie);

					if (przepisano)
					{
						cmd2.Parameters.AddWithValue("status", 'W');
					}
					else
					{
						cmd2.Parameters.AddWithValue("status", 'C');
					}



					if (statusDok == "P" & przepisano)
					{
						cmd2.Parameters.AddWithValue("nrdok", numerpz);
					}
					else
					{
						cmd2.Parameters.AddWithValue("nrdok", "PZ częściowe");
					}

					cmd2.ExecuteNonQuery();



					//tylko jak mamy pozycje w locie, to zapisujemy historię
					//to nowego sposobu zapisywania historii
					if (ds.Tables[0].Rows.Count > 0)
					{



						// History is written only when a PZ was built, as one entry such as
						// "NOWE_PZ=" followed by the number and "|".
						SVHistoria svhi = new SVHistoria();
						var zmianyUzytKlienta = new List<string>
							{
								"NOWE_PZ=" + numerpz + "|"


							};

						svhi.ZapiszWHistorii(nr_oddzialu, "DOKUMENT_SP", pzdId, zmianyUzytKlienta, polaczenie);

					}

					trans.Commit();

					return numerpz;
				}
				catch (Exception e)
				{
					// Rolls back and logs; callers get "BŁĄD", which differs from both a PZ number
					// and the empty string returned when nothing was delivered.
					trans.Rollback();
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad(nameof(UtworzCzesciowePZMotoFactory), "", e);
					return "BŁĄD";
				}
			}
		}
	}
}
