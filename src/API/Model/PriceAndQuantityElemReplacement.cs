/*
 * A replacement item given by its NrCyvedor, Prefiks and Indeks strings and a name.
 */
namespace SelroTro.MotoDB.API.Model
{
	public class PriceAndQuantityElemReplacement
	{
		public string NrCyvedor { get; set; }	

		public string Prefiks { get; set; }	

		public string Indeks { get; set; }

		public string Name { get; set; }
	}
}
