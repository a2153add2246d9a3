/*
 * One printed WZ line. Three prices appear twice, as display text and as a decimal (NettoPrice,
 * RetailPrice, BruttoValue and their Decimal twins), and nothing here keeps each pair in step.
 */
namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>One line of a WZ printout; prices in text and as numbers.</summary>
    public class DocumentWzPositionDTO
    {
        public int Lp { get; set; }
        public int PositionId { get; set; }
        public string Name { get; set; }
        public string Index { get; set; }
        public string Prefiks { get; set; }
        public string PrefiksIndeks { get; set; }
        public string PKWiU { get; set; }
        public string NrStorage { get; set; }
        /// <summary>
        /// An int, so a fractional quantity cannot be held in this field.
        /// </summary>
        public int Amount { get; set; }
        public string UnitMeasure { get; set; }
        public string NZW { get; set; }
        public string Delivery { get; set; }
        public string Expect { get; set; }
        public string DutyTariff { get; set; }
        /// <summary>
        /// Numeric rate; VatRateMark is a separate text field set on its own.
        /// </summary>
        public decimal VatRate { get; set; }
        public string VatRateMark { get; set; }
        public string NettoPrice { get; set; }
        public decimal NettoPriceDecimal { get; set; }
        public string RetailPrice { get; set; }
        public decimal RetailPriceDecimal { get; set; }
        public string BruttoValue { get; set; }
        public decimal BruttoValueDecimal { get; set; }
    }
}
