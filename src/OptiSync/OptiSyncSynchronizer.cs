/*
 * Finds database records that have not yet been synchronized: each query returns the IDs of rows
 * that have no optisync_mapping entry under the matching MPInterface value. Every query method
 * opens its own connection through SVDBManager, runs one SELECT, reads all rows into a list and
 * returns it, so calls share no state and can run in any order. GetDocumentsList gathers four
 * kinds of documents, and each wrapper passes one fixed rodzaj letter to its ByType method. Date
 * filters cast startDate to a date, so its time of day is ignored.
 */
using SelroTro.BelsaLin.OptiSync;
using OptiSync;
using OptiSync.Enums;
using System;
using System.Collections.Generic;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.OptiSync
{
	public class OptiSyncSynchronizer
	{
		public OptiSyncSynchronizer()
		{ }

		/// <summary>
		/// Returns the IDs of kontrahent rows with aktywny = 'T' that have no mapping under
		/// MPInterface.Contrahents. There is no date filter, so every such row comes back on each
		/// call until it is mapped, and an empty list comes back when none are left.
		/// </summary>
		public IEnumerable<int> GetContrahentList()
		{
			List<int> result = new List<int>();
			// The MPInterface value is interpolated into the SQL text rather than bound as a
			// parameter, as its number.
			string query = $@"SELECT kontr_id
								FROM mbiz.kontrahent
								where aktywny = 'T' and kontr_id not in 
								(select om.pbr_id from optisync_mapping om
								where om.mp_interface = {(int)MPInterface.Contrahents})";
			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				// The reader is drained inside the using block, while the connection is still
				// open.
				PgSqlDataReader reader = new PgSqlCommand(query, conn).ExecuteReader();
				while (reader.Read())
				{
					result.Add(reader.GetInt(0));
				}
			}
			return result;
		}

		/// <summary>
		/// Results are appended in a fixed order: sale documents, sale corrections, warehouse
		/// documents, then warehouse corrections. The IDs come from two tables and may repeat
		/// across them, so the rodzaj char in each DocumentArgs is what tells them apart.
		/// </summary>
		public IEnumerable<DocumentArgs> GetDocumentsList(DateTime startDate)
		{
			var result = new List<DocumentArgs>();
			result.AddRange(GetSellDocuments(startDate));
			result.AddRange(GetSellDocumentsCorrection(startDate));
			result.AddRange(GetMagazineDocuments(startDate));
			result.AddRange(GetMagazineCorrectionDocuments(startDate));
			return result;
		}

		public IEnumerable<DocumentArgs> GetSellDocuments(DateTime startDate)
		{
			var result = new List<DocumentArgs>();
			result.AddRange(GetSellDocumentsByType(startDate, 'F'));
			return result;
		}

		/// <summary>
		/// Exclusion always uses MPInterface.SalesPackage, whatever type is passed. The type is
		/// bound as a string and compared to rodzaj. A startDate at 15:30 still includes documents
		/// issued earlier that same day, because both sides are compared as dates.
		/// </summary>
		public IEnumerable<DocumentArgs> GetSellDocumentsByType(DateTime startDate, char type)
		{
			var result = new List<DocumentArgs>();
			string query = $@"SELECT doksp_id, rodzaj FROM mbiz.dokument_sp 
								where data_wystawienia >= cast(:startDate as date) and rodzaj = :type and doksp_id not in 
								(select om.pbr_id from optisync_mapping om
								where om.mp_interface = {(int)MPInterface.SalesPackage})";
			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				PgSqlCommand command = new PgSqlCommand(query, conn);
				command.Parameters.AddWithValue("startDate", startDate);
				command.Parameters.AddWithValue("type", type.ToString());
				PgSqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					// The rodzaj read back equals the type argument because of the filter, so each
					// entry pairs the ID with its document letter.
					result.Add(new DocumentArgs(reader.GetInt(0), reader.GetChar(1)));
				}
			}
			return result;
		}
		public IEnumerable<DocumentArgs> GetSellDocumentsCorrection(DateTime startDate)
		{
			var result = new List<DocumentArgs>();
			result.AddRange(GetSellDocumentsCorrectionByType(startDate, 'K'));
			return result;
		}

		/// <summary>
		/// This is the same query as GetSellDocumentsByType, but rows already mapped under
		/// SalesPackageCorrection are excluded instead.
		/// </summary>
		public IEnumerable<DocumentArgs> GetSellDocumentsCorrectionByType(DateTime startDate, char type)
		{
			var result = new List<DocumentArgs>();
			string query = $@"SELECT doksp_id, rodzaj FROM mbiz.dokument_sp 
								where data_wystawienia >= cast(:startDate as date) and rodzaj = :type and doksp_id not in 
								(select om.pbr_id from optisync_mapping om
								where om.mp_interface = {(int)MPInterface.SalesPackageCorrection})";
			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				PgSqlCommand command = new PgSqlCommand(query, conn);
				command.Parameters.AddWithValue("startDate", startDate);
				command.Parameters.AddWithValue("type", type.ToString());
				PgSqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					result.Add(new DocumentArgs(reader.GetInt(0), reader.GetChar(1)));
				}
			}
			return result;
		}

		public IEnumerable<DocumentArgs> GetMagazineDocuments(DateTime startDate)
		{
			var result = new List<DocumentArgs>();
			result.AddRange(GetMagazineDocumentsByType(startDate, 'W'));
			return result;
		}

		/// <summary>
		/// Reads dokument_mag rather than dokument_sp, and excludes rows mapped under
		/// MagazineDocument.
		/// </summary>
		public IEnumerable<DocumentArgs> GetMagazineDocumentsByType(DateTime startDate, char type)
		{
			var result = new List<DocumentArgs>();
			string query = $@"SELECT dokmag_id, rodzaj FROM mbiz.dokument_mag 
								where data_wystawienia >= cast(:startDate as date) and rodzaj = :type and dokmag_id not in 
								(select om.pbr_id from optisync_mapping om
								where om.mp_interface = {(int)MPInterface.MagazineDocument})";
			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				PgSqlCommand command = new PgSqlCommand(query, conn);
				command.Parameters.AddWithValue("startDate", startDate);
				command.Parameters.AddWithValue("type", type.ToString());
				PgSqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					result.Add(new DocumentArgs(reader.GetInt(0), reader.GetChar(1)));
				}
			}
			return result;
		}

		public IEnumerable<DocumentArgs> GetMagazineCorrectionDocuments(DateTime startDate)
		{
			var result = new List<DocumentArgs>();
			result.AddRange(GetMagazineCorrectionDocumentsByType(startDate, 'B'));
			return result;
		}

		/// <summary>
		/// This is the same query as GetMagazineDocumentsByType, but the exclusion uses
		/// MagazineDocumentCorrection.
		/// </summary>
		public IEnumerable<DocumentArgs> GetMagazineCorrectionDocumentsByType(DateTime startDate, char type)
		{
			var result = new List<DocumentArgs>();
			string query = $@"SELECT dokmag_id, rodzaj FROM mbiz.dokument_mag 
								where data_wystawienia >= cast(:startDate as date) and rodzaj = :type and dokmag_id not in 
								(select om.pbr_id from optisync_mapping om
								where om.mp_interface = {(int)MPInterface.MagazineDocumentCorrection})";
			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				PgSqlCommand command = new PgSqlCommand(query, conn);
				command.Parameters.AddWithValue("startDate", startDate);
				command.Parameters.AddWithValue("type", type.ToString());
				PgSqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					result.Add(new DocumentArgs(reader.GetInt(0), reader.GetChar(1)));
				}
			}
			return result;
		}

		/// <summary>
		/// Filters kasa_raport on data_otwarcia and excludes reports mapped under
		/// StationaryCashRegisterReport. It returns only IDs, with no kind letter.
		/// </summary>
		public IEnumerable<int> GetRaportList(DateTime startDate)
		{
			List<int> result = new List<int>();
			string query = $@"SELECT rap_id
								FROM mbiz.kasa_raport
								where data_otwarcia >= cast(:startDate as date) and rap_id not in 
								(select om.pbr_id from optisync_mapping om
								where om.mp_interface = {(int)MPInterface.StationaryCashRegisterReport})";
			using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
			{
				PgSqlCommand command = new PgSqlCommand(query, conn);
				command.Parameters.AddWithValue("startDate", startDate);
				PgSqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					result.Add(reader.GetInt(0));
				}
			}
			return result;
		}
	}
}
