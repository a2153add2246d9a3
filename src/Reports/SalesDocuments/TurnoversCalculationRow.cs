/*
 * Holds one turnover result row: the calculation input read by TurnoverCalculationInput.Fill, an
 * Output set later, and the document, article, contractor, seller and supplier details shown
 * alongside it. Fill copies columns from the reader's current row by name, so it must be called
 * after Read has returned true, and the query must select every column named here. Columns read
 * without an IsDBNull check throw on SQL NULL, so the queries must always supply values for them.
 */
using System;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using System.Data;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.Reports.SalesDocuments
{
    public class TurnoversCalculationRow : ITurnoverCalculationRow
    {
        public TurnoverCalculationInput Input { get; private set; }
        /// <summary>
        /// Fill never sets Output; the calculation result is assigned from outside.
        /// </summary>
        public TurnoverCalculationOutput Output { get; set; }
        public DateTime SalesDocumentIssueDate { get; private set; }
        public string SalesDocumentNumber { get; private set; }
        public string ArticleIndex { get; private set; }
        public string ArticleName { get; private set; }
        public string ContractorAbbreviation { get; private set; }
        public string ContractorVatNumber { get; private set; }
        public string ServiceAgentAbbreviation { get; private set; }
        public string CurrencySymbol { get; private set; }
        public DocumentType SalesDocumentType { get; private set; }
        public string SellerFullName { get; private set; }
        public string SupplierInvoiceNumber { get; private set; }
        public string GoodsReceiptNumber { get; private set; }
        public DateTime TransactionDate { get; private set; }
        public string SupplierAbbreviation { get; private set; }
        public string ServiceAgentFullName { get; private set; }
        public int DepotDocumentId { get; private set; }
        public string SalesDocumentSourceNumber { get; private set; }

        public void Fill(IDataReader dataReader)
        {
            Input = TurnoverCalculationInput.Fill(dataReader);
            SalesDocumentIssueDate = dataReader.GetDateTime(dataReader.GetOrdinal("data_wystawienia"));
            SalesDocumentNumber = dataReader.GetString(dataReader.GetOrdinal("numer"));
            ArticleIndex = dataReader.GetString(dataReader.GetOrdinal("indeks"));
            // The fallback to "Brak" takes effect when the column is DBNull or GetString returns
            // null.
            ContractorAbbreviation = dataReader.IsDBNull(dataReader.GetOrdinal("skrot")) ? "Brak" : dataReader.GetString(dataReader.GetOrdinal("skrot")) ?? "Brak";
            // obsluga is the short name of the contractor's service user. It is NULL when the
            // outer joins find no contractor or no service user.
            ServiceAgentAbbreviation = dataReader.IsDBNull(dataReader.GetOrdinal("obsluga")) ? "Brak" : dataReader.GetString(dataReader.GetOrdinal("obsluga")) ?? "Brak";
            ArticleName = dataReader.GetString(dataReader.GetOrdinal("nazwa"));
            CurrencySymbol = dataReader.GetString(dataReader.GetOrdinal("symbol"));
            // rodzaj_doksp is read as a single char and cast to DocumentType. This is the same
            // char the repository writes into ds.rodzaj = '...' for each document kind.
            SalesDocumentType = (DocumentType)dataReader.GetChar(dataReader.GetOrdinal("rodzaj_doksp"));
            // These come from outer joins or literal NULLs (kind Z half), so DBNull gives an empty
            // string.
            ContractorVatNumber = dataReader.IsDBNull(dataReader.GetOrdinal("nip")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("nip"));
            SellerFullName = dataReader.IsDBNull(dataReader.GetOrdinal("nazwisko_imie")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("nazwisko_imie"));
            SupplierInvoiceNumber = dataReader.IsDBNull(dataReader.GetOrdinal("nr_fakt_dostawcy")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("nr_fakt_dostawcy"));
            GoodsReceiptNumber = dataReader.IsDBNull(dataReader.GetOrdinal("pz_numer")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("pz_numer"));
            // data_transakcji comes from dsFakt, which is joined on the same doksp_id as ds. It is
            // read without a NULL check.
            TransactionDate = dataReader.GetDateTime(dataReader.GetOrdinal("data_transakcji"));
            SupplierAbbreviation = dataReader.IsDBNull(dataReader.GetOrdinal("dostawca")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("dostawca"));
            ServiceAgentFullName = dataReader.IsDBNull(dataReader.GetOrdinal("obslNazwisko")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("obslNazwisko"));
            // doksp_id comes from the inner-joined pozycja row, so every result row has one.
            DepotDocumentId = dataReader.GetInt32(dataReader.GetOrdinal("doksp_id"));
            // The CASE in the queries yields NULL when ds.id_powiazanego is NULL, and that maps to
            // an empty string here. Otherwise the value is the number of the linked document.
            SalesDocumentSourceNumber = dataReader.IsDBNull(dataReader.GetOrdinal("numer_dokumentu_glownego")) ? string.Empty : dataReader.GetString(dataReader.GetOrdinal("numer_dokumentu_glownego"));
        }
    }
}
