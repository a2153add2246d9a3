/*
 * Loads sale-document line rows for one branch and one depot over a date range, in five groups:
 * invoices, invoice corrections, receipts, receipt corrections and cancelled documents. It returns
 * them together in a TurnoverGeneratorParams. Each group has a private factory that builds a
 * parameterised PgSqlCommand on the shared connection. GetReaderWithDataSetForDocument runs that
 * command, fills a TurnoverTableCalculationRow for each row and returns an array. Issue dates are
 * compared by calendar day only, and both ends of the range are inclusive. The connection is never
 * opened or closed here, so its state is left to the caller.
 */
using System;
using System.Data;
using System.Collections.Generic;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.GeneratorObrotow
{
    /// <summary>
    /// Właściwa obsługa logiki generatora
    /// </summary>
    public class TurnoverGeneratorRepository_v2 
    {
        #region Pola

        /// <summary>
        /// Shared by every command this class builds. It is not disposed here, so the caller owns
        /// it.
        /// </summary>
        private readonly PgSqlConnection _dbConnection;

        /// <summary>
        /// Bound as :branchId in each query, which matches it against d.filia_id or filia_id.
        /// </summary>
        private readonly int _branchId;

        private readonly int _contractorId;

        /// <summary>
        /// Bound as :depotId in each query, which matches it against poz.nr_magazynu_poz, the
        /// warehouse number on each line.
        /// </summary>
        private readonly int _depotId;

        #endregion
        #region Konstruktory

        public TurnoverGeneratorRepository_v2(int branchId, int depotId, IDbConnection dbConnection)
        {
            _branchId = branchId;
            _depotId = depotId;
            // The cast throws InvalidCastException when the connection passed in is not a
            // PgSqlConnection.
            _dbConnection = (PgSqlConnection)dbConnection;

        }
        #endregion

        #region Metody

        /// <summary>
        /// Zwraca dataReader pozycji ze stawkami VAT
        /// </summary>
        public TurnoverGeneratorParams GetTurnoverGeneratorParams(
            DateTime fromDate,
            DateTime toDate
        )
        {
            // The five queries run one after another in initializer order. Each reader is fully
            // drained and disposed before the next command starts, so only one reader is open on
            // the connection at a time. An exception in any query propagates, and no partial
            // result is returned.
            return new TurnoverGeneratorParams
            {

                EntriesFromInvoices = GetReaderWithDataSetForDocument(
                    fromDate,
                    toDate,
                    GetTurnoverDataSetCommandForInvoices
                ),
                EntriesFromInvoicesCorrections = GetReaderWithDataSetForDocument(
                    fromDate,
                    toDate,
                    GetTurnoverDataSetCommandForInvoiceCorrections
                ),
                EntriesFromReceipts = GetReaderWithDataSetForDocument(
                    fromDate,
                    toDate,
                    GetTurnoverDataSetCommandForReceipts
                ),
                EntriesFromReceiptsCorrections = GetReaderWithDataSetForDocument(
                    fromDate,
                    toDate,
                    GetTurnoverDataSetCommandForReceiptCorrections
                ),
                EntriesFromCancelledDocuments = GetReaderWithDataSetForDocument(
                    fromDate,
                    toDate,
                    GetTurnoverDataSetCommandForCancelledDocuments
                ),

            };
        }

        /// <summary>
        /// Takes one of the factory methods below, calls it with the stored branch and depot ids
        /// and the given dates, then reads every row. For example, passing
        /// GetTurnoverDataSetCommandForReceipts yields one row per receipt line in the range.
        /// </summary>
        private ITurnoverCalculationRow[] GetReaderWithDataSetForDocument(
            DateTime fromDate,
            DateTime toDate,
            Func<int, int, DateTime, DateTime, IDbCommand> dataReaderFactory
        )
        {
            // The command is disposed once its rows are read, so each factory's command lives for
            // exactly one call.
            using (var commandWithDataReader = dataReaderFactory(_branchId, _depotId, fromDate, toDate))
            {
                var dataReader = new List<ITurnoverCalculationRow>();
                using (IDataReader dataReaderCommand = commandWithDataReader.ExecuteReader())
                {
                    while (dataReaderCommand.Read())
                    {
                        // The queries return different columns. The invoice and receipt queries
                        // have no koryg_id, cena_przed or ilosc_przed. The correction queries
                        // include those three, and the cancellation query also adds
                        // cancelled_doc_type.
                        var turnoverEntry = new TurnoverTableCalculationRow();
                        turnoverEntry.Fill(dataReaderCommand);
                        dataReader.Add(turnoverEntry);
                    }
                }

                // When no rows match, this is a zero-length array, not null.
                return dataReader.ToArray();
            }
        }

        /// <summary>
        /// Selects lines with status 'K' on documents of kind 'T' with status 'W'. It uses comma
        /// joins with conditions in the WHERE clause. It is the only query here that returns both
        /// cena_przed and ilosc_przed in that order after srednia_cena_zakupu.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceiptCorrections(
            int branchId,
            int depotId,
            DateTime fromDate,
            DateTime toDate
        )
        {
            var command = new PgSqlCommand
            (
                @"select d.kontr_id, poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, 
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
                                --Paragony wystawione na os fizyczna
								and poz.nr_magazynu_poz = :depotId
								and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)",
                _dbConnection
            );
            // Values are bound by name to the :placeholders. date() drops the time part, so
            // fromDate at 10:30 on a day still includes that whole day.
            command.Parameters.AddWithValue("fromDate", fromDate);
            command.Parameters.AddWithValue("toDate", toDate);
            command.Parameters.AddWithValue("branchId", branchId);
            command.Parameters.AddWithValue("depotId", depotId);

            return command;
        }

        private IDbCommand GetTurnoverDataSetCommandForCancelledDocuments(
            int branchId,
            int depotId,
            DateTime fromDate,
            DateTime toDate
        )
        {
            var command = new PgSqlCommand
            (
                @"with entries_for_invoices as (
                    select p.poz_id 
                        from dokument_sp d
                        join pozycja p on d.doksp_id = p.doksp_id
                        where d.rodzaj  = 'F'
                ), entries_for_receipts as (
                    select p.poz_id 
                        from dokument_sp d
                        join pozycja p on d.doksp_id = p.doksp_id
                        where d.rodzaj  = 'G'
                )
                    select d.kontr_id, poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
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
							and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                   union
                      select d.kontr_id,poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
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
							and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)",
                _dbConnection
            );
            command.Parameters.AddWithValue("fromDate", fromDate);
            command.Parameters.AddWithValue("toDate", toDate);
            command.Parameters.AddWithValue("branchId", branchId);
            command.Parameters.AddWithValue("depotId", depotId);
            return command;
        }

        /// <summary>
        /// Selects lines with status 'O' on documents of kind 'G' with status 'W', with no
        /// correction columns.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceipts(
            int branchId,
            int depotId,
            DateTime fromDate,
            DateTime toDate
        )
        {
            var command = new PgSqlCommand
            (
                @"select d.kontr_id, poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, 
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
                                --Paragony wystawione na os fizyczna
								and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)",
                _dbConnection
            );
            command.Parameters.AddWithValue("fromDate", fromDate);
            command.Parameters.AddWithValue("toDate", toDate);
            command.Parameters.AddWithValue("branchId", branchId);
            command.Parameters.AddWithValue("depotId", depotId);
            return command;
        }

        /// <summary>
        /// Zwraca dataReader pozycji interesujących do operacji na danych w C#
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoices(
            int branchId,
            int depotId,
            DateTime fromDate,
            DateTime toDate
        )
        {
            // Same shape as the receipts query, but for documents of kind 'F'. Lines with status
            // 'O' on documents with status 'W' are returned.
            var command = new PgSqlCommand
            (
                @"select  d.kontr_id,poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto,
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
										and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)",
                _dbConnection
            );
            command.Parameters.AddWithValue("fromDate", fromDate);
            command.Parameters.AddWithValue("toDate", toDate);
            command.Parameters.AddWithValue("branchId", branchId);
            command.Parameters.AddWithValue("depotId", depotId);
            return command;
        }

        /// <summary>
        /// Zwraca dataReader pozycji interesujących do operacji na danych w C#
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoiceCorrections(
            int branchId,
            int depotId,
            DateTime fromDate,
            DateTime toDate
        )
        {
            // Selects lines with status 'K' on documents of kind 'K' with status 'W'. It returns
            // koryg_id plus ilosc_przed and cena_przed, so each row carries the values from before
            // the correction alongside the new ilosc and cena.
            var command = new PgSqlCommand
            (
                @"select d.kontr_id,poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat,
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
							and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)",
                _dbConnection
            );
            command.Parameters.AddWithValue("fromDate", fromDate);
            command.Parameters.AddWithValue("toDate", toDate);
            command.Parameters.AddWithValue("branchId", branchId);
            command.Parameters.AddWithValue("depotId", depotId);
            return command;
        }
        #endregion
    }
}
