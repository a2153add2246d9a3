/*
 * Holds one sale-entry row read from an IDataReader, the input every turnover calculator works
 * from. Fill and SafeFill map the same columns to the same properties. Required columns go through
 * GetOrdinal and the reader's typed getters, while optional ones fall back to zero or null.
 * SafeFill differs by first recording, in a caller-owned dictionary, which optional columns exist,
 * so a caller reading many rows can pass the same dictionary each time and probe the schema once.
 */
using System.Data;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Models {
    public struct TurnoverCalculationInput {
        /// <summary>
        /// All properties have private setters and are assigned only by Fill and SafeFill through
        /// object initializers.
        /// </summary>
        public int EntryId { get; private set; }
        public ArticleKind ArticleKind { get; private set; }
        public string ArticlePrefix { get; private set; }
        public decimal Quantity { get; private set; }
        public decimal LitersCapacity { get; private set; }
        public decimal ExchangeRate { get; private set; }
        public decimal DiscountPercent { get; private set; }
        public int VatRateId { get; private set; }
        public decimal VatRatePercent { get; private set; }
        public decimal NetPrice { get; private set; }
        public decimal AveragePurcahsePrice { get; private set; }
        public decimal NetPriceBeforeCorrection { get; private set; }
        public decimal QuantityBeforeCorrection { get; private set; }
        public int CorrectedEntryId { get; private set; }
        public DocumentType? CancelledDocumentType { get; private set; }
        public int ContractorId { get; private set;}

        /// <summary>
        /// Column names map directly to properties, e.g. ilosc to Quantity and poz_id to EntryId. A
        /// missing required column makes GetOrdinal fail. The optional kontr_id, koryg_id,
        /// cancelled_doc_type, srednia_cena_zakupu, ilosc_przed, cena_przed and litraz are checked
        /// with HasColumn on every call.
        /// </summary>
        public static TurnoverCalculationInput Fill(IDataReader dataReader) {
            var input = new TurnoverCalculationInput {
                ContractorId = TryGetIntValueFromDR(dataReader, "kontr_id"),
                CorrectedEntryId = TryGetIntValueFromDR(dataReader, "koryg_id"),
                CancelledDocumentType = TryGetCancelledDocumentType(dataReader, "cancelled_doc_type"),
                Quantity = GetDecimalValueFromDR(dataReader, "ilosc"),
                ExchangeRate = GetDecimalValueFromDR(dataReader, "kurs"),
                DiscountPercent = GetDecimalValueFromDR(dataReader, "skonto"),
                VatRatePercent = GetDecimalValueFromDR(dataReader, "procent_vat"),
                NetPrice = GetDecimalValueFromDR(dataReader, "cena"),
                AveragePurcahsePrice = TryGetDecimalValueFromDR(dataReader, "srednia_cena_zakupu"),
                QuantityBeforeCorrection = TryGetDecimalValueFromDR(dataReader, "ilosc_przed"),
                NetPriceBeforeCorrection = TryGetDecimalValueFromDR(dataReader, "cena_przed"),
                ArticlePrefix = GetStringValueFromDR(dataReader, "prefiks"),
                ArticleKind = GetArticleKind(dataReader, "rodzaj"),
                EntryId = GetIntegerValueFromDR(dataReader, "poz_id"),
                LitersCapacity = TryGetDecimalValueFromDR(dataReader, "litraz"),
            };
            return input;
        }

        /// <summary>
        /// Columns must not be null. Its flags are keyed by column name only, so one dictionary
        /// should be reused only with readers that return the same columns. Unlike Fill, litraz is
        /// read here as a required column.
        /// </summary>
        public static TurnoverCalculationInput SafeFill(IDataReader dataReader, ref System.Collections.Generic.IDictionary<string, bool> Columns) {
            FillColumnDictionary(ref Columns, dataReader);
            var input = new TurnoverCalculationInput {
                ContractorId = TurnoverDictionaries.TryGetIntValueFromDRSafe(dataReader, "kontr_id", Columns),
                CorrectedEntryId = TurnoverDictionaries.TryGetIntValueFromDRSafe(dataReader, "koryg_id", Columns),
                CancelledDocumentType = TurnoverDictionaries.TryGetCancelledDocumentTypeSafe(dataReader, "cancelled_doc_type", Columns),
                Quantity = GetDecimalValueFromDR(dataReader, "ilosc"),
                ExchangeRate = GetDecimalValueFromDR(dataReader, "kurs"),
                DiscountPercent = GetDecimalValueFromDR(dataReader, "skonto"),
                VatRatePercent = GetDecimalValueFromDR(dataReader, "procent_vat"),
                NetPrice = GetDecimalValueFromDR(dataReader, "cena"),
                AveragePurcahsePrice = TurnoverDictionaries.TryGetDecimalValueFromDRSafe(dataReader, "srednia_cena_zakupu", Columns),
                QuantityBeforeCorrection = TurnoverDictionaries.TryGetDecimalValueFromDRSafe(dataReader, "ilosc_przed", Columns),
                NetPriceBeforeCorrection = TurnoverDictionaries.TryGetDecimalValueFromDRSafe(dataReader, "cena_przed", Columns),
                ArticlePrefix = GetStringValueFromDR(dataReader, "prefiks"),
                ArticleKind = GetArticleKind(dataReader, "rodzaj"),
                EntryId = GetIntegerValueFromDR(dataReader, "poz_id"),
                LitersCapacity = GetDecimalValueFromDR(dataReader, "litraz")
            };
            return input;
        }

        /// <summary>
        /// Only the six optional columns are probed; keys already present keep their first recorded
        /// flag.
        /// </summary>
        static void FillColumnDictionary(ref System.Collections.Generic.IDictionary<string, bool> columnDictionary,IDataReader dataReader) {
            TurnoverDictionaries.TryToAddToDictionary(ref columnDictionary, "kontr_id", dataReader);
            TurnoverDictionaries.TryToAddToDictionary(ref columnDictionary, "koryg_id", dataReader);
            TurnoverDictionaries.TryToAddToDictionary(ref columnDictionary, "srednia_cena_zakupu", dataReader);
            TurnoverDictionaries.TryToAddToDictionary(ref columnDictionary, "ilosc_przed", dataReader);
            TurnoverDictionaries.TryToAddToDictionary(ref columnDictionary, "cena_przed", dataReader);
            TurnoverDictionaries.TryToAddToDictionary(ref columnDictionary, "cancelled_doc_type", dataReader);
        }

        /// <summary>
        /// The column's char value is cast to ArticleKind, so the enum values must equal the char
        /// codes stored in the column.
        /// </summary>
        private static ArticleKind GetArticleKind(IDataReader dataReader, string field) {
            return (ArticleKind)dataReader.GetChar(dataReader.GetOrdinal("rodzaj"));
        }

        /// <summary>
        /// Returns zero when HasColumn reports the column absent; otherwise the GetDecimal overload
        /// taking decimal.Zero as its fallback decides the value.
        /// </summary>
        private static decimal TryGetDecimalValueFromDR(IDataReader dataReader, string field) {
            if (!dataReader.HasColumn(field)) {
                return decimal.Zero;
            }

            return dataReader.GetDecimal(field, decimal.Zero);
        }

        /// <summary>
        /// These getters need the column to be present and, for the numeric ones, a non-NULL value
        /// of the matching type.
        /// </summary>
        private static string GetStringValueFromDR(IDataReader dataReader, string field)
        {
            return dataReader.GetString(dataReader.GetOrdinal(field));
        }

        private static decimal GetDecimalValueFromDR(IDataReader dataReader, string field)
        {
            return dataReader.GetDecimal(dataReader.GetOrdinal(field));
        }

        private static int GetIntegerValueFromDR(IDataReader dataReader, string field)
        {
            return dataReader.GetInt32(dataReader.GetOrdinal(field));
        }

        /// <summary>
        /// A present column yields its char cast to DocumentType and an absent one yields null,
        /// which CancelledDocumentTurnoversCalculator rejects by throwing.
        /// </summary>
        private static DocumentType? TryGetCancelledDocumentType(IDataReader dataReader, string field) {
            char? type = dataReader.HasColumn(field) ? dataReader.GetChar(dataReader.GetOrdinal(field)) : (char?)null;
            return type == null ? (DocumentType?)null : (DocumentType)type.Value;
        }

        /// <summary>
        /// Zero stands for a missing column or NULL, so callers cannot tell it apart from a real
        /// zero id (a receipt without contractor has contractor id 0).
        /// </summary>
        private static int TryGetIntValueFromDR(IDataReader dataReader, string field) {
            var res = 0;
            // HasColumn is tested first because GetOrdinal is only valid for an existing column;
            // the IsDBNull test then keeps a NULL from reaching GetInt32.
            if (dataReader.HasColumn(field) && !dataReader.IsDBNull(dataReader.GetOrdinal(field))) {
                res = dataReader.GetInt32(dataReader.GetOrdinal(field));

            }
            return res;
        }

    }
}
