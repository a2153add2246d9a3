/*
 * Loads the rows that feed the turnover generator for the product group sales report from
 * PostgreSQL. GetTurnoverGeneratorParams uses the document type constraint to choose which of up
 * to five queries to run. Each query's SQL is fixed text combined with fragments from the injected
 * formatter. It is wrapped in a PgSqlCommand with bound parameters, executed, and read row by row
 * into ProductGroupsSalesReportTurnoverCalculationRow objects. All commands share the one
 * connection given to the constructor, which this class never opens or closes. Queries run one
 * after another, and each result set is fully read into an array before the next command is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums;
using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Params;
using SelroTro.Ogolne.Consts;
using SelroTro.MotoDB.RODO;

namespace SelroTro.MotoDB.Reports.ProductGroupSales
{
    /// <summary>
    /// Has no state beyond its two readonly fields, so every call rebuilds its query text and
    /// parameters from the constraints it is passed.
    /// </summary>
    public class ProductGroupsSalesReportRepository
    {
        /// <summary>
        /// Supplies the filter-dependent SQL fragments, such as extra select columns, join kinds
        /// and where conditions. Each query builder asks it once per query text.
        /// </summary>
        private readonly ProductGroupsSalesReportRepositoryQueryPartsFormatter _queryPartsFormatter;
        /// <summary>
        /// Kept as the concrete Devart type because every PgSqlCommand built here is bound to it.
        /// </summary>
        private readonly PgSqlConnection _dbConnection;
        
        public ProductGroupsSalesReportRepository(
            ProductGroupsSalesReportRepositoryQueryPartsFormatter queryPartsFormatter,
            IDbConnection dbConnection)
        {
            _queryPartsFormatter = queryPartsFormatter;
            // The explicit cast throws InvalidCastException if a connection of another provider is
            // passed; a null reference passes the cast and is stored as null.
            _dbConnection = (PgSqlConnection) dbConnection;
        }

        /// <summary>
        /// Returns arrays for all five entry kinds, so callers never see a null collection. A kind
        /// that the constraint excludes gets an empty array instead of running its query.
        /// Cancelled-document entries are queried for every valid constraint, because their query
        /// itself limits which original document type is covered.
        /// </summary>
        public TurnoverGeneratorParams GetTurnoverGeneratorParams(ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints)
        {
            switch (queryConstraints.DocumentsTypeConstraint)
            {
                case ProductGroupsSalesReportDocumentsTypeConstraint.InvoicesOnly:
                    // Invoices and their corrections are queried; both receipt kinds are left
                    // empty without touching the database.
                    return new TurnoverGeneratorParams
                    {
                        EntriesFromInvoices = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.FakturaDetaliczna, GetEntriesFromSalesDocumentsDataSetCommand),
                        EntriesFromInvoicesCorrections = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.NotaKorygujacaFaktDetal, GetEntriesFromSalesDocumentCorrectionsDataSetCommand),
                        EntriesFromReceipts = new ITurnoverCalculationRow[0],
                        EntriesFromReceiptsCorrections = new ITurnoverCalculationRow[0],
                        EntriesFromCancelledDocuments = GetReaderWithDataSetForCancelledDocuments(queryConstraints, GetEntriesFromCancelledDocumentsDataSetCommand)
                    };
                // Mirror of the invoice case: only receipts and receipt corrections are queried,
                // and the invoice kinds stay empty.
                case ProductGroupsSalesReportDocumentsTypeConstraint.ReceiptsOnly:
                    return new TurnoverGeneratorParams
                    {
                        EntriesFromInvoices =  new ITurnoverCalculationRow[0],
                        EntriesFromInvoicesCorrections =  new ITurnoverCalculationRow[0],
                        EntriesFromReceipts = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.SalesReceipt, GetEntriesFromSalesDocumentsDataSetCommand),
                        EntriesFromReceiptsCorrections =  GetReaderWithDataSetForDocument(queryConstraints, DocumentType.NotaKorygujacaParagon, GetEntriesFromSalesDocumentCorrectionsDataSetCommand),
                        EntriesFromCancelledDocuments = GetReaderWithDataSetForCancelledDocuments(queryConstraints, GetEntriesFromCancelledDocumentsDataSetCommand)
                    };
                case ProductGroupsSalesReportDocumentsTypeConstraint.Both:
                    // All five queries run in the order written here, each fully materialised
                    // before the next starts, so only one reader is open on the shared connection
                    // at a time.
                    var entriesFromInvoices = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.FakturaDetaliczna, GetEntriesFromSalesDocumentsDataSetCommand);
                    var entriesFromInvoicesCorrections = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.NotaKorygujacaFaktDetal, GetEntriesFromSalesDocumentCorrectionsDataSetCommand);
                    var entriesFromReceipts = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.SalesReceipt, GetEntriesFromSalesDocumentsDataSetCommand);
                    var entriesFromReceiptsCorrections = GetReaderWithDataSetForDocument(queryConstraints, DocumentType.NotaKorygujacaParagon, GetEntriesFromSalesDocumentCorrectionsDataSetCommand);
                    var entriesFromCancelledDocuments = GetReaderWithDataSetForCancelledDocuments(queryConstraints, GetEntriesFromCancelledDocumentsDataSetCommand);
                    
                    return new TurnoverGeneratorParams
                    {
                        EntriesFromInvoices = entriesFromInvoices,
                        EntriesFromInvoicesCorrections = entriesFromInvoicesCorrections,
                        EntriesFromReceipts = entriesFromReceipts,
                        EntriesFromReceiptsCorrections = entriesFromReceiptsCorrections,
                        EntriesFromCancelledDocuments = entriesFromCancelledDocuments
                    };
                // Reached for any enum value outside the three handled ones, including values cast
                // from an undefined integer.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Kept separate from the document variant because the cancelled-documents factory takes no
        /// DocumentType argument.
        /// </summary>
        private static ITurnoverCalculationRow[] GetReaderWithDataSetForCancelledDocuments(
            ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints,
            Func<ProductGroupsSalesReportRepositoryQueryConstraints, IDbCommand> dataReaderFactory)
        {
            // The command is disposed when the method returns, which is after
            // GetTurnoverCalculationRows has read every row into an array.
            using var cmd = dataReaderFactory.Invoke(queryConstraints);
            return GetTurnoverCalculationRows(cmd); 
        }
        
        private static ITurnoverCalculationRow[] GetReaderWithDataSetForDocument(
            ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints,
            DocumentType documentType,
            Func<ProductGroupsSalesReportRepositoryQueryConstraints, DocumentType, IDbCommand> dataReaderFactory)
        {
            // The factory chooses the query shape (sales documents or corrections), and
            // documentType chooses which letter goes into the d.rodzaj filter.
            using var cmd = dataReaderFactory.Invoke(queryConstraints, documentType);
            return GetTurnoverCalculationRows(cmd);
        }
        
        /// <summary>
        /// Executes the command and converts each record into a row object. The result is an array,
        /// so the reader can be closed before the caller uses the data. No rows gives an empty
        /// array.
        /// </summary>
        private static ITurnoverCalculationRow[] GetTurnoverCalculationRows(IDbCommand command)
        {
            // One dictionary is shared by all rows of this result set and passed by reference into
            // Fill, so what Fill records or replaces carries over to later rows. A fresh one is
            // created per command, so nothing is shared between the five queries.
            IDictionary<string, bool> stockRelevantArticlesByNameMap = new Dictionary<string, bool>();
            // Disposing the reader at method exit frees the connection for the next command; an
            // exception from Fill still closes it.
            using var dr = command.ExecuteReader();
            
            var turnoverCalculationRows = new List<ITurnoverCalculationRow>();
            while (dr.Read())
            {
                var productGroupsSalesReportTurnoverCalculationRow = new ProductGroupsSalesReportTurnoverCalculationRow();
                // Fill receives the live reader positioned on the current record, so it must take
                // every value it needs before the next Read call.
                productGroupsSalesReportTurnoverCalculationRow.Fill(dr, ref stockRelevantArticlesByNameMap);
                turnoverCalculationRows.Add(productGroupsSalesReportTurnoverCalculationRow);
            }

            return turnoverCalculationRows.ToArray();
        }
        
        /// <summary>
        /// Binds the same parameter set as the other two command builders. The query text also
        /// depends on the documents type constraint, because that decides which branches of the
        /// cancelled-documents query are emitted.
        /// </summary>
        private IDbCommand GetEntriesFromCancelledDocumentsDataSetCommand(
            ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints)
        {
            var formatterInput = GetFormatterInput(queryConstraints);
            var command = new PgSqlCommand(CreateGetEntriesFromCancelledDocumentsQuery(
                formatterInput, queryConstraints.DocumentsTypeConstraint), _dbConnection);

            // These names match the :fromDate and :toDate placeholders written into every query
            // text by the Create...Query methods.
            command.Parameters.AddWithValue("fromDate", queryConstraints.FromDate);
            command.Parameters.AddWithValue("toDate", queryConstraints.ToDate);
            
            // The same test sets IsContractorHasServiceAgentAssigned in the formatter input, which
            // keeps the serviceAgentId parameter and the service-agent SQL fragment in step. For
            // example, an id of 0 binds nothing and sets the flag to false.
            if (IsContractorHasServiceAgentAssigned(queryConstraints.ServiceAgentId))
            {
                command.Parameters.AddWithValue("serviceAgentId", queryConstraints.ServiceAgentId);   
            }
            
            // Prefix values are bound under generated names, so this must use the same Prefixes
            // string that was copied into the formatter input.
            AddPrefixesParameters(command, queryConstraints.Prefixes);
            return command;
        }
        
        /// <summary>
        /// Same parameter binding as the cancelled-documents builder; only the query text differs,
        /// built from the correction document type.
        /// </summary>
        private IDbCommand GetEntriesFromSalesDocumentCorrectionsDataSetCommand(
            ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints, DocumentType documentCorrectionType)
        {
            var formatterInput = GetFormatterInput(queryConstraints);
            var command = new PgSqlCommand(CreateGetEntriesFromSalesDocumentCorrectionsQuery(
                formatterInput, documentCorrectionType), _dbConnection);

            command.Parameters.AddWithValue("fromDate", queryConstraints.FromDate);
            command.Parameters.AddWithValue("toDate", queryConstraints.ToDate);
            
            if (IsContractorHasServiceAgentAssigned(queryConstraints.ServiceAgentId))
            {
                command.Parameters.AddWithValue("serviceAgentId", queryConstraints.ServiceAgentId);   
            }
            
            AddPrefixesParameters(command, queryConstraints.Prefixes);
            return command;
        }
        
        /// <summary>
        /// Same parameter binding again; the query text selects ordinary positions of the given
        /// sales document type.
        /// </summary>
        private IDbCommand GetEntriesFromSalesDocumentsDataSetCommand(
            ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints, DocumentType documentType)
        {
            var formatterInput = GetFormatterInput(queryConstraints);
            var command = new PgSqlCommand(CreateGetEntriesFromSalesDocumentsQuery(
                formatterInput, documentType), _dbConnection);

            command.Parameters.AddWithValue("fromDate", queryConstraints.FromDate);
            command.Parameters.AddWithValue("toDate", queryConstraints.ToDate);
            
            if (IsContractorHasServiceAgentAssigned(queryConstraints.ServiceAgentId))
            {
                command.Parameters.AddWithValue("serviceAgentId", queryConstraints.ServiceAgentId);   
            }
            
            AddPrefixesParameters(command, queryConstraints.Prefixes);
            return command;
        }

        /// <summary>
        /// Copies only the filter settings that shape the SQL text. Dates and the service agent id
        /// are not copied here, because they are bound as parameters instead. A new input is built
        /// on every call.
        /// </summary>
        private static ProductGroupsSalesReportRepositoryQueryPartsFormatterInput GetFormatterInput(ProductGroupsSalesReportRepositoryQueryConstraints queryConstraints)
        {
            var formatterInput = new ProductGroupsSalesReportRepositoryQueryPartsFormatterInput
            {
                GroupingType = queryConstraints.GroupingType,
                Prefixes = queryConstraints.Prefixes,
                BranchesIds = queryConstraints.BranchesIds,
                ContractorKind = queryConstraints.ContractorKind,
                ContractorTypes = queryConstraints.ContractorTypes,
                IncludeRegenerationArticles = queryConstraints.IncludeRegenerationArticles,
                IncludeDiscounts = queryConstraints.IncludeDiscounts,
                IncludeServices = queryConstraints.IncludeServices,
                IsContractorHasServiceAgentAssigned = IsContractorHasServiceAgentAssigned(queryConstraints.ServiceAgentId)
            };
            return formatterInput;
        }
        
        /// <summary>
        /// Binds the values of the prefix filter under the names the formatter put into the query.
        /// </summary>
        private static void AddPrefixesParameters(PgSqlCommand command, string prefixes)
        {
            // A null or empty prefix string adds no parameters, so the formatter's prefix
            // condition has to be empty in that case for the SQL to stay valid.
            if (string.IsNullOrEmpty(prefixes))
                return;
            // The split is delegated to the formatter's static GetPrefixes, so the parameter count
            // always matches the values the formatter sees.
            var values = ProductGroupsSalesReportRepositoryQueryPartsFormatter.GetPrefixes(prefixes);
            // Names are the index appended to "prefix". For example, three values are bound as
            // prefix0, prefix1 and prefix2.
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("prefix" + i, values[i]);
        }
        
        /// <summary>
        /// Any id of zero or below means no service-agent filter: no parameter is bound and the
        /// formatter is told there is none.
        /// </summary>
        private static bool IsContractorHasServiceAgentAssigned(int serviceAgentId)
        {
            return serviceAgentId > 0;
        }
        
        /// <summary>
        /// Builds the SQL for correction positions, meaning positions whose status is 'K' on issued
        /// documents (status 'W') of the given correction type.
        /// </summary>
        private string CreateGetEntriesFromSalesDocumentCorrectionsQuery(ProductGroupsSalesReportRepositoryQueryPartsFormatterInput formatterInput, DocumentType documentCorrectionType)
        {
            var queryParts = _queryPartsFormatter.GetQueryParts(formatterInput);
            // Besides the sales columns, it returns koryg_id, cena_przed and ilosc_przed for each
            // position. The optional service-agent select follows procent_vat with no comma, so a
            // non-empty fragment must bring its own leading comma.
            var columnsSelect = $@"select p.poz_id, p.ilosc, p.cena, p.koryg_id, p.cena_przed, p.ilosc_przed, 
                                    d.skonto, p.nr_stawki_vat, d.kurs, coalesce(d.kontr_id, 0) as kontr_id, a.rodzaj, 
                                    p.srednia_cena_zakupu, coalesce(k.skrot, 'BRAK') skrot, coalesce(k.fiks, '') as fiks, 
                                    a.prefiks, a.indeks, a.nazwa, k.nip, s.procent_vat 
                                    {queryParts.SelectParts.ServiceAgentAbbreviationFieldSelect}";

            // The VAT rate table is left outer joined here, so a correction position with no
            // matching rate is still returned, with a null procent_vat. The fragment before "join"
            // sets the contractor join kind. The coalesce defaults in the select cover rows where
            // no contractor matched.
            var fromJoinTables = $@"from pozycja p
                                        join artykul a on p.art_id = a.art_id
                                        join dokument_sp d on p.doksp_id = d.doksp_id 
                                        left outer join s_stawka_vat s on s.nr_stawki_vat = p.nr_stawki_vat
                                        {queryParts.FromParts.JoinTypeForContractors} join 
                                            {RodoDataSources.Contractors} k on d.kontr_id = k.kontr_id 
                                        {queryParts.FromParts.JoinForServiceAgents}";

            // Both bounds go through date(), so any time part is dropped and the inclusive between
            // covers both end days in full. The correction type is written into the SQL as its
            // enum value cast to char. Each appended fragment must be empty or begin with "and".
            var whereConditions = $@"where date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
			            and d.rodzaj = '{(char) documentCorrectionType}' 
			            and d.status='W'
                        and p.status='K'
                        {queryParts.WhereConditions.InConditionForContractorTypes}
			            {queryParts.WhereConditions.InConditionForPrefixes}  
			            {queryParts.WhereConditions.InConditionForBranchesIds}
			            {queryParts.WhereConditions.EqualsConditionForContractorKind}
			            {queryParts.WhereConditions.EqualsConditionForContractorServiceAgent}
			            {queryParts.WhereConditions.NotEqualsConditionForRegenerationArticles}
			            {queryParts.WhereConditions.EqualsConditionForDiscounts}
			            {queryParts.WhereConditions.NotEqualsConditionForServices}";
            
            // The three parts are joined with single spaces, so each part must be complete SQL
            // text on its own.
            return $"{columnsSelect} {fromJoinTables} {whereConditions}";
        }
        
        /// <summary>
        /// Builds the SQL for ordinary sales positions, meaning position status 'O' on issued
        /// documents of the given type. It has fewer columns than the correction query: there are
        /// no koryg_id or before-correction values.
        /// </summary>
        private string CreateGetEntriesFromSalesDocumentsQuery(ProductGroupsSalesReportRepositoryQueryPartsFormatterInput formatterInput, DocumentType documentType)
        {
            var queryParts = _queryPartsFormatter.GetQueryParts(formatterInput);
            var columnsSelect = $@"select p.poz_id, p.ilosc, p.cena, d.skonto, p.nr_stawki_vat, d.kurs, 
									coalesce(d.kontr_id, 0) as kontr_id, a.rodzaj, p.srednia_cena_zakupu,
									coalesce(k.skrot, 'BRAK') skrot, coalesce(k.fiks, '') as fiks, 
                                    a.prefiks, a.indeks, a.nazwa, k.nip, s.procent_vat 
                                    {queryParts.SelectParts.ServiceAgentAbbreviationFieldSelect}";

            // Unlike the correction query, the VAT rate table is inner joined here, so a sales
            // position with no matching rate is left out of the result.
            var fromJoinTables = $@"from pozycja p
                                        join artykul a on p.art_id = a.art_id
                                        join dokument_sp d on p.doksp_id = d.doksp_id 
                                        join s_stawka_vat s on s.nr_stawki_vat = p.nr_stawki_vat
                                        {queryParts.FromParts.JoinTypeForContractors} join 
                                            {RodoDataSources.Contractors} k on d.kontr_id = k.kontr_id 
                                        {queryParts.FromParts.JoinForServiceAgents}";

            // Same date rule and fragment rules as the correction query. The only differences are
            // the position status letter and the document type letter.
            var whereConditions = $@"where date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
			            and d.rodzaj = '{(char)documentType}' 
			            and d.status='W'
                        and p.status='O'
                        {queryParts.WhereConditions.InConditionForContractorTypes}
			            {queryParts.WhereConditions.InConditionForPrefixes}  
			            {queryParts.WhereConditions.InConditionForBranchesIds}
			            {queryParts.WhereConditions.EqualsConditionForContractorKind}
			            {queryParts.WhereConditions.EqualsConditionForContractorServiceAgent}
			            {queryParts.WhereConditions.NotEqualsConditionForRegenerationArticles}
			            {queryParts.WhereConditions.EqualsConditionForDiscounts}
			            {queryParts.WhereConditions.NotEqualsConditionForServices}";
            return $"{columnsSelect} {fromJoinTables} {whereConditions}";
        }
        
        /// <summary>
        /// Builds a query for positions with status 'K' on issued documents whose rodzaj is 'J',
        /// keeping only those whose koryg_id points at a position on a document whose rodzaj is 'F'
        /// or 'G'.
        /// </summary>
        private string CreateGetEntriesFromCancelledDocumentsQuery(ProductGroupsSalesReportRepositoryQueryPartsFormatterInput formatterInput, ProductGroupsSalesReportDocumentsTypeConstraint documentsTypeConstraint)
        {
            // One set of fragments is reused by both branches. Their prefix placeholders are
            // therefore the same names, which are bound once on the command.
            var queryParts = _queryPartsFormatter.GetQueryParts(formatterInput);
            
            // The two CTEs list the position ids found on documents whose rodzaj is 'F' and 'G'.
            // They have no date or filter conditions, so a referenced position counts regardless
            // of when its own document was issued.
            var cancelledEntriesConditions = $@" with entries_for_invoices as (
              	                select p.poz_id 
              					from dokument_sp d
              					join pozycja p on d.doksp_id = p.doksp_id
              					where d.rodzaj  = 'F'
              ), entries_for_receipts as (
              	                select p.poz_id 
              					from dokument_sp d
              					join pozycja p on d.doksp_id = p.doksp_id
              					where d.rodzaj  = 'G'
              )";

            // The invoice branch joins koryg_id to entries_for_invoices and tags each row with
            // cancelled_doc_type 'F'. Its column list and order must stay identical to the receipt
            // branch for the union to be valid.
            var invoicesCancelledDocumentsQuery = $@"select p.poz_id, p.ilosc, p.cena, p.koryg_id, p.cena_przed, p.ilosc_przed, 
                                    d.skonto, p.nr_stawki_vat, d.kurs, coalesce(d.kontr_id, 0) as kontr_id, a.rodzaj, 
                                    p.srednia_cena_zakupu, coalesce(k.skrot, 'BRAK') skrot, coalesce(k.fiks, '') as fiks, 
                                    a.prefiks, a.indeks, a.nazwa, k.nip, s.procent_vat, 'F' as cancelled_doc_type 
                                    {queryParts.SelectParts.ServiceAgentAbbreviationFieldSelect}
                            from pozycja p
                                 join artykul a on p.art_id = a.art_id
                                 join dokument_sp d on p.doksp_id = d.doksp_id 
                                 join entries_for_invoices inv on p.koryg_id = inv.poz_id
                                 join s_stawka_vat s on s.nr_stawki_vat = p.nr_stawki_vat
                                 {queryParts.FromParts.JoinTypeForContractors} join 
                                 {RodoDataSources.Contractors} k on d.kontr_id = k.kontr_id 
                                 {queryParts.FromParts.JoinForServiceAgents}
                             where date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
			                    and d.rodzaj = 'J'
			                    and d.status = 'W'
                                and p.status = 'K'
                                {queryParts.WhereConditions.InConditionForContractorTypes}
			                    {queryParts.WhereConditions.InConditionForPrefixes}  
			                    {queryParts.WhereConditions.InConditionForBranchesIds}
			                    {queryParts.WhereConditions.EqualsConditionForContractorKind}
			                    {queryParts.WhereConditions.EqualsConditionForContractorServiceAgent}
			                    {queryParts.WhereConditions.NotEqualsConditionForRegenerationArticles}
			                    {queryParts.WhereConditions.EqualsConditionForDiscounts}
			                    {queryParts.WhereConditions.NotEqualsConditionForServices}";
            
            // The receipt branch matches the invoice branch except that it joins
            // entries_for_receipts and tags rows with 'G'.
            var receiptsCancelledDocumentsQuery = $@"select p.poz_id, p.ilosc, p.cena, p.koryg_id, p.cena_przed, p.ilosc_przed, 
                                    d.skonto, p.nr_stawki_vat, d.kurs, coalesce(d.kontr_id, 0) as kontr_id, a.rodzaj, 
                                    p.srednia_cena_zakupu, coalesce(k.skrot, 'BRAK') skrot, coalesce(k.fiks, '') as fiks, 
                                    a.prefiks, a.indeks, a.nazwa, k.nip, s.procent_vat, 'G' as cancelled_doc_type 
                                    {queryParts.SelectParts.ServiceAgentAbbreviationFieldSelect}
                           from pozycja p
                                 join artykul a on p.art_id = a.art_id
                                 join dokument_sp d on p.doksp_id = d.doksp_id 
                                 join entries_for_receipts rec on p.koryg_id = rec.poz_id
                                 join s_stawka_vat s on s.nr_stawki_vat = p.nr_stawki_vat
                                 {queryParts.FromParts.JoinTypeForContractors} join 
                                 {RodoDataSources.Contractors} k on d.kontr_id = k.kontr_id 
                                 {queryParts.FromParts.JoinForServiceAgents}
                           where date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
			                     and d.rodzaj = 'J'
			                     and d.status = 'W'
                                 and p.status = 'K'
                                 {queryParts.WhereConditions.InConditionForContractorTypes}
			                     {queryParts.WhereConditions.InConditionForPrefixes}  
			                     {queryParts.WhereConditions.InConditionForBranchesIds}
			                     {queryParts.WhereConditions.EqualsConditionForContractorKind}
			                     {queryParts.WhereConditions.EqualsConditionForContractorServiceAgent}
			                     {queryParts.WhereConditions.NotEqualsConditionForRegenerationArticles}
			                     {queryParts.WhereConditions.EqualsConditionForDiscounts}
			                     {queryParts.WhereConditions.NotEqualsConditionForServices}";

            // The WITH clause always comes first, because the CTEs it defines are visible to every
            // select that follows, including both sides of a union.
            switch (documentsTypeConstraint)
            {
                case ProductGroupsSalesReportDocumentsTypeConstraint.InvoicesOnly:
                    // Only the invoice branch runs. The unused receipt CTE is still defined, which
                    // PostgreSQL allows.
                    return $"{cancelledEntriesConditions}\r\n                              {invoicesCancelledDocumentsQuery}";
                case ProductGroupsSalesReportDocumentsTypeConstraint.ReceiptsOnly:
                    return $"{cancelledEntriesConditions}\r\n                              {receiptsCancelledDocumentsQuery}";
                case ProductGroupsSalesReportDocumentsTypeConstraint.Both:
                    // Because union removes identical rows and cancelled_doc_type differs between
                    // branches, a row from one branch never merges with a row from the other.
                    return $"{cancelledEntriesConditions}\r\n                              {invoicesCancelledDocumentsQuery}\r\n                              union\r\n                              {receiptsCancelledDocumentsQuery}";
                default:
                    // Same guard as in GetTurnoverGeneratorParams. It is reached only for
                    // undefined enum values, because the callers pass the constraint through
                    // unchanged.
                    throw new ArgumentOutOfRangeException(nameof(documentsTypeConstraint), documentsTypeConstraint, null);
            }
        }
    }
}
