namespace SelroTro.MotoDB.WSAPI.Models
{
    /// <summary>
    /// Pozycja dokumentu WZ do odczytu
    /// </summary>
    public class GoodsIssueEntryDto
    {
        /// <summary>
        /// Numer artykułu
        /// </summary>
        public string ArticleNumber { get; set; }

        /// <summary>
        /// Nazwa artykułu
        /// </summary>
        public string ArticleName { get; set; }

        /// <summary>
        /// Jednostka miary
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Cena jednostkowa netto
        /// </summary>
        public decimal NetPrice { get; set; }

        /// <summary>
        /// Procent podatku VAT
        /// </summary>
        public decimal PercentVat { get; set; }

        /// <summary>
        /// Ilość
        /// </summary>
        public decimal Quantity { get; set; }
    }
}
