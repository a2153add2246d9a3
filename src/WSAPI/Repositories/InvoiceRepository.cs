/*
 * Reads invoices and their lines through a caller-owned connection. When an invoice points to
 * another document through id_powiazanego, the header amounts and the lines both come from that
 * linked document instead of the invoice row itself.
 */
using Dapper;
using SelroTro.MotoDB.Extensions;
using SelroTro.MotoDB.WSAPI.Models;
using System.Data;
using System.Linq;
namespace SelroTro.MotoDB.WSAPI.Repositories
{
    public class InvoiceRepository : IInvoiceRepository
    {
        private readonly IDbConnection _dbConnection;

        public InvoiceRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns one contractor's invoices (kind 'F', status 'W') that have no row in
        /// dokument_sp_pobrane, were issued on or after the contractor's pobieranie_faktur_data by
        /// date, and lack the cancelled flag in znacznik. For each amount column a linked row wins:
        /// an invoice with netto 50 whose linked document has netto 200 reports NetWorth 200.
        /// </summary>
        public InvioceHeaderDto[] GetInvoice(int ContractorId)
        {
            // The cancelled-flag condition built by IsNotSetIn on ds.znacznik is concatenated into
            // the query text, not passed as a parameter.
            var query = @"select ds.doksp_id as id,
                                    ds.numer as Number, 
                                    ds.data_wystawienia as IssueDate,
                                    ds.data_transakcji as TransactionDate,
                                    ds.termin_platnosci as PaymentTerm,
                        case when dspow.doksp_id is null then ds.netto else dspow.netto end as NetWorth,
						case when dspow.doksp_id is null then ds.vat else dspow.vat end as VatWorth,
						case when dspow.doksp_id is null then ds.skonto else dspow.skonto end as Skonto,
					ds.nr_sposobu_platnosci as PaymentTypeId
                            from mbiz.dokument_sp ds 
								left outer join mbiz.dokument_sp dspow on ds.id_powiazanego = dspow.doksp_id
                                join mbiz.kontrahent k on k.kontr_id = ds.kontr_id
                                where ds.rodzaj = 'F'
                                and ds.status = 'W'
                                and ds.doksp_id not in (select doksp_id from mbiz.dokument_sp_pobrane)
                                and DATE(ds.data_wystawienia) >= DATE(k.pobieranie_faktur_data)
                                AND " + SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("ds.znacznik") + @"
                                and k.kontr_id = :kid";

            return _dbConnection.Query<InvioceHeaderDto>(query, new { kid = ContractorId }).ToArray();            
        }

        public InvoiceEntryDto[] GetInvoiceEntries(int invoiceId)
        {
            // For invoice 10 whose id_powiazanego is 7, lines are read for document 7. For an
            // invoice with no link, they are read for 10 itself.
            var invoiceIdToCheck = ReciptToInvoiceId(invoiceId) ?? invoiceId;

            var query = @"select a.nr_cyvedor as ArticleNumber, 
                                    a.nazwa as ArticleName,
                                    jm.oznaczenie as Unit,
                                    p.cena as NetPrice,
                                    vat.procent_vat as PercentVat,
                                    p.ilosc as Quantity
                            from mbiz.dokument_sp ds 
                            join mbiz.pozycja p on ds.doksp_id = p.doksp_id
                            join mbiz.artykul a on p.art_id = a.art_id
                            join mbiz.s_jednostka_miary jm on jm.nr_jednostki_miary = a.nr_jednostki_miary 
                            join mbiz.s_stawka_vat vat on p.nr_stawki_vat = vat.nr_stawki_vat
                            and p.status <> 'S'
                            and ds.doksp_id = :dokID";

            return _dbConnection.Query<InvoiceEntryDto>(query, new { dokID = invoiceIdToCheck }).ToArray();
        }

        /// <summary>
        /// Returns null both when no document has this id and when its id_powiazanego is null. More
        /// than one row makes QuerySingleOrDefault throw.
        /// </summary>
        private int? ReciptToInvoiceId(int invoiceId)
        {
            var query = @"select id_powiazanego from mbiz.dokument_sp where doksp_id = :dokspId";
            return _dbConnection.QuerySingleOrDefault<int?>(query, new { dokspId = invoiceId });
        }
    }
}
