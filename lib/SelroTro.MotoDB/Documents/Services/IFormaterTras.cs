using ProfiBiznesRynkowy.Dostawy.DTO;

namespace SelroTro.MotoDB.Documents.Services
{
    /// <summary>Formats a delivery slot as the route text shown on a document.</summary>
    public interface IFormaterTras
    {
        string Formatuj(DeliveryDTO data);
    }
}
