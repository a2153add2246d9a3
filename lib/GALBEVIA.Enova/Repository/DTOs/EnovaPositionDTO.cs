/*
 * A plain data holder; nothing here computes the amounts or checks them against each other, for
 * example WartoscBrutto against WartoscNetto plus WartoscVat.
 */
namespace GALBEVIA.Enova.Repository.DTOs
{
    /// <summary>A document line for Enova; ArtRodzaj: 0 goods, 1 service, 2 core return.</summary>
    public class EnovaPositionDTO
    {
        public int PozId { get; set; }
        public int ArtId { get; set; }
        public string ArtKod { get; set; }
        public string ArtNazwa { get; set; }
        /// <summary>
        /// This is a plain int with no check, so any value outside the kinds listed above is stored
        /// as it is.
        /// </summary>
        public int ArtRodzaj { get; set; }
        public string ArtJm { get; set; }
        public decimal Ilosc { get; set; }
        public decimal WartoscNetto { get; set; }
        public decimal WartoscVat { get; set; }
        public decimal WartoscBrutto { get; set; }
        public decimal CenaJednostkowaNetto { get; set; }
        public decimal VatJednostkowy { get; set; }
        public decimal CenaJednostkowaBrutto { get; set; }
        /// <summary>
        /// The rate is kept as text next to the numeric ProcentVat; nothing ties the two together.
        /// </summary>
        public string StawkaVat { get; set; }
        public decimal ProcentVat { get; set; }
    }
}
