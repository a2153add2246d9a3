using SelroTro.Ogolne.Dto.CenaBazowa;

namespace SelroTro.Ogolne.Abstractions.BasePrice
{
    /// <summary>Writes article base prices (artykul.cena_bazowa) and the base prices given on delivery lines.</summary>
    public interface IBasePriceCommandRepository
    {
        void SetArticleBasePrice(int articleId, decimal basePrice);
        void SetArticleBasePriceFromDeliveryNotePosition(int deliveryNoteId);
        void SetDeliveryNotePositionBasePrice(DeliveryPositionBasePriceDto deliveryPositionBasePriceDto);
    }
}
