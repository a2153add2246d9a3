/*
 * Reads invoice corrections and their changed lines through a caller-owned connection. Dapper maps
 * the rows onto the DTOs by the column aliases.
 */
using Dapper;
using SelroTro.MotoDB.WSAPI.Models.InvoicesCorrection;
using System.Linq;
using System.Data;
namespace SelroTro.MotoDB.WSAPI.Repositories
{
    public class InvoiceCorrectionRepository : IInvoiceCorrectionRepository
    {
        private readonly IDbConnection _dbConnection;

        public InvoiceCorrectionRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns one contractor's corrections (kind 'K', status 'W') that have no row in
        /// dokument_sp_pobrane and were issued on or after the contractor's pobieranie_faktur_data,
        /// compared as dates. The outer self join on id_powiazanego supplies the linked document's
        /// number as InvoiceNumber. A correction without a linked document still appears, with
        /// InvoiceNumber null.
        /// </summary>
        public InvoiceCorrectionHeaderDto[] GetInvoiceCorrection(int ContractorId)
        {
            var query = @"select 
                                ds.doksp_id as id,
                                ds.numer as Number, 
                                ds.tytul_korekty as CorrectionTitle, 
                                ds.data_wystawienia as IssueDate, 
                                ds.data_transakcji as TransactionDate, 
                                ds.termin_platnosci as PaymentTerm, 
                                ds.netto as NetWorth, 
						        ds.vat as VatWorth, 
					            dspow.numer as InvoiceNumber 
                            from mbiz.dokument_sp ds 
							left outer join mbiz.dokument_sp dspow on ds.id_powiazanego = dspow.doksp_id 
                            join mbiz.kontrahent k on k.kontr_id = ds.kontr_id 
                            where 
                                ds.rodzaj = 'K' 
                                and ds.status = 'W' 
                                and ds.doksp_id not in (select doksp_id from mbiz.dokument_sp_pobrane) 
                                and DATE(ds.data_wystawienia) >= DATE(k.pobieranie_faktur_data) 
                                and k.kontr_id = :kid";

            return _dbConnection.Query<InvoiceCorrectionHeaderDto>(query, new { kid = ContractorId }).ToArray();
        }

        public InvoiceCorrectionEntryDto[] GetInvoiceCorrectionEntries(int invoiceCorrectionId)
        {
            // Each line carries both the corrected values and the values before correction
            // (cena_przed, ilosc_przed). Only lines in status 'K' pass, which already excludes
            // 'S'. Unlike invoice lines, no VAT rate is joined.
            var query = @"select 
                                a.nr_cyvedor as ArticleNumber, 
                                a.nazwa as ArticleName, 
                                jm.oznaczenie as Unit, 
                                p.cena as NetPrice, 
                                p.cena_przed as NetPriceBefore, 
                                p.ilosc as Quantity, 
                                p.ilosc_przed as QuantityBefore 
                            from mbiz.dokument_sp ds 
                            join mbiz.pozycja p on ds.doksp_id = p.doksp_id 
                            join mbiz.artykul a on p.art_id = a.art_id 
                            join mbiz.s_jednostka_miary jm on jm.nr_jednostki_miary = a.nr_jednostki_miary 
                            where 
                                p.status <> 'S' and p.status = 'K' 
                                and ds.doksp_id = :dokId";

            return _dbConnection.Query<InvoiceCorrectionEntryDto>(query, new { dokId = invoiceCorrectionId }).ToArray();
        }
    }
}
