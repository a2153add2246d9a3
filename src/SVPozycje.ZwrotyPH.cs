/*
 * Reads and writes return positions (table pozycje_ph_zwroty) and return protocols (table
 * zwroty_ph_s_protokoly) in PostgreSQL through Dapper, and also updates per-document bonus values
 * on pozycja. Each method opens its own connection from GetConnectionPostG and disposes it when
 * the method ends, so no state is shared between calls. A position is tied to a protocol through
 * protokol_id, which UpdatePositionReturnsPHProtocol sets, and UpdateSettledProtocols later marks
 * protocols as settled.
 */
using System.Data;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using Dapper;
using SelroTro.Ogolne.Dto.ZwrotyPH;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        /// <summary>
        /// Dapper runs the INSERT once per element of the sequence, binding each anonymous object's
        /// properties to the colon parameters by name. An empty array executes nothing.
        /// </summary>
        public void InsertPositionReturnsPH(PositionReturnPHDto[] positions)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = @"INSERT INTO pozycje_ph_zwroty (poz_id, poz_zwr_id_mp, status, ilosc, wzd_id, nr_faktury_dostawcy, protokol_id, regeneracja, kontr_id) VALUES (:PositionId, :PositionReturnIdMP, :Status, :Quantity, :WzdId, :InvoiceName, :ProtocolId, :IsRegeneration, :ContractorId)";
				var positionData = positions.Select(p => new
				{
					PositionId = p.PositionId,
					PositionReturnIdMP = p.PositionReturnIdMP,
					Status = p.Status,
					Quantity = p.Quantity,
					WzdId = p.WzdId,
					InvoiceName = p.InvoiceName,
					ProtocolId = p.ProtocolId,
					IsRegeneration = p.IsRegeneration,
					ContractorId = p.ContractorId,
				});
				connection.Execute(sql, positionData);
			}
        }

        /// <summary>
        /// Rows are matched on poz_zwr_id_mp, not poz_id, and only status and wzd_id change. Each
        /// element triggers one UPDATE, and an id with no matching row is silently skipped.
        /// </summary>
        public void UpdatePositionReturnsPHStatus(PositionReturnPHDto[] positions)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
            {
				var sql = @"update pozycje_ph_zwroty set status=:Status, wzd_id = :WzdId 
								where poz_zwr_id_mp = :PositionReturnIdMP";
				var positionData = positions.Select(p => new
				{
					PositionReturnIdMP = p.PositionReturnIdMP,
					WzdId = p.WzdId,
					Status = p.Status,
				});
				connection.Execute(sql, positionData);
			}
        }

        /// <summary>
        /// kontr_id is not selected, so ContractorId on the returned DTOs keeps its default value.
        /// </summary>
        public PositionReturnPHDto[] GetPositionReturnsPHByWzdId (int wzdId)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = @"select p.poz_id as PositionId,
														 p.poz_zwr_id_mp as PositionReturnIdMP,
														 p.status as Status,
														 p.ilosc as Quantity,
														 p.wzd_id as WzdId,
														 p.nr_faktury_dostawcy as InvoiceName,
														 p.protokol_id as ProtocolId,
														 p.regeneracja as IsRegeneration
														  from pozycje_ph_zwroty p where wzd_id = :wzdId";
				// The column aliases match the DTO property names, which is how Dapper maps each
				// row.
				return connection.Query<PositionReturnPHDto>(sql, new { wzdId = wzdId }).ToArray();
			}
        }

		public string PobierzStatusDlaPozycjiPHZwroty(int pozId)
		{
			using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = "select status from pozycje_ph_zwroty p where p.poz_id = :pid";
				// Returns null when no row has this poz_id. If several rows match, only the first
				// one the database returns is used.
				return connection.Query<string>(sql, new { pid = pozId }).FirstOrDefault();
			}
		}

		public void InsertReturnProtocol(ProtocolReturnPHDto protocolReturnPhDto)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				// protokol_id comes from the DTO rather than being generated by this statement, so
				// the caller must supply the identifier.
				var sql = @"INSERT INTO zwroty_ph_s_protokoly (protokol_id, data_utworzenia, kod_kreskowy, kontr_id, rozliczony) VALUES (:ProtocolId, :CreationDate, :Barcode, :ContractorId, :IsSettled)";
				var protocolReturnData = new
				{
					ProtocolId = protocolReturnPhDto.ProtocolId,
					CreationDate = protocolReturnPhDto.CreationDate,
					Barcode = protocolReturnPhDto.Barcode,
					ContractorId = protocolReturnPhDto.ContractorId,
					IsSettled = protocolReturnPhDto.IsSettled,
				};
				connection.Execute(sql, protocolReturnData);
			}
        }

        /// <summary>
        /// Every listed poz_id gets the same protocolId, with one UPDATE per element.
        /// </summary>
        public void UpdatePositionReturnsPHProtocol(int[] regeneratedPositions, int protocolId)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = "update pozycje_ph_zwroty set protokol_id=:protocolId where poz_id = :PositionId";
				var positionsData = regeneratedPositions.Select(p => new
				{
					PositionId = p,
					protocolId = protocolId
				});
				connection.Execute(sql, positionsData);
			}
        }

        /// <summary>
        /// The ids are compared against poz_zwr_id_mp even though the parameter is named
        /// PositionId, so callers must pass that identifier, not poz_id.
        /// </summary>
        public void DeletePositionReturnsPH(int[] positionIds)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = "delete from pozycje_ph_zwroty where poz_zwr_id_mp = :PositionId";
				var positionsData = positionIds.Select(p => new
				{
					PositionId = p,
				});
				connection.Execute(sql, positionsData);
			}
        }

        public PositionReturnPHDtoWithArticlePropertiesDto[] GetAllPositionReturnsPHWithCorrectStatuses(int[] badStatuses, int contractorId)
        {
			// Each status is quoted and joined straight into the IN list rather than bound as a
			// parameter. An empty array yields "NOT IN ()", which PostgreSQL rejects as a syntax
			// error.
			var badStatus = badStatuses.Select(p => $"'{p}'");
			using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = $@"select p.poz_id as PositionId,
														 p.poz_zwr_id_mp as PositionReturnIdMP,
														 p.status as Status,
														 p.ilosc as Quantity,
														 p.wzd_id as WzdId,
														 p.nr_faktury_dostawcy as InvoiceName,
														 p.protokol_id as ProtocolId,
														 p.regeneracja as IsRegeneration,
														 a.nazwa as ArticleName,
														 a.prefiks as ArticlePrefix,
														 a.indeks as ArticleIndex 
															from pozycje_ph_zwroty p 
															join pozycja poz on poz.poz_id = p.poz_id 
															join artykul a on a.art_id = poz.art_id 
															where p.kontr_id = :contractorId and p.status NOT IN ({string.Join(",", badStatus)})";
				// The joins to pozycja and artykul drop any return position whose poz_id or art_id
				// has no match, so such rows never appear in the result.
				return connection.Query<PositionReturnPHDtoWithArticlePropertiesDto>(sql, new { contractorId = contractorId })
					.ToArray();
			}
        }

        public ProtocolReturnPHDto[] GetAllReturnProtocols(int contractorId, bool isSettled)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = $@"select p.protokol_id as {nameof(ProtocolReturnPHDto.ProtocolId)},
														 p.data_utworzenia as {nameof(ProtocolReturnPHDto.CreationDate)},
														 p.kod_kreskowy as {nameof(ProtocolReturnPHDto.Barcode)},
														 p.rozliczony as {nameof(ProtocolReturnPHDto.IsSettled)}
														  from zwroty_ph_s_protokoly p
														  where p.kontr_id = :contractorId and p.rozliczony = {isSettled} 
														  order by p.data_utworzenia desc";
				return connection.Query<ProtocolReturnPHDto>(sql, new { contractorId = contractorId }).ToArray();
			}
        }

        /// <summary>
        /// Protocols are only ever set to settled here. Ids that match no row are ignored.
        /// </summary>
        public void UpdateSettledProtocols(int[] settledProtocolsIds)
        {
            using (PgSqlConnection connection = GetConnectionPostG())
			{
				var sql = "update zwroty_ph_s_protokoly set rozliczony=true where protokol_id = :ProtocolId";
				var protocolsIds = settledProtocolsIds.Select(id => new
				{
					ProtocolId = id
				});
				connection.Execute(sql, protocolsIds);
			}
        }

		/// <summary>
		/// The first query lists each article on the document with its bonus. Each article is then
		/// handled separately: its positions on the document get the segment, the multiplier and
		/// the multiplied bonus. Nothing is updated when kontrahentMnoznik is null.
		/// </summary>
		public void UpdatePositionMotoProfit(int DokId, string kontrahentSegment, decimal? kontrahentMnoznik)
		{
			using (PgSqlConnection connection = GetConnectionPostG())
			{
				var dt = new DataSet();
				new PgSqlDataAdapter(new PgSqlCommand(
					string.Format("select a.art_id, a.motoprofit_bonus_war as bonusWar from artykul a left outer join pozycja p on a.art_id = p.art_id where p.doksp_id = :dokId"), connection)
				{
					Parameters = { new PgSqlParameter("dokId", DokId) }
				}).Fill(dt);
				foreach (DataRow dr in dt.Tables[0].Rows)
				{
					string artId = dr["art_id"].ToString();
					decimal bonusWarsztat;
					// A database NULL becomes an empty string, which fails TryParse and yields
					// null, so that article is skipped.
					decimal? bon = decimal.TryParse(dr["bonusWar"].ToString(), out bonusWarsztat) ? bonusWarsztat : (decimal?)null;
					if (bon != null && kontrahentMnoznik != null)
					{
						// Example: a bonus of 10 and a multiplier of 1.5 store 15 in
						// przemnozonybonuswarsztat.
						decimal? przemnozonyBonusWarsztat = bon * kontrahentMnoznik;
						// The UPDATE filters by both art_id and doksp_id, so it touches every
						// position of that article on the document. An article listed twice in the
						// query runs the same update twice with the same values.
						new PgSqlCommand(
							string.Format("update pozycja set motoprofitsegment = :segment, motoprofitmnoznik = :mnoznik, przemnozonybonuswarsztat = :przemBonus where art_id = :artId and doksp_id = :dokId"), connection)
						{
							Parameters = {
								new PgSqlParameter("dokId", DokId),
								new PgSqlParameter("artId", artId),
								new PgSqlParameter("segment", kontrahentSegment),
								new PgSqlParameter("mnoznik", kontrahentMnoznik),
								new PgSqlParameter("przemBonus", przemnozonyBonusWarsztat)
							}
						}.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Holds plain values only, with no behavior: three amounts with the _wal suffix, three
		/// with the _pln suffix, and procent_vat.
		/// </summary>
		private class TabVatDB
		{
			public decimal netto_wal;
			public decimal brutto_wal;
			public decimal vat_wal;
			public decimal netto_pln;
			public decimal brutto_pln;
			public decimal vat_pln;
			public decimal procent_vat;
		}

		/// <summary>
		/// An immutable price and quantity pair that is set once through the constructor.
		/// </summary>
		internal class IlCen
		{
			private decimal ilosc;
			private decimal cena;

			/// <summary>
			/// The constructor takes the price first and the quantity second, which is the reverse
			/// of the order in the class name, so check argument order at call sites.
			/// </summary>
			public IlCen(decimal nCena, decimal nIlosc)
			{
				ilosc = nIlosc;
				cena = nCena;
			}

			public decimal p_Ilosc
			{
				get { return ilosc; }
			}

			public decimal p_Cena
			{
				get { return cena; }
			}
		}
	}
}
