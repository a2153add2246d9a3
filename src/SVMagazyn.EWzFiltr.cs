/*
 * Nests a three-value EWzFiltr enum inside partial class SVMagazyn.
 */
using System.Data.SqlClient;
using Devart.Data.PostgreSql;



namespace SelroTro.MotoDB
{
	public partial class SVMagazyn : SVDBManager
	{
		public enum EWzFiltr
		{
			/// <summary>
			/// Value zero, so this is default(EWzFiltr).
			/// </summary>
			Wszystkie,
			Trasy,
			OdbiorOsobisty
		}
	}
	
}
