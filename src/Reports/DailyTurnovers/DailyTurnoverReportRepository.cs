/*
 * Gathers, for one branch and one calendar day, the sales positions that a turnover generator
 * needs, using five PostgreSQL queries over dokument_sp and pozycja, one per document kind.
 * GetTurnoverGeneratorParams passes each private command factory to
 * GetReaderWithDataSetForDocument. That method runs the command with the branch id saved at
 * construction and the given date, and turns every result row into a TurnoverTableCalculationRow.
 * All commands use the one connection handed to the constructor, which this code never opens. The
 * five queries run one after another, and each command and reader is disposed before the next one
 * starts.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using Devart.Data.PostgreSql;
using System;
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoDB.Reports.DailyTurnovers
{
    /// <summary>
    /// Only BranchId is read, and it is copied into the repository when the repository is built, so
    /// later changes to this object have no effect.
    /// </summary>
    public class DailyTurnoversReportRepositoryQueryParams
    {
        public int BranchId { get; set; }
    }

    public class DailyTurnoverReportRepository
    {
        private readonly PgSqlConnection _dbConnection;
        private readonly int _filiaId;

        public DailyTurnoverReportRepository(DailyTurnoversReportRepositoryQueryParams @params, IDbConnection dbConnection)
        {
            _filiaId = @params.BranchId;
            _dbConnection = (PgSqlConnection)dbConnection;
        }

        /// <summary>
        /// All five arrays come from the same date. The time part is irrelevant because every query
        /// compares date() on both sides, so any time on the same calendar day returns the same
        /// rows. A day with no matching documents gives empty arrays, not null.
        /// </summary>
        public TurnoverGeneratorParams GetTurnoverGeneratorParams(DateTime data)
        {
            return new TurnoverGeneratorParams
            {
                EntriesFromInvoices = GetReaderWithDataSetForDocument(data, GetTurnoverDataSetCommandForInvoices),
                EntriesFromInvoicesCorrections = GetReaderWithDataSetForDocument(data, GetTurnoverDataSetCommandForInvoiceCorrections),
                EntriesFromReceipts = GetReaderWithDataSetForDocument(data, GetTurnoverDataSetCommandForReceipts),
                EntriesFromReceiptsCorrections = GetReaderWithDataSetForDocument(data, GetTurnoverDataSetCommandForReceiptCorrections),
                EntriesFromCancelledDocuments = GetReaderWithDataSetForDocument(data, GetTurnoverDataSetCommandForCancelledDocuments)
            };
        }
        
        /// <summary>
        /// The factory receives the stored branch id and the date and returns a ready command. The
        /// using blocks dispose both the reader and the command even if Fill throws. Row order is
        /// whatever the database returns, since no query has an ORDER BY.
        /// </summary>
        private ITurnoverCalculationRow[] GetReaderWithDataSetForDocument(DateTime data, Func<int, DateTime, IDbCommand> dataReaderFactory)
        {
            var result = new List<ITurnoverCalculationRow>();
            using (var cmd = dataReaderFactory(_filiaId, data))
            {
                using (var dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // A new object is made per record, so the array entries share no state
                        // with each other.
                        var turnoverReportRow = new TurnoverTableCalculationRow();
                        turnoverReportRow.Fill(dataReader);

                        result.Add(turnoverReportRow);
                    }
                }
            }

            return result.ToArray();
        }
        
        /// <summary>
        /// Receipt corrections are positions with status 'K' on documents of kind 'T' with status
        /// 'W'. Besides the columns of the receipt query, this one also returns koryg_id,
        /// wartosc_brutto, cena_przed and ilosc_przed.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceiptCorrections(int filiaId, DateTime data)
        {
            var cmd = new PgSqlCommand(@"select poz.poz_id , poz.koryg_id,poz.ilosc ilosc, poz.cena, poz.wartosc_brutto ,d.kurs,d.skonto, poz.nr_stawki_vat,sv.procent_vat,a.prefiks,a.rodzaj,	
											poz.srednia_cena_zakupu, poz.cena_przed, poz.ilosc_przed
										from dokument_sp d
										join pozycja poz 
											on d.doksp_id = poz.doksp_id
										join s_stawka_vat sv
											on poz.nr_stawki_vat = sv.nr_stawki_vat
										join artykul a
											on poz.art_id = a.art_id
										where d.RODZAJ = 'T'
											and d.status = 'W'
											and poz.status = 'K'
											and d.filia_id = :filiaId 
											and date(d.data_wystawienia) = date(:data)", _dbConnection);

            // The full DateTime is bound, and the SQL date() drops its time of day.
            cmd.Parameters.AddWithValue("data", data);
            cmd.Parameters.AddWithValue("filiaId", filiaId);

            return cmd;
        }

        /// <summary>
        /// Receipts are positions with status 'O' on documents of kind 'G' with status 'W'. The
        /// columns match the invoice query, with no correction fields.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceipts(int filiaId, DateTime data)
        {
            var cmd = new PgSqlCommand(@"select poz.poz_id, poz.ilosc, poz.cena, d.kurs,d.skonto,poz.nr_stawki_vat,sv.procent_vat,
                                a.prefiks,a.rodzaj ,poz.srednia_cena_zakupu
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
								    and d.filia_id = :filiaId 
									and date(d.data_wystawienia) = date(:data)", _dbConnection);
            cmd.Parameters.AddWithValue("data", data);
            cmd.Parameters.AddWithValue("filiaId", filiaId);

            return cmd;
        }

        /// <summary>
        /// Invoices use the same filter as receipts except that the document kind is 'F'.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoices(int filiaId, DateTime data)
        {
            var cmd = new PgSqlCommand(@"select poz.poz_id, poz.ilosc,  poz.cena, d.kurs, d.skonto,poz.nr_stawki_vat,sv.procent_vat,
                        a.prefiks,a.rodzaj	,poz.srednia_cena_zakupu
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
										and d.filia_id = :filiaId 
    									and date(d.data_wystawienia) = date(:data)", _dbConnection);
            
            cmd.Parameters.AddWithValue("data", data);
            cmd.Parameters.AddWithValue("filiaId", filiaId);

            return cmd;
        }

        /// <summary>
        /// Invoice corrections are positions with status 'K' on documents of kind 'K'. This query
        /// lists ilosc_przed before cena_przed, the reverse of the receipt-correction query, and
        /// has no wartosc_brutto.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoiceCorrections(int filiaId, DateTime data)
        {
            var cmd = new PgSqlCommand(@"select poz.poz_id, poz.koryg_id, poz.ilosc ilosc, poz.cena , d.kurs ,d.skonto,poz.nr_stawki_vat,sv.procent_vat,a.prefiks,a.rodzaj,
										poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed
										from dokument_sp d
										join pozycja poz
											on d.doksp_id = poz.doksp_id
										join s_stawka_vat sv
											on poz.nr_stawki_vat = sv.nr_stawki_vat 
										join artykul a
											on a.art_id = poz.art_id
										where d.RODZAJ = 'K'
										and d.status = 'W'
										and poz.status = 'K'  
										and d.filia_id = :filiaId 
									    and date(d.data_wystawienia) = date(:data)", _dbConnection);

            cmd.Parameters.AddWithValue("data", data);
            cmd.Parameters.AddWithValue("filiaId", filiaId);

            return cmd;
        }

        /// <summary>
        /// Cancellations are positions with status 'K' on kind 'J' documents. A position whose
        /// koryg_id points at a position on a kind 'F' document is tagged cancelled_doc_type 'F';
        /// one pointing at a kind 'G' document is tagged 'G'. The two CTEs are not limited by
        /// branch or date, so the cancelled original may come from any day or branch. A position
        /// matching neither kind is dropped. UNION also removes exact duplicate rows.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForCancelledDocuments(int filiaId, DateTime data)
        {
            var cmd = new PgSqlCommand(@"with entries_for_invoices as (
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

                  select poz.poz_id, poz.koryg_id, poz.ilosc ilosc, poz.cena , d.kurs ,d.skonto,poz.nr_stawki_vat,sv.procent_vat,a.prefiks,a.rodzaj,
						poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, 'F' as cancelled_doc_type 
				  from dokument_sp d
				  join pozycja poz
					on d.doksp_id = poz.doksp_id
				  join s_stawka_vat sv
					on poz.nr_stawki_vat = sv.nr_stawki_vat 
				  join artykul a
					on a.art_id = poz.art_id
                  join entries_for_invoices inv 
                    on poz.koryg_id = inv.poz_id
				  where d.RODZAJ = 'J'
					and d.status = 'W'
					and poz.status = 'K'  
					and d.filia_id = :filiaId 
					and date(d.data_wystawienia) = date(:data)
                union
                   select poz.poz_id, poz.koryg_id, poz.ilosc ilosc, poz.cena , d.kurs ,d.skonto,poz.nr_stawki_vat,sv.procent_vat,a.prefiks,a.rodzaj,
						poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, 'G' as cancelled_doc_type 
				  from dokument_sp d
				  join pozycja poz
					on d.doksp_id = poz.doksp_id
				  join s_stawka_vat sv
					on poz.nr_stawki_vat = sv.nr_stawki_vat 
				  join artykul a
					on a.art_id = poz.art_id
                  join entries_for_receipts rec 
                    on poz.koryg_id = rec.poz_id
				  where d.RODZAJ = 'J'
					and d.status = 'W'
					and poz.status = 'K'  
					and d.filia_id = :filiaId 
					and date(d.data_wystawienia) = date(:data)", _dbConnection);
            
            cmd.Parameters.AddWithValue("data", data);
            cmd.Parameters.AddWithValue("filiaId", filiaId);

            return cmd;
        }
    }
}
