using SelroTro.Ogolne.Dto.Dokument;

namespace SelroTro.Ogolne.Abstractions.Dokumenty
{
    /// <summary>Document lines (pozycja): margins and the price data they rest on.</summary>
    public interface IEntryRepository
    {
        void UpdateMarginAndMarkUp(int entryId, decimal? margin, decimal? markUp);
        SalePriceParamsDto QuerySalePriceParameters(int entryId);
        WarehouseDocumentDto GetDocumentDtoByEntryId(int entryId);
    }
}
