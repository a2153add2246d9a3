namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    /// <summary>Article filter of the price-shaping screens.</summary>
    public class FiltersDTO
    {
        /// <summary>
        /// The group is held as a string, unlike the int group ids in the other price-shaping DTOs.
        /// </summary>
        public string SelectedDG { get; set; }
        public string Prefix { get; set; }
        public string Index { get; set; }
        public string Name { get; set; }
        public string ArticleRotation { get; set; }
        /// <summary>
        /// The two price ranges are non-nullable decimals, so a range left unset is 0 to 0.
        /// </summary>
        public decimal PriceFrom { get; set; }
        public decimal PriceTo { get; set; }
        public decimal PriceBaseFrom { get; set; }
        public decimal PriceBaseTo { get; set; }
        public bool NewArticles { get; set; }
        public decimal PriceModifier { get; set; }
    }
}
