/*
 * Reads data for printing a bonus invoice from the mbiz schema: the invoice header by its id, the
 * sales invoices linked to it, the purchaser found through the bonus threshold, and the issuing
 * branch. Each query method opens its own connection from the IConnectionHandler, runs one Dapper
 * query and disposes the connection, so the calls can come in any order. The header's TresholdId
 * column comes from prog_id, the same key the purchaser lookup takes. Failures are swallowed and
 * reported as null.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Dapper;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.MotoDB.DanePodmiotu;
using SelroTro.MotoDB.DanePodmiotu.Models;

namespace SelroTro.BelsaLin.Prints.BonusInvoices
{
    public class SVPrintDocumentBonusInvoices : SVDBManager
    {
       
        #region Query 

        /// <summary>
        /// Set only by the parameterless constructor; stays null when a connection handler is
        /// injected.
        /// </summary>
        private readonly SVLog _log;
        private readonly IConnectionHandler _conn;

        /// <summary>
        /// Zapytanie o dane na temat faktury bonusowej
        /// </summary>
        private readonly string BonusInvoiceQuery = @"SELECT 
                                                     faktura_bonusowa_id as Id,                                                  
                                                     nazwa_faktury as Name,
                                                     prog_id  as TresholdId,
                                                     data_utworzenia as CreationDate,
                                                     rabat_okres_poczatkowy as StartDate, 
                                                     rabat_okres_koncowy as EndDate,
                                                     wartosc_netto as Netto,
                                                     vat as VatRate
                                                     FROM mbiz.faktura_bonusowa
                                                     WHERE faktura_bonusowa_id= :BonusInvoiceId";

        /// <summary>
        /// Zapytanie o dane na temat powiązanych faktur
        /// </summary>
        private readonly string RelatedDocumentQuery = @"SELECT numer as InvoicesNr,
                                                     data_wystawienia  as InvoicesCreationDate
                                                     FROM mbiz.faktura_bonusowa_faktura fbf
                                                     left join mbiz.dokument_sp sp on fbf.doksp_id = sp.doksp_id
                                                     WHERE faktura_bonusowa_id= :BonusInvoiceId";

        /// <summary>
        /// Zapytanie o dane kontrahenta
        /// </summary>
        private readonly string ContrahentDocumentQuery = @"SELECT
                                                     k.kontr_id as Id,
                                                     k.nazwa as Name,
                                                     k.fiks  as ContrahentCode,
                                                     k.nip  as Nip,
                                                     k.f_ulica_nr  as Adress,
                                                     k.f_kod  as PostCode,
                                                     k.f_miejscowosc  as City
                                                     FROM mbiz.kontrahent k,
                                                     mbiz.prog_bonusowy pb
                                                     WHERE k.kontr_id = pb.kontr_id and pb.prog_id = :ProgId";

        #endregion Query
        public SVPrintDocumentBonusInvoices()
        {
            _log = new SVLog();
            // Default wiring uses SimpleConnectionHandler; the other constructor lets a caller
            // supply any IConnectionHandler.
            _conn = new SimpleConnectionHandler();
        }

        public SVPrintDocumentBonusInvoices(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// Returns the first branch whose Centrala flag equals "T", or null when none has it; the
        /// result is typed as object, so callers must cast it.
        /// </summary>
        public object GetIssuer()
        {
            return new Queries().GetDataAboutBranch().FirstOrDefault((c) => c.Centrala == "T");
        }

        /// <summary>
        /// Pobranie danych o fakturze bonusowej na podstawie id
        /// </summary>
        /// <param name="bonusInvoicesId"></param>
        /// <returns></returns>
        public DocumentBIDTO GetDocumentData(int bonusInvoicesId)
        {
            try
            {
                using (var con = _conn.Open())
                {
                    // Dapper binds :BonusInvoiceId from the property of the same name and returns
                    // null when no row matches.
                    var result = con.QueryFirstOrDefault<DocumentBIDTO>(BonusInvoiceQuery,
                       new { BonusInvoiceId = bonusInvoicesId });

                    return result;
                }
            }
            catch (Exception) { }

            // Reached only after an exception, which is discarded without logging, so a caller
            // gets the same null for a failed query as for a missing invoice.
            return null;
        }

        /// <summary>
        /// Pobranie danych o fakturach powiązanych z fakturą bonusową na podstawie id 
        /// </summary>
        /// <param name="bonusInvoiceId"></param>
        /// <returns></returns>
        public IEnumerable<InvoiceDTO> GetRelatedDocuments(int bonusInvoiceId)
        {
            try
            {
                using (var con = _conn.Open())
                {
                    // The left join keeps links whose sales document row is absent, giving a null
                    // number and date for those entries; an invoice with no links gives an empty
                    // list.
                    return con.Query<InvoiceDTO>(RelatedDocumentQuery, new { BonusInvoiceId = bonusInvoiceId }).ToList();
                }
            }
            catch (Exception) { }

            // Null here comes only from a swallowed exception, unlike the empty list returned when
            // nothing is linked.
            return null;
        }

        /// <summary>
        /// Takes a threshold id (prog_id), not a contractor id; the purchaser is the contractor
        /// tied to that threshold in prog_bonusowy, and null comes back when the threshold has none
        /// or the query fails.
        /// </summary>
        public ContrahentDTO GetBonusInvoicePurchaser(int progId)
        {
            try
            {
                using (var con = _conn.Open())
                {
                    // This Dapper setting is static and process-wide, so it also changes column
                    // mapping for every later query, not just this one.
                    DefaultTypeMap.MatchNamesWithUnderscores = true;
                    var result = con.QueryFirstOrDefault<ContrahentDTO>(ContrahentDocumentQuery,
                       new { ProgId = progId });

                    return result;
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
