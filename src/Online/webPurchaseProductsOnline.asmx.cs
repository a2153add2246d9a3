/*
 * Contract for an external purchase service: Purchase sends product info with given service
 * settings and returns a response; IsServiceActive reports whether it is active.
 */
using SelroTro.MotoDB.NadrzednoscFilii;
using SelroTro.MotoDB.NadrzednoscFilii.Services.Source;
using SelroTro.MotoDB.OptiSync.Repository;

namespace SelroTro.MotoDB.Online
{
    public interface IExternalPurchaseSelroTroService
    {
        PurchaseProductsResponse Purchase(SelroTroWebServiceInfo serviceInfo, ProductInfo productInfo);
        bool IsServiceActive(SelroTroWebServiceInfo serviceInfo);
    }
}
