/*
 * Builds the turnover history of one article in one depot and branch over a date range.
 * GetArticleTurnoverInfos binds five named parameters and runs one SQL statement. That statement
 * unions four selects: sale documents, quantity corrections, price corrections and depot
 * documents. All four use the same column aliases, so the rows map onto DocumentTurnoverInfoDto.
 * It then asks the purchase price repository for a price on each sale-type row. Enum constants are
 * formatted into the SQL text, while the caller's values travel only as bound parameters.
 */
using Dapper;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Dokument;
using SelroTro.Ogolne.Extensions;
using System;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Documents.Repositories
{
    public class DocumentTurnoverRepository : IDocumentTurnoverRepository
    {

        private readonly IDbConnection _dbConnection;
        private readonly IPurchasePriceRepository _purchasePriceRepository;

        public DocumentTurnoverRepository(IDbConnection dbConnection, IPurchasePriceRepository purchasePriceRepository)
        {
            _dbConnection = dbConnection;
            _purchasePriceRepository = purchasePriceRepository;
        }

        /// <summary>
        /// Rows come back highest EntryId first; rows whose document type is in
        /// CalculatePurchasePrices' list also get EntryPurchasePrice filled in.
        /// </summary>
        public DocumentTurnoverInfoDto[] GetArticleTurnoverInfos(int articleId, int depotId, int branchId, DateTime fromDate, DateTime toDate)
        {
            var parameters = GetDocumentTurnoverInfoParams(articleId, depotId, branchId, fromDate, toDate);

            // Dapper yields an empty sequence when nothing matches; the fallback still guarantees
            // a non-null array, so the price loop below simply does nothing.
            DocumentTurnoverInfoDto[] infos = _dbConnection.Query<DocumentTurnoverInfoDto>(GetArticleTurnoverInfosQuery(), parameters)?.ToArray() ?? new DocumentTurnoverInfoDto[0];

            // Purchase prices are not part of the SQL; they are added afterwards, one repository
            // call per qualifying row.
            CalculatePurchasePrices(infos);

            return infos;
        }

        /// <summary>
        /// A result with N qualifying rows costs N extra repository calls. This type list is
        /// separate from the lists inside the SQL builders, so editing one leaves the others
        /// unchanged.
        /// </summary>
        private void CalculatePurchasePrices(DocumentTurnoverInfoDto[] infos)
        {
            var documentTypes = new[] 
            { 
                DocumentType.FAKTURA_SPRZEDAZY,DocumentType.RACHUNEK,DocumentType.FAKTURA_VAT,
                DocumentType.PARAGON,DocumentType.NOTA_UZNANIOWA
            };
            foreach (DocumentTurnoverInfoDto info in infos)
            {
                DocumentType type = (DocumentType)info.DocumentType;
                if (documentTypes.Contains(type))
                {
                    info.EntryPurchasePrice = _purchasePriceRepository.QueryEntryPurchasePrice(info.EntryId);
                }
            }
        }

        /// <summary>
        /// Dapper binds by name, so these property names must match the :name placeholders in the
        /// SQL exactly, including their case.
        /// </summary>
        private static object GetDocumentTurnoverInfoParams(int articleId, int depotId, int branchId, DateTime fromDate, DateTime toDate)
        {
            return new
            {
                articleId = articleId,
                depotId = depotId,
                branchId = branchId,
                fromDate = fromDate,
                toDate = toDate
            };
        }

        /// <summary>
        /// The four selects are joined with UNION ALL, so duplicate rows are kept, and the combined
        /// set is sorted by EntryId descending. Every select must return the same nine columns in
        /// the same order with compatible types, or PostgreSQL rejects the union.
        /// </summary>
        private static string GetArticleTurnoverInfosQuery()
        {
            return "(" + GetEntriesFromSaleDocumentsQuery() + @"
                        union all
                       " + GetEntriesFromQuantityCorrectionsQuery() + @" 
                        union all
                       " + GetEntriesFromPriceCorrectionsQuery() + @" 
                        union all
                       " + GetEntriesFromDepotDocumentsQuery() + @" 
                        ) order by EntryId desc";
        }

        /// <summary>
        /// Depot documents are read through an inner join to dokument_mag, so entries without a
        /// warehouse document are dropped. Rows are narrowed by depot, entry status, document type
        /// and issue date.
        /// </summary>
        private static string GetEntriesFromDepotDocumentsQuery()
        {
            DocumentType[] documentTypes = new[] 
            { 
                DocumentType.WYDANIE_MAGAZYNOWE, DocumentType.PRZYJECIE_MAGAZYNOWE,
                DocumentType.BILANS_OTWARCIA, DocumentType.REZERWACJA,
                DocumentType.MIEJSCOWE_ZUZYCIE,DocumentType.PRZEMIESZCZENIE_MIEDZY_MAGAZYNOWE,
                DocumentType.SPRZEDAZ_BEZ_WYDANIA,DocumentType.ZLECENIE_KLIENTA
            };

            // date() on both sides compares whole days, so a document issued late on toDate is
            // still included. The article filter matches :articleId itself plus every zest_id
            // listed for it in artykul_zestaw. string.Format treats braces as placeholders, so any
            // literal brace added to these SQL texts must be doubled.
            return string.Format(@"select poz.ilosc as EntryQuantity,
							poz.cena as EntryUnitNetPrice,
							dm.numer as DocumentNumber,						
							dm.rodzaj as DocumentType,
							dm.data_wystawienia as DocumentIssueDate,
							dm.nr_fakt_dostawcy as DocumentSupplierInvoiceNumber,
							kon.skrot as ContractorAbbreviation,
							poz.status as EntryStatus,
							poz.poz_id as EntryId
                    from pozycja poz 
                    left outer join dokument_sp ds 
                        on poz.doksp_id = ds.doksp_id
                    join dokument_mag dm 
                        on poz.dokmag_id = dm.dokmag_id
                    left outer join kontrahent kon 
                        on dm.kontr_id = kon.kontr_id
                    where poz.nr_magazynu_poz = :depotId
					    and poz.status = '{0}'
                        and dm.rodzaj in ({1})
                        and date(dm.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :articleId
								union select :articleId
                            )
                        )",
                                           (char)DocumentStatus.ZATWIERDZONY,
                                           GetDocumentTypesConstraint(documentTypes));
        }

        /// <summary>
        /// Price corrections contribute no quantity; each row carries only the change in unit net
        /// price.
        /// </summary>
        private static string GetEntriesFromPriceCorrectionsQuery()
        {
            // EntryUnitNetPrice is cena minus cena_przed: a price raised from 10.00 to 12.50
            // yields 2.50, and one cut to 8.00 yields -2.00. A correction with a non-zero
            // zbiorcza_id (null is treated as 0) shows the number of its collective correction
            // from korekta_zbiorcza instead of its own number. Rejected documents are excluded,
            // and entries must have the ZATWIERDZENIE_ILOSCI status.
            return string.Format(@"select 0 as EntryQuantity,
							poz.cena - poz.cena_przed as EntryUnitNetPrice,
							case coalesce(ds.zbiorcza_id,0) 
                                when 0 then ds.numer 
                                else kz.numer 
                            end as DocumentNumber,						
							ds.rodzaj as DocumentType,
							ds.data_wystawienia as DocumentIssueDate,
							ds.nr_fakt_dostawcy as DocumentSupplierInvoiceNumber,
							kon.skrot as ContractorAbbreviation,
							poz.status as EntryStatus,
							poz.poz_id as EntryId
                    from pozycja poz
                    join dokument_sp ds 
                            on poz.doksp_id = ds.doksp_id
                    left outer join kontrahent kon 
                            on ds.kontr_id = kon.kontr_id
					left outer join korekta_zbiorcza kz 
                            on ds.zbiorcza_id = kz.zbiorcza_id
					where ds.tytul_korekty_id = {0}
						and ds.status <> '{1}'
						and ds.filia_id = :branchId
						and poz.status = '{2}'
						and poz.nr_magazynu_poz = :depotId
                        and date(ds.data_wystawienia) between date(:fromDate) and date(:toDate)
						and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :articleId
								union select :articleId
                            )
                        )",
                                           (int)CorrectionTitleType.KOREKTA_CENY,
                                           (char)DocumentStatus.ODRZUCONY,
                                           (char)EntryStatus.ZATWIERDZENIE_ILOSCI);
        }

        /// <summary>
        /// Matches quantity-correction documents and any dokument_sp row with no correction title
        /// at all, provided its entries carry ZATWIERDZENIE_ILOSCI and the document is not
        /// rejected.
        /// </summary>
        private static string GetEntriesFromQuantityCorrectionsQuery()
        {
            // EntryQuantity is ilosc_przed minus ilosc: going from 5 to 3 gives 2, while an
            // increase from 3 to 5 gives -2. The unit price is cena_przed, and the document number
            // follows the same collective-correction rule as the price-correction select.
            return string.Format(@"
					select poz.ilosc_przed - poz.ilosc as EntryQuantity,
							poz.cena_przed as EntryUnitNetPrice,
							case coalesce(ds.ZBIORCZA_ID,0) 
                                when 0 then ds.numer 
                                else kz.numer 
                            end as DocumentNumber,						
							ds.rodzaj as DocumentType,
							ds.data_wystawienia as DocumentIssueDate,
							ds.nr_fakt_dostawcy as DocumentSupplierInvoiceNumber,
							kon.skrot as ContractorAbbreviation,
							poz.status as EntryStatus,
							poz.poz_id as EntryId
                    from pozycja poz
					join dokument_sp ds 
                        on poz.doksp_id = ds.doksp_id
                    left outer join kontrahent kon 
                        on ds.kontr_id = kon.kontr_id
					left outer join korekta_zbiorcza kz 
                        on ds.zbiorcza_id = kz.zbiorcza_id
					where (ds.tytul_korekty_id = {0} or ds.tytul_korekty_id is null)
					    and poz.nr_magazynu_poz = :depotId
					    and ds.filia_id = :branchId
						and poz.status = '{1}'
                        and ds.status <> '{2}'
                        and date(ds.data_wystawienia) between date(:fromDate) and date(:toDate)
						and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :articleId
								union select :articleId
                            )
                        )",
                                           (int)CorrectionTitleType.KOREKTA_ILOSCI,
                                           (char)EntryStatus.ZATWIERDZENIE_ILOSCI,
                                           (char)DocumentStatus.ODRZUCONY);
        }

        /// <summary>
        /// Sale documents are reached through an inner join to dokument_sp and are filtered by
        /// branch as well as depot.
        /// </summary>
        private static string GetEntriesFromSaleDocumentsQuery()
        {
            DocumentType[] documentTypes = new[] 
            { 
                DocumentType.FAKTURA_SPRZEDAZY,DocumentType.FAKTURA_VAT,
                DocumentType.FAKTURA_UPROSZCZONA,DocumentType.PARAGON,
                DocumentType.RACHUNEK,DocumentType.FAKTURA_ZALICZKOWA,
                DocumentType.KOREKTA_OGOLNA,DocumentType.ZESTAWIENIE_SPRZEDAZY
            };
            // Entries must be ZATWIERDZONY and their document either WYKONANE or ZAFAKTUROWANE;
            // any other document status is left out. Each enum is cast to char before formatting,
            // so every placeholder becomes a one-character quoted literal.
            return string.Format(@"select poz.ilosc as EntryQuantity,
							poz.cena as EntryUnitNetPrice,
							ds.numer as DocumentNumber,						
							ds.rodzaj as DocumentType,
							ds.data_wystawienia as DocumentIssueDate,
							ds.nr_fakt_dostawcy as DocumentSupplierInvoiceNumber,
							kon.skrot as ContractorAbbreviation,
							poz.status as EntryStatus,
							poz.poz_id as EntryId
			        from pozycja poz 
                    left outer join dokument_mag dm 
                        on poz.dokmag_id = dm.dokmag_id
					join dokument_sp ds 
                        on poz.doksp_id = ds.doksp_id
                    left outer join kontrahent kon 
                        on ds.kontr_id = kon.kontr_id
					where poz.status = '{0}' 
                        and poz.nr_magazynu_poz = :depotId 
                        and ds.rodzaj in ({1}) 
                        and ds.status in ('{2}','{3}')
                        and date(ds.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and ds.filia_id = :branchId 
                        and poz.art_id = any(
                            array(
                                select distinct zest_id 
                                from artykul_zestaw 
                                where art_id = :articleId 
								union select :articleId
                            )   
                        )",
                                (char)DocumentStatus.ZATWIERDZONY,
                                GetDocumentTypesConstraint(documentTypes),
                                (char)DocumentStatus.WYKONANE,
                                (char)DocumentStatus.ZAFAKTUROWANE);
        }

        /// <summary>
        /// Turns the enum list into the body of a SQL IN clause made of quoted single characters;
        /// for example, two types whose char codes are X and Y give 'X','Y'. Both callers pass
        /// non-empty arrays; an empty one would produce in (), which PostgreSQL rejects.
        /// </summary>
        private static string GetDocumentTypesConstraint(DocumentType[] documentTypes)
        {
            return string.Join(",", documentTypes.Select(x => string.Format("'{0}'", (char)x).ToString()));
        }
    }
}
