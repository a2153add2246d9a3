/*
 * A base response whose Error string is inherited by derived responses.
 */
namespace SelroTro.MotoDB.API.Response
{
	public class APIResponse
	{
		public string Error { get; set; }
	}
}
