/*
 * Joins the route symbol, the delivery time as hh:mm and the delivery name with spaces, e.g. "R1
 * 08:30 Evening".
 */
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace SelroTro.MotoDB.Documents.Services
{
  public class FormaterTras : IFormaterTras
  {
    public string Formatuj(DeliveryDTO data)
    {
      return $"{data.RouteSymbol} {data.DeliveryTime:hh\\:mm} {data.DeliveryName}";
    }
  }
}
