/*
 * One printed sales-document line: the article, quantity, unit price, discount, VAT, location and
 * an attached ClWartoscPozycja in WartoscPozycja.
 */
using System;
using SelroTro.Ogolne.Prints.WartoscPozycja;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>One line of a sales document printout (columns of pozycja/artykul in snake_case).</summary>
    public class DokumentSPPozycjeDTO
    {
        public int PozId { get; set; }
        public string Numer { get; set; }
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public string Nazwa { get; set; }
        public string TaryfaCelna { get; set; }
        public string Indeks2 { get; set; }
        public string Rodzaj { get; set; }
        public string Niezwracalny { get; set; }
        public string ZmienionaNazwa { get; set; }
        public decimal Ilosc { get; set; }
        /// <summary>
        /// Nullable, unlike Ilosc, so a line may have no delivery quantity at all.
        /// </summary>
        public decimal? IloscWDostawie { get; set; }
        public decimal Cena { get; set; }
        public int? KontrId { get; set; }
        /// <summary>
        /// Nullable, so a missing discount stays null and does not become zero; the caller must
        /// pick how to treat null.
        /// </summary>
        public decimal? RabatProcentowy { get; set; }
        public decimal ProcentVat { get; set; }
        public string OznaczenieVat { get; set; }
        public string Pkwiu { get; set; }
        public string JmOznaczenie { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime DataWZ { get; set; }
        public string Skrot { get; set; }
        public string Lokalizacja { get; set; }
        public string NumerLokOrg { get; set; }
        /// <summary>
        /// Has no default and stays null until assigned.
        /// </summary>
        public ClWartoscPozycja WartoscPozycja { get; set; }
    }
}
