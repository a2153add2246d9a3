/*
 * Links sale document entries to the supplier deliveries they were sold from, and recalculates
 * margins after such a link changes. The update methods build the lock repository, source factory
 * and margin objects on one PostgreSQL connection and transaction, and commit only once every step
 * has run. The source-assignment methods match open entries to deliveries that still have stock,
 * oldest first, and write a source row for each part they cover. They return the entries that
 * could not be covered. The remaining methods edit a waiting entry with reservation and history
 * updates, save entry remarks, and read linked regeneration entries and article flags.
 */
using SelroTro.Ogolne.Abstractions.Dokumenty;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Exceptions;
using SelroTro.Ogolne.Models;
using SelroTro.Ogolne.Sales;
using SelroTro.MotoCls.Terminal;
using SelroTro.MotoDB.Dtos;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.Sprzedaz;
using SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks;
using ProfiBiznesRynkowy.Sprzedaz.Factories;
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using Dapper;


namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        /// <summary>
        /// Changes which supplier delivery entry an entry is sold from, then recalculates the
        /// margin of the entry and of its whole document, all in one transaction. Business rule
        /// failures come back as a Result with HasError set, and the change is not committed. Any
        /// other failure is logged and rethrown.
        /// </summary>
        public Ogolne.Dto.Result AktualizujPowiazaniePozycjiZDostawaIAktualizujMarze(int pozycjaId, int? pozycjaDostawyId, int userId)
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        // The lock repository records the given user as the current user, and is
                        // passed both to the release service and to the source repository, so all
                        // of them share one connection.
                        var lockRepository = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(userId), connection);
                        var lockReleaseService = new LockReleaseService(lockRepository, lockRepository);
                        // The source repository gets a new SVPozycje instance rather than this
                        // one, along with the connection that the transaction was opened on.
                        var factory = new ZrodloSprzedazyPozycjiFactory(new ZrodloSprzedazyPozycjiRepozytorium(connection, new SVPozycje(), lockRepository, lockReleaseService), lockReleaseService);
                        var zrodla = factory.Create(pozycjaId);

                        // The delivery link is updated before any margin work, so the margin steps
                        // run after it inside the same uncommitted transaction.
                        zrodla.UpdateSupplierDeliveryAssociatedWithEntry(pozycjaDostawyId);

                        var entryRepository = new EntryRepository(connection);
                        var marginCalculator = new MarginCalculator();
                        // The entry's own margin is recalculated and stored first. Only then is
                        // the document that holds the entry loaded and its margin recalculated.
                        new EntryMarginFactory(new PurchasePriceRepository(connection), entryRepository, marginCalculator).Create(pozycjaId).RecalculateAndUpdateMargin();
                        var document = entryRepository.GetDocumentDtoByEntryId(pozycjaId);
                        var documentMargin = new DocumentMargin(new SVSprzedaz(), document, connection);
                        documentMargin.RecalculateAndUpdateMargin();

                        // Commit is the last step. An exception anywhere above skips it, so the
                        // transaction is disposed without being committed.
                        transaction.Commit();

                        return new Ogolne.Dto.Result();
                    }
                }
            }
            catch (BusinessLogicException e)
            {
                // A BusinessLogicException is turned into a failed Result carrying its message.
                // Callers must check HasError, because nothing is thrown in this case.
                return new Ogolne.Dto.Result()
                {
                    Error = e.Message,
                    HasError = true
                };
            }
            catch (Exception e)
            {
                var log = new SVLog();
                // Unexpected errors are logged under the method name and then rethrown unchanged.
                log.ZapiszBlad("AktualizujPowiazaniePozycjiZDostawaIAktualizujMarze", "Nie udalo sie zaktualizowac powiazania pozycji z dostawa", e);
                throw;
            }
        }


        /// <summary>
        /// Performs the same delivery relinking as the method above, but without any margin
        /// recalculation. Unlike that method, it logs business rule failures and rethrows them
        /// instead of returning them.
        /// </summary>
        public void AktualizujPowiazaniePozycjiZDostawa(int pozycjaId, int? pozycjaDostawyId, int userId)
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        var lockRepository = new GoodReceiptEntryLocksRepository(new SimpleCurrentUserProvider(userId), connection);
                        var lockReleaseService = new LockReleaseService(lockRepository, lockRepository);
                        var factory = new ZrodloSprzedazyPozycjiFactory(new ZrodloSprzedazyPozycjiRepozytorium(connection, new SVPozycje(), lockRepository, lockReleaseService), lockReleaseService);
                        var zrodla = factory.Create(pozycjaId);

                        zrodla.UpdateSupplierDeliveryAssociatedWithEntry(pozycjaDostawyId);

                        transaction.Commit();
                    }
                }
            }
            catch (BusinessLogicException e)
            {
                var log = new SVLog();
                log.ZapiszBlad("AktualizujPowiazaniePozycjiZDostawa", "Błąd logiki biznesowej", e);
                throw;
            }
            catch (Exception e)
            {
                var log = new SVLog();
                log.ZapiszBlad("AktualizujPowiazaniePozycjiZDostawa", "Nie udalo sie zaktualizowac powiazania pozycji z dostawa", e);
                throw;
            }
        }


        /// <summary>
        /// Recalculates and stores the margin of one entry and then of its document, in a single
        /// transaction. Both kinds of exception are logged and rethrown.
        /// </summary>
        public void AktualizujMarze(int pozycjaId, int? pozycjaDostawyId)
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        var entryRepository = new EntryRepository(connection);
                        var marginCalculator = new MarginCalculator();
                        new EntryMarginFactory(new PurchasePriceRepository(connection), entryRepository, marginCalculator).Create(pozycjaId).RecalculateAndUpdateMargin();
                        var document = entryRepository.GetDocumentDtoByEntryId(pozycjaId);
                        var documentMargin = new DocumentMargin(new SVSprzedaz(), document, connection);
                        documentMargin.RecalculateAndUpdateMargin();

                        transaction.Commit();
                    }
                }
            }
            catch (BusinessLogicException e)
            {
                var log = new SVLog();
                log.ZapiszBlad("AktualizujMarze", "Błąd logiki biznesowej", e);
                throw;
            }
            catch (Exception e)
            {
                var log = new SVLog();
                log.ZapiszBlad("AktualizujMarze", "Nie udało się zaktualizować marży.", e);
                throw;
            }
        }


        /// <summary>
        /// For document id, returns the entries in other documents that are tied to this document's
        /// entries through reg_id, in either direction.
        /// </summary>
        public DocumentZDLinkedRegeneration[] ZwrocDaneDokumentuZDOrazPowiazanejRegeneracji(int id)
        {
            // The first half finds entries whose reg_id points at one of this document's entries.
            // The second half finds the entries that this document's entries point at through
            // reg_id. UNION drops duplicate rows. Because ds.doksp_id != :dokId is not true when
            // the left join finds no document, entries without a document are dropped as well.
            const string qry = @"select poz_id as PositionID
									,p.doksp_id as  DocumentID
									,ds.numer as DocumentName
									,p.reg_id as RegenerationPositionID 
									,ds.status as DocumentStatus 
							from mbiz.pozycja p left join mbiz.dokument_sp ds on p.doksp_id = ds.doksp_id
							where reg_id in (select poz_id from mbiz.pozycja where doksp_id = :dokId) and ds.doksp_id != :dokId
						union
							select  poz_id as PositionID
									,p.doksp_id as  DocumentID
									,ds.numer as DocumentName
									,p.reg_id as RegenerationPositionID 
									,ds.status as DocumentStatus 
							from mbiz.pozycja p left join mbiz.dokument_sp ds on p.doksp_id = ds.doksp_id
							where poz_id in (select reg_id from mbiz.pozycja where doksp_id = :dokId) and ds.doksp_id != :dokId";

            // The connection comes from a new SVDBManager rather than from this instance.
            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                return connection.Query<DocumentZDLinkedRegeneration>(qry, new { dokId = id }).ToArray();
            }
        }


        public int GetPositonForReg(int pozId)
        {
            using (var connection = GetConnectionPostG())
            {
                // Dapper's QuerySingle throws when no entry, or more than one entry, has this
                // reg_id, so the method only returns for exactly one match.
                return connection.QuerySingle<int>("select poz_id  from mbiz.pozycja where reg_id = :pozId", new { pozId = pozId });
            }
        }


        /// <summary>
        /// Edits a waiting entry in one transaction. It replaces the remarks, updates the entry
        /// fields and the special bit, adjusts the warehouse reservation by the change in quantity,
        /// and records the changed fields in history. It returns 1 on success, -1 when the entry
        /// does not exist, and 0 after rolling back and logging any exception.
        /// </summary>
        public int EdytujRZOczek(int poz_id, string uwagi, decimal ilosc, decimal cena, decimal rabat, char docel, string nazwa, bool specjalna, int uzyt_id, string sztywna_cena, char niezwracalny)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction transaction = conn.BeginTransaction();
                try
                {
                    {
                        // All remarks of the entry are removed first, so an empty uwagi leaves the
                        // entry with no remarks at all.
                        var withBlock = new PgSqlCommand("delete from pozycja_uwagi where poz_id=" + poz_id.ToString(), conn);
                        withBlock.ExecuteNonQuery();
                    }

                    if (uwagi != "")
                    {
                        // ZapiszUwagiPozycji deletes again before inserting, so the entry ends up
                        // with exactly one remark row.
                        ZapiszUwagiPozycji(poz_id, uwagi, conn);
                    }

                    int art_id, nr_mag;
                    decimal ilpop, cenapop, rabpop;
                    string docelpop, sztywnaCenaPoprzednio, nazwapop;
                    int znacznikpop;
                    string niezwracalnyPoprzednio = "N";
                    // The previous values are read before the update. They are needed for the
                    // reservation delta and for the old half of each history record.
                    PgSqlCommand cmdpop = new PgSqlCommand("select art_id, nr_magazynu_poz, ilosc, cena, rabat_procentowy, docelowo, zmieniona_nazwa, znacznik, sztywna_cena, niezwracalny from pozycja where poz_id=:pid", conn);
                    cmdpop.Parameters.AddWithValue("pid", poz_id);
                    PgSqlDataReader dbrpop = cmdpop.ExecuteReader();
                    if (!dbrpop.HasRows)
                    {
                        // When the entry is missing, the transaction is rolled back and -1 tells
                        // the caller that nothing was changed.
                        transaction.Rollback();
                        return -1;
                    }
                    dbrpop.Read();
                    // Numeric columns are read through their string form and parsed back, so a
                    // NULL in art_id, nr_magazynu_poz, ilosc, cena, rabat_procentowy or znacznik
                    // makes the parse throw, which ends in the catch block and a result of 0.
                    art_id = int.Parse(dbrpop.GetValue(dbrpop.GetOrdinal("art_id")).ToString());
                    nr_mag = int.Parse(dbrpop.GetValue(dbrpop.GetOrdinal("nr_magazynu_poz")).ToString());
                    ilpop = decimal.Parse(dbrpop.GetValue(dbrpop.GetOrdinal("ilosc")).ToString());
                    cenapop = decimal.Parse(dbrpop.GetValue(dbrpop.GetOrdinal("cena")).ToString());
                    rabpop = decimal.Parse(dbrpop.GetValue(dbrpop.GetOrdinal("rabat_procentowy")).ToString());
                    docelpop = dbrpop.GetString(dbrpop.GetOrdinal("docelowo"));
                    nazwapop = dbrpop.GetString(dbrpop.GetOrdinal("zmieniona_nazwa"));
                    sztywnaCenaPoprzednio = dbrpop.GetString(dbrpop.GetOrdinal("sztywna_cena"));
                    znacznikpop = int.Parse(dbrpop.GetValue(dbrpop.GetOrdinal("znacznik")).ToString());
                    // A NULL in niezwracalny is treated as "N" when it is compared with the new
                    // value.
                    if (!dbrpop.IsDBNull(dbrpop.GetOrdinal("niezwracalny")))
                    {
                        niezwracalnyPoprzednio = dbrpop.GetString(dbrpop.GetOrdinal("niezwracalny"));
                    }

                    // The reader is closed here because the update commands below run on the same
                    // connection.
                    dbrpop.Close();

                    string capozne = "";
                    if (specjalna)
                    {
                        // The expression sets bit 32 whether or not it was already set. For
                        // znacznik 5 it gives 37 - 0 = 37, and for znacznik 37 it gives 69 - 32 =
                        // 37.
                        capozne = ", znacznik=((znacznik+" + 32.ToString() + ")-(znacznik & " + 32.ToString() + "))";
                    }
                    else
                    {
                        // 65503 is 65535 - 32, so the mask clears bit 32 and keeps only the low 16
                        // bits. For example, 37 becomes 5.
                        capozne = ", znacznik=(znacznik & " + 65503.ToString() + ")";
                    }

                    PgSqlCommand cmdedit = new PgSqlCommand("update pozycja p set ilosc=:ilosc, cena=:cena, rabat_procentowy=:rabat, docelowo=:docel, sztywna_cena=:sztcena, zmieniona_nazwa=:nazwa, niezwracalny=:niezw " + capozne + " where poz_id=:pid", conn);
                    cmdedit.Parameters.AddWithValue("pid", poz_id);
                    cmdedit.Parameters.AddWithValue("ilosc", ilosc);
                    cmdedit.Parameters.AddWithValue("cena", cena);
                    cmdedit.Parameters.AddWithValue("rabat", rabat);
                    cmdedit.Parameters.AddWithValue("docel", docel);
                    cmdedit.Parameters.AddWithValue("nazwa", nazwa);
                    cmdedit.Parameters.AddWithValue("sztcena", sztywna_cena);
                    cmdedit.Parameters.AddWithValue("niezw", niezwracalny);
                    cmdedit.ExecuteNonQuery();

                    // The reservation moves by the change in quantity. Raising the quantity from 3
                    // to 5 adds 2 to stan_rezerwacji, and lowering it from 5 to 3 adds -2.
                    decimal rozrw = ilosc - ilpop;
                    // The delta is put into the SQL text, so a comma decimal separator from the
                    // current culture is replaced with a dot to form a valid numeric literal.
                    string roznica = rozrw.ToString().Replace(',', '.');
                    PgSqlCommand cmdmag = new PgSqlCommand("update magazyn set stan_rezerwacji=stan_rezerwacji+(" + roznica + ") where art_id=:aid and nr_magazynu=:nrm", conn);
                    cmdmag.Parameters.AddWithValue("aid", art_id);
                    cmdmag.Parameters.AddWithValue("nrm", nr_mag);
                    cmdmag.ExecuteNonQuery();
                    var sv = new SVSprzedaz();

                    // The negated delta is passed, so the example above, going from 3 to 5,
                    // records -2.
                    sv.ZapiszSkasowanaPozycjeRez(poz_id, uzyt_id, -rozrw, conn);
                    // Each history item has the form "field=new|old", and only fields whose value
                    // actually changed get an item.
                    List<string> zmiany = new List<string>();
                    if (ilpop != ilosc)
                    {
                        zmiany.Add("ilosc=" + ilosc.ToString() + "|" + ilpop.ToString());
                    }

                    if (cenapop != cena)
                    {
                        zmiany.Add("cena=" + cena.ToString() + "|" + cenapop.ToString());
                    }

                    // Only the first character of the stored docelowo is compared with the new
                    // char value.
                    if (docelpop[0] != docel)
                    {
                        zmiany.Add("docelowo=" + docel.ToString() + "|" + docelpop);
                    }

                    if (rabpop != rabat)
                    {
                        zmiany.Add("rabat=" + rabat.ToString() + "|" + rabpop.ToString());
                    }

                    if (niezwracalnyPoprzednio != niezwracalny.ToString())
                    {
                        zmiany.Add("niezwracalny=" + niezwracalny.ToString() + "|" + niezwracalnyPoprzednio);
                    }

                    string czybylaspecjalna = "N";
                    // Whether the entry was special before is read from bit 32 of the old
                    // znacznik, so it can be compared with the new flag as "T" or "N".
                    if ((znacznikpop & 32) == 32)
                    {
                        czybylaspecjalna = "T";
                    }

                    string specjalnatesraz = "N";
                    if (specjalna)
                    {
                        specjalnatesraz = "T";
                    }

                    if (czybylaspecjalna != specjalnatesraz)
                    {
                        zmiany.Add("specjalna=" + specjalnatesraz + "|" + czybylaspecjalna);
                    }

                    if (sztywnaCenaPoprzednio != sztywna_cena)
                    {
                        zmiany.Add("sztywna_cena=" + sztywna_cena + "|" + sztywnaCenaPoprzednio);
                    }

                    if (nazwa != nazwapop)
                    {
                        zmiany.Add("zmieniona_nazwa=" + nazwa + "|" + nazwapop);
                    }

                    var sv2 = new SVHistoria();

                    // History is written inside the same transaction, so it is only kept if the
                    // commit below succeeds.
                    sv2.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, zmiany);
                    transaction.Commit();
                    return 1;
                }
                catch (Exception ex)
                {
                    // Any failure rolls back every step above, is logged under the name
                    // "EdytujOczekujacy" together with the entry id, and is reported as 0 instead
                    // of being thrown.
                    transaction.Rollback();
                    var log = new SVLog();

                    log.ZapiszBlad("EdytujOczekujacy", "poz_id=" + poz_id.ToString(), ex);
                    return 0;
                }
            }
        }


        public ClDokumentPzDPozycja[] GetAllPositionsOfPzDDocuments(int documentId, int nrmagazynu)
        {
            // Delegates to SVMagazyn for the given document and warehouse number.
            return new SVMagazyn().ZwrocPozycjePzDdoRozlozenia(documentId, nrmagazynu);
        }


        /// <summary>
        /// Reports whether the article of the entry has motoprofit set to "T". When no row matches,
        /// the result is false. If several rows came back, only the last one read would decide the
        /// result.
        /// </summary>
        public bool SprawdzCzyPozycjaJestArtykulemMotoProfitu(int idPozycji)
        {
            using (var connection = GetConnectionPostG())
            {
                DataSet tablica = new DataSet();
                new PgSqlDataAdapter(new PgSqlCommand("SELECT a.motoprofit FROM artykul a \r\n                             JOIN pozycja p ON p.art_id = a.art_id \r\n                             WHERE p.poz_id = :pid", connection) { Parameters = { { "pid", idPozycji } } }).Fill(tablica);

                bool Czy = false;
                foreach (DataRow Wiersz in tablica.Tables[0].Rows)
                {
                    Wiersz["motoprofit"].ToString();
                    Czy = Wiersz["motoprofit"].ToString() == "T" ? true : false;
                }
                return Czy;
            }

        }


        public bool SprawdzCzyPozycjaJestArtykulemEkoProfitu(int idPozycji)
        {
            using (var connection = GetConnectionPostG())
            {
                const string qry = @"SELECT a.ekoprofit FROM artykul a 
                             JOIN pozycja p ON p.art_id = a.art_id 
                             WHERE p.poz_id = :pid";

                // FirstOrDefault yields null when the entry or its article is not found, which
                // leads to false.
                var result = connection.Query<string>(qry, new { pid = idPozycji }).FirstOrDefault();

                return result == "T" ? true : false; ;
            }

        }


        /// <summary>
        /// Opens its own connection for a single remark replacement. The internal overload lets
        /// EdytujRZOczek do the same work inside its transaction.
        /// </summary>
        public void ZapiszUwagiPozycji(int poz_id, string uwagi)
        {
            using (var conn = GetConnectionPostG())
            {
                this.ZapiszUwagiPozycji(poz_id, uwagi, conn);
            }
        }


        internal void ZapiszUwagiPozycji(int poz_id, string uwagi, PgSqlConnection conn)
        {
            // Delete and then insert, so each call leaves exactly one remark row for the entry.
            var cmdc = new PgSqlCommand("delete from pozycja_uwagi where poz_id=:pid", conn);
            cmdc.Parameters.AddWithValue("pid", poz_id);
            cmdc.ExecuteNonQuery();
            var cmdin = new PgSqlCommand("insert into pozycja_uwagi(poz_id, uwagi) values (:pid, :uw)", conn);
            cmdin.Parameters.AddWithValue("pid", poz_id);
            cmdin.Parameters.AddWithValue("uw", uwagi);
            cmdin.ExecuteNonQuery();
        }

        /// <summary>
        /// Opens a connection and runs the source assignment below for one sale document, returning
        /// the entries that could not be covered.
        /// </summary>
        public List<SelroTro.MotoDB.Dtos.PositionSourceDto> SprawdzPrzypisanieZrodla(int dokspId)
        {
            using (var connection = GetConnectionPostG())
            {
                return this.SprawdzPrzypisanieZrodla(dokspId, connection);
            }
        }

        /// <summary>
        /// For each open entry (status 'O') of document dokspId, decides whether its existing
        /// sources already cover it. If they do not, the uncovered rest is taken from the article's
        /// deliveries in the entry's warehouse, oldest first. Entries whose rest exceeds all
        /// remaining delivery stock are returned unchanged, and no source rows are written for
        /// them.
        /// </summary>
        internal List<SelroTro.MotoDB.Dtos.PositionSourceDto> SprawdzPrzypisanieZrodla(int dokspId, PgSqlConnection conn)
        {

            // Loads every source row already stored for the entries of the document, so each entry
            // can be checked against them below.
            var qryPositionSourceExist = String.Format(@"select 
				pz.poz_id as {0},
                p.art_id as {1},
				pz.pz_id as {2},
				pz.data_pz as {3},
				pz.ilosc as {4} 
				from pozycja_zrodlo pz join pozycja p on pz.poz_id = p.poz_id where p.doksp_id = {5}", "PositionId", "ArtId", "PositionSourceId", "Date", "Amount", dokspId);

            List<PositionSourceDto> pozyczjeZrodla = conn.Query<PositionSourceDto>(qryPositionSourceExist).ToList();

            // Only open entries are checked. Their warehouse number is read as StoreId so the
            // delivery search can be limited to that warehouse.
            var qryNotNullItems = String.Format(@"select 
                poz_id as {0},
                art_id as {1},
                ilosc as {2},
                nr_magazynu_poz as StoreId
                from pozycja where doksp_id = {3} and status = 'O'", "PositionId", "ArtId", "Amount", dokspId);

            var pozycje = conn.Query<PositionSourceDto>(qryNotNullItems).ToList();
            var niezrodlowane = new List<PositionSourceDto>();
            foreach (var position in pozycje)
            {
                var pozYes = pozyczjeZrodla.Where(s => s.PositionId == position.PositionId);
                bool istniejePrzecinzrod = false;
                decimal sumaZrodel = 0.0M;
                // A single existing source counts as full cover whatever its quantity. Two or more
                // sources count only when their amounts add up exactly to the entry quantity. For
                // example, 3 + 2 for an entry of 5 is covered, while 3 + 1 is not.
                if (pozYes.Count() == 1) // Istnieje tylko jedno zrodlo, ale moze byc rozlozone
                {
                    istniejePrzecinzrod = true;
                }
                else if (pozYes.Count() > 1)
                {
                    foreach (var pos in pozYes)
                    {
                        sumaZrodel = sumaZrodel + pos.Amount;
                    }
                    if (sumaZrodel == position.Amount) // rozlozona na pewno
                    {
                        istniejePrzecinzrod = true;
                    }
                }
                // When the entry is not covered, sumaZrodel holds the amount already sourced. This
                // is 0 when there is no source, and also 0 for the single-source case, which never
                // reaches this point. The shortfall is the entry quantity minus sumaZrodel.
                if (!istniejePrzecinzrod)
                {
                    // Selects delivery entries of the article in the entry's warehouse from
                    // warehouse documents of the listed kinds that still have stock, ordered by
                    // modification date so the oldest is used first.
                    var qry = String.Format(@"select 
                        dm.rodzaj as {0},   
                        p.poz_id as {1},  
                        p.ilosc_na_stanie as {2},  
                        p.data_modyfikacji as {3} 
                        from mbiz.dokument_mag dm
                        join mbiz.pozycja p on dm.dokmag_id = p.dokmag_id 
                        and p.art_id = {4} and dm.rodzaj in ('P', 'B','A','4','(') 
                        and dm.nr_magazynu = {5} where p.ilosc_na_stanie > 0 
                        order by p.data_modyfikacji", "Type", "PositionId", "Amount", "Date", position.ArtId, position.StoreId);

                    var pozyczjeDostawDlaArt = conn.Query<PositionSourceDto>(qry).ToList();
                    if (pozyczjeDostawDlaArt != null)
                    {
                        decimal sumaPozostalejIlosciDosatw = 0.0m;
                        foreach (var p in pozyczjeDostawDlaArt)
                        {
                            sumaPozostalejIlosciDosatw = sumaPozostalejIlosciDosatw + p.Amount;
                        }
                        // If all remaining delivery stock together is below the shortfall, nothing
                        // is written for the entry and it is reported as unsourced. An empty
                        // delivery list gives a total of 0, so any entry with a positive shortfall
                        // lands here.
                        if (sumaPozostalejIlosciDosatw < position.Amount - sumaZrodel)
                        {
                            niezrodlowane.Add(position); // Dodaje do listy nieprzypisanych dostaw
                        }
                        else
                        {
                            var firstDelivery = pozyczjeDostawDlaArt.FirstOrDefault();
                            // If the oldest delivery holds the whole shortfall, one source is
                            // written for the shortfall.
                            if (firstDelivery.Amount >= position.Amount - sumaZrodel) // Pierwsza dostawa pokrywa pozycje
                            {
                                this.ZapiszZrodloSprzedazy(position.PositionId, firstDelivery.PositionId, firstDelivery.Date, position.Amount - sumaZrodel, 0, position.ArtId, conn);
                            }
                            else // Suma nastepnych dostaw (wedlug daty) pokrywa pozycje
                            {
                                decimal ilosc = sumaZrodel;
                                var i = 0;
                                // Deliveries are consumed in date order, each for at most what the
                                // entry still needs; e.g. shortfall 6 over deliveries 4 and 5
                                // writes 4 and 2. The total check above keeps the index in range.
                                while (ilosc < position.Amount)
                                {
                                    var delivery = pozyczjeDostawDlaArt[i];
                                    this.ZapiszZrodloSprzedazy(position.PositionId, delivery.PositionId, delivery.Date, Math.Min(delivery.Amount, position.Amount - ilosc), 0, position.ArtId, conn);
                                    ilosc = ilosc + delivery.Amount;
                                    i = i + 1;
                                }
                            }
                        }
                    }
                    else // Dodaje do listy nieprzypisanych dostaw, kiedy nie znajuda przyszlych dostaw dla artuklu
                    {
                        niezrodlowane.Add(position);
                    }
                }
            }

            return niezrodlowane;
        }


        /// <summary>
        /// Opens a connection and assigns sources for the given entries, returning those that could
        /// not be covered.
        /// </summary>
        public List<SelroTro.MotoDB.Dtos.PositionSourceDto> ZnajdzPrzypisanieZrodla(List<SelroTro.MotoDB.Dtos.PositionSourceDto> pozycje)
        {
            using (var connection = GetConnectionPostG())
            {
                return this.ZnajdzPrzypisanieZrodla(pozycje, connection);
            }
        }

        /// <summary>
        /// Works like the assignment above, but for entries supplied by the caller. Existing
        /// sources are not read, so the whole quantity of each entry is treated as the shortfall.
        /// Each entry needs ArtId, StoreId, PositionId and Amount set.
        /// </summary>
        internal List<SelroTro.MotoDB.Dtos.PositionSourceDto> ZnajdzPrzypisanieZrodla(List<SelroTro.MotoDB.Dtos.PositionSourceDto> pozycje, PgSqlConnection conn)
        {
            var niezrodlowane = new List<SelroTro.MotoDB.Dtos.PositionSourceDto>();
            foreach (var position in pozycje)
            {
                var qry = String.Format(@"select 
                    dm.rodzaj as {0},   
                    p.poz_id as {1},  
                    p.ilosc_na_stanie as {2},  
                    p.data_modyfikacji as {3} 
                    from mbiz.dokument_mag dm
                    join mbiz.pozycja p on dm.dokmag_id = p.dokmag_id 
                    and p.art_id = {4} and dm.rodzaj in ('P', 'B','A','4','(')
                    and dm.nr_magazynu = {5} 
                    where p.ilosc_na_stanie > 0 
                    order by p.data_modyfikacji", "Type", "PositionId", "Amount", "Date", position.ArtId, position.StoreId);

                var pozyczjeDostawDlaArt = conn.Query<PositionSourceDto>(qry).ToList();
                if (pozyczjeDostawDlaArt != null)
                {
                    decimal sumaPozostalejIlosciDosatw = 0.0m;
                    foreach (var p in pozyczjeDostawDlaArt)
                    {
                        sumaPozostalejIlosciDosatw = sumaPozostalejIlosciDosatw + p.Amount;
                    }
                    // When the total stock of all matching deliveries is below the entry quantity,
                    // the entry is reported as unsourced and nothing is written for it.
                    if (sumaPozostalejIlosciDosatw < position.Amount)
                    {
                        niezrodlowane.Add(position); // Dodaje do listy nieprzypisanych dostaw
                    }
                    else
                    {
                        var firstDelivery = pozyczjeDostawDlaArt.FirstOrDefault();
                        if (firstDelivery.Amount >= position.Amount) // Pierwsza dostawa pokrywa pozycje
                        {
                            this.ZapiszZrodloSprzedazy(position.PositionId, firstDelivery.PositionId, firstDelivery.Date, position.Amount, 0, position.ArtId, conn);
                        }
                        else // Suma nastepnych dostaw (wedlug daty) pokrywa pozycje
                        {
                            decimal ilosc = 0;
                            var i = 0;
                            // Deliveries are used oldest first, each for at most what is still
                            // needed. For example, an entry of 10 over deliveries of 4, 5 and 3
                            // writes 4, 5 and 1. The total check above makes sure the index never
                            // passes the end of the list.
                            while (ilosc < position.Amount)
                            {
                                var delivery = pozyczjeDostawDlaArt[i];
                                this.ZapiszZrodloSprzedazy(position.PositionId, delivery.PositionId, delivery.Date, Math.Min(delivery.Amount, position.Amount - ilosc), 0, position.ArtId, conn);
                                ilosc = ilosc + delivery.Amount;
                                i = i + 1;
                            }
                        }
                    }
                }
                else // Dodaje do listy nieprzypisanych dostaw, kiedy nie znajuda przyszlych dostaw dla artuklu
                {
                    niezrodlowane.Add(position);
                }
            }

            return niezrodlowane;
        }

        /// <summary>
        /// Opens a connection, passes it to the overload that takes a connection, and disposes it
        /// once that call returns.
        /// </summary>
        public List<SelroTro.MotoDB.Dtos.PositionSourceDto> ZnajdzPozycjeNieprzypisaneDoZrodla()
        {
            using (var connection = GetConnectionPostG())
            {
                return ZnajdzPozycjeNieprzypisaneDoZrodla(connection);
            }
        }
    }
}
