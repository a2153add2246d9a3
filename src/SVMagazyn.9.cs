using System.Data.SqlClient;
using Devart.Data.PostgreSql;
using MotoImportSQL;
using Ogolne;
using DalraRo.Sprzedaz;
using DalraRo.Sprzedaz.Definitions;
using MD_MOTO;



namespace SelroTro.MotoDB
{
	public partial class SVMagazyn : SVDBManager
	{
		/// <summary>
		/// Filter for listing goods-issue documents by how they leave the warehouse.
		/// </summary>
		public enum EWzFiltr
		{
			Wszystkie,
			Trasy,
			OdbiorOsobisty
		}
	}
	
}
