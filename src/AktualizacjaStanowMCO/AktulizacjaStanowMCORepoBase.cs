/*
 * Keeps a stock snapshot in PostgreSQL and finds the rows that changed since the last one. Each
 * run builds oferta_stany_tmp from the mbiz tables and sets negative stock to zero. It then writes
 * new or changed rows into oferta_stany_wyslane by comparing against the baseline oferta_stany.
 * Renaming tmp to oferta_stany makes the snapshot the next baseline. AktulizacjaStanowMCORepo does
 * all of this in one call, while AktulizacjaStanowMCORepoGuid moves the baseline only when
 * ResetWhenGiudOK runs.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.AktualizacjaStanowMCO
{
    public class AktulizacjaStanowMCORepoBase : SVDBManager
    {
        /// <summary>
        /// The table is created only if missing, so the first run gets an empty baseline; mag_id is
        /// the key the diff joins on.
        /// </summary>
        internal string creat_oferta_stany =@"CREATE TABLE IF NOT EXISTS oferta_stany(
										  mag_id numeric NOT NULL,
										  art_id numeric NOT NULL,
										  prefiks varchar(5) NOT NULL,
										  indeks varchar(50) NOT NULL,
										  stan numeric,
										  magazyn varchar(50),
										  data_stanu TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
										  PRIMARY KEY(mag_id))";

        /// <summary>
        /// stan is stan_calkowity minus stan_wz minus stan_rezerwacji, for example 10 - 3 - 2 = 5.
        /// Rows with a blank nr_cyvedor or skrot_katalog are left out. This is a plain CREATE
        /// TABLE, so it fails while oferta_stany_tmp still exists.
        /// </summary>
        internal string creat_oferta_stany_tmp = @"create table oferta_stany_tmp as select m.mag_id, a.art_id, a.prefiks, a.indeks, stan_calkowity - stan_wz - stan_rezerwacji as stan, sf.skrot_katalog as magazyn, CURRENT_TIMESTAMP as now
											from mbiz.artykul a, mbiz.magazyn m, mbiz.s_magazyn ms, mbiz.s_filia sf where
												a.art_id = m.art_id and
												m.nr_magazynu = ms.nr_magazynu and  
												sf.filia_id = ms.filia_id and 
												ms.glowny_dla_filii = 'T' and 
												ms.do_sprzedazy_online = 'T' and
												a.rodzaj = 'T' and
												coalesce(TRIM(a.nr_cyvedor), '') <>'' and
												coalesce(TRIM(sf.skrot_katalog), '') <>''";

        internal string drop_table_oferta_stany_wyslane = @"drop table if exists oferta_stany_wyslane cascade";

        /// <summary>
        /// A tmp row is kept when its mag_id is absent from the baseline or its stan differs: a
        /// baseline of 4 with a new 4 is skipped, and a new 6 is kept.
        /// </summary>
        internal string create_table_oferta_stany_wyslane = @"create table oferta_stany_wyslane as select ot.mag_id, ot.art_id, ot.prefiks, ot.indeks, ot.stan,ot.magazyn, CURRENT_TIMESTAMP as now
													from oferta_stany_tmp ot left outer join oferta_stany o on ot.mag_id = o.mag_id
													where(o.mag_id is null or(o.mag_id is not null  and  ot.stan <> o.stan))";

        internal string drop_table_oferta_stany = @"drop table if exists oferta_stany cascade";

        internal string drop_table_oferta_stany_tmp = @"drop table if exists oferta_stany_tmp cascade";

        internal string rename_table_oferta_stany = @"ALTER TABLE oferta_stany_tmp RENAME TO oferta_stany";

        /// <summary>
        /// This runs before the diff, so 5 - 3 - 4 = -2 is stored and compared as 0.
        /// </summary>
        internal string zerujUjemne = @"update oferta_stany_tmp set stan = 0 where stan < 0";

        /// <summary>
        /// This is used when the baseline is empty: every row with positive stan is sent, and zero
        /// rows are not.
        /// </summary>
        internal string create_table_oferta_stany_wyslane_init = @"create table mbiz.oferta_stany_wyslane as select ot.mag_id, ot.art_id, ot.prefiks, ot.indeks, ot.stan, ot.magazyn, CURRENT_TIMESTAMP as now
														from mbiz.oferta_stany_tmp ot where stan > 0";

        /// <summary>
        /// Drops the baseline and the snapshot, so the next run recreates an empty baseline and
        /// takes the full-send path.
        /// </summary>
        public void FullReset()
        {
            using (var connection = GetConnectionPostG())
            {
                connection.Execute(drop_table_oferta_stany);
                connection.Execute(drop_table_oferta_stany_tmp);
            }
        }

        /// <summary>
        /// Dropping only the baseline makes the next diff send all positive stock.
        /// </summary>
        public void ResetujWyslaneDane()
        {
            using (var connection = GetConnectionPostG())
            {
                connection.Execute(drop_table_oferta_stany);
            }
        }

        public List<OfertaMCO> ZwrocDaneDoAktualizacji()
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    // cyvedor joins prefiks and indeks, and Dapper maps the columns to OfertaMCO
                    // properties by name.
                    string query = @"select prefiks || indeks as cyvedor, stan, magazyn, now from oferta_stany_wyslane";
                    return connection.Query<OfertaMCO>(query, buffered: true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd pobierania danych[" + ex.Message + "]");
            }
        }
    }

    public class AktulizacjaStanowMCORepo : AktulizacjaStanowMCORepoBase
    {
        /// <summary>
        /// Builds the diff and promotes the snapshot to baseline in one go. The steps run without a
        /// transaction; on failure, FullReset drops both tables and the error is rethrown with only
        /// its message kept.
        /// </summary>
        public void AktualizujDane()
        {

            try
            {
                using (var connection = GetConnectionPostG())
                {
                    connection.Execute(creat_oferta_stany);

                    connection.Execute(creat_oferta_stany_tmp);

                    connection.Execute(zerujUjemne);

                    // This is dropped first because CREATE TABLE AS fails when the table already
                    // exists.
                    connection.Execute(drop_table_oferta_stany_wyslane);

                    if (connection.QuerySingleOrDefault<int>("select count(1) from oferta_stany") == 0)
                        connection.Execute(create_table_oferta_stany_wyslane_init);
                    else
                        connection.Execute(create_table_oferta_stany_wyslane);

                    connection.Execute(drop_table_oferta_stany);
                    connection.Execute(rename_table_oferta_stany);
                }
            }
            catch (Exception ex)
            {
                FullReset();
                throw new Exception("Błąd generowania danych [" + ex.Message + "]");
            }
        }
    }

    public class AktulizacjaStanowMCORepoGuid : AktulizacjaStanowMCORepoBase
    {
        /// <summary>
        /// All rows share the CURRENT_TIMESTAMP of the statement that created them, so DISTINCT
        /// yields one value; an empty table gives DateTime.MinValue.
        /// </summary>
        public DateTime GetLastChangeDate()
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    string query = @"select distinct now from oferta_stany_wyslane";
                    return connection.QuerySingleOrDefault<DateTime>(query);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd pobierania danych[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// This is the second step after PrepareForSend: the pending snapshot replaces the
        /// baseline, so the next diff starts from it.
        /// </summary>
        public void ResetWhenGiudOK()
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    connection.Execute(drop_table_oferta_stany);
                    connection.Execute(rename_table_oferta_stany);
                }
            }
            catch (Exception ex)
            {
                FullReset();
                throw new Exception("Błąd generowania danych [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Discards the pending snapshot and keeps the old baseline, so the next PrepareForSend
        /// reports the same changes again, plus any newer ones.
        /// </summary>
        public void ResetWhenGiudoNotOK()
        {

            try
            {
                using (var connection = GetConnectionPostG())
                    connection.Execute(drop_table_oferta_stany_tmp);
            }
            catch (Exception ex)
            {
                FullReset();
                throw new Exception("Błąd generowania danych [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Same steps as AktualizujDane, but oferta_stany_tmp is left in place. One of the two
        /// Reset methods must run before the next call, or creating the snapshot fails and
        /// FullReset clears both tables.
        /// </summary>
        public void PrepareForSend()
        {
            try
            {
                using (var connection = GetConnectionPostG())
                {
                    connection.Execute(creat_oferta_stany);

                    connection.Execute(creat_oferta_stany_tmp);

                    connection.Execute(zerujUjemne);

                    connection.Execute(drop_table_oferta_stany_wyslane);

                    if (connection.QuerySingleOrDefault<int>("select count(1) from oferta_stany") == 0)
                        connection.Execute(create_table_oferta_stany_wyslane_init);
                    else
                        connection.Execute(create_table_oferta_stany_wyslane);
                }
            }
            catch (Exception ex)
            {
                FullReset();
                throw new Exception("Błąd generowania danych [" + ex.Message + "]");
            }
        }
    }
}
