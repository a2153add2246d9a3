/*
 * A named value with an untyped payload, held in an item's Data list.
 */
namespace SelroTro.MotoDB.API.Model
{
	public class AdditionalParameter
	{
		public string Name { get; set; }
		public object Value { get; set; }
	}
}
