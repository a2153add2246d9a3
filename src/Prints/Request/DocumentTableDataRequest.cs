namespace SelroTro.MotoDB.Prints.Request {
    using System;

    /// <summary>
    /// Document table dat arequest model.
    /// </summary>
    public class DocumentTableDataRequest {
        /// <summary>
        /// DokMagId.
        /// </summary>
        public int dokspId;
        /// <summary>
        /// Character.
        /// </summary>
        public char rodzaj;
        /// <summary>
        /// The czy paragonowa.
        /// </summary>
        public bool czyParagonowa;
        /// <summary>
        /// The skonto.
        /// </summary>
        public decimal skonto;
        /// <summary>
        /// The data wystawienia.
        /// </summary>
        public DateTime dataWystawienia;
        /// <summary>
        /// The czy rynkowa.
        /// </summary>
        public bool czyRynkowa;
        /// <summary>
        /// The czy dokument mm.
        /// </summary>
        public bool czyDokumentMm;
    }
}
