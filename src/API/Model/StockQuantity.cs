/*
 * The stock count for one location, held in an item's Availability list.
 */
namespace SelroTro.MotoDB.API.Model
{
	public class StockQuantity
	{
		public string Loc { get; set; }
		public int Stock { get; set; }
	}
}
