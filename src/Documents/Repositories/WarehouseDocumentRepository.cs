/*
 * Persists warehouse documents in dokument_mag and each document's chosen delivery slot in
 * dokument_mag_dostawy. Dodaj inserts the header and returns the generated dokmag_id, looking up
 * the contractor's abbreviation first when a contractor is given. That id is the key the audit,
 * default-annotation, pickup-flag, route and delivery-slot methods take. The Dapper calls work on
 * any IDbConnection, but the methods that build PgSqlCommand objects cast the connection with as
 * PgSqlConnection, which yields null for any other connection type. A document number may carry a
 * suffix after '|': Dodaj stores only the part before it, while ZapiszAudyt records both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Abstractions;
using SelroTro.MotoDB.Extensions;


namespace SelroTro.MotoDB.Documents.Repositories
{
    /// <summary>
    /// Delivery slot of a warehouse document as read back from the dost_id and tr_id columns of
    /// dokument_mag_dostawy.
    /// </summary>
    public class DokumentMagazynowyDostawaDTO
    {
        public int DostawaId { get; set; }
        public int TrasaId { get; set; }
    }

    /// <summary>The delivery slot chosen for a warehouse document (dokument_mag_dostawy).</summary>
    public interface IWarehouseDocumentDeliveryRepository
    {
        void DodajWybranyTerminDostawy(int dokumentMagazynowyId, int dostawaId, int trasaId);
        void ZaktualizujKonkretnyTerminDostawy(int dokumentMagazynowyId, int dostawaId, int trasaId);
        void UsunKonkretnyTerminDostawy(int dokumentMagazynowyId);
        bool CzyIstniejeDostawaDlaRezerwacji(int rezerwacjaId);
        DokumentMagazynowyDostawaDTO PobierzTerminDostawy(int dokumentMagazynowyId);
    }

    /// <summary>Warehouse documents (dokument_mag): creation, audit, default notes, pickup flag, route and delivery slot.</summary>
    public interface IWarehouseDocumentRepository : IWarehouseDocumentDeliveryRepository
    {
        int Dodaj(char rodzaj, char status, string numer, string uwagi, char drukowanie_uwag, int uzyt_id, decimal kurs, int kontr_id, decimal netto, decimal vat, int nr_waluty,
            int nr_magazynu, string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia, char docelowo, char dok_sprzedazy, decimal skonto, int filia_id, string nr_fakt_dostawcy, ZnacznikDokMag znacznik,
            char zbiorcze_wydanie, string sposob_przelicz, string trasaOdbior, DateTime dataUtworzenia, string external_id = null);
        void UstawZnacznikOdbioruOsobistego(int dokumentMagazynowyId, bool czyDokumentMaPosiadacZnacznikOdbioruOsobistego);
        void UstawTraseDoKontrahenta(int dokumentMagazynowyId, string trasaDoKontrahenta);
        void ZapiszAudyt(int uzytkownikId, DateTime data, string numerDokumentu, int dokumentMagazynowyId);
        void ZapiszDomyslneAdnotacje(int dokumentMagazynowyId);
    }

    public class WarehouseDocumentRepository : IWarehouseDocumentRepository,
        IWarehouseDocumentDeliveryRepository
    {
        private readonly IDbConnection _connection;
        
        public WarehouseDocumentRepository(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Dodaje dokument magazynowy
        /// </summary>
        /// <returns>Identyfikator dokumentu</returns>
        public int Dodaj(char rodzaj, char status, string numer, string uwagi, char drukowanie_uwag, int uzyt_id, decimal kurs, int kontr_id, decimal netto, decimal vat, int nr_waluty,
            int nr_magazynu, string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia, char docelowo, char dok_sprzedazy, decimal skonto, int filia_id, string nr_fakt_dostawcy, ZnacznikDokMag znacznik,
            char zbiorcze_wydanie, string sposob_przelicz, string trasaOdbior, DateTime dataUtworzenia, string external_id = null)
        {
            // data_wprowadzenia and data_wystawienia are filled from the server's
            // current_timestamp, while data_modyfikacji takes the caller's dataUtworzenia. The
            // returning dokmag_id clause makes the statement yield the new key, which
            // QueryFirstOrDefault<int> reads.
            string query = @"INSERT INTO dokument_mag 
(
rodzaj, status, numer, data_wprowadzenia,
uwagi, drukowanie_uwag, uzyt_id, utworzyl_id, 
kurs, kontr_id, netto, vat, 
nr_waluty, nr_magazynu, data_wystawienia, nr_dok_powiazanego, 
id_tabeli_kursu, nr_zlecenia, docelowo, dok_sprzedazy, 
skonto, filia_id, nr_fakt_dostawcy, znacznik_mag,
zbiorcze_wydanie, data_modyfikacji, kontr_skrot, trasa_odbior,
sposob_przelicz, external_id)
VALUES
(
:rodzaj, 
:status, 
:numer, 
current_timestamp,
:uwagi, 
:drukowanie_uwag, 
:uzyt_id, 
:utworzyl_id, 
:kurs,
:kontr_id,
:netto, 
:vat, 
:nr_waluty,
:nr_magazynu, 
current_timestamp, 
:nr_dok_powiazanego, 
:id_tabeli_kursu, 
:nr_zlecenia,
:docelowo, 
:dok_sprzedazy, 
:skonto, 
:filia_id,
:nr_fakt_dostawcy, 
:znacznik_mag,
:zbiorcze_wydanie,
:data_modyfikacji,
:kontr_skrot,
:trasaOdbior,
:sposob_przelicz,
:external_id
) returning dokmag_id";

            // Any failure here, including a missing contractor reported by PobierzSkrotKontrahenta
            // or a null numer, is rethrown as a plain Exception. Only the message is carried over,
            // without the original exception type or inner exception.
            try
            {
                // numer keeps only the text before the first '|', so 'WZ/1|A' is stored as 'WZ/1'.
                // A kontr_id of zero or less stores NULL for both the contractor id and the
                // abbreviation; a positive one triggers an extra lookup before the insert runs. An
                // empty sposob_przelicz becomes 'F', a null uwagi or nr_dok_powiazanego becomes an
                // empty string, and utworzyl_id repeats uzyt_id.
                return _connection.QueryFirstOrDefault<int>(query,
                    new
                    {
                        rodzaj = rodzaj,
                        status = status,
                        numer = numer.Split('|')[0],
                        uwagi = uwagi ?? string.Empty,
                        drukowanie_uwag = (drukowanie_uwag == 'T').ToDbBool(),
                        uzyt_id = uzyt_id,
                        utworzyl_id = uzyt_id,
                        kurs = kurs,
                        kontr_id = kontr_id > 0 ? kontr_id : (object)DBNull.Value,
                        netto = netto,
                        vat = vat,
                        nr_waluty = nr_waluty,
                        nr_magazynu = nr_magazynu,
                        nr_dok_powiazanego = nr_dok_powiazanego ?? string.Empty,
                        id_tabeli_kursu = id_tabeli_kursu,
                        nr_zlecenia = nr_zlecenia,
                        docelowo = docelowo,
                        dok_sprzedazy = dok_sprzedazy,
                        skonto = skonto,
                        filia_id = filia_id,
                        nr_fakt_dostawcy = nr_fakt_dostawcy,
                        znacznik_mag = (int)znacznik,
                        zbiorcze_wydanie = zbiorcze_wydanie,
                        data_modyfikacji = dataUtworzenia,
                        kontr_skrot = kontr_id > 0 ? PobierzSkrotKontrahenta(kontr_id) : (object)DBNull.Value,
                        trasaOdbior = trasaOdbior,
                        sposob_przelicz = string.IsNullOrEmpty(sposob_przelicz) ? "F" : sposob_przelicz,
                        external_id = external_id == null ? (object)DBNull.Value : external_id
                    });
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Adds one slot row per call, and nothing here prevents a second row for the same
        /// document. Update and delete would then act on all such rows, and PobierzTerminDostawy
        /// would throw.
        /// </summary>
        public void DodajWybranyTerminDostawy(int dokumentMagazynowyId, int dostawaId, int trasaId)
        {
            var query = @"INSERT INTO dokument_mag_dostawy
                        (
                            dokmag_id, 
                            dost_id, 
                            tr_id
                        ) 
                        VALUES 
                        (
                            :dokumentMagazynowyId, 
                            :dostawaId, 
                            :trasaId
                        )";

            _connection.Execute(query, new { dokumentMagazynowyId, dostawaId, trasaId });
        }

        /// <summary>
        /// Changes the slot of every row for the document. If none exists, no row is touched and no
        /// error is raised, so the slot must be added first.
        /// </summary>
        public void ZaktualizujKonkretnyTerminDostawy(int dokumentMagazynowyId, int dostawaId, int trasaId)
        {
            var query = @"UPDATE dokument_mag_dostawy
                        SET 
                            dost_id = :dostawaId,
                            tr_id = :trasaId

                        WHERE dokmag_id = :dokumentMagazynowyId ";

            _connection.Execute(query, new { dokumentMagazynowyId, dostawaId, trasaId });
        }

        /// <summary>
        /// Removes every slot row of the document; if there are none, no error is raised.
        /// </summary>
        public void UsunKonkretnyTerminDostawy(int dokumentMagazynowyId)
        {
            var query = @"DELETE FROM dokument_mag_dostawy WHERE dokmag_id = :dokumentMagazynowyId";

            _connection.Execute(query, new { dokumentMagazynowyId });
        }

        public void UstawZnacznikOdbioruOsobistego(int dokumentMagazynowyId, bool czyDokumentMaPosiadacZnacznikOdbioruOsobistego)
        {
            // Only the document id is bound. The SET expression is text produced by the SetValue
            // extension for the ODBIOR_OSOBISTY flag on column znacznik_mag from the bool
            // argument.
            var query = new PgSqlCommand("UPDATE dokument_mag SET znacznik_mag=" +
                ZnacznikDokMag.ODBIOR_OSOBISTY.SetValue("znacznik_mag", czyDokumentMaPosiadacZnacznikOdbioruOsobistego) + 
                " WHERE dokmag_id= :dokumentMagazynowyId", _connection as PgSqlConnection);
            query.Parameters.AddWithValue("dokumentMagazynowyId", dokumentMagazynowyId);
            query.ExecuteNonQuery();
        }

        public void UstawTraseDoKontrahenta(int dokumentMagazynowyId, string trasaDoKontrahenta)
        {
            // A null route is sent as DBNull and clears trasa_odbior.
            var query = new PgSqlCommand("UPDATE dokument_mag SET trasa_odbior = :trasaDoKontrahenta WHERE dokmag_id = :dokumentMagazynowyId", _connection as PgSqlConnection);
            query.Parameters.AddWithValue("dokumentMagazynowyId", dokumentMagazynowyId);
            query.Parameters.AddWithValue("trasaDoKontrahenta", trasaDoKontrahenta ?? (object)DBNull.Value);
            query.ExecuteNonQuery();
        }

        public void ZapiszAudyt(int uzytkownikId, DateTime data, string numerDokumentu, int dokumentMagazynowyId)
        {
            var audyt = new SVHistoria();
            var zmiany = new List<string>();
            // The part before the first '|' is the number and the second part is the suffix;
            // anything after a further '|' is ignored.
            var splittedNumer = numerDokumentu.Split('|');
            string suffix = string.Empty;

            if (splittedNumer.Length > 1)
            {
                suffix = splittedNumer[1];
            }
            
            // Each change is written as column=value|suffix. uzyt_id and data_modyfikacji use 0 as
            // the suffix; numer uses the split suffix, so 'WZ/1|A' gives numer=WZ/1|A and 'WZ/1'
            // gives numer=WZ/1| with an empty suffix. The date is concatenated through DateTime's
            // default ToString, so its text follows the current culture.
            zmiany.Add("uzyt_id=" + uzytkownikId + "|0");
            zmiany.Add("data_modyfikacji=" + data + "|0");
            zmiany.Add("numer=" + splittedNumer[0] + "|" + suffix);
                    
            audyt.ZapiszWHistorii(uzytkownikId, "DOKUMENT_MAG", dokumentMagazynowyId, zmiany, _connection as PgSqlConnection);
        }

        public void ZapiszDomyslneAdnotacje(int dokumentMagazynowyId)
        {
            // Inserts every active default annotation (domyslnie_do_wz and aktywna both 'T') for
            // the document. Removed from that set are annotations bound to another contractor and
            // those whose currency is set and differs from the document's. Annotations with no
            // kontr_id survive the first EXCEPT because the inner join drops them. If the
            // document's kontr_id or nr_waluty is NULL, the <> test is unknown and removes
            // nothing. EXCEPT also collapses duplicates, but pairs already in adnotacja are not
            // filtered out.
            var query = new PgSqlCommand(@"
						insert into adnotacja (dokmag_id, adn_id)
						select
							:dokmag_id, adn_id
						from
							s_adnotacja
						where
							domyslnie_do_wz='T' AND
							aktywna = 'T'
						EXCEPT
						select
							:dokmag_id , a.adn_id
						from
							s_adnotacja a JOIN kontrahent k ON
							a.kontr_id = k.kontr_id AND
							k.kontr_id <> ( SELECT kontr_id FROM dokument_mag WHERE dokmag_id = :dokmag_id)
						where
							domyslnie_do_wz='T' AND aktywna = 'T'
						EXCEPT
						select
							:dokmag_id, adn_id
						from
							s_adnotacja
						where
							domyslnie_do_wz='T' AND
							aktywna = 'T' AND
							nr_Waluty IS NOT NULL AND
							nr_waluty <> ( SELECT d.nr_Waluty FROM dokument_mag d where  d.dokmag_id = :dokmag_id)", _connection as PgSqlConnection);
            query.Parameters.AddWithValue("dokmag_id", dokumentMagazynowyId);
            query.ExecuteNonQuery();
        }

        public bool CzyIstniejeDostawaDlaRezerwacji(int rezerwacjaId)
        {
            const string query = "SELECT COUNT(1) FROM dokument_mag_dostawy WHERE dokmag_id = :rezerwacjaId";

            // COUNT(1) is converted to bool: 0 gives false, and any positive count gives true.
            return _connection.ExecuteScalar<bool>(query, new { rezerwacjaId });
        }

        public DokumentMagazynowyDostawaDTO PobierzTerminDostawy(int dokumentMagazynowyId)
        {
            const string query = @"SELECT dost_id AS DostawaId, tr_id AS TrasaId FROM dokument_mag_dostawy WHERE dokmag_id = :dokumentMagazynowyId";

            // Returns null when the document has no slot; more than one row makes
            // QuerySingleOrDefault throw.
            return _connection.QuerySingleOrDefault<DokumentMagazynowyDostawaDTO>(query, new { dokumentMagazynowyId });
        }

        private string PobierzSkrotKontrahenta(int kontrahentId)
        {
            var query = new PgSqlCommand("SELECT skrot FROM kontrahent WHERE kontr_id = :kontr_id", _connection as PgSqlConnection);
            query.Parameters.AddWithValue("kontr_id", kontrahentId);

            var skrot = query.ExecuteScalar();

            // ExecuteScalar yields null when no contractor has this id, which becomes a
            // NullReferenceException naming the id. A NULL skrot instead comes back as DBNull and
            // yields an empty string.
            if (skrot == null)
            {
                throw new NullReferenceException(string.Format("Nie znaleziono kontrahenta o danym ID: {0}", kontrahentId));
            }

            return skrot.ToString();
        }
    }
}
