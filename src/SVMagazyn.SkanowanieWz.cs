/*
 * Lets a scanning terminal work through WZ release documents and keeps warehouse location stock
 * (mag_lokalizacja) up to date. A user locks a document in wydanie_wz_blokada, which also sets its
 * scanning status, and later frees or deletes that lock. Releases run inside a transaction through
 * a release process and then a segregation check. The lower-level helpers record the scan, raise
 * the position's scanned quantity and lower the location stock with a history entry. The location
 * dictionary methods read and insert locations, and a transfer moves stock between two locations
 * inside a transaction. Methods that take a PgSqlConnection run on the caller's connection and
 * transaction, while the others open their own through GetConnectionPostG.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Exceptions;
using SelroTro.MotoDB.Magazyn;
using SelroTro.MotoDB.Utilities;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Abstractions.Depot;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Exceptions;
using SelroTro.MotoCls.Terminal;
using DalraRo.DepotReleases;
using DalraRo.DepotReleases.Factories;

namespace SelroTro.MotoDB
{
	public partial class SVMagazyn : SVDBManager
	{
		/// <summary>
		/// Returns the name of another user who already holds the lock on the document, or null
		/// once this user holds it. A lock held by someone whose name is empty is not reported here
		/// and falls through to the upsert, which may take it over.
		/// </summary>
		public String ZalozBlokadaDokumentuWzTerminal(int dokmagId, int uzytId)
		{
			using (PgSqlConnection conn = GetConnectionPostG()) {
				using (PgSqlCommand cmd = new PgSqlCommand(
					@"select nazwisko_imie from wydanie_wz_blokada wb LEFT OUTER join uzytkownik u on wb.uzyt_id = u.uzyt_id 
				where wb.dokmag_id = :dokmagId and wb.uzyt_id <> :uzytId ", conn)) {
					cmd.Parameters.Add(":dokmagId", dokmagId);
					cmd.Parameters.Add(":uzytId", uzytId);
					using (PgSqlDataReader dr = cmd.ExecuteReader()) {
						// Only the first row is read; dokmag_id is the conflict key of the upsert
						// below, so there is at most one lock row per document.
						if (dr.Read()) {
							String name = dr.GetString(0);
							if (!String.IsNullOrEmpty(name)) {
								return name;
							}
						}
					}
					// The upsert takes the row only if it is free (uzyt_id null), already held by
					// this user, or held by a user with an empty or missing name. Otherwise the DO
					// UPDATE is skipped and no row is affected.
					using (PgSqlCommand cmd2 = new PgSqlCommand(
						@"insert into wydanie_wz_blokada (dokmag_id, uzyt_id, data)
				VALUES (:dokmagId, :uzytId, current_timestamp)
				ON CONFLICT (dokmag_id) DO UPDATE SET uzyt_id = EXCLUDED.uzyt_id, data = current_timestamp
				WHERE wydanie_wz_blokada.uzyt_id IS NULL OR wydanie_wz_blokada.uzyt_id = EXCLUDED.uzyt_id
					OR coalesce((select u.nazwisko_imie from uzytkownik u where u.uzyt_id = wydanie_wz_blokada.uzyt_id), '') = ''", conn)) {
						cmd2.Parameters.Add(":dokmagId", dokmagId);
						cmd2.Parameters.Add(":uzytId", uzytId);
						// Zero rows means another named user took the lock after the check above.
						// The recursive call re-runs that check, which now returns the holder's
						// name.
						if (cmd2.ExecuteNonQuery() == 0) {
							return ZalozBlokadaDokumentuWzTerminal(dokmagId, uzytId);
						}
					}
					// The document's scanning status is set only after the lock is held by this
					// user.
					UstawStatusDokumenSkanowanie(conn, dokmagId);
					return null;
				}
			}
		}

		/// <summary>
		/// Clears the holder but keeps the row, so the next ZalozBlokadaDokumentuWzTerminal takes
		/// it over through the "uzyt_id IS NULL" branch of its upsert.
		/// </summary>
		public void ZdejmijBlokadaDokumentuWzTerminal(int dokmagId)
		{
			using (PgSqlConnection conn = GetConnectionPostG()) {
				using (PgSqlCommand cmd = new PgSqlCommand(@"update wydanie_wz_blokada set uzyt_id = null where dokmag_id = :dokmagId", conn)) {
					cmd.Parameters.Add(":dokmagId", dokmagId);
					cmd.ExecuteNonQuery();
				}
			}
		}


		/// <summary>
		/// Lists every location assignment of one article-in-warehouse record (mag_id) together
		/// with its stock. Each flag column is true only for the exact string "T"; any other value
		/// gives false.
		/// </summary>
		public ClLokalizacja[] ZwrocLokalizacjeWz(int magId)
		{
			List<ClLokalizacja> lokalizacje = new List<ClLokalizacja>();
			using (PgSqlConnection conn = GetConnectionPostG()) {
				using (PgSqlCommand command = new PgSqlCommand(
					@"select 
					ml.lokalizacja_id, ml.stan_calkowity, sl.nazwa, sl.opis, sl.kolejnosc, sl.lada, ml.domyslna, sl.Komis
				from 
					mag_lokalizacja ml join s_lokalizacja sl on ml.lokalizacja_id = sl.lokalizacja_id
				where 
					mag_id = :magId ", conn)) {
					command.Parameters.Add("magId", magId);
					using (PgSqlDataReader reader = command.ExecuteReader()) {
						while (reader.Read()) {
							lokalizacje.Add(new ClLokalizacja {
								LokalizacjaId = reader.GetInt(0),
								StanCalkowity = reader.GetDecimal(1),
								Nazwa = reader.GetString(2),
								Opis = reader.GetString(3),
								Kolejnosc = reader.GetInt(4),
								Lada = reader.GetString(5) == "T",
								Domyslna = reader.GetString(6) == "T",
								Komis = reader.GetString(7) == "T",
							});
						}
					}
				}
			}
			return lokalizacje.ToArray();
		}

		/// <summary>
		/// Runs on its own connection with a SimpleCurrentUserProvider whose user is not set. Any
		/// failure is logged with the document id and rethrown.
		/// </summary>
		public ClLokalizacjaZagregowanaWz[] QueryAvailableDepotLocationsForDocument( int depotDocumentId ) {
			try {
				using( var connection = this.GetConnectionPostG() ) {
					var userProvider = new SimpleCurrentUserProvider();
					var repo = new DepotReleaseRepository( connection, userProvider, this );
					return repo.QueryAvailableDepotLocationsForDocument( depotDocumentId );
				}
			} catch ( Exception ex ) {
				SVLog log = new SVLog();
				log.ZapiszBlad( "QueryAvailableDepotLocationsForDocument", $"DocumentId = {depotDocumentId}", ex );
				throw;
			}
		}

		/// <summary>
		/// Releases quantity of position entryId from locationId inside one transaction and returns
		/// the amount actually released. The commit happens only if the segregation check passes.
		/// Otherwise the exception leaves the transaction uncommitted, so the release is not kept.
		/// </summary>
		public decimal PerformDepotReleaseUsingScanner( int entryId, int articleDepotId, decimal quantity, int userId, int locationId) {
			try {
				using( var connection = this.GetConnectionPostG() ) {
					using( var tran = connection.BeginTransaction() ) {
						var userProvider = new SimpleCurrentUserProvider {
							CurrentUserId = userId
						};
						var factory = new RegularLocationReleaseFactory( new DepotReleaseRepository( connection, userProvider, this ) );
						var releaseProcess = factory.Create( entryId );
						var qty = releaseProcess.Release( quantity, articleDepotId, locationId );

						// QuerySingle throws when articleDepotId has no magazyn row; that
						// exception is logged and rethrown like any other.
						var storeHouseId = connection.QuerySingle<int>(
							"select nr_magazynu from magazyn m where m.mag_id = :articleDepotId",
							new {
								articleDepotId = articleDepotId
							} );

						var checker = new EntryChecker( connection );
						if ( !checker.CanRelease( entryId, storeHouseId ) ) {
							var productIndex = connection.QuerySingle<string>( @"select prefiks_indeks 
                                      from artykul a 
                                        join pozycja p on a.art_id = p.art_id 
                                      where poz_id = :entryId", new {
								entryId = entryId
							} );

							// The second argument is the part not released. For example, with
							// quantity 10 and 7 released, the exception carries 3.
							throw new IncorrectArticleSegregationException( productIndex, quantity - qty );
						}
						tran.Commit();
						return qty;
					}
				}
			} catch ( Exception ex ) {
				SVLog log = new SVLog();
				log.ZapiszBlad( "PerformDepotReleaseUsingScanner", $"PozId = {entryId} Ilosc = {quantity}, LokalizacjaId = {locationId}", ex );
				throw;
			}
		}

		/// <summary>
		/// Runs three steps in order on the caller's connection: a scan-history row, the
		/// scanned-quantity increment, then the stock decrease. A failure in a later step throws
		/// after earlier writes, so whether they persist depends on the caller's transaction.
		/// </summary>
		internal void PerformDepotReleaseUsingScanner( int entryId, decimal quantityToRelease, int articleDepotId, int locationId, int userId, PgSqlConnection dbConnection ) {
			
			var result = this.ZapiszSkanPozycjiWydaniaWzZPolaczeniem( dbConnection, entryId, quantityToRelease, userId, locationId );

			if ( result != EWynikSkanu.SUKCES )
				throw new Exception( "Nie udało się zapisać historii skanowania pozycji" );


			this.ZapiszIloscZeskanowanaNaPozycji( entryId, quantityToRelease, dbConnection );

			var depotReleaseResult = this.DecreaseLocationStock( dbConnection, articleDepotId, locationId, quantityToRelease, userId );
			// Only the two failure results throw; SUKCES and any other value fall through without
			// error.
			switch ( depotReleaseResult ) {
				case EWynikSkanu.BRAK_ILOSCI_NA_LOKALIZACJI_W_SYSTEMIE:
					throw new BusinessLogicException( "Brak ilości na lokalizacji w systemie!" );
				case EWynikSkanu.BLAD:
					throw new Exception( "Nie udało się zaktualizować ilości na lokalizacji" );
			}
		}

		/// <summary>
		/// Adds one row to the scan history with the current timestamp; a null lokalizacjaId is
		/// stored as null. Errors are logged and turned into BLAD instead of being thrown.
		/// </summary>
		public EWynikSkanu ZapiszSkanPozycjiWydaniaWzZPolaczeniem(PgSqlConnection polaczenie, int pozId, decimal ilosc, int uzytId, int? lokalizacjaId = null)
		{
			try
			{
				polaczenie.Execute(@"insert into wydanie_wz_poz_term_skan (poz_id, ilosc, data_skanu, uzyt_id, lokalizacja_id)
				VALUES (:pozId, :ilosc, current_timestamp, :uzytId, :lokalizacjaId)", new
				{
					pozId = pozId,
					ilosc = ilosc,
					uzytId = uzytId,
					lokalizacjaId = lokalizacjaId,
				});
				return EWynikSkanu.SUKCES;
			}
			catch (Exception ex)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("ZapiszSkanPozycjiWydaniaWz", string.Format("PozId={0} ilosc = {1}, lokalizacjaId = {2}", pozId, ilosc, lokalizacjaId), ex);
				return EWynikSkanu.BLAD;
			}
		}

		/// <summary>
		/// Adds ilosc to the position's running scanned total. The row count is not checked, so an
		/// unknown pozId changes nothing, and exceptions propagate to the caller.
		/// </summary>
		internal void ZapiszIloscZeskanowanaNaPozycji( int pozId, decimal ilosc, PgSqlConnection conn ) {

			conn.Execute( "update pozycja set ilosc_zeskanowana = ilosc_zeskanowana + :ilosc where poz_id = :pozId", new {
				ilosc = ilosc,
				pozId = pozId
			} );
		}

		/// <summary>
		/// Lowers the stock of one location by ilosc after checking that the stock would not go
		/// below zero. With stock 5, ilosc 3 leaves 2, while ilosc 6 returns
		/// BRAK_ILOSCI_NA_LOKALIZACJI_W_SYSTEMIE. A negative ilosc always passes the check and
		/// raises the stock, which the transfer below uses to give back an excess.
		/// </summary>
		public EWynikSkanu DecreaseLocationStock( PgSqlConnection polaczenie, int magId, int lokalizacjaId, decimal ilosc, int userId ) {
			
			int artId = 0;
			decimal stanCalkowity = 0;
			int locationId = 0;

			#region POBIERANIE ARTYKULU Z MAG_LOKALCIA

			using( var cmd2 = new PgSqlCommand( "SELECT * FROM mag_lokalizacja  WHERE  mag_id =:magId AND lokalizacja_id = :lokalizacjaId", polaczenie ) ) {
				cmd2.Parameters.Add( "magId", magId );
				cmd2.Parameters.Add( "lokalizacjaId", lokalizacjaId );
				using( var reader = cmd2.ExecuteReader() ) {
					// When no row matches, artId and stanCalkowity stay 0, so any positive ilosc
					// is reported as a shortage. When several rows match, the last one read wins.
					while( reader is not null && reader.Read() ) {
						// Values are parsed from their string form. A null column becomes an empty
						// string, TryParse fails, and the variable is set to 0.
						int.TryParse( Convert.ToString( reader["art_id"] ), out artId );
						decimal.TryParse( Convert.ToString( reader["stan_calkowity"] ), out stanCalkowity );
						// locationId is this location when it is the article's default; otherwise
						// it is looked up from the article's default location.
						locationId = reader["domyslna"].ToString() == "T" ? lokalizacjaId : ZwrocDomyslnaLokalizacjeArtykulu( artId );
					}
					if( stanCalkowity - ilosc < 0 )
						return EWynikSkanu.BRAK_ILOSCI_NA_LOKALIZACJI_W_SYSTEMIE;
				}
			}
			#endregion

			#region UPDATE

			using( var cmd = new PgSqlCommand( "update mag_lokalizacja set stan_calkowity = stan_calkowity - :ilosc where mag_id =:magId and lokalizacja_id = :lokalizacjaId", polaczenie ) ) {
				cmd.Parameters.Add( "ilosc", ilosc );
				cmd.Parameters.Add( "magId", magId );
				cmd.Parameters.Add( "lokalizacjaId", lokalizacjaId );

				// The history entry is written before the update runs, with the old stock and the
				// stock computed from the read, stanCalkowity - ilosc. It stays on the connection
				// even if the update then returns BLAD.
				this.hl.SaveHistoryOfArticlesLocalizationAndCount( polaczenie, artId, magId, userId, lokalizacjaId, locationId, stanCalkowity, stanCalkowity - ilosc, DateTime.Now, LocationHistoryStatus.Default );

				try {
					cmd.ExecuteNonQuery();
				} catch( Exception ex ) {
					SVLog log = new SVLog();
					log.ZapiszBlad( "AktualizujIloscNaLokalizacji", String.Format( "MagId = {0}, LokalizacjaId = {1}, Ilosc ={2} ", magId, lokalizacjaId, ilosc ), ex );
					return EWynikSkanu.BLAD;
				}
			}
			#endregion
			return EWynikSkanu.SUKCES;
		}

		/// <summary>
		/// Same increment as ZapiszIloscZeskanowanaNaPozycji, but errors are logged and returned as
		/// BLAD instead of thrown.
		/// </summary>
		public EWynikSkanu AktualizujIloscZeskanowanaNaPozycji( PgSqlConnection polaczenie, int pozId, decimal ilosc ) {
			try {
				this.ZapiszIloscZeskanowanaNaPozycji( pozId, ilosc, polaczenie );
				
			} catch( Exception ex ) {
				SVLog log = new SVLog();
				log.ZapiszBlad( "AktualizujIloscZeskanowanaNaPozycji", String.Format( "PozId = {0}, Ilosc = {1}", pozId, ilosc ), ex );
				return EWynikSkanu.BLAD;
			}
			return EWynikSkanu.SUKCES;
		}

		#region Lokalizacja

		/// <summary>
		/// Returns null when the location id is not in s_lokalizacja.
		/// </summary>
		public ClLokalizacja ZwrocDaneLokalizacjiTerminal(int lokalizacjaId)
		{
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			{
				return ZwrocDaneLokalizacjiTerminalPrv(lokalizacjaId, polaczenie);
			}
		}

		/// <summary>
		/// Static and connection-bound so callers that already hold a connection can reuse it. The
		/// comis flags map "T" to true and anything else to false.
		/// </summary>
		static ClLokalizacja ZwrocDaneLokalizacjiTerminalPrv(int lokalizacjaId, PgSqlConnection polaczenie)
		{
			using (PgSqlCommand cmd = new PgSqlCommand(
				@"select 
				    lokalizacja_id, nazwa, opis, kolejnosc, lada, komis, komis_temp				
				from 
					s_lokalizacja 
				where 
					lokalizacja_id = :lokalizacjaId", polaczenie))
			{
				cmd.Parameters.Add(":lokalizacjaId", lokalizacjaId);
				using (PgSqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
						return null;
					return new ClLokalizacja()
					{
						LokalizacjaId = dr.GetInt(0),
						Nazwa = dr.GetString(1),
						Opis = dr.GetString(2),
						Kolejnosc = dr.GetInt(3),
						Lada = dr.GetString(4) == "T",
						Komis = dr.GetString(5) == "T",
						KomisTemp = dr.GetString(6) == "T",
					};
				}
			}
		}

		/// <summary>
		/// Returns the stock of the article's counter location (lada = 'T') in warehouse
		/// nr_magazynu, or 0 when it has none. If several counter locations match, only the first
		/// row read is used.
		/// </summary>
		public decimal ZwrocStanNaLadzie(int art_id, int nr_magazynu)
		{
			decimal stan_lady = 0;

			using (var conn = GetConnectionPostG())
			{
				var query = @"select coalesce(ml.stan_calkowity,0) as stan_lady from mag_lokalizacja ml, magazyn m, s_lokalizacja sl
													where ml.mag_id=m.mag_id and
														ml.lokalizacja_id=sl.lokalizacja_id and
														sl.lada='T' and
														m.art_id=:artid and
														m.nr_magazynu=:nrmag";
				var command = new PgSqlCommand(query, conn);
				command.Parameters.Add("artid", art_id);
				command.Parameters.Add("nrmag", nr_magazynu);

				using (var dr = command.ExecuteReader())
				{
					if (dr.HasRows)
					{
						dr.Read();
						stan_lady = dr["stan_lady"].ToDecimal();
					}
				}
			}

			return stan_lady;
		}

		/// <summary>
		/// True only when the domyslna value returned first for the article's counter location is
		/// "T".
		/// </summary>
		public bool SprawdzCzyLadaDomyslna(int art_id, int nr_magazynu)
		{
			using (var conn = GetConnectionPostG())
			{
				var query = @"select ml.domyslna from s_lokalizacja sl, mag_lokalizacja ml, magazyn m
													where sl.lokalizacja_id=ml.lokalizacja_id and m.mag_id=ml.mag_id and m.art_id=:artid and m.nr_magazynu=:nrmag and sl.lada='T'";
				var command = new PgSqlCommand(query, conn)
				{
					Parameters =
					{
						{"artid", art_id},
						{"nrmag", nr_magazynu},
					}
				};

				var obj = command.ExecuteScalar();
				if (obj.IsNotEmpty() && obj.ToString() == "T")
					return true;
				return false;
			}
		}

		/// <summary>
		/// Counts how many locations the article is assigned to in the given warehouse.
		/// </summary>
		public int ZwrocIleLokalizacji(int artId, int nrMagazynu)
		{
			using (var conn = GetConnectionPostG())
			{
				var query = @"select count(1) from s_lokalizacja sl, mag_lokalizacja ml, magazyn m
													where sl.lokalizacja_id=ml.lokalizacja_id and m.mag_id=ml.mag_id and m.art_id=:artid and m.nr_magazynu=:nrmag ";
				using (var command = new PgSqlCommand(query, conn))
				{
					command.Parameters.Add("artid", artId);
					command.Parameters.Add("nrmag", nrMagazynu);
					using (var dr = command.ExecuteReader())
					{
						if (!dr.Read())
							return 0;
						return dr.GetInt(0);
					}
				}
			}
		}

		/// <summary>
		/// Moves quantity from the source location to the destination inside one transaction and
		/// returns the part that did not fit. The source is first lowered by the full quantity. Any
		/// excess reported by the assignment is then added back by passing its negative. For
		/// example, moving 10 with an excess of 2 leaves the source lower by 8.
		/// </summary>
		public decimal TransferStockBetweenLocations(int articleDepotId, int sourceLocationId, int destinationLocationId, decimal quantity, int userId) {
			try {
				using( var connection = this.GetConnectionPostG() ) {
					using( var tran = connection.BeginTransaction() ) {
						var sourceLocation = this.ZwrocDaneLokalizacjiArtykuluTerminal( connection, articleDepotId, sourceLocationId );
						// This gives a readable message naming the location; DecreaseLocationStock
						// repeats its own stock check just after.
						if ( sourceLocation.StanCalkowity < quantity )
							throw new BusinessLogicException( $"Na lokalizacji źródłowej [{sourceLocation.Nazwa}] nie ma wystarczajacej ilości do migracji - stan całkowity [{sourceLocation.StanCalkowity}]." );

						var result = this.DecreaseLocationStock( connection, articleDepotId, sourceLocationId, quantity, userId );
						if ( result != EWynikSkanu.SUKCES )
							throw new InvalidOperationException( "Nie udało się pomniejszyć stanu lokalizacji źródłowej [" + sourceLocation.Nazwa + "]. Skontaktuj się z administratorem!" );


						var excessQty = this.AssignArticleLocationWithoutLocationQuantityLimitCheck( destinationLocationId, articleDepotId, quantity, userId, connection, sourceLocationId );

						if ( excessQty > decimal.Zero ) {
							// Passing -excessQty makes stan - ilosc larger than stan, so the
							// shortage check passes and the stock is raised.
							result = this.DecreaseLocationStock( connection, articleDepotId, sourceLocationId, -excessQty, userId );
							if ( result != EWynikSkanu.SUKCES )
								throw new InvalidOperationException( "Nie udało się zwrócić nadmiaru na lokalizację źródłową [" + sourceLocation.Nazwa + "]. Skontaktuj się z administratorem!" );
						}

						tran.Commit();
						return excessQty;
					}
				}
			} catch ( Exception ex ) {
				SVLog log = new SVLog();
				log.ZapiszBlad( "TransferStockBetweenLocations", $"articleDepotId ={articleDepotId}, sourceLocationId = {sourceLocationId}, destinationLocationId = {destinationLocationId}", ex );
				throw;
			}
		}

		/// <summary>
		/// Overwrites the stock with an absolute value rather than a difference, and runs without a
		/// transaction. Only after that, article and location ids are read back through ref
		/// parameters, and the history entry records the new stock.
		/// </summary>
		public void ZapiszNowyStanLokalizacji(int magId, int lokalizacjaId, decimal stan, int userId)
		{
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			using (PgSqlCommand cmd = new PgSqlCommand(@"update mag_lokalizacja set stan_calkowity = :stan where  lokalizacja_id = :lokId and mag_id = :magId", polaczenie))
			{
				cmd.Parameters.Add("lokId", lokalizacjaId);
				cmd.Parameters.Add("magId", magId);
				cmd.Parameters.Add("stan", stan);

				cmd.ExecuteNonQuery();

				int artId = 0, locationId = 0;
				HistoriaLokalizacji histortyLokalizacji = new HistoriaLokalizacji();
				histortyLokalizacji.PobierzLokalizacjeZHistorii(polaczenie, magId, lokalizacjaId, ref artId, ref locationId);

				histortyLokalizacji.SaveHistoryOfArticlesLocalization(polaczenie, artId, magId, userId, lokalizacjaId, stan, locationId);
			}
		}

		/// <summary>
		/// Inserts a location with opis equal to nazwa, kolejnosc 1 and every flag 'N'. When asked,
		/// it also generates its barcode in the same transaction. Any failure rolls back, is logged
		/// and returns 0, so 0 means nothing was saved.
		/// </summary>
		public int ZapiszLokalizacje(string nazwa, int nrMagazynu, bool generujKodKreskowy)
		{
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			{
				PgSqlTransaction transakcja = polaczenie.BeginTransaction();
				try
				{
					using (PgSqlCommand cmd = new PgSqlCommand(@"insert into s_lokalizacja(nr_magazynu, nazwa, opis, kolejnosc, komis, lada, zwroty) values(:nrmagazynu, :nazwa, :nazwa, 1, 'N', 'N', 'N') returning lokalizacja_id", polaczenie))
					{
						cmd.Parameters.Add("nrmagazynu", nrMagazynu);
						cmd.Parameters.Add("nazwa", nazwa);

						int idLokalizacji = cmd.ExecuteScalar().ToInt();
						if (generujKodKreskowy)
							GenerujKodKreskowyLokalizacji(polaczenie, idLokalizacji);
						transakcja.Commit();
						return idLokalizacji;
					}
				}
				catch (Exception ex)
				{
					transakcja.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszLokalizacje", String.Format("nazwa = {0}, nr_magazynu = {1}", nazwa, nrMagazynu), ex);
					return 0;
				}
			}
		}

		/// <summary>Saves a location in the dictionary on the caller's connection and returns its new lokalizacja_id; flags are 'T'/'N'.</summary>
		public int ZapiszLokalizacjePrzeniesienie(PgSqlConnection polaczenie, int kolejnosc, string nazwa, string opis, int nrMagazynu, string komis, string lada, string zwroty, string komisTemp)
		{
			// The flag strings are stored exactly as passed; nothing here checks that they are 'T'
			// or 'N'.
			using (PgSqlCommand cmd = new PgSqlCommand(@"insert into s_lokalizacja(nr_magazynu, nazwa, opis, kolejnosc, komis, lada, zwroty, komis_temp) values(:nrMagazynu, :nazwa, :opis, :kolejnosc, :komis, :lada, :zwroty, :komisTemp) returning lokalizacja_id", polaczenie))
			{
				cmd.Parameters.Add("nrMagazynu", nrMagazynu);
				cmd.Parameters.Add("nazwa", nazwa);
				cmd.Parameters.Add("opis", opis);
				cmd.Parameters.Add("kolejnosc", kolejnosc);
				cmd.Parameters.Add("komis", komis);
				cmd.Parameters.Add("lada", lada);
				cmd.Parameters.Add("zwroty", zwroty);
				cmd.Parameters.Add("komisTemp", komisTemp);
				return cmd.ExecuteScalar().ToInt();
			}
		}

		/// <summary>"prefiks|indeks" of the article whose barcode (bare or with its type in front, e.g. "MP123") is kod; "|" when none is.</summary>
		public string WeryfikujKodArtykulu(string kod, PgSqlConnection polaczenie)
		{
			// When one barcode row matches bare and another matches with its type in front, the
			// ORDER BY puts the bare match first and limit 1 keeps it.
			var art = polaczenie.QueryFirstOrDefault(@"select a.prefiks, a.indeks from artykul a join artykul_kodkreskowy k on k.art_id = a.art_id
				where k.kod_kreskowy = :kod or (k.typ || k.kod_kreskowy) = :kod order by case when k.kod_kreskowy = :kod then 0 else 1 end limit 1", new { kod });
			return art == null ? "|" : art.prefiks + "|" + art.indeks;
		}

		public void ZapiszKodKreskowyLokalizacji(PgSqlConnection polaczenie, int lokalizacjaId, String kodKrekowy)
		{
			using (PgSqlCommand cmd = new PgSqlCommand(@"update s_lokalizacja set kod_kreskowy = :kodKreskowy where lokalizacja_id = :lokId", polaczenie))
			{
				cmd.Parameters.Add("lokId", lokalizacjaId);
				cmd.Parameters.Add("kodKreskowy", kodKrekowy);

				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Wydanie WZ

		/// <summary>
		/// Looks the code up both as the warehouse code and as the kod_sp code. The union drops
		/// duplicates, and ExecuteScalar takes the first row. Returns -1 when neither column
		/// matches.
		/// </summary>
		public int ZwrocDokmagIdWzNaPodstawieKoduKreskowego(string kodKreskowy)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				using (PgSqlCommand command = new PgSqlCommand(@"select dokmag_id from magazyn_wydanie where kod_mag = :kodKreskowy
                union
	            select dokmag_id from magazyn_wydanie where kod_sp = :kodKreskowy ", conn))
				{
					command.Parameters.Add("kodKreskowy", kodKreskowy);
					object result = command.ExecuteScalar();
					if (result == null || result == DBNull.Value)
						return -1;
					else
						return result.ToInt();
				}
			}
		}

		public bool CzyObslugaTerminalowaAktywna(int nr_magazynu)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				return CzyObslugaTerminalowaAktywna(nr_magazynu, conn);
			}
		}

		/// <summary>
		/// True only when the warehouse row exists with obsluga_terminali = 'T'. Any exception,
		/// including several matching rows for QuerySingleOrDefault, is logged and gives false.
		/// </summary>
		public bool CzyObslugaTerminalowaAktywna(int nr_magazynu, PgSqlConnection db)
		{
			try
			{
				var obsluga_terminali = db.QuerySingleOrDefault<int?>(
					@"select 1 from s_magazyn where nr_magazynu = :StorageId and obsluga_terminali = 'T'",
					new
					{
						StorageId = nr_magazynu
					});

				return obsluga_terminali == 1;
			}
			catch (Exception ex)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("CzyObslugaTerminalowaAktywna", String.Format("Wystąpił błąd podczas próby sprawdzenia obsługi terminali w magazynie {0}", nr_magazynu), ex);
			}
			return false;
		}

		/// <summary>
		/// True when the warehouse has at least one location other than IDLocation flagged
		/// zwrot_tymcz = 'T'; count always yields one row to read.
		/// </summary>
		public bool CheckIfReturnStoreHouseIsDefined(int storeHouse, int IDLocation)
		{
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			{
				using (PgSqlCommand command = new PgSqlCommand(@"select Count(1) from s_lokalizacja where 
				nr_magazynu = :nrMagazynu and zwrot_tymcz = 'T' and lokalizacja_id <> :lokalizacjaId	", polaczenie))
				{
					command.Parameters.Add("nrMagazynu", storeHouse);
					command.Parameters.Add("lokalizacjaId", IDLocation);
					using (PgSqlDataReader dr = command.ExecuteReader())
					{
						dr.Read();
						return dr.GetInt(0) > 0;
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Reads a column by name as a string; a DBNull value becomes an empty string.
		/// </summary>
		private String GetValue(PgSqlDataReader dr, String columnName)
		{
			return dr.GetValue(dr.GetOrdinal(columnName)).ToString();
		}

		/// <summary>
		/// Deletes the lock row instead of only clearing the user, and returns the number of rows
		/// removed. A row whose obsluzono is 'T' is kept. A row whose obsluzono is NULL is also
		/// kept, since the != comparison is not true for NULL.
		/// </summary>
		public int OdblokujWZNaTerminal(int dokmagId)
		{
			const string q = @"delete from wydanie_wz_blokada where dokmag_id=:dmid and obsluzono != 'T'";
			using (var conn = GetConnectionPostG())
				return conn.Execute(q, new
				{
					dmid = dokmagId
				});
		}


	}
}
