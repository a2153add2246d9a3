/*
 * Gives the default currency either as its id alone or as a full CurrencyDto.
 */
using SelroTro.Ogolne.Dto.Slowniki;
namespace SelroTro.Ogolne.Abstractions.Slowniki
{
    public interface ICurrencyRepository
    {
        int QueryDefaultCurrencyId();
        CurrencyDto QueryDefaultCurrency();
    }
}
