/*
 * Links positions (pozycja rows) to the delivery positions they draw stock from and works out
 * source-of-sale data, all through one PgSqlConnection given at construction. Linking checks free
 * stock, writes poz_id_pz and records a Lock event, then repeats for the position named by reg_id.
 * Unlinking releases the lock through the lock-release service before clearing poz_id_pz.
 * AssignSourceOfSale spreads a quantity over delivery positions oldest first, persists each share
 * through the source-of-sale persister, then stores an average purchase price on the position. The
 * read methods classify or describe a position's delivery source.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Exceptions;
using SelroTro.MotoDB.Utilities;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Abstractions.Sprzedaz.Enums;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Sprzedaz;
using SelroTro.Ogolne.Exceptions.Sprzedaz.ZrodlaSprzedazy;
using SelroTro.Ogolne.Extensions;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories;
using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ConstsDocumentType = SelroTro.Ogolne.Consts.DocumentType;

namespace SelroTro.MotoDB.Magazyn
{
    /// <summary>
    /// Every method runs its statements straight on _dbConnection; nothing here opens or closes it
    /// or wraps work in a transaction, so the caller owns connection state and atomicity.
    /// </summary>
    public class ZrodloSprzedazyPozycjiRepozytorium : IZrodloSprzedazyPozycjiRepozytorium
    {
        /// <summary>
        /// Kept as the concrete Devart type because PgSqlCommand and PgSqlDataAdapter are built on
        /// it; it is non-null once the constructor returns.
        /// </summary>
        private readonly PgSqlConnection _dbConnection;
        private readonly IPersistEntrySourceOfSale _entrySourceOfSalePersister;
        private readonly IGoodReceiptEntryLockEventRepository _goodReceiptEntryLockEventRepository;
        private readonly ILockReleaseService _lockReleaseService;
        
        public ZrodloSprzedazyPozycjiRepozytorium(
            IDbConnection dbConnection,
            IPersistEntrySourceOfSale entrySourceOfSalePersister,
            IGoodReceiptEntryLockEventRepository goodReceiptEntryLockEventRepository,
            ILockReleaseService lockReleaseService)
        {
            _entrySourceOfSalePersister = entrySourceOfSalePersister;
            _goodReceiptEntryLockEventRepository = goodReceiptEntryLockEventRepository;
            _lockReleaseService = lockReleaseService;
            // The as cast gives null both for another connection type and for a null argument, and
            // both cases end in the ArgumentException below, so later methods use the field
            // without checks.
            _dbConnection = dbConnection as PgSqlConnection;
            if (_dbConnection == null)
            {
                throw new ArgumentException($"Expected [{typeof(PgSqlConnection)} got [{dbConnection?.GetType()}");
            }
        }

        /// <summary>
        /// Classifies a delivery position by the rodzaj of the dokument_mag that holds it: GrSl
        /// gives DostawaSluzbowa, and the three Gz kinds give DostawaZDostawcy.
        /// </summary>
        public RodzajZrodlaSprzedazy ZwrocRodzajZrodlaSprzedazy(int pozycjaDostawyId)
        {
            // A missing position gives null, which is turned into an empty string, so it matches
            // neither kind and reaches the throw below.
            string rodzajDokumentuDostawy = _dbConnection.QuerySingleOrDefault<string>("SELECT rodzaj FROM dokument_mag d JOIN pozycja p ON d.dokmag_id = p.dokmag_id WHERE p.poz_id = :p_poz_id", new { p_poz_id = pozycjaDostawyId }) ?? string.Empty;
            if (rodzajDokumentuDostawy.Is(ConstsDocumentType.GrSl)) // dostawa sluzbowa
            {
                return RodzajZrodlaSprzedazy.DostawaSluzbowa;
            }

            if (rodzajDokumentuDostawy.IsOneOf(ConstsDocumentType.GzDostawa, ConstsDocumentType.GzPrzychodWewnętrzny, ConstsDocumentType.GzPrzyjecieWdr)) // dostawa z dostawcy
            {
                return RodzajZrodlaSprzedazy.DostawaZDostawcy;
            }

            // Any other kind, including that of a missing position, ends here; no default kind is
            // returned.
            throw new InvalidOperationException($"Nie udało się określić rodzaju zrodła sprzedaży dla pozycji [{pozycjaDostawyId}] i rodzaju dokumentu [{rodzajDokumentuDostawy}]");
        }
        
        /// <summary>
        /// Reads the position together with its linked delivery's kind and number; the LEFT JOINs
        /// keep the row when poz_id_pz is null and leave those columns null.
        /// </summary>
        public ZrodloSprzedazyPozycjiDto ZwrocZrodloSprzedazyPozycji(int pozycjaId)
        {
            // The scan subquery is filtered and grouped down to at most one row, so several scan
            // rows cannot duplicate the result; czy_wydana_terminalem is true when at least one
            // scan row exists.
            string query = @"SELECT 
 p.art_id
, p.poz_id
, p.ilosc
, p.poz_id_pz
, d.rodzaj as dokument_dostawy_rodzaj
, d.numer as dokument_dostawy_numer
, wyd_term.poz_id IS NOT NULL as czy_wydana_terminalem
FROM pozycja p
LEFT OUTER JOIN pozycja ppz ON p.poz_id_pz = ppz.poz_id
LEFT OUTER JOIN dokument_mag d ON ppz.dokmag_id = d.dokmag_id
LEFT OUTER JOIN dokument_sp dok_sp ON ppz.doksp_id = dok_sp.doksp_id
LEFT OUTER JOIN (SELECT poz_id FROM wydanie_wz_poz_term_skan WHERE poz_id = :p_poz_id group by poz_id) as wyd_term ON p.poz_id = wyd_term.poz_id
WHERE p.poz_id = :p_poz_id";
            // Null when no position has that id.
            var result = _dbConnection.QuerySingleOrDefault<ZrodloSprzedazyPozycjiDto>(query, new { p_poz_id = pozycjaId });
            return result;
        }

        /// <summary>
        /// Returns the number of the delivery document the position is linked to. For an unlinked
        /// position that has terminal scan rows it returns the fixed text ZWYKLA DOSTAWA, and
        /// otherwise null. The two UNION branches need poz_id_pz to be non-null and null
        /// respectively, so at most one of them contributes, and LIMIT 1 keeps a single row.
        /// </summary>
        public string ZwrocNumerDokumentuZrodlaSprzedazyPozycji(int idPozycji)
        {
            string query = @"select numer from (
select d.numer
from pozycja poz
    join pozycja poz_zrodlo on poz.poz_id_pz = poz_zrodlo.poz_id
    join dokument_mag d on d.dokmag_id=poz_zrodlo.dokmag_id
WHERE poz.poz_id=:p_poz_id
UNION
select 'ZWYKLA DOSTAWA'
    from pozycja p
    join wydanie_wz_poz_term_skan term_wzp on p.poz_id = term_wzp.poz_id
    WHERE p.poz_id_pz is null
    and p.poz_id = :p_poz_id) as query
LIMIT 1";
            
            string result = _dbConnection.QuerySingleOrDefault<string>(query, new { p_poz_id = idPozycji });
            return result;
        }

        /// <summary>
        /// Links poz_id to delivery poz_id_pz for ilosc. If poz_id has a reg_id, it then links that
        /// regenerated position's quantity to the reg_id of the delivery position by calling
        /// itself, so the chain goes on while both sides keep having reg_id values.
        /// </summary>
        public void PowiazPozycjeZDostawa(int poz_id, decimal ilosc, int poz_id_pz)
        {
            try
            {
                PowiazPozycjeZDostawaInt(poz_id, ilosc, poz_id_pz);

                // The reg_id lookup runs after the first link and lock are written, so a failure
                // in the regenerated step leaves those stored.
                PgSqlCommand cmd = new PgSqlCommand($"select reg_id from pozycja where poz_id=:pidpz", _dbConnection);
                cmd.Parameters.AddWithValue("pidpz", poz_id);
                object tmp = cmd.ExecuteScalar();
                if (tmp.IsNotEmpty())
                {
                    int reg_id_pobrany = tmp.ToInt();

                    cmd = new PgSqlCommand($"select coalesce(ilosc,0) from pozycja where poz_id=:pidreg and status<>'S'", _dbConnection);
                    cmd.Parameters.AddWithValue("pidreg", reg_id_pobrany);
                    tmp = cmd.ExecuteScalar();
                    decimal ilosc_pobrana = tmp.ToDecimal();

                    // Only a positive quantity on the regenerated position leads to linking it.
                    if (ilosc_pobrana > 0)
                    {
                        cmd = new PgSqlCommand($"select reg_id from pozycja where poz_id=:pidpz", _dbConnection);
                        cmd.Parameters.AddWithValue("pidpz", poz_id_pz);
                        tmp = cmd.ExecuteScalar();
                        // When the delivery side has no reg_id, the regenerated position stays
                        // unlinked and no error is raised.
                        if (tmp.IsNotEmpty())
                        {
                            int reg_id_wydany = tmp.ToInt();

                            try
                            {
                                PowiazPozycjeZDostawa(reg_id_pobrany, ilosc_pobrana, reg_id_wydany);
                            }
                            catch (QunatityOnSupplyDocumentNotSufficientException)
                            {
                                // A shortage on the regenerated delivery gets its own exception
                                // type, but the outer catch still wraps it in an
                                // InvalidOperationException, as it does every failure, including
                                // those from deeper recursive calls.
                                throw new RegenerationQunatityOnSupplyDocumentNotSufficientException();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new InvalidOperationException("Wystąpił błąd podczas wiązania z dostawą. Dostawa nie została powiązana.", exc);
            }
        }

        /// <summary>
        /// Guards and writes one link. The delivery's free quantity (stock minus blocked) must be
        /// at least ilosc: free 5 allows ilosc 5 but throws for 6. The comparison is made only when
        /// the query returns a non-empty value.
        /// </summary>
        private void PowiazPozycjeZDostawaInt(int poz_id, decimal ilosc, int poz_id_pz)
        {
            PgSqlCommand cmd =
                new PgSqlCommand(
                    "select ilosc_na_stanie-ilosc_na_stanie_blokada from pozycja where poz_id=:pid",
                    _dbConnection);
            cmd.Parameters.AddWithValue("pid", poz_id_pz);
            object tmp = cmd.ExecuteScalar();
            if (tmp.IsNotEmpty() && tmp.ToDecimal() < ilosc)
            {
                throw new QunatityOnSupplyDocumentNotSufficientException();
            }

            // The update runs only after the check passes, so a shortage leaves the row untouched.
            cmd =
                new PgSqlCommand(
                    "update pozycja set poz_id_pz=:pidpz where poz_id=:pid",
                    _dbConnection);
            cmd.Parameters.AddWithValue("pidpz", poz_id_pz);
            cmd.Parameters.AddWithValue("pid", poz_id);
            // After the link is written, the lock event below marks the delivery as locked by
            // ilosc with poz_id as its source; unlinking later releases it through the
            // lock-release service.
            cmd.ExecuteNonQuery();
            
            // zablokowanie
            _goodReceiptEntryLockEventRepository.Add(new GoodReceiptEntryLockEventDto
            {
                LockedGoodReceiptEntryId = poz_id_pz,
                LockedQuantityDiff = ilosc,
                LockSourceEntryId = poz_id,
                EventType = GoodReceiptEntryLockEventType.Lock
            });
        }

        /// <summary>
        /// Undoes links in two steps. It releases the lock and clears poz_id_pz on poz_id, then
        /// does the same once for the position named by its reg_id, using that position's quantity
        /// when its status is not S. Unlike linking it goes only one level deep, and any failure is
        /// wrapped in InvalidOperationException.
        /// </summary>
        public void AnulujPowiazaniePozycjiZDostawa(int poz_id, decimal ilosc)
        {
            try
            {
                AnulujPowiazaniePozycjiZDostawaInner(poz_id, ilosc);

                PgSqlCommand cmd = new PgSqlCommand($"select reg_id from pozycja where poz_id=:pidpz", _dbConnection);
                cmd.Parameters.AddWithValue("pidpz", poz_id);
                object tmp = cmd.ExecuteScalar();
                if (tmp.IsNotEmpty())
                {
                    int reg_id_pobrany = tmp.ToInt();

                    cmd = new PgSqlCommand($"select coalesce(ilosc,0) from pozycja where poz_id=:pidreg and status<>'S'", _dbConnection);
                    cmd.Parameters.AddWithValue("pidreg", reg_id_pobrany);
                    tmp = cmd.ExecuteScalar();

                    AnulujPowiazaniePozycjiZDostawaInner(reg_id_pobrany, tmp.ToDecimal());
                }
            }
            catch (Exception exc)
            {
                throw new InvalidOperationException($"Nie udało się anulować powiazania pozycji [{poz_id}] z dostawa!", exc);
            }
        }
        
        private void AnulujPowiazaniePozycjiZDostawaInner(int poz_id, decimal ilosc)
        {
            // The lock is released as an Unlock event for ilosc before the link itself is cleared.
            _lockReleaseService.ReleaseLock(poz_id, ilosc, GoodReceiptEntryLockEventType.Unlock);

            PgSqlCommand cmd =
                new PgSqlCommand(
                    "update pozycja set poz_id_pz=null where poz_id=:pid",
                    _dbConnection);
            cmd.Parameters.AddWithValue("pid", poz_id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Checks that the entry may be released and spreads quantity over delivery positions
        /// oldest first. It mirrors the shares onto the regenerated entry, then stores
        /// srednia_cena_zakupu on both entries and calls SVKomis. Errors are logged and rethrown
        /// unchanged.
        /// </summary>
        public void AssignSourceOfSale(int depotId, int articleId, int entryId, decimal quantity, int compositeId, int assignedDeliveryEntryId, int regeneratedArticleId, int regeneratedArticleEntryId, decimal regeneratedArticleEntryQuantity, IEnumerable<ConstsDocumentType> goodReceiptDocumentTypes)
        {
            try
            {
                var entryChecker = new EntryChecker(_dbConnection);
                // A failing check stops everything before any write; the exception carries the
                // article's prefiks_indeks and the requested quantity.
                if (!entryChecker.CanRelease(entryId, depotId))
                {
                    string index = _dbConnection.QuerySingle<string>("select prefiks_indeks from artykul where art_id = :articleId",
                        new {articleId});
                    throw new MissingGoodsReceiptForEntryException(index, quantity);
                }

                // pobranie id i ilosci pozycji regenerowanej
                var stan_cmd =
                    new PgSqlCommand(
                        "select preg.poz_id, preg.ilosc_na_stanie from pozycja p, pozycja preg where p.poz_id=:rid and p.reg_id=preg.poz_id ",
                        _dbConnection);
                // Built once and reused for each candidate row with a new rid; it finds the
                // position named by that delivery's reg_id.
                stan_cmd.Parameters.Add("rid", PgSqlType.Int);

                // The document kinds are put into the IN list as text produced by DbConcat, while
                // every other value goes in as a parameter.
                var pozycjaDokumentuMagazynowegoRodzaj = goodReceiptDocumentTypes.DbConcat();
                // Default candidates are open (status O) positions of the article in this depot
                // with free stock, ordered oldest document first with poz_id as tiebreaker, which
                // gives first-in first-out allocation.
                var querostring = @"select 
                                    poz_id, 
                                    ilosc_na_stanie-ilosc_na_stanie_blokada as ilosc_na_stanie, 
                                    data_wystawienia, 
                                    dm.dokmag_id,
                                    dm.znacznik_mag, 
                                    dm.rodzaj
                                from pozycja p, dokument_mag dm
								where dm.dokmag_id=p.dokmag_id 
                                    and rodzaj in (" + pozycjaDokumentuMagazynowegoRodzaj + @") 
                                    and p.status='O' 
                                    and art_id=:artid
									and ilosc_na_stanie-ilosc_na_stanie_blokada > 0	
                                    and nr_magazynu_poz=:nrm
								order by dm.data_wystawienia, p.poz_id";

                // Used instead when a delivery entry is given: only that entry, with a fixed kind
                // list and stock that is not reduced by the blocked quantity.
                var queroString2 =
                    @"select poz_id, ilosc_na_stanie, data_wystawienia, dm.dokmag_id, dm.znacznik_mag, dm.rodzaj 
                                            from pozycja p, dokument_mag dm
												where dm.dokmag_id=p.dokmag_id and rodzaj in ('P', 'B', 'A', '4','(') and p.status='O' and art_id=:artid
													and ilosc_na_stanie > 0	and nr_magazynu_poz=:nrm and p.poz_id=:pozidpz";
                var wyszukiwanie_cmd =
                    new PgSqlCommand(querostring,
                        _dbConnection);
                wyszukiwanie_cmd.Parameters.AddWithValue("artid", articleId);
                wyszukiwanie_cmd.Parameters.AddWithValue("nrm", depotId);
                if (assignedDeliveryEntryId > 0)
                {
                    wyszukiwanie_cmd =
                        new PgSqlCommand(queroString2,
                            _dbConnection);
                    wyszukiwanie_cmd.Parameters.AddWithValue("artid", articleId);
                    wyszukiwanie_cmd.Parameters.AddWithValue("nrm", depotId);
                    wyszukiwanie_cmd.Parameters.AddWithValue("pozidpz", assignedDeliveryEntryId);
                }

                decimal ilosc = quantity;
                decimal iloscRegenerowanej = regeneratedArticleEntryQuantity;


                DataSet ds = new DataSet();
                PgSqlDataAdapter da = new PgSqlDataAdapter(wyszukiwanie_cmd);
                da.Fill(ds);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // A kind P row with bit 4096 of znacznik_mag set is skipped unless
                    // assignedDeliveryEntryId is non-zero.
                    if (assignedDeliveryEntryId != 0 || (dr["rodzaj"].ToString() != "P"
                                                         || ((dr["znacznik_mag"].ToInt() & 4096) == 0)))
                    {
                        decimal iloscDostepna = dr["ilosc_na_stanie"].ToDecimal();
                        int dostawaId = dr["poz_id"].ToInt();

                        var dataWystawieniaDokumentuDostawy = dr["data_wystawienia"].ToDateTime();


                        int dostawaIdRegenerowanej = 0;

                        // dostawaIdRegenerowanej stays 0 when no regenerated entry is wanted or
                        // this delivery has no matching reg_id position.
                        if (regeneratedArticleEntryId > 0)
                        {
                            stan_cmd.Parameters["rid"].Value = dostawaId;
                            PgSqlDataReader rd_regeneracja = stan_cmd.ExecuteReader();
                            if (rd_regeneracja.HasRows)
                            {
                                rd_regeneracja.Read();
                                dostawaIdRegenerowanej = int.Parse(rd_regeneracja.GetValue(0).ToString());
                            }

                            rd_regeneracja.Close();
                        }

                        // Strictly more free stock than needed takes the rest and stops; equal or
                        // less takes everything free and moves on. For example, quantity 7 over
                        // free 3 and then 10 records 3, leaving 4, and then 10-4>0 records 4 and
                        // breaks.
                        if (iloscDostepna - ilosc > 0)
                        {
                            _entrySourceOfSalePersister.ZapiszZrodloSprzedazy(entryId, dostawaId,
                                dataWystawieniaDokumentuDostawy, ilosc, compositeId, articleId, _dbConnection);
                            // Here the regenerated entry receives its whole remaining quantity
                            // from this one delivery.
                            if (regeneratedArticleEntryId > 0 && iloscRegenerowanej > 0)
                            {
                                _entrySourceOfSalePersister.ZapiszZrodloSprzedazy(regeneratedArticleEntryId,
                                    dostawaIdRegenerowanej, dataWystawieniaDokumentuDostawy,
                                    iloscRegenerowanej, compositeId, articleId, _dbConnection);
                            }

                            break;
                        }
                        else
                        {
                            _entrySourceOfSalePersister.ZapiszZrodloSprzedazy(entryId, dostawaId,
                                dataWystawieniaDokumentuDostawy, iloscDostepna, compositeId, articleId, _dbConnection);
                            if (regeneratedArticleEntryId > 0 && iloscRegenerowanej > 0)
                            {
                                // The regenerated share is capped at this delivery's free stock: 5
                                // remaining over free 3 records 3 and leaves 2.
                                decimal ile_regenerownaie = iloscDostepna;
                                if (ile_regenerownaie > iloscRegenerowanej)
                                    ile_regenerownaie = iloscRegenerowanej;
                                _entrySourceOfSalePersister.ZapiszZrodloSprzedazy(regeneratedArticleEntryId,
                                    dostawaIdRegenerowanej, dataWystawieniaDokumentuDostawy,
                                    ile_regenerownaie, compositeId, articleId, _dbConnection);
                                iloscRegenerowanej = iloscRegenerowanej - ile_regenerownaie;
                            }

                            ilosc = ilosc - iloscDostepna;
                            // Stock equal to the remainder brings ilosc to exactly 0 and stops the
                            // loop; if the rows run out first, the remainder stays unassigned with
                            // no error.
                            if (ilosc == 0)
                            {
                                break;
                            }
                        }
                    }
                }

                // Weighted average source price, sum(cena*kurs*share) over pozycja_zrodlo divided
                // by the total share and rounded to 2 places. For example, 2 at 10 and 3 at 20
                // with kurs 1 give 80/5 = 16.00.
                string druha_cena =
                    @"select round(sum(cena*kurs*pzr.ilosc)/sum(pzr.ilosc),2) from 
						pozycja pz, pozycja_zrodlo pzr, dokument_mag dm where pz.poz_id=pzr.pz_id and 
						dm.dokmag_id=pz.dokmag_id and	pzr.poz_id=:pid";
                // For composite entries the divisor is the entry's own ilosc instead of the summed
                // shares.
                if (compositeId > 0)
                {
                    druha_cena =
                        @"select round(sum(cena*kurs*pzr.ilosc)/(select ilosc from pozycja where poz_id= pzr.poz_id),2) from 
						pozycja pz, pozycja_zrodlo pzr, dokument_mag dm where pz.poz_id=pzr.pz_id and 
						dm.dokmag_id=pz.dokmag_id and	pzr.poz_id=:pid group by pzr.poz_id";
                }

                var sd_cmd = new PgSqlCommand(druha_cena, _dbConnection);
                sd_cmd.Parameters.AddWithValue("pid", entryId);
                object obj = sd_cmd.ExecuteScalar();
                decimal cena = 0;
                // No source rows give null or an empty string, which leaves cena at 0 and sends
                // control to the fallbacks.
                if (obj != null && obj.ToString() != "")
                {
                    cena = decimal.Parse(obj.ToString());
                }

                // cena ostatniej sprzedazy lub bazowa artykulu
                if (cena <= 0)
                {
                    // cena ostatniej sprzedazy i dokumentu z uwzglednieniem faktury korygującej
                    PgSqlCommand cmdCena = new PgSqlCommand(
                        @"SELECT p.cena
	                                FROM pozycja p
	                                JOIN dokument_sp ds ON ds.doksp_id = p.doksp_id
	                                WHERE ds.rodzaj IN ('D', '*')
	                                AND p.cena <> 0
	                                AND p.art_id = :articleId
	                                AND p.doksp_id IS NOT NULL
                                    AND p.nr_magazynu_poz = :nrm
	                                ORDER BY p.data_modyfikacji DESC
	                                LIMIT 1", _dbConnection);
                    // Ordered by data_modyfikacji descending, so the most recently modified
                    // matching non-zero price in this depot wins.
                    cmdCena.Parameters.AddWithValue("articleId", articleId);
                    cmdCena.Parameters.AddWithValue("nrm", depotId);
                    obj = cmdCena.ExecuteScalar();
                    if (obj != null && obj.ToString() != "")
                        cena = decimal.Parse(obj.ToString());
                    // Still not positive, for example when no sale is found, so the article's base
                    // price is tried; that can also leave 0.
                    if (cena <= 0)
                    {
                        // cena bazowa artykulu
                        PgSqlCommand cmdCenaBazowa =
                            new PgSqlCommand(@"SELECT a.cena_bazowa
                                        FROM artykul a
                                        WHERE a.art_id = :articleId", _dbConnection);
                        cmdCenaBazowa.Parameters.AddWithValue("articleId", articleId);
                        obj = cmdCenaBazowa.ExecuteScalar();
                        if (obj != null && obj.ToString() != "")
                            cena = decimal.Parse(obj.ToString());
                    }
                }

                // Writes whatever value cena ended with, which can be 0 when every source was
                // empty.
                var cmd_update = new PgSqlCommand("update pozycja set srednia_cena_zakupu=:cena where poz_id=:pid",
                    _dbConnection);
                cmd_update.Parameters.AddWithValue("cena", cena);
                cmd_update.Parameters.AddWithValue("pid", entryId);
                cmd_update.ExecuteNonQuery();

                // The regenerated entry reuses the same average query variant and update command
                // with only pid changed. It has no fallback prices, so an entry without sources
                // gets 0.
                if (regeneratedArticleEntryId > 0)
                {
                    sd_cmd.Parameters["pid"].Value = regeneratedArticleEntryId;
                    obj = sd_cmd.ExecuteScalar();
                    cena = 0;
                    if (obj != null && obj.ToString() != "")
                    {
                        cena = decimal.Parse(obj.ToString());
                    }

                    cmd_update.Parameters["cena"].Value = cena;
                    cmd_update.Parameters["pid"].Value = regeneratedArticleEntryId;
                    cmd_update.ExecuteNonQuery();
                }

                SVKomis komis = new SVKomis();
                // Called last, after both prices are stored, on the same connection.
                komis.PrzepnijKomisNaZielonePzJeżeliMozna(entryId, _dbConnection);
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ZaktualizujPZ_DlaSprzedazy", "art_id=" + articleId.ToString(), ex);
                // The bare throw rethrows the original exception with its stack trace, after it
                // has been logged with the ZaktualizujPZ_DlaSprzedazy tag and the art_id.
                throw;
            }
        }
    }
}
