
namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories
{
    /// <summary>Every document kind of the Xpertis export from one source.</summary>
    public interface IXpertisDtoRepository : IXpertisInvoiceDtoRepository, IXpertisReceiptsDtoRepository, IXpertisCollectiveInvoiceCorrectionsDtoRepository, IXpertisPurchasesDtoRepository, IXpertisCashRegistryDtoRepository
    {
    }
}
