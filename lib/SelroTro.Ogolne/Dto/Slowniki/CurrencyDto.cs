/*
 * Pairs a currency id with its symbol; nothing else is held.
 */
namespace SelroTro.Ogolne.Dto.Slowniki
{
    public class CurrencyDto
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
    }
}
