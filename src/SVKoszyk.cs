/*
 * Creates a basket reservation as a warehouse document and sets it up on one PostgreSQL connection
 * that has an open transaction. The public method opens the connection and transaction and has the
 * private overload fetch a number and create the document. It then calls ZablokujDokumentDoEdycji
 * for the user, assigns a delivery method and commits. Creation and delivery assignment each build
 * a DokumentMagazynowyService over that same connection. Errors are logged: the private overload
 * rethrows them, and the public method turns them into a return value of 0.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;
using System;

namespace SelroTro.MotoDB
{
    public class SVKoszyk : SVDBManager
    {
        /// <summary>
        /// Returns the new document id, or 0 if any step throws. Commit is reached only after
        /// creation, locking and delivery assignment all succeed. On failure the transaction is
        /// disposed without Commit.
        /// </summary>
        public int UtworzNowaRezerwacjeWKoszyku(int filia_id, int kontr_id, char drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo, bool odbiorOsobisty, string trasa, int dostawaId, int trasaId)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
            using (PgSqlTransaction dbTran = connection.BeginTransaction())
            {
                try
                {
                    // Remarks are passed as empty. The connection that owns the transaction is
                    // passed down so creation uses it rather than a new one.
                    int NowyDok = this.UtworzNowaRezerwacjeWKoszyku(filia_id, kontr_id, drukowanie_uwag, uzyt_id, kurs, nr_waluty, nr_magazynu, id_tabeli_kursu, docelowo, string.Empty, connection, trasa);

                    var koszykRepo = new SVDokument();
                    // 'X' is passed as a one-character string, the same kind code used when the
                    // document is numbered and created.
                    koszykRepo.ZablokujDokumentDoEdycji(NowyDok, 'X'.ToString(), uzyt_id, connection);
                    // Runs before Commit, so a failure here leaves the reservation uncommitted
                    // along with the rest.
                    PrzypiszSposobDostawyDoDokumentu(NowyDok, connection, odbiorOsobisty, dostawaId, trasaId);
                    dbTran.Commit();

                    return NowyDok;
                }
                catch (Exception ex)
                {
                    SVLog siecLog = new SVLog();
                    siecLog.ZapiszBlad("UtworzNowaRezerwacjeWKoszyku", "", ex);
                    // Because the exception is not rethrown, callers can detect failure only by
                    // checking for 0.
                    return 0; // zwracam 0 przy bledzie
                }
            }
        }


        /// <summary>
        /// Logs and then rethrows, so the public method's catch still returns 0 and skips Commit.
        /// </summary>
        private int UtworzNowaRezerwacjeWKoszyku(int filia_id, int kontr_id, char drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo, string uwagi, PgSqlConnection conn,
            string trasa)
        {
            try
            {
                SVSprzedaz sprzedRepo = new SVSprzedaz();
                // Takes the next sequential number for kind 'X' in the given branch.
                string NrKolejny = sprzedRepo.PobierzNumer('X', filia_id, conn);

                // Creates kind 'X' with status 'Z'. The remaining positional arguments are zeros,
                // empty strings, 'N' flags and ZnacznikDokMag.BRAK.
                int NowyDok = this.UtworzDokument('X', 'Z', NrKolejny, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id,
                        0, 0, nr_waluty, nr_magazynu, "", id_tabeli_kursu, "", docelowo, 'N', 0, filia_id, "",
                        ZnacznikDokMag.BRAK, 'N', trasa, conn);

                return NowyDok;
            }
            catch (Exception ex)
            {
                SVLog siecLog = new SVLog();
                siecLog.ZapiszBlad("UtworzNowaRezerwacje", "", ex);
                throw;
            }
        }

        /// <summary>
        /// Forwards every argument to StworzDokumentMagazynowy, adding string.Empty and null for
        /// that call's two extra parameters.
        /// </summary>
        private int UtworzDokument(char rodzaj, char status, string numer, string uwagi, char drukowanie_uwag, int uzyt_id, decimal kurs, int kontr_id, decimal netto, decimal vat, int nr_waluty, int nr_magazynu,
            string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia, char docelowo, char dok_sprzedazy, decimal skonto, int filia_id, string nr_fakt_dostawcy, ZnacznikDokMag znacznik, char zbiorcze_wydanie,
            string trasa, PgSqlConnection conn)
        {
            var repository = new WarehouseDocumentRepository(conn);
            var timeProvider = new DatabaseTimeProvider(conn);
            DokumentMagazynowyService dokumentMagazynowyService = new DokumentMagazynowyService(repository, timeProvider);

            return dokumentMagazynowyService.StworzDokumentMagazynowy(rodzaj, status, numer, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id, netto, vat, nr_waluty, nr_magazynu, nr_dok_powiazanego, id_tabeli_kursu, nr_zlecenia,
                docelowo, dok_sprzedazy, skonto, filia_id, nr_fakt_dostawcy, znacznik, zbiorcze_wydanie, string.Empty, trasa, null);
        }

        #region nowe rozwiazanie wyboru odbioru osobistego   (od 19.11.2025)
        private void PrzypiszSposobDostawyDoDokumentu(int dokumentMagazynowyId, PgSqlConnection connection, bool czyodbiorOsobisty, int dostawaId, int trasaId)
        {
            var repository = new WarehouseDocumentRepository(connection);
            var timeProvider = new DatabaseTimeProvider(connection);
            var dokumentMagazynowyService = new DokumentMagazynowyService(repository, timeProvider);

            // Personal pickup wins, so dostawaId and trasaId are ignored when it is true.
            if (czyodbiorOsobisty)
            {
                dokumentMagazynowyService.ZaktualizujInformacjeDotyczaceOdbioruOsobistego(dokumentMagazynowyId, czyodbiorOsobisty);
            }
            else if (dostawaId != 0 && trasaId != 0)
            {
                dokumentMagazynowyService.PrzypiszWybranyTerminDostawy(dokumentMagazynowyId, dostawaId, trasaId);

            }
        }
        #endregion

    }
}
