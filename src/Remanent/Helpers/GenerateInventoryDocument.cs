using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Dtos.Remanent;
using SelroTro.Ogolne.Dto.Magazyn;

namespace SelroTro.MotoDB.Remanent.Helpers
{
    /// <summary>
    /// Tworzy dokumenty remanentowe.
    /// </summary>
    internal class GenerateInventoryDocument
    {
        private readonly SVRemanentRynek _svr;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public GenerateInventoryDocument()
        {
            _svr = new SVRemanentRynek();
        }

        /// <summary>
        /// Pobiera różnice ilości między snapshotem a zeskanowanymi artykułami dla danego użytkownika
        /// i id lokalizacji.
        /// </summary>
        /// <param name="userId">Id użytkownika.</param>
        /// <param name="localizationId">Id lokalizacji.</param>
        public IDictionary<int, decimal> GetScannedArticles(int userId, int localizationId)
        {
            // Snapshot and scan are read on separate short-lived connections, not on the caller's
            // connection, so they see only committed rows.
            var snapshotItems = GetArticlesAndQtyFromSnapshot(userId, localizationId);
            var scannedItems = GetArticlesAndQtyFromScan(userId, localizationId);
            // Regenerated-article entries are added before the comparison, so they count as
            // scanned quantities in the differences.
            scannedItems = AddRegenerationInserts(scannedItems, snapshotItems);
            // The result is keyed by article id. Which sign means surplus follows from
            // GetDifferencesBetweenDictionaries, and GenerateDocument relies on that sign.
            return CollectionManipulation.GetDifferencesBetweenDictionaries(snapshotItems, scannedItems);
        }

