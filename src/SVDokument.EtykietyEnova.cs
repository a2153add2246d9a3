/*
 * Handles warehouse documents in a PostgreSQL database. It trims or deletes lacking positions on a
 * WZ document, reads label data for a WZ, and sets personal pickup or the nearest delivery. It
 * also checks documents for flagged articles, lists reservation positions, and builds the document
 * DTOs used for Enova. Most methods open their own connection through GetConnectionPostG and
 * dispose it, while UsunPozycjeWz and one CheckDocumentWithMpp overload use a connection the
 * caller supplies. The Enova readers load a document header by its number, then fill its
 * contractor and positions through helper queries that each open a separate connection; a flag
 * picks the sales or warehouse tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Transactions;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Dto;
using SelroTro.Ogolne;
using SelroTro.MotoCls;
using System.Data;
using Newtonsoft.Json;
using SelroTro.MotoDB.Documents.Commands;
using SelroTro.Ogolne.Dto.Dokument;
using SelroTro.Ogolne.Dto.Magazyn;
using Newtonsoft.Json.Linq;
using Dapper;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;
using System.Runtime.Hosting;
using SelroTro.MotoDB.Documents.Exceptions;
using GALBEVIA.Enova.Repository.DTOs;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        #region Zarządzanie błędami przy tworzeniu i edytowaniu WZO
        /// <summary>
        /// Usuwa lub aktualizuje brakujące pozycje na przekazanym dokumencie WZO
        /// </summary>
        private void UsunPozycjeWz(UsunBrakiMagazynoweCommand command, IDbConnection dbConnection)
        {
            // Both SVSprzedaz.SkasujPozycjeWZ and SVPozycje.UpdatePozycjiNaWz receive this
            // connection directly, so it must be a Devart PgSqlConnection; a null or other
            // connection type is rejected before any position is touched.
            if (dbConnection == null)
                throw new ArgumentNullException("conn");

            var pgConnection = dbConnection as PgSqlConnection;
            if(pgConnection == null)
                throw new ArgumentException(string.Format("Expected instance of {0} got {1}",
               typeof(PgSqlConnection), dbConnection.GetType()));
            // One SVPozycje and one SVSprzedaz serve every item, and lokalizacja only receives the
            // out value of whichever call runs.
            var Pozycja = new SVPozycje();
            var sv = new SVSprzedaz();
            LokalizacjaZwroty[] lokalizacja;
            // Each item is handled on its own, and the first failure wraps the original exception
            // and ends the loop. Items processed before it remain deleted or updated on this
            // connection.
            foreach (var item in command.PozycjeWzDoUsuniecia)
            {
                // A remaining quantity of zero deletes the whole position instead of updating it
                // to a zero quantity.
                if (item.IloscPozostala == 0)
                {
                    try
                    {
                        // The single position id and its sales document id are passed as
                        // one-element arrays, together with the command's warehouse document id;
                        // no locations are passed in, and zwolnijNumer and wyslijDoSerwera are
                        // both set.
                        sv.SkasujPozycjeWZ(new[] { item.IdPozycji }, new[] { item.DokSpId }, command.DokMagId, (int)CLOgolne.SposobPodsumowania,
                            command.UserId, CLOgolne.AktualnieWybranaFilia, zwolnijNumer: true, wyslijDoSerwera: true,
                            connection: pgConnection,
                            magLocations: null, outputMagLokalizacja: out lokalizacja);
                    }
                    catch (Exception ex)
                    {
                        throw new FailedToDeleteLackingWzPositionException(item.DokMagId, item.IdPozycji, ex);
                    }
                    // Skips the update path, which applies only to positions that still have some
                    // quantity left.
                    continue;
                }

                // VAT is recomputed for the remaining quantity and rounded to 2 places away from
                // zero. For example, net price 10.05, remaining 3 and VAT 23 give 10.05 * 3 * 23 /
                // 100 = 6.9345, stored as 6.93.
                var nowaWartoscVat = Math.Round(item.CenaNetto * item.IloscPozostala * item.VatProcent / 100, 2, MidpointRounding.AwayFromZero);
                try
                {
                    // Passes the item's own price, discount, name and flags with the new quantity
                    // and VAT; the remaining literal arguments are fixed options of
                    // UpdatePozycjiNaWz.
                    Pozycja.UpdatePozycjiNaWz(
                        item.IdPozycji, item.CenaNetto, nowaWartoscVat,
                        item.Rabat, item.IloscPozostala, item.Nazwa, item.SztywnaCena, item.Docelowo,
                        command.UserId, Convert.ToInt32(CLOgolne.SposobPodsumowania),
                        CLOgolne.AktualnieWybranaFilia, true, false,
                        0, true,
                        false, out lokalizacja, pgConnection);
                }
                catch (Exception ex)
                {
                    // Both failure paths report the warehouse document id and the position id and
                    // keep the inner exception.
                    throw new FailedToUpdateLackingWzPositionException(item.DokMagId, item.IdPozycji, ex);
                }
            }
        }

        #endregion

        #region Wydruki magazynowe

        /// <summary>
        /// Returns the contractor name, short name, address and route of the warehouse document
        /// with this number. QuerySingle throws when no document or more than one document matches,
        /// so callers never receive null. The left join keeps a document without a contractor,
        /// leaving the contractor fields null.
        /// </summary>
        public WydrukDataDto ZwrocDaneDlaEtykietyWz(string numerWz)
        {
            const string sql = @"select
                    k.nazwa as NazwaKontrahenta,
                    k.skrot as SkrotKontrahenta,
                    k.ulica_nr as Ulica_nr,
                    k.kod as Kod,
                    k.miejscowosc as Miejscowosc,
                    dm.trasa_odbior as Trasa
                from dokument_mag dm
                left outer join kontrahent k on dm.kontr_id = k.kontr_id
                where dm.numer = :WZ_NUMER";
            using (var conn = GetConnectionPostG())
            {
                return conn.QuerySingle<WydrukDataDto>(sql, new
                {
                    WZ_NUMER = numerWz
                });
            }
        }


        /// <summary>
        /// Aktualizuje informację o odbiorze osobistym,
        /// a jeśli klient nie odbiera osobiście przypisuje najbliższą dostawę
        /// </summary>
        /// <param name="kontrahentId">Id kontrahenta</param>
        /// <param name="dokumentMagazynowyId">Id dokumentu magazynowego, do którego przypiszemy najbliższą trasę</param>
        /// <param name="odbiorOsobisty">Czy klient odbiera osobiście</param>
        public void UstawNajblizszaTrase(int kontrahentId, int dokumentMagazynowyId, bool odbiorOsobisty)
        {
            // The service's repository and its time provider share one connection. The delivery is
            // assigned only when the client does not pick up personally, after the pickup flag has
            // been written.
            using (var conn = GetConnectionPostG())
            {
                var dokM = new DokumentMagazynowyService(
                    new WarehouseDocumentRepository(conn),
                    new DatabaseTimeProvider(conn));
                dokM.ZaktualizujInformacjeDotyczaceOdbioruOsobistego(dokumentMagazynowyId, odbiorOsobisty);

                if (!odbiorOsobisty)
                    dokM.PrzypiszNajblizszaDostawe(kontrahentId, dokumentMagazynowyId);
            }
        }


        /// <summary>
        /// True when any position of warehouse document id refers to an article with mpp = 'T'. The
        /// null check treats a missing scalar as false.
        /// </summary>
        public bool CheckDocumentWithMpp(int id, PgSqlConnection conn)
        {
            object result = new PgSqlCommand(
                "SELECT exists(SELECT 1 FROM artykul WHERE art_id IN (SELECT art_id FROM pozycja WHERE dokmag_id = :id) AND mpp = 'T')", conn
                )
            {
                Parameters = { { ":id", id } }
            }.ExecuteScalar();

            if (result == null)
                return false;

            return (bool)result;
        }


        /// <summary>
        /// Any exception, including a failure to connect, is swallowed and returned as false. A
        /// false result therefore does not tell "no such articles" apart from "query failed".
        /// </summary>
        public bool CheckDocumentWithMpp(int id)
        {
            try
            {
                using (var conn = GetConnectionPostG())
                {
                    return CheckDocumentWithMpp(id, conn);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the doksp_id of the first sales document whose id_powiazanego equals dokId. When
        /// nothing matches, QueryFirstOrDefault&lt;int&gt; yields 0, and that value is passed to
        /// ToInt.
        /// </summary>
        public int ZwrocIDKorekty(int dokId)
        {
            string sql = "SELECT doksp_id FROM dokument_sp where id_powiazanego = :id";

            using (var conn = GetConnectionPostG())
            {
                return conn.QueryFirstOrDefault<int>(sql, new { id = dokId }).ToInt();
            }
        }

        #endregion

        #region WSA

        /// <summary>
        /// Builds one "article number|quantity|F" entry for each position linked to the reservation
        /// document with this number. It then appends a "GUID|&lt;new guid&gt;|G" entry, so the
        /// array always ends with the GUID line and has at least that element. The inner select of
        /// the reservation id must return at most one row, otherwise PostgreSQL raises an error.
        /// </summary>
        public string[] ZwrocPozycjeOczekujaceDlaRezerwacji(string dokument_rezerwacja)
        {
            string cmd_string = @"select (select a.nr_cyvedor from artykul a where art_id = p.art_id), p.ilosc from pozycja p where p.id_powiazanej = 
                            (select d.dokmag_id from dokument_mag d where d.numer = :numer)";

            List<string> list = new List<string>();

            var conn = GetConnectionPostG();

            var command = new PgSqlCommand(cmd_string, conn);

            command.Parameters.AddWithValue("numer", dokument_rezerwacja);
            var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // When the article number is null it becomes an empty field, because
                // DBNull.ToString returns an empty string.
                list.Add((reader[0]).ToString() + "|" + (reader[1]).ToString() + "|F");
            }

            reader.Close();
            conn.Close();

            Guid gid = System.Guid.NewGuid();
            string guid = "GUID|" + gid + "|G";

            list.Add(guid);

            return list.ToArray();
        }

        /// <summary>
        /// dokMag picks the position column to filter on, and only dokId is a parameter. The result
        /// is true when any position of that document has an article with tylko_faktura = 'T'.
        /// </summary>
        public bool CheckIfOnlyOnInvoice(int dokId, bool dokMag)
        {
            string sql = "select exists(select * from artykul a, pozycja p where " +
                (dokMag ? "p.dokmag_id" : "p.doksp_id") + "= :dokId and a.art_id = p.art_id and tylko_faktura='T')";
            using (var conn = GetConnectionPostG())
            {
                return conn.QueryFirstOrDefault<bool>(sql, new { dokId });
            }
        }
        #endregion

        #region Enova

        /// <summary>
        /// Reads the PZ header by number and joins dokument_sp on nr_dok_powiazanego to get
        /// PzDDokId; if several rows match, the first one is taken. The contractor and positions
        /// are then read from the warehouse side, with the dokMag flag set to true.
        /// </summary>
        public EnovaPZDTO GetEnovaPZ(string docNumber)
        {
            var query = @"
                SELECT 
                    dm.dokmag_id AS DokId,
                    dm.numer AS NumerPz,
                    dm.nr_fakt_dostawcy AS NumerDostawcy,
                    dm.nr_dok_powiazanego AS NumerPzD,
                    ds.doksp_id AS PzDDokId,
                    dm.filia_id AS Filia,
                    dm.data_wystawienia AS DataWystawienia,
                    dm.data_wprowadzenia AS DataTransakcji
                FROM dokument_mag dm
                    LEFT JOIN kontrahent k ON k.kontr_id = dm.kontr_id
                    LEFT JOIN dokument_sp ds ON ds.numer = dm.nr_dok_powiazanego
                WHERE dm.numer = :docNumber";

            using (var conn = GetConnectionPostG())
            {
                // QueryFirstOrDefault returns null when the number is not found, and null is
                // returned.
                var obj = conn.QueryFirstOrDefault<EnovaPZDTO>(query, new { docNumber });
                if (obj == null)
                    return null;
                obj.Kontrahent = GetEnovaWarehouseContractor(obj.DokId, true);
                obj.Pozycje = GetEnovaPositions(obj.DokId, true);

                return obj;
            }
        }

        /// <summary>
        /// ArtRodzaj maps U to 1, K to 2 and everything else to 0. Unit VAT and unit gross are
        /// divided by quantity, so a position with ilosc 0 makes PostgreSQL raise a
        /// division-by-zero error. Example: cena 12.50, ilosc 4, wartosc_vat 11.50 gives
        /// WartoscNetto 50.00 and VatJednostkowy 2.875.
        /// </summary>
        private EnovaPositionDTO[] GetEnovaPositions(int dokId, bool isDokMag = false)
        {
            var column = isDokMag ? "p.dokmag_id" : "p.doksp_id";

            var query = @"
                SELECT
			        p.poz_id AS PozId,
                    a.art_id AS ArtId,
			        a.prefiks_indeks AS ArtKod,
			        a.nazwa AS ArtNazwa,
                    CASE 
					    WHEN a.rodzaj = 'U' THEN 1
					    WHEN a.rodzaj = 'K' THEN 2
					    ELSE 0
                    END AS ArtRodzaj,
			        sjm.oznaczenie AS ArtJm,
			        p.ilosc AS Ilosc,
                    (p.cena * p.ilosc) AS WartoscNetto,
                    (p.wartosc_vat) AS WartoscVat,
                    (p.wartosc_brutto) AS WartoscBrutto,
			        p.cena AS CenaJednostkowaNetto,
                    (p.wartosc_vat / p.ilosc) AS VatJednostkowy,
                    (p.wartosc_brutto / p.ilosc) AS CenaJednostkowaBrutto,
			        ssv.oznaczenie AS StawkaVat,
                    ssv.procent_vat AS ProcentVat
				FROM pozycja p
		            LEFT JOIN artykul a ON a.art_id = p.art_id
		            LEFT JOIN s_stawka_vat ssv ON ssv.nr_stawki_vat = p.nr_stawki_vat
		            LEFT JOIN kontrahent k ON k.kontr_id = p.kontr_id
                    LEFT JOIN s_jednostka_miary sjm ON sjm.nr_jednostki_miary = a.nr_jednostki_miary
		       WHERE " + column + " = :dokId";

            using (var conn = GetConnectionPostG())
            {
                return conn.Query<EnovaPositionDTO>(query, new { dokId }).ToArray();
            }
        }

        /// <summary>
        /// Takes the quantity from pozycja_zrodlo and the price and VAT from the source position
        /// pz_id, scaled to pz.ilosc. Example: a source with cena 10, wartosc_vat 23 and ilosc 10
        /// gives unit VAT 2.3 and unit gross 12.3; with pz.ilosc 4 this yields net 40, VAT 9.2 and
        /// gross 49.2. A position with several sources returns several rows, and one with no source
        /// gets null quantity and values.
        /// </summary>
        private EnovaPositionDTO[] GetEnovaPositionsWithSourcePrice(int dokId, bool isDokMag = false)
        {
            var column = isDokMag ? "p.dokmag_id" : "p.doksp_id";

            var query = @"
                SELECT
			        p.poz_id AS PozId,
                    a.art_id AS ArtId,
			        a.prefiks_indeks AS ArtKod,
			        a.nazwa AS ArtNazwa,
                    CASE 
					    WHEN a.rodzaj = 'U' THEN 1
					    WHEN a.rodzaj = 'K' THEN 2
					    ELSE 0
                    END AS ArtRodzaj,
			        sjm.oznaczenie AS ArtJm,
			        pz.ilosc AS Ilosc,
                    (poz.cena * pz.ilosc) AS WartoscNetto,
                    ((poz.wartosc_vat / poz.ilosc) * pz.ilosc) AS WartoscVat,
                    ((poz.cena + (poz.wartosc_vat / poz.ilosc)) * pz.ilosc) AS WartoscBrutto,
			        poz.cena AS CenaJednostkowaNetto,
                    (poz.wartosc_vat / poz.ilosc) AS VatJednostkowy,
                    (poz.cena + (poz.wartosc_vat / poz.ilosc)) AS CenaJednostkowaBrutto,
			        ssv.oznaczenie AS StawkaVat,
                    ssv.procent_vat AS ProcentVat
				FROM pozycja p
		            LEFT JOIN artykul a ON a.art_id = p.art_id
		            LEFT JOIN s_stawka_vat ssv ON ssv.nr_stawki_vat = p.nr_stawki_vat
		            LEFT JOIN kontrahent k ON k.kontr_id = p.kontr_id
		            LEFT JOIN pozycja_zrodlo pz ON pz.poz_id  = p.poz_id
		            LEFT JOIN pozycja poz ON poz.poz_id = pz.pz_id
                    LEFT JOIN s_jednostka_miary sjm ON sjm.nr_jednostki_miary = a.nr_jednostki_miary
		        WHERE " + column + " = :dokId";

            using (var conn = GetConnectionPostG())
            {
                return conn.Query<EnovaPositionDTO>(query, new { dokId }).ToArray();
            }
        }

        /// <summary>
        /// Pobiera kontrahenta dokumentu SP lub MAG
        /// </summary>
        private EnovaDocumentContractorDTO GetEnovaWarehouseContractor(int dokId, bool dokMag = false)
        {
            // The table and column come from fixed literals. The result is null when the document
            // or its contractor does not exist, and the inner select must return at most one row.
            var table = dokMag ? "dokument_mag" : "dokument_sp";
            var column = dokMag ? "dokmag_id" : "doksp_id";

            var query = @"
                    SELECT
                        k.kontr_id AS KontrId,
                        k.fiks AS KontrahentFiks,
                        k.skrot AS KontrahentSkrot,
                        CASE 
						    WHEN k.rodzaj_kraj = 'N' THEN 2
						    WHEN k.rodzaj_kraj = 'U' THEN 3
						    ELSE 1
			            END AS KontrahentRodzaj
                    FROM kontrahent k
                    WHERE k.kontr_id = (SELECT d.kontr_id FROM " + table + " d WHERE d." + column + " = :dokId)";

            using (var conn = GetConnectionPostG())
            {
                return conn.QueryFirstOrDefault<EnovaDocumentContractorDTO>(query, new { dokId });
            }
        }

        /// <summary>
        /// Returns one attribute name for each position of the sales document, with Wartosc always
        /// null. Because of the left joins, a position whose article has no attributes still
        /// returns a row with a null Klucz.
        /// </summary>
        private EnovaAttributeDTO[] GetEnovaAttributes(int dokId)
        {
            var query = @"
                SELECT
                    at.attribute_name AS Klucz,
                    null AS Wartosc --gdzie mamy wartość atrybutu żeby ją zaciągać
                FROM pozycja p
                    LEFT JOIN artykul a ON a.art_id = p.art_id 
                    LEFT JOIN artykul_atrybut_map atm ON atm.art_id = a.art_id
                    LEFT JOIN artykul_atrybut at ON at.attribute_id = atm.attribute_id
                WHERE p.doksp_id = :dokId";

            using (var conn = GetConnectionPostG())
            {
                return conn.Query<EnovaAttributeDTO>(query, new { dokId }).ToArray();
            }
        }

        /// <summary>
        /// NumerDostawcy is filled only for type Z, and SprzedazNumer and SprzedazDokId only for F
        /// and G, which reuse the document's own number and id.
        /// </summary>
        public EnovaWarehouseDocumentDTO GetEnovaWarehouseDocumentSp(string docNumber)
        {
            var query = @"
                SELECT 
                    ds.doksp_id AS DokId,
                    ds.rodzaj AS Rodzaj,
                    ds.numer AS Numer,
                    ds.filia_id AS Filia,
                    ds.data_wystawienia AS DataWystawienia,
                    ds.data_transakcji AS DataTransakcji,
                    CASE
                        WHEN ds.rodzaj = 'Z' THEN ds.nr_fakt_dostawcy
                        ELSE NULL
                    END AS NumerDostawcy,
                    CASE
                        WHEN ds.rodzaj IN ('F', 'G') THEN ds.numer 
                        ELSE NULL
                    END AS SprzedazNumer,
                    CASE
                        WHEN ds.rodzaj IN ('F', 'G') THEN ds.doksp_id 
                        ELSE NULL
                    END AS SprzedazDokId
                FROM dokument_sp ds
                WHERE ds.numer = :docNumber";

            using (var conn = GetConnectionPostG())
            {
                var obj = conn.QueryFirstOrDefault<EnovaWarehouseDocumentDTO>(query, new { docNumber });

                // Only types Z, F and G load a contractor. When obj is null, Contains receives
                // null and returns false, so a missing document skips this step and reaches the
                // null return below.
                if ((new[] { "Z", "F", "G" }).Contains(obj?.Rodzaj))
                {
                    obj.Kontrahent = GetEnovaWarehouseContractor(obj.DokId, false);
                }

                if (obj == null)
                    return null;

                // Type N uses the positions' own prices, and every other type uses prices from
                // their source positions.
                obj.Pozycje = obj.Rodzaj == "N" ?
                                  GetEnovaPositions(obj.DokId, false) :
                                  GetEnovaPositionsWithSourcePrice(obj.DokId, false);

                // Only MM documents (type M) also get their source and target warehouses.
                if (obj.Rodzaj == "M")
                {
                    obj = GetEnovaMMWarehouses(obj);
                }

                return obj;
            }
        }

        /// <summary>
        /// Reads the warehouse-side document by number; the join to dokument_sp adds no columns.
        /// The contractor is read through dokument_mag and the positions use their own prices.
        /// </summary>
        public EnovaWarehouseDocumentDTO GetEnovaWarehouseDocumentMag(string docNumber)
        {
            var query = @"
                SELECT 
                    dm.dokmag_id AS DokId,
                    dm.rodzaj AS Rodzaj,
                    dm.numer AS Numer,
                    dm.filia_id AS Filia,
                    dm.data_wystawienia AS DataWystawienia,
                    dm.data_wprowadzenia AS DataTransakcji
                FROM dokument_mag dm
                    LEFT JOIN dokument_sp ds ON dm.nr_dok_powiazanego = ds.numer
                WHERE dm.numer = :docNumber";

            using (var conn = GetConnectionPostG())
            {
                var obj = conn.QueryFirstOrDefault<EnovaWarehouseDocumentDTO>(query, new { docNumber });
                // As with PZ, a missing number returns null.
                if (obj == null)
                    return null;
                obj.Kontrahent = GetEnovaWarehouseContractor(obj.DokId, true);
                obj.Pozycje = GetEnovaPositions(obj.DokId, true);

                return obj;
            }
        }

        /// <summary>
        /// Adds to an MM its source warehouse (that of its lines) and its target branch and warehouse (dok_sp_mm_docelowy).
        /// </summary>
        private EnovaWarehouseDocumentDTO GetEnovaMMWarehouses(EnovaWarehouseDocumentDTO obj)
        {
            // The source warehouse is the lowest nr_magazynu_poz among the document's positions,
            // or null when there are none. The target branch and warehouse come from the first
            // dok_sp_mm_docelowy row; when that row is absent, those fields keep their earlier
            // values. The same object is changed and returned.
            using (var conn = GetConnectionPostG())
            {
                obj.MagazynZrodlowy = conn.QueryFirstOrDefault<int?>("SELECT min(nr_magazynu_poz) FROM pozycja WHERE doksp_id = :dokId", new { dokId = obj.DokId });
                var cel = conn.QueryFirstOrDefault("SELECT filia_id, nr_magazynu FROM dok_sp_mm_docelowy WHERE doksp_id = :dokId", new { dokId = obj.DokId });
                if (cel != null)
                {
                    obj.FiliaDocelowa = (int?)cel.filia_id;
                    obj.MagazynDocelowy = (int?)cel.nr_magazynu;
                }
                return obj;
            }
        }
        #endregion
    }
}
