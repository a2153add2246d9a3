/*
 * Reads five sets of sale positions from PostgreSQL for one branch, contractor and depot over an
 * inclusive day range, and packages them as TurnoverGeneratorParams. Each set has its own command
 * builder, and GetReaderWithDataSetForDocument runs it and fills one TurnoverTableCalculationRow
 * per returned record. The queries share parameter names and filters. They differ in the document
 * rodzaj and position status they select, in their column lists, and in how contractor 0 is
 * treated.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoDB.GeneratorObrotow
{
    public class TurnoverGeneratorRepository
    {
        /// <summary>
        /// Set by casting the IDbConnection passed in; anything other than a PgSqlConnection throws
        /// InvalidCastException in the constructor.
        /// </summary>
        private readonly PgSqlConnection _dbConnection;
        private readonly int _branchId;
        private readonly int _contractorId;
        private readonly int _depotId;

        /// <summary>
        /// The three ids are fixed for the instance and passed to every query; only the date range
        /// varies per call.
        /// </summary>
        public TurnoverGeneratorRepository(int branchId, int contractorId, int depotId, IDbConnection dbConnection)
        {
            _branchId = branchId;
            _contractorId = contractorId;
            _depotId = depotId;

            _dbConnection = (PgSqlConnection)dbConnection;
        }

        /// <summary>
        /// Runs the five queries one after another on the shared connection; each command and
        /// reader is disposed before the next one starts.
        /// </summary>
        public TurnoverGeneratorParams GetTurnoverGeneratorParams(DateTime fromDate, DateTime toDate)
        {
            return new TurnoverGeneratorParams
            {
                EntriesFromInvoices = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForInvoices),
                EntriesFromInvoicesCorrections = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForInvoiceCorrections),
                EntriesFromReceipts = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForReceipts),
                EntriesFromReceiptsCorrections = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForReceiptCorrections),
                EntriesFromCancelledDocuments = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForCancelledDocuments)
            };
        }

        private ITurnoverCalculationRow[] GetReaderWithDataSetForDocument(DateTime fromDate, DateTime toDate, 
            Func<int, int, int, DateTime, DateTime, IDbCommand> dataReaderFactory)
        {
            // The factory's arguments are positional ints in the order contractor, branch, depot.
            // The Func type cannot catch a swap, so every builder must keep this order.
            using (var command = dataReaderFactory(_contractorId, this._branchId, this._depotId, fromDate, toDate))
            {
                var calculationRows = new List<ITurnoverCalculationRow>();

                using (var reader = command.ExecuteReader())
                {
                    // One row per record; an empty result gives an empty array, not null.
                    while (reader.Read())
                    {
                        var row = new TurnoverTableCalculationRow();
                        row.Fill(reader);
                        calculationRows.Add(row);
                    }
                }

                // Returned inside the using blocks, so the reader and command are disposed only
                // after the array is built.
                return calculationRows.ToArray();
            }
        }

        /// <summary>
        /// Selects positions of rodzaj 'T' documents with status 'W' and position status 'K',
        /// joined in the WHERE clause rather than with JOIN. Besides the base columns it selects
        /// koryg_id, cena_przed and ilosc_przed.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceiptCorrections(int contractorId, int branchId, int depotId, DateTime fromDate, DateTime toDate)
        {
            // A contractorId of 0 matches only documents with no contractor; any other value
            // matches that contractor exactly. date() cuts both the issue timestamp and the bounds
            // to the day, so whole days count at both ends, e.g. a document issued late in the
            // evening of the toDate day still matches.
            var turnoverCommand = new PgSqlCommand(
                            @"select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, 
                        sv.procent_vat, a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.cena_przed, 
                        poz.ilosc_przed
											from dokument_sp d, pozycja poz, s_stawka_vat sv, artykul a
											where d.doksp_id = poz.doksp_id 
												and poz.nr_stawki_vat = sv.nr_stawki_vat 
												and poz.art_id = a.art_id
												and d.RODZAJ = 'T'
												and d.status = 'W'
												and poz.status = 'K'
												and filia_id = :branchId 
                                                and ((:contractorId = 0 AND d.kontr_id IS NULL) OR d.kontr_id = :contractorId) 
                                                --Paragony wystawione na os fizyczna
												and poz.nr_magazynu_poz = :depotId
												and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)", _dbConnection);

            // Parameters are bound by name, so their order here need not match the SQL, and a name
            // used twice in the query, like contractorId, needs only one entry.
            turnoverCommand.Parameters.AddWithValue("fromDate", fromDate);
            turnoverCommand.Parameters.AddWithValue("toDate", toDate);
            turnoverCommand.Parameters.AddWithValue("branchId", branchId);
            turnoverCommand.Parameters.AddWithValue("depotId", depotId);
            turnoverCommand.Parameters.AddWithValue("contractorId", contractorId);

            return turnoverCommand;
        }

        /// <summary>
        /// Selects cancellation positions: status 'K' positions of rodzaj 'J' documents whose
        /// koryg_id points at a position of a rodzaj 'F' or 'G' document. Each row is tagged in
        /// cancelled_doc_type with 'F' or 'G' according to which kind of position it points at. The
        /// status and depot filters sit in the JOIN ... ON clause, which gives the same result as
        /// WHERE for inner joins.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForCancelledDocuments(int contractorId, int branchId, int depotId, DateTime fromDate, DateTime toDate)
        {
            // The two CTEs list position ids of all rodzaj 'F' and 'G' documents with no branch,
            // date or status filter; only the cancelling document is filtered. The invoice branch
            // requires an exact contractor match, while the receipt branch also reads contractorId
            // 0 as no contractor. UNION drops identical rows, and the literal tag keeps rows from
            // the two branches distinct.
            var turnoverCommand = new PgSqlCommand(@"with entries_for_invoices as (
              	 select p.poz_id 
              				from dokument_sp d
              				join pozycja p on d.doksp_id = p.doksp_id
              				where d.rodzaj  = 'F'
              ), entries_for_receipts as (
              	 select p.poz_id 
              				from dokument_sp d
              				join pozycja p on d.doksp_id = p.doksp_id
              				where d.rodzaj  = 'G'
              )"
            + @"
                    select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                    a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.cena_przed, poz.ilosc_przed, 'F' as cancelled_doc_type 
					  from dokument_sp d
                      join pozycja poz 
                            on d.doksp_id = poz.doksp_id
                            and poz.status = 'K'
                            and poz.nr_magazynu_poz = :depotId
                      join s_stawka_vat sv on poz.nr_stawki_vat = sv.nr_stawki_vat
                      join artykul a on poz.art_id = a.art_id
                      join entries_for_invoices inv on poz.koryg_id = inv.poz_id
			        where d.rodzaj = 'J'
					and d.status = 'W'
					and d.filia_id = :branchId 
                    and d.kontr_id = :contractorId
					and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
               union
                  select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                    a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.cena_przed, poz.ilosc_przed, 'G' as cancelled_doc_type 
					  from dokument_sp d 
                      join pozycja poz 
                            on d.doksp_id = poz.doksp_id 
                            and poz.status = 'K'
                            and poz.nr_magazynu_poz = :depotId
                      join s_stawka_vat sv on poz.nr_stawki_vat = sv.nr_stawki_vat
                      join artykul a on poz.art_id = a.art_id
                      join entries_for_receipts rec on poz.koryg_id = rec.poz_id
			        where d.rodzaj = 'J'
					and d.status = 'W'
					and d.filia_id = :branchId 
                    and ((:contractorId = 0 AND d.kontr_id IS NULL) OR d.kontr_id = :contractorId) 
					and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)", _dbConnection);

            // Same five named parameters as the other builders; contractorId feeds both UNION
            // branches.
            turnoverCommand.Parameters.AddWithValue("fromDate", fromDate);
            turnoverCommand.Parameters.AddWithValue("toDate", toDate);
            turnoverCommand.Parameters.AddWithValue("branchId", branchId);
            turnoverCommand.Parameters.AddWithValue("depotId", depotId);
            turnoverCommand.Parameters.AddWithValue("contractorId", contractorId);
            return turnoverCommand;
        }

        /// <summary>
        /// Selects positions of rodzaj 'G' documents with status 'W' and position status 'O'. Only
        /// the base columns are selected, without koryg_id, cena_przed or ilosc_przed.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceipts(int contractorId, int branchId, int depotId, DateTime fromDate, DateTime toDate)
        {
            // As with receipt corrections, contractorId 0 selects documents without a contractor,
            // and the day range is inclusive at both ends.
            var turnoverCommand = new PgSqlCommand(
                        @"select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, 
                        poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj, poz.srednia_cena_zakupu                        
										from dokument_sp d 
                                            join pozycja poz on 
												d.doksp_id = poz.doksp_id 
											join s_stawka_vat sv on 
												poz.nr_stawki_vat = sv.nr_stawki_vat
											join artykul a on
												poz.art_id = a.art_id 
										where  						                        
												d.RODZAJ = 'G'
												and d.status = 'W'
												and POZ.STATUS =  'O'
												and d.filia_id = :branchId 
												and poz.nr_magazynu_poz = :depotId
                                                and ((:contractorId = 0 AND d.kontr_id IS NULL) OR d.kontr_id = :contractorId) 
                                                --Paragony wystawione na os fizyczna
												and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)", _dbConnection);

            turnoverCommand.Parameters.AddWithValue("fromDate", fromDate);
            turnoverCommand.Parameters.AddWithValue("toDate", toDate);
            turnoverCommand.Parameters.AddWithValue("branchId", branchId);
            turnoverCommand.Parameters.AddWithValue("depotId", depotId);
            turnoverCommand.Parameters.AddWithValue("contractorId", contractorId);

            return turnoverCommand;
        }

        /// <summary>
        /// Selects positions of rodzaj 'F' documents with status 'W' and position status 'O', with
        /// the same base columns as the receipts query.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoices(int contractorId, int branchId, int depotId, DateTime fromDate, DateTime toDate)
        {
            // Here the contractor test is a plain equality, so contractorId 0 matches only
            // documents stored with kontr_id 0, never those with no contractor.
            var turnoverCommand = new PgSqlCommand(
                                @"select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto,
                        poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj, poz.srednia_cena_zakupu 
										 from dokument_sp d 
                                            join pozycja poz on
												d.doksp_id = poz.doksp_id
											join s_stawka_vat sv on
												poz.nr_stawki_vat = sv.nr_stawki_vat
											join artykul a on
												poz.art_id = a.art_id
											where d.RODZAJ = 'F'
												and d.status = 'W'
												and POZ.STATUS =  'O'
												and d.filia_id = :branchId 
												and poz.nr_magazynu_poz = :depotId
                                                and d.kontr_id = :contractorId
												and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)", _dbConnection);

            turnoverCommand.Parameters.AddWithValue("fromDate", fromDate);
            turnoverCommand.Parameters.AddWithValue("toDate", toDate);
            turnoverCommand.Parameters.AddWithValue("branchId", branchId);
            turnoverCommand.Parameters.AddWithValue("depotId", depotId);
            turnoverCommand.Parameters.AddWithValue("contractorId", contractorId);
            return turnoverCommand;
        }

        /// <summary>
        /// Selects positions of rodzaj 'K' documents with status 'W' and position status 'K', with
        /// koryg_id, ilosc_przed and cena_przed added to the base columns.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoiceCorrections(int contractorId, int branchId, int depotId, DateTime fromDate, DateTime toDate)
        {
            // ilosc_przed comes before cena_przed here, the reverse of the receipt-corrections
            // query, so reading these columns by position would differ between the two sets. As
            // with invoices, contractorId 0 matches only a stored 0.
            var turnoverCommand = new PgSqlCommand(
                                @"select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat,
                        sv.procent_vat, a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.ilosc_przed, 
                        poz.cena_przed
											from dokument_sp d 
                                            join pozycja poz on D.DOKSP_ID = POZ.DOKSP_ID
                                            join s_stawka_vat sv on poz.nr_stawki_vat = sv.nr_stawki_vat
                                            join artykul a on a.art_id = poz.art_id
											where  d.RODZAJ = 'K'
											and d.status = 'W'
											and poz.status = 'K' 
											and d.filia_id = :branchId 
											and poz.nr_magazynu_poz = :depotId
                                            and d.kontr_id = :contractorId
											and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)", _dbConnection);

            turnoverCommand.Parameters.AddWithValue("fromDate", fromDate);
            turnoverCommand.Parameters.AddWithValue("toDate", toDate);
            turnoverCommand.Parameters.AddWithValue("branchId", branchId);
            turnoverCommand.Parameters.AddWithValue("depotId", depotId);
            turnoverCommand.Parameters.AddWithValue("contractorId", contractorId);

            return turnoverCommand;
        }
    }
}