        /// <summary>
        /// Pobiera artykuły i ich ilości na lokalizacji ze snapshota.
        /// </summary>
        /// <param name="userId">Id użytkownika.</param>
        /// <param name="localisationId">Id lokalizacji.</param>
        private IDictionary<int, decimal> GetArticlesAndQtyFromSnapshot(int userId, int localisationId)
        {
            // ToDictionary throws if the snapshot holds more than one row for the same article at
            // this location and user. CreateSnapshot groups by article and location so that this
            // does not happen.
            var query = "SELECT art_id AS Key, stan_lokalizacja as Value FROM remanent_cz_snapshot WHERE lokalizacja_id = :localisationId AND uzyt_id = :userId;";
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                // If the user has no snapshot for the location, this returns an empty dictionary.
                return conn.Query<KeyValuePair<int, decimal>>(
                                query,
                                new
                                {
                                    userId,
                                    localisationId
                                })
                           .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        /// <summary>
        /// Dodaje artykuły regenerowane dla nadwyżki zeskanowanej ponad stan ze snapshota.
        /// </summary>
        /// <param name="scannedItems">Zeskanowane artykuły.</param>
        /// <param name="snapshotItems">Artykuły ze snapshota.</param>
        private IDictionary<int, decimal> AddRegenerationInserts(IDictionary<int, decimal> scannedItems, IDictionary<int, decimal> snapshotItems)
        {
            // The result keeps every scanned article and adds at most one regenerated entry per
            // scanned article.
            IDictionary<int, decimal> result = new Dictionary<int, decimal>();
            foreach (var item in scannedItems)
            {
                var articleId = item.Key;
                // Each scanned article costs one lookup, so a location with many articles makes
                // many calls.
                var regeneratedId = SVArtykul.ZwrocArtykulRegenerowanyId(articleId);
                decimal resultQty;
                // An article already added as the regenerated entry of an earlier article keeps
                // that quantity and gets its own scanned quantity on top.
                result[articleId] = (result.TryGetValue(articleId, out resultQty) ? resultQty : 0m) + item.Value;
                if (regeneratedId.HasValue)
                {
                    decimal snapshotQty;
                    // A scanned article missing from the snapshot counts as a snapshot quantity of
                    // 0. For example, scanned 5 and snapshot 3 give a surplus of 2, which is added
                    // under the regenerated article id. Scanned 2 and snapshot 3 add nothing.
                    var surplus = item.Value - (snapshotItems.TryGetValue(articleId, out snapshotQty) ? snapshotQty : 0m);
                    if (surplus > 0)
                    {
                        // If the regenerated id is already a key, because it was scanned itself or
                        // added for an earlier article, the surplus is added to its quantity.
                        result[regeneratedId.Value] = (result.TryGetValue(regeneratedId.Value, out resultQty) ? resultQty : 0m) + surplus;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pobiera zeskanowane artykuły i zsumowane ilości.
        /// </summary>
        /// <param name="userId">Id użytkownika.</param>
        /// <param name="localisationId">Id lokalizacji.</param>
        private IDictionary<int, decimal> GetArticlesAndQtyFromScan(int userId, int localisationId)
        {
            // SUM with GROUP BY art_id gives one row per article, so ToDictionary below never
            // meets a duplicate key. Repeated scans of one article add up, for example 2 + 3 = 5.
            var query = "SELECT art_id AS Key, SUM(ilosc) AS Value FROM remanent_cz_skan WHERE lokalizacja_id = :localisationId AND uzyt_id = :userId group by art_id";
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.Query<KeyValuePair<int, decimal>>(
                                query,
                                new
                                {
                                    userId,
                                    localisationId
                                })
                           .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        /// <summary>
        /// Generuje dokument remanetowy.
        /// </summary>
        /// <param name="rem">Instancja TempRemanentDoc z informacjami o remanencie.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        public bool GenerateDocument(ref TempRemanentDoc rem, PgSqlConnection conn)
        {
            //pobieranie pozycji podsumowujących remanent
            var podsumowanie = GetScannedArticles(rem.UserId, rem.LocalisationId);

            //zeskanowane artykuły
            var plusR = podsumowanie.Where(w => w.Value < 0).ToArray();
            // Entries whose difference is exactly 0 fall into neither array and produce no
            // document position. Positive differences go to the PLUS-R generator and negative ones
            // to the MINUS-R generator.
            var minusR = podsumowanie.Where(w => w.Value > 0).ToArray();

            // The generators and the position and summing helpers read rem.Option, so it must be
            // set before each call. Undefined makes those helpers throw.
            rem.Option = GenerateDocumentType.PlusR;
            //generacja plus R
            GeneratePlusRDocument(minusR, conn, ref rem);
            // MINUS-R also changes the reservation quantity for each position, which PLUS-R does
            // not.
            rem.Option = GenerateDocumentType.MinusR;
            //generacja minus R
            GenerateMinusRDocument(plusR, conn, ref rem);

            //jeżeli wartość jest większa od 0 ( tzn. wygenerował się albo plus albo minus ) wtedy zwraca true - powodzenie
            return (minusR.Length + plusR.Length) > 0;
        }

        /// <summary>
        /// Generuje dokument remanentowy PLUS-R.
        /// </summary>
        /// <param name="dictionary">Słownik z pozycjami.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        /// <param name="rem">Informacje o remanencie.</param>
        private void GeneratePlusRDocument(KeyValuePair<int, decimal>[] dictionary, PgSqlConnection conn, ref TempRemanentDoc rem)
        {
            // An empty array or a missing connection creates no document and adds nothing to
            // rem.GeneratedDoc.
            if ((dictionary == null) || !dictionary.Any() || conn == null)
            {
                return;
            }

            // Any exception is logged and passed on, so the caller rolls the whole document back.
            try
            {
                // The document header is created before its positions.
                var docId = GenerateTemporaryRemanentDocument(rem.FiliaId, rem.UserId, rem.CurrencyId, rem.WarehouseId, conn, rem.Option);

                rem.GeneratedDoc.Add(new GeneratedDocument{DocumentType = GenerateDocumentType.PlusR, Id = docId});

                // A returned id of 0 means the document was not created, so no positions are
                // written.
                if (docId == 0)
                {
                    throw new Exception("Nie powiodło się tworzenie dokumentu");
                }
                foreach (var kvp in dictionary)
                {
                    // This throws when the article has no row in magazyn for the warehouse. The
                    // caller then rolls back the document with the positions written so far.
                    var tempPosition = GetPositionInformation(kvp, conn, rem, docId);
                    GeneratePositionsBasedOnTempRemanent(tempPosition, conn);
                }

                //jezeli wszystkie pozycje sa ok to dokument i jego pozycje zostaja podsumowane i zamkniete
                SumRemanentDocument(rem.Option, docId, rem.SumOption, rem.UserId, conn);
            }
            catch (Exception ex)
            {
                var EnLog = new SVLog();
                EnLog.ZapiszBlad("GeneratePlusRDocument", "Metoda generująca dokument remanentowy,", ex);
                throw;
            }
        }

        /// <summary>
        /// Generuje dokument remanentu minus R.
        /// </summary>
        /// <param name="dictionary">Słownik z pozycjami.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        /// <param name="rem">Informacje o remanencie.</param>
        private void GenerateMinusRDocument(KeyValuePair<int, decimal>[] dictionary, PgSqlConnection conn, ref TempRemanentDoc rem)
        {
            // An empty array or a missing connection creates no document and does not touch
            // reservations.
            if ((dictionary == null) || !dictionary.Any() || conn == null)
            {
                return;
            }

            try
            {
                // rem.Option is MinusR here, so a warehouse document is created.
                var docId = GenerateTemporaryRemanentDocument(rem.FiliaId, rem.UserId, rem.CurrencyId, rem.WarehouseId, conn, rem.Option);

                //tworzenie pozycji wstepnych remanentu
                rem.GeneratedDoc.Add(new GeneratedDocument{DocumentType = GenerateDocumentType.MinusR, Id = docId});
                // A returned id of 0 means the document was not created. The exception is caught
                // below, so no positions are written. The entry with id 0 is already in
                // rem.GeneratedDoc.
                if (docId == 0)
                {
                    throw new Exception("Nie powiodło się tworzenie dokumentu");
                }
                foreach (var kvp in dictionary)
                {
                    var tempPosition = GetPositionInformation(kvp, conn, rem, docId);
                    // The incoming value is negative. GeneratePositionsBasedOnTempRemanent negates
                    // it, so the position carries a positive quantity. For example, -4 becomes 4.
                    GeneratePositionsBasedOnTempRemanent(tempPosition, conn);

                    //aktualizacja stanu rezerwacji dopiero po utworzeniu pozycji
                    UpdateArticleInInventory(conn, kvp.Key, rem.WarehouseId, rem.UserId, kvp.Value * -1);
                }

                //jezeli wszystkie pozycje sa ok to dokument i jego pozycje zostaja podsumowane i zamkniete
                SumRemanentDocument(rem.Option, docId, rem.SumOption, rem.UserId, conn);
            }
            catch (Exception ex)
            {
                var EnLog = new SVLog();
                EnLog.ZapiszBlad("GenerateMinusRDocument", "Metoda generująca dokument remanentowy,", ex);
                throw;
            }
        }

        /// <summary>
        /// Tworzenie tymczasowego dokumentu remenatowego.
        /// </summary>
        /// <param name="filia_id">Id filii.</param>
        /// <param name="uzyt_id">Id użytkownika.</param>
        /// <param name="nr_waluty">Numer kodu waluty.</param>
        /// <param name="nr_mag">Numer magazynu.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        /// <param name="option">Opcje tworzenia dokumentu.</param>
        /// <returns>Zwraca ID utworzonego dokumentu lub 0 jeżeli coś poszło nie tak.</returns>
        private int GenerateTemporaryRemanentDocument(int filia_id, int uzyt_id, int nr_waluty, int nr_mag, PgSqlConnection conn, GenerateDocumentType option)
        {
            // Both document kinds carry the REM_CZ marker. PLUS-R passes it as an int.
            var znacznikDokMag = ZnacznikDokMag.REM_CZ;
            var dokument = new SVDokument();
            switch (option)
            {
                case GenerateDocumentType.MinusR:
                    // MINUS-R is a warehouse document numbered from the 'Y' series of the branch.
                    // It returns the new document id.
                    return dokument.UtworzNowyDokumentMag(
                        'Y',
                        'Z',
                        _svr.PobierzNumer('Y', filia_id, conn),
                        "",
                        'T',
                        uzyt_id,
                        1,
                        0,
                        0,
                        0,
                        nr_waluty,
                        nr_mag,
                        "",
                        0,
                        "",
                        'N',
                        'N',
                        0,
                        filia_id,
                        "",
                        znacznikDokMag,
                        'N',
                        conn);
                case GenerateDocumentType.PlusR:
                    // PLUS-R is an Sp document numbered from the 'N' series. Both of its dates are
                    // taken from DateTime.Now when it is created.
                    return dokument.UtworzNowyDokumentSp(
                        0,
                        _svr.PobierzNumer('N', filia_id, conn),
                        'N',
                        -1,
                        DateTime.Now,
                        nr_waluty,
                        1,
                        0,
                        0,
                        0,
                        0,
                        DateTime.Now,
                        'N',
                        "",
                        'T',
                        uzyt_id,
                        0,
                        'Z',
                        "",
                        0,
                        -1,
                        0,
                        "",
                        filia_id,
                        false,
                        (int)znacznikDokMag,
                        true,
                        'K',
                        conn);
                case GenerateDocumentType.Undefined:
                default:
                    // Only MinusR and PlusR are accepted. Undefined or any other value throws.
                    throw new ArgumentOutOfRangeException("Nie rozpoznano typu dokumentu");
            }
        }

        /// <summary>
        /// Na podstawie artykulu generuje dokument i jego pozycje.
        /// </summary>
        /// <param name="trp">Tablica z informacjami o remie.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        private void GeneratePositionsBasedOnTempRemanent(TemporaryRemanentPosition trp, PgSqlConnection conn)
        {
            var pozycja = new SVPozycje();
            switch (trp.Option)
            {
                case GenerateDocumentType.MinusR:
                    // MINUS-R positions are priced at the FIFO purchase price and use the document
                    // id in the first argument.
                    pozycja.UtworzNowaPozycje(
                        trp.DocId,
                        trp.ArtId,
                        -1,
                        trp.Different * -1,
                        0,
                        trp.Fifo,
                        trp.VatNo,
                        0,
                        'N',
                        0,
                        DateTime.MinValue,
                        -1,
                        trp.UserId,
                        -1,
                        'O',
                        'N',
                        trp.Name,
                        'W',
                        trp.WarehouseId,
                        0,
                        conn);
                    break;
                case GenerateDocumentType.PlusR:
                    // PLUS-R positions are priced at the last purchase price. The document id goes
                    // in a later argument, with -1 in the first.
                    pozycja.UtworzNowaPozycje(
                        -1,
                        trp.ArtId,
                        -1,
                        trp.Different,
                        0,
                        trp.LastPrice,
                        trp.VatNo,
                        0,
                        'N',
                        0,
                        DateTime.MinValue,
                        -1,
                        trp.UserId,
                        trp.DocId,
                        'O',
                        'N',
                        trp.Name,
                        'F',
                        trp.WarehouseId,
                        0,
                        conn);
                    break;
                case GenerateDocumentType.Undefined:
                default:
                    throw new ArgumentOutOfRangeException("Nie rozpoznano typu dokumentu");
            }
        }

        /// <summary>
        /// Sumuj dokument.
        /// </summary>
        /// <param name="option">Opcja dok.</param>
        /// <param name="docId">Id dokumentu.</param>
        /// <param name="sposob_podsumowania">1 sumuj ilosc, 2 podsumowuj wartość.</param>
        /// <param name="uzyt_id">Id użytkownika.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        private void SumRemanentDocument(GenerateDocumentType option, int docId, int sposob_podsumowania, int uzyt_id, PgSqlConnection conn)
        {
            var sp = new SVSprzedaz();
            // MinusR passes true and PlusR passes false as the second argument of
            // PodsumujDokument. Any other option throws.
            switch (option)
            {
                case GenerateDocumentType.MinusR:
                    // jezeli wszystkie pozycje sa ok to dokument i jego pozycje zostaja podsumowane i zamkniete
                    sp.PodsumujDokument(docId, true, sposob_podsumowania, uzyt_id, conn);
                    break;
                case GenerateDocumentType.PlusR:
                    // jezeli wszystkie pozycje sa ok to dokument i jego pozycje zostaja podsumowane i zamkniete
                    sp.PodsumujDokument(docId, false, sposob_podsumowania, uzyt_id, conn);
                    break;
                case GenerateDocumentType.Undefined:
                default:
                    throw new ArgumentOutOfRangeException("Nie rozpoznano typu dokumentu");
            }
        }

        /// <summary>
        /// Combines the article's price, VAT and name for the warehouse with the difference from
        /// the summary. The position is built from this data.
        /// </summary>
        private TemporaryRemanentPosition GetPositionInformation(KeyValuePair<int, decimal> kvp, PgSqlConnection conn, TempRemanentDoc rem, int docId)
        {
            var getArtInfo = @"select m.cena_zakupu_fifo AS Fifo, m.cena_zakupu_ostatnia AS LastPrice, 
                            a.nr_stawki_vat AS VatNo, a.nazwa AS Name 
                            FROM magazyn m JOIN artykul a ON a.art_id = m.art_id 
                            WHERE a.art_id = :artId AND m.nr_magazynu = :warehouseNo";

            
            // QueryFirstOrDefault returns null when the article has no row in magazyn for this
            // warehouse. It takes the first row if the join yields several.
            var positionInfo = conn.QueryFirstOrDefault<PositionInformation>(
                                    getArtInfo,
                                    new
                                    {
                                        warehouseNo = rem.WarehouseId,
                                        artId = kvp.Key
                                    });

            if (positionInfo == null)
            {
                // The exception leaves the current document without the rest of its positions,
                // because the calling loop stops.
                throw new ArgumentNullException("Nie udało się pobrać informacji o pozycjach");
            }

            return new TemporaryRemanentPosition
            {
                DocId = docId,
                ArtId = kvp.Key,
                Different = kvp.Value,
                Option = rem.Option,
                UserId = rem.UserId,
                WarehouseId = rem.WarehouseId,
                Fifo = positionInfo.Fifo,
                Name = positionInfo.Name,
                LastPrice = positionInfo.LastPrice,
                VatNo = positionInfo.VatNo,
            };
        }

        /// <summary>
        /// Aktualizuje magazyn dla określonego artykułu.
        /// Zmiana stanu rezerwacji o określoną wartość.
        /// </summary>
        /// <param name="conn">Połączenie z bazą danych.</param>
        /// <param name="artId">Indek artykułu.</param>
        /// <param name="warehouseId">Indeks mgazynu.</param>
        /// <param name="userId">Indeks użytkownika.</param>
        /// <param name="differentQty">Różnnica ilości.</param>
        /// <returns>Zwraca 1 jeżeli operacja się powiodła, -1 jeżeli wyjątek.</returns>
        internal int UpdateArticleInInventory(PgSqlConnection conn, int artId, int warehouseId, int userId, decimal differentQty)
        {
            try
            {
                // This adds to the current reservation rather than setting it, so calling it twice
                // applies the change twice.
                UpdateWarehouseReservationQuantity(artId, warehouseId, differentQty, conn);
                return 1;
            }
            catch (Exception ex)
            {
                var svLog = new SVLog();
                svLog.ZapiszBlad(
                    nameof(UpdateArticleInInventory),
                    $"art_id={artId} nr_magazynu={warehouseId}",
                    ex);
                // The error is logged and -1 is returned instead of the exception.
                return -1;
            }
        }

        /// <summary>
        /// Zapisuje w historii zmiany pozycji snapshota.
        /// Zapis zmiennych gdy ulegna zmianie ilosc, roznica, uwagi.
        /// </summary>
        /// <param name="dr">DataRow.</param>
        /// <param name="stan">Stan.</param>
        /// <param name="roznica">Roznica.</param>
        /// <param name="uwagi">Uwagi.</param>
        /// <param name="userId">Identyfikator uzytkownika.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        private void SaveUpdateQtyActionInHistory(
            DataRow dr,
            decimal stan,
            decimal roznica,
            string uwagi,
            int userId,
            PgSqlConnection conn)
        {
            var zmienionePola = new List<string>();

            // stan_stwierdzony and roznica are parsed with the current culture. A DBNull value
            // becomes an empty string, and decimal.Parse then throws FormatException.
            var stanStwierdzony = decimal.Parse(dr["stan_stwierdzony"].ToString());
            var roznicaStara = decimal.Parse(dr["roznica"].ToString());
            var uwagiStare = dr["uwagi"].ToString();

            if (stan != stanStwierdzony)
            {
                // Each entry has the form field=new|old. For example, a stated quantity that
                // changes from 3 to 5 gives "stan_stwierdzony=5|3".
                zmienionePola.Add("stan_stwierdzony=" + stan + "|" + stanStwierdzony);
            }

            if (roznica != roznicaStara)
            {
                zmienionePola.Add("roznica=" + roznica + "|" + roznicaStara);
            }

            if (uwagi != uwagiStare)
            {
                zmienionePola.Add("uwagi=" + uwagi + "|" + uwagiStare);
            }

            var svh = new SVHistoria();
            // History is written even when no field changed, with an empty list in that case.
            svh.ZapiszWHistorii(userId, "REMANENT_SNAPSHOT", int.Parse(dr["rs_id"].ToString()), zmienionePola, conn);
        }

        /// <summary>
        /// dodanie roznicy do aktualnego stanu rezerwacji w celu aktualizacji bazy.
        /// </summary>
        /// <param name="conn">Połączenie z bazą danych.</param>
        /// <param name="roznica">Roznica w ilosci w magazynie.</param>
        /// <param name="nr_magazynu">Numer magazynu.</param>
        /// <param name="art_id">Identyfikator artykulu.</param>
        private static void UpdateWarehouseReservationQuantityMinus(
            PgSqlConnection conn,
            decimal roznica,
            int nr_magazynu,
            int art_id)
        {
            // The difference is added to stan_rezerwacji, so a negative value lowers it. With no
            // matching article and warehouse row, nothing is updated.
            var sql =
                "UPDATE magazyn SET stan_rezerwacji = (stan_rezerwacji + :ile) WHERE nr_magazynu = :nrm AND art_id = :aid";
            conn.Execute(
                sql,
                new
                {
                    ile = roznica,
                    aid = art_id,
                    nrm = nr_magazynu
                });
        }

        /// <summary>
        /// Aktualizuje stan rezerwacji w tabeli magazynu.
        /// </summary>
        /// <param name="art_id">Identyfikator artykulu.</param>
        /// <param name="nr_magazynu">Numer magazynu.</param>
        /// <param name="count">Iossc.</param>
        /// <param name="conn">Połączenie z bazą danych.</param>
        private static void UpdateWarehouseReservationQuantity(int art_id, int nr_magazynu, decimal count,PgSqlConnection conn)
        {
            // If no magazyn row exists for the article and warehouse, the update touches no rows
            // and raises no error.
            var sql = @"UPDATE magazyn 
                              SET stan_rezerwacji = (stan_rezerwacji + :count) 
							  WHERE nr_magazynu = :nrm AND art_id = :aid ;";

            conn.Execute(sql, new
            {
                aid = art_id,
                nrm = nr_magazynu,
                count = count
            });
        }

        /// <summary>
        /// Inicjuje wszystkie niezbędne argumenty dla dokumentu remanentowego.
        /// </summary>
        public class TemporaryRemanentPosition : PositionInformation
        {
            /// <summary>
            /// DocId and Option decide which document the position is attached to and which pricing
            /// is used.
            /// </summary>
            public int DocId { get; set; }
            public int ArtId { get; set; }
            /// <summary>
            /// The signed difference from the summary, before any negation.
            /// </summary>
            public decimal Different { get; set; }
            public GenerateDocumentType Option { get; set; }
            public int UserId { get; set; }
            public int WarehouseId { get; set; }
        }

        public class PositionInformation
        {
            public decimal Fifo { get; set; }
            public int VatNo { get; set; }
            public string Name { get; set; }
            public decimal LastPrice { get; set; }
        }
    }
}
