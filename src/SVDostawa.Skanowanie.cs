/*
 * Records scans of delivered articles against delivery positions in PostgreSQL and maintains the
 * data that depends on them. SkanujPozycjeDostawy resolves the article and spreads the scanned
 * quantity over the delivery's open positions. It hands each part to the private
 * ZapiszSkanowaniePozycji, which books stock to a default location, inserts a scan row and
 * recomputes the scanned totals of the position and its parent. Methods without a connection
 * parameter open their own connection, while those taking a PgSqlConnection leave commit and
 * rollback to their caller. Other methods mark or unmark a delivery as checked, delete single
 * scans, list shortages, surpluses and scan history, and derive sale prices from a margin.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Devart.Data.PostgreSql;
using System.Security.Cryptography;
using System.Data.Common;
using SelroTro.Ogolne;
using Dapper;
using GALBEVIA.Integrations.BaseLinker.Common;
using System.Linq;

namespace SelroTro.MotoDB
{
    public partial class SVDostawa : SVDBManager
    {
        /// <summary>
        /// Books a scanned quantity of one article into a delivery's open positions and returns a
        /// string array whose shape tells the outcome. It returns {"-2","-2"} when no prefix or
        /// index could be resolved, {artId, "-1"} when the article has no matching position,
        /// {artId, quantity} after a successful booking, and a single error text when anything
        /// throws. The scan writes go through the connection opened here and are committed or
        /// rolled back together.
        /// </summary>
        public String[] SkanujPozycjeDostawy(string prefiks, string indeks, string kodKreskowy, decimal iloscSkanowana, int dostawaId, int magUzytId, int sposob_podsumowania, bool komis, bool potwierdzDokument)
        {
            using var polaczenie = GetConnectionPostG();
            var sqlTran = polaczenie.BeginTransaction();
            try
            {
                var prefiksSkanu = "";
                var indeksSkanu = "";
                // Scan marker stored with each scan row: 'K' when the article came from a barcode,
                // 'R' when prefix and index were given directly.
                var znacznikSkan = 'N';

                if (kodKreskowy != "")
                {
                    SVMagazyn svMagazyn = new SVMagazyn();
                    var prefiksIIndeks = svMagazyn.WeryfikujKodArtykulu(kodKreskowy, polaczenie);
                    // WeryfikujKodArtykulu returns prefix and index joined by '|'. A result
                    // without '|' makes the [1] index throw, which lands in the catch and yields
                    // "BŁĄD".
                    prefiksSkanu = prefiksIIndeks.Split('|')[0];
                    indeksSkanu = prefiksIIndeks.Split('|')[1];
                    znacznikSkan = 'K';
                }
                else
                {
                    prefiksSkanu = prefiks;
                    indeksSkanu = indeks;
                    znacznikSkan = 'R';
                }

                SVArtykul sVArtykul = new SVArtykul();
                int artId = sVArtykul.ZwrocArtykulIdMBIZ(prefiksSkanu, indeksSkanu);

                // This check comes after the article lookup, so ZwrocArtykulIdMBIZ is also called
                // with empty values, but the early return happens before any write.
                if (prefiksSkanu.Length == 0 || indeksSkanu.Length == 0)
                {
                    return new string[] { "-2", "-2" };
                }

                // Only positions of this delivery and article whose status is not 'S' are loaded.
                // There is no ORDER BY, so open quantities are filled in whatever order the
                // database returns.
                string sql = @"select p.poz_id , p.ilosc, ilosc_w_dostawie from pozycja p  
                                where doksp_id = :doksp_id 
                                and p.status <> 'S' 
                                and art_id = :aid";

                PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
                command.Parameters.AddWithValue("doksp_id", dostawaId);
                command.Parameters.AddWithValue("aid", artId);
                
                // pozycje ends as the poz_id of the last row read, or zero if there are none, and
                // that position later receives any excess. zeskanowanaIlosc starts as the full
                // scanned amount and becomes the second returned value.
                var pozycje = 0;
                var zeskanowanoW = 0.0m;
                var doSkanowania=0.0m;
                var ilosc_w_dostawie_suma = 0.0m;

                var zeskanowanaIlosc = iloscSkanowana;

                DataSet dataSet = new System.Data.DataSet();
                var dataAdapter = new PgSqlDataAdapter(command);
                dataAdapter.Fill(dataSet);


                // Fills each position's gap up to its ordered quantity. Example: scanning 10
                // against positions (ordered 4, scanned 1), (5, 5) and (6, 0). The first gets 3,
                // leaving 7; the second is skipped as full; the third gets 6, leaving 1, and the
                // loop ends with that 1 still to place.
                foreach (DataRow poz in dataSet.Tables[0].Rows)
                {
                    pozycje = poz["poz_id"].ToInt();
                    doSkanowania = poz["ilosc"].ToDecimal();
                    zeskanowanoW = poz["ilosc_w_dostawie"].ToDecimal();
                    ilosc_w_dostawie_suma += zeskanowanoW;
                    
                    if (doSkanowania > zeskanowanoW)
                    {
                        zeskanowanaIlosc = Math.Min(doSkanowania - zeskanowanoW, iloscSkanowana);
                        ZapiszSkanowaniePozycji(pozycje, zeskanowanaIlosc, znacznikSkan, magUzytId, komis, polaczenie);
                        iloscSkanowana -= zeskanowanaIlosc;
                        // Once the amount is fully placed the remaining rows are not read, so
                        // pozycje stays on the position that took the last chunk.
                        if (iloscSkanowana == 0.0m)
                            break;
                    }
                }
                
                // Zero here means the query returned no rows. The commit has nothing to write, and
                // "-1" tells the caller the article is not on this delivery.
                if (pozycje == 0)
                {
                    sqlTran.Commit();
                    return new string[] { artId.ToString(), "-1" };
                }
                
                // Dodanie pozycji, jeżeli wskanowana ilość przekracza ilość w dostawie
                if(iloscSkanowana > 0)
                {
                    // Whatever exceeds all open quantities is added as an extra scan on pozycje,
                    // the last position read. In the example above the leftover 1 goes to the
                    // third position, raising its scanned total to 7 against an ordered 6.
                    ZapiszSkanowaniePozycji(pozycje, iloscSkanowana, znacznikSkan, magUzytId, komis, polaczenie);
                }
                
                // mbiz-4328 Sprawdzenie, czy wszystkie pozycje są w 100% zeskanowane
                // jeżeli tak i wybrano opcję potwierdzenia skanowanie to przypisz potwierdzenia
                if (potwierdzDokument && SprawdzStatusSkanowaniaDostawy(dostawaId, polaczenie))
                {
                    // This overload opens its own connection and transaction and commits
                    // independently of sqlTran. Its false result on failure is ignored, so a
                    // failed marking does not undo the scan.
                    UstawZnacznikSprawdzonejDostawy(dostawaId, magUzytId, "M", "");
                }

                sqlTran.Commit();

                // The second element is the amount from the loop's last booking, not the total, so
                // in the example it is "6". If the loop wrote nothing, for instance because all
                // positions were already full, it is the original scanned quantity, which went
                // entirely to the excess booking.
                return new string[] { artId.ToString(), zeskanowanaIlosc.ToString()};
            }
            catch (Exception e )
            {
                sqlTran.Rollback();
                // Only the location error raised by ZapiszSkanowaniePozycji is passed through by
                // name; every other failure is reported as "BŁĄD". The single-element array
                // distinguishes errors from the two-element success results.
                string komunikat = e.Message == "Brak_lokalizacji" ? e.Message : "BŁĄD";
                return new string[] {komunikat};
            }
        }

        /// <summary>
        /// Returns true when no position of the delivery still has a scanned total below its
        /// ordered quantity. ExecuteScalar gives null when the query returns no row, so a delivery
        /// with no positions also counts as complete. Unlike the scan query, positions with status
        /// 'S' are included here, and a NULL scanned total never satisfies the comparison.
        /// </summary>
        private bool SprawdzStatusSkanowaniaDostawy(int dostawaId, PgSqlConnection conn)
        {
            string sql = "select 1 from mbiz.pozycja where doksp_id = :dokspId and ilosc_w_dostawie < ilosc";

            PgSqlCommand command = new PgSqlCommand(sql, conn);
            command.Parameters.AddWithValue("dokspId", dostawaId);

            return command.ExecuteScalar() == null;
        }

        /// <summary>
        /// Standalone entry for recording one scan on a known position in its own transaction. Any
        /// exception, including the missing-location one, is swallowed and reported only as false.
        /// </summary>
        public Boolean ZapiszSkanowaniePozycji(int pozId, decimal iloscSkanowana, char znacznikSkan, int magUzytId, bool komis)
        {
            using var polaczenie = GetConnectionPostG();
            var sqlTran = polaczenie.BeginTransaction();
            try
            {
                ZapiszSkanowaniePozycji(pozId, iloscSkanowana, znacznikSkan, magUzytId, komis, polaczenie);

                sqlTran.Commit();
                return true;
            }
            catch (Exception)
            {
                sqlTran.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Reads the warehouse number stored on the position, which decides whether terminal
        /// handling applies to it.
        /// </summary>
        private int ZwrocMagazynPozycji(int pozId, PgSqlConnection polaczenie)
        {
            using var zapytanie = new PgSqlCommand("select nr_magazynu_poz from pozycja where poz_id = :pozId", polaczenie);
            zapytanie.Parameters.Add(":pozId", pozId);
                
            return zapytanie.ExecuteScalar().ToInt();
        }

        /// <summary>
        /// Records one scan: it books the quantity to the article's default location, inserts the
        /// scan row, then recomputes the scanned totals of the position and its parent. It works on
        /// the caller's connection and leaves commit and rollback to the caller.
        /// </summary>
        private void ZapiszSkanowaniePozycji(int pozId, decimal iloscSkanowana, char znacznikSkan, int magUzytId,bool komis, PgSqlConnection conn)
        {
            var lokalizacjaId = ZapiszStanLokalizacji(conn, iloscSkanowana, pozId, komis, magUzytId);
            // A missing default location is an error only for warehouses with terminal handling;
            // elsewhere the scan is still recorded with lokalizacjaId null. Throwing sends both
            // callers into their rollback branch.
            if (lokalizacjaId == null)
            {
                //Jeśli nie znaleziono lokalizacji dla tego magazynu tylko wtedy gdy ustawiono obsługę terminali
                var magazynPozycjiId = ZwrocMagazynPozycji(pozId, conn);

                SVInne svInne = new SVInne();

                if (svInne.SprawdzObslugeTerminali(conn, magazynPozycjiId))
                {
                    throw new Exception("Brak_lokalizacji");
                } 
            }
                
            string sql;
            sql =
                @"insert into dostawa_poz_skanowanie 
									(poz_id, ilosc, uzyt_mag_id, znacznik_skan, lokalizacja_id) 
									values 
									(:pozid, :il, :uzid, :znSkan, :lokalizacjaId)";

            PgSqlCommand command = new PgSqlCommand(sql, conn);
            command.Parameters.AddWithValue("pozid", pozId);
            command.Parameters.AddWithValue("il", iloscSkanowana);
            command.Parameters.AddWithValue("uzid", magUzytId);
            command.Parameters.AddWithValue("znSkan", znacznikSkan);
            command.Parameters.AddWithValue("lokalizacjaId", lokalizacjaId);

            command.ExecuteNonQuery();

            //mbiz-4145, zmiana aktualizacji IWD na nadrzedna
            sql =
                "update pozycja set ilosc_w_dostawie = (select sum(ilosc) from dostawa_poz_skanowanie where poz_id = :pid) where poz_id = :pid";
            // The position's total is recomputed from all its scan rows rather than incremented,
            // so after this step it equals the sum in dostawa_poz_skanowanie.
            PgSqlCommand command2 = new PgSqlCommand(sql, conn);
            command2.Parameters.AddWithValue("pid", pozId);
            command2.ExecuteNonQuery();
            // The parent line (reg_id) is given the sum of the scans of all its children.
            sql =
                "update pozycja set ilosc_w_dostawie = (select sum(ilosc) from dostawa_poz_skanowanie where poz_id in (select poz_id from pozycja where reg_id = (select reg_id from pozycja where poz_id = :pid))) where poz_id = (select reg_id from pozycja where poz_id =  :pid)";
            // When the position has no reg_id, the comparison with NULL matches no row and the
            // parent update changes nothing.
            command2.CommandText = sql;
            command2.ExecuteNonQuery();
        }

        /// <summary>
        /// Finds the default location (domyslna = 'T') of the position's article in the warehouse
        /// mapped from the document's branch through s_magazyn. It books the quantity there through
        /// ZapiszDostaweArtykuluDoLokalizacji and returns the location id. It returns null, without
        /// booking, when no such row exists; if several rows match, only the first one read is
        /// used.
        /// </summary>
        private int? ZapiszStanLokalizacji(PgSqlConnection polaczenie, decimal ilosc, int pozId, bool komis, int userId)
        {
            var artId = 0;
            var magId = 0;
            var lokalizacjaId = 0;
                
            using(var zapytanie = new PgSqlCommand(
                      @"select 
					p.art_id, m.mag_id, ml.lokalizacja_id
				from 
					pozycja p join dokument_sp d on 
						d.doksp_id = p.doksp_id 
					join s_magazyn s on 
						s.filia_id = d.filia_id 
					join magazyn m on 
						m.art_id = p.art_id 
						and m.nr_magazynu = s.nr_magazynu
					join mag_lokalizacja ml on 
						m.mag_id = ml.mag_id
					join s_lokalizacja sl on 
						sl.lokalizacja_id = ml.lokalizacja_id
				where 
					poz_id = :pozId and domyslna='T'", polaczenie)){
                zapytanie.Parameters.Add(":pozId", pozId);
                using var odczyt = zapytanie.ExecuteReader();
                if(!odczyt.Read())
                    return null;

                // The reader and command are disposed when this block ends, so no reader is open
                // on the connection when the booking runs.
                artId = odczyt.GetInt(0);
                magId = odczyt.GetInt(1);
                lokalizacjaId = odczyt.GetInt(2);
            }
            SVMagazyn svMagazyn = new SVMagazyn();

            svMagazyn.ZapiszDostaweArtykuluDoLokalizacji(polaczenie, lokalizacjaId, magId, ilosc, artId, userId);

            return lokalizacjaId;
        }

        /// <summary>
        /// Returns poz_id and scanned total for every position of the article in the delivery,
        /// without the status filter used when scanning.
        /// </summary>
        public DataTable AktualizujListeZeskanowanychPozycjiDostawy(int artId, int dostId)
        {
            using var polaczenie = GetConnectionPostG();
            string sql =
                "select poz_id, ilosc_w_dostawie from pozycja where art_id = :aid and doksp_id = :did";
            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("aid", artId);
            command.Parameters.AddWithValue("did", dostId);

            PgSqlDataAdapter adapter = new PgSqlDataAdapter(command);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet);
            
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Stores an extra, unlisted item for the delivery and pallet with a free-text description.
        /// It runs on its own connection with no explicit transaction.
        /// </summary>
        public void ZapiszSkanowaniePlusDostawy(int ilosc, string opis, int dost_id, int paletaDostId)
        {
            using var polaczenie = GetConnectionPostG();
            string sql =
                @" insert into dostawa_poz_plusy ( 
									   ilosc, opis, doksp_id, paleta_dost_id) 
									values (:ilosc ,:opis, :dokid, :pdid)";

            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("ilosc",ilosc);
            command.Parameters.AddWithValue("opis", opis);
            command.Parameters.AddWithValue("dokid", dost_id);
            command.Parameters.AddWithValue("pdid", paletaDostId);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Lists positions whose scanned total is below the ordered quantity, joined with article
        /// data and the delivery's supplier invoice number. The left join keeps positions without a
        /// warehouse document, with NUMER null, and tirpaleta is returned as an empty constant.
        /// </summary>
        public DataTable ZwrocBrakiWDostawie(int doksp_id)
        {
            using var polaczenie = GetConnectionPostG();

            string sql =
                @"select a.art_id, poz_id, ilosc, ilosc_w_dostawie, prefiks, indeks , nazwa, '' as tirpaleta, DS.NR_FAKT_DOSTAWCY, DM.NUMER 
									from pozycja p left outer join dokument_mag dm on p.dokmag_id = dm.dokmag_id,
											artykul a, DOKUMENT_sp ds
								where p.art_id =  a.art_id 
                                and p.doksp_id = :dspid
									and ilosc > ilosc_w_dostawie 
                                and p.doksp_id = ds.doksp_id 								
                                order by prefiks, indeks";

            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("dspid", doksp_id);
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(command);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Mirror of ZwrocBrakiWDostawie for positions scanned above their ordered quantity, such
        /// as those that took excess in SkanujPozycjeDostawy. stan_mag2 is returned as a constant
        /// 0.
        /// </summary>
        public DataTable ZwrocPlusyWDostawie(int doksp_id)
        {
            using var polaczenie = GetConnectionPostG();
            string sql =
                @"select a.art_id, poz_id, ilosc, ilosc_w_dostawie, prefiks, indeks , nazwa, '' as tirpaleta, DS.NR_FAKT_DOSTAWCY, DM.NUMER, 0 as stan_mag2  
									from pozycja p left outer join dokument_mag dm on p.dokmag_id = dm.dokmag_id,
											artykul a, DOKUMENT_sp ds 
								where p.art_id =  a.art_id and p.doksp_id = :dspid
								and ilosc < ilosc_w_dostawie
                                  and p.doksp_id = ds.doksp_id 
								
								order by prefiks, indeks";

            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("dspid", doksp_id);
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(command);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet);

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Returns every row stored by ZapiszSkanowaniePlusDostawy for the delivery.
        /// </summary>
        public DataTable ZwrocPlusyWDostawieInne(int doksp_id)
        {
            using var polaczenie = GetConnectionPostG();
            string sql = "select * from DOSTAWA_POZ_PLUSY where doksp_id = :dspid";

            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("dspid", doksp_id);
            PgSqlDataAdapter adapter = new PgSqlDataAdapter(command);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Marks the delivery as checked in its own transaction. On failure it rolls back, logs the
        /// error together with the ids and returns false instead of throwing.
        /// </summary>
        public Boolean UstawZnacznikSprawdzonejDostawy(int doksp_id, int uzytId, string mag_pm, string dane_do_akt_pz)
        {
            using var polaczenie = GetConnectionPostG();

            var sqlTran = polaczenie.BeginTransaction();

            try
            {
                UstawZnacznikSprawdzonejDostawy(doksp_id, uzytId, mag_pm, dane_do_akt_pz, polaczenie);
                            
                sqlTran.Commit();
                return true;
            }
            catch (System.Exception ex)
            {
                sqlTran.Rollback();
                SVLog svLogger = new SVLog();
                svLogger.ZapiszBlad("UstawZnacznikSprawdzonejjDostawy", "doksp_id = " + doksp_id.ToString() +", uzyt_id = " + uzytId.ToString(),ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the delivery document's rodzaj on a separate connection of its own.
        /// </summary>
        private string PobierzRodzajPzD(int dokspId)
        {
            using var polaczenie = GetConnectionPostG();
            var zapytanie = new PgSqlCommand("SELECT rodzaj FROM dokument_sp WHERE doksp_id = :doksp_id", polaczenie);
            zapytanie.Parameters.AddWithValue("doksp_id", dokspId);
                
            return zapytanie.ExecuteScalar().ToString();
        }
        /// <summary>
        /// Works on the caller's connection without a transaction of its own. The insert uses ON
        /// CONFLICT DO NOTHING, so a mark that hits a unique constraint is skipped silently and the
        /// flag update below still runs.
        /// </summary>
        public void UstawZnacznikSprawdzonejDostawy(int doksp_id, int uzytId, string mag_pm, string dane_do_akt_pz, PgSqlConnection conn)
        {
            string sql =
                "insert into dostawa_sprawdzona (doksp_id, uzyt_id, mag_pm, aktualizacja_pz) values (:dokid, :uzid, :mag_pm, :aktpz) on conflict do nothing";
            PgSqlCommand command = new PgSqlCommand(sql, conn);
            command.Parameters.AddWithValue("dokid", doksp_id);
            command.Parameters.AddWithValue("uzid", uzytId);
            command.Parameters.AddWithValue("mag_pm", mag_pm);
            command.Parameters.AddWithValue("aktpz", dane_do_akt_pz);

            command.ExecuteNonQuery();

            // mag_pm "M" sets the warehouse flag, while "P" and "S" both set sprawdzona_pm to
            // their own letter. doksp_id is an int, so interpolating it into the SQL yields only
            // digits.
            if (mag_pm == "M")
            {
                sql = ($@"update dokument_sp set sprawdzona_mag = 'M'	where doksp_id = {doksp_id}");
            }

            if (mag_pm == "P")
            {
                sql = $@"update dokument_sp set sprawdzona_pm = 'P'	where doksp_id = {doksp_id}";
            }

            if (mag_pm == "S")
            {
                sql = $@"update dokument_sp set sprawdzona_pm = 'S'	where doksp_id = {doksp_id}";
            }
            var command3 = new PgSqlCommand(sql, conn);
            command3.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns up to two checked marks of the delivery, each as "name|date
        /// ticks|mag_pm|aktualizacja_pz", with an empty last field when aktualizacja_pz is NULL.
        /// With no mark the array is empty. A third row, if any, is not read, and without ORDER BY
        /// the two rows come in the database's order.
        /// </summary>
        public String[] SprawdzZnacznikSprawdzonejDostawy(int doksp_id)
        {
            using var polaczenie = GetConnectionPostG();
            string sql = @"select U.NAZWISKO_IMIE, d.data, d.mag_pm, d.aktualizacja_pz 
											from dostawa_sprawdzona d left outer join uzytkownik u on d.uzyt_id = u.uzyt_id
										where 
											doksp_id = :dsid";
            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("dsid", doksp_id);

            List<string> stringList = new List<string>();
            PgSqlDataReader reader = command.ExecuteReader();

            if (reader.Read())
            {
                string rodzajPzD = "";
                if (!reader.IsDBNull(3))
                {
                    rodzajPzD = reader["aktualizacja_pz"].ToString();
                }

                // The date is sent as DateTime.Ticks, a count of 100-nanosecond intervals, so the
                // receiver needs no date format to rebuild it.
                stringList.Add(reader["nazwisko_imie"].ToString() + "|" + reader["data"].ToDateTime().Ticks + "|" + reader["mag_pm"].ToString() + "|" + rodzajPzD);
            }

            if (reader.Read())
            {
                string rodzajPzD = "";
                if (!reader.IsDBNull(3))
                {
                    rodzajPzD = reader["aktualizacja_pz"].ToString();
                }

                stringList.Add(reader["nazwisko_imie"].ToString() + "|" + reader["data"].ToDateTime().Ticks + "|" + reader["mag_pm"].ToString() + "|" + rodzajPzD);
            }

            reader.Close();
            
            return stringList.ToArray<string>();
        }

        /// <summary>
        /// Removes a checked mark and resets the document's flags in one transaction. "M" clears
        /// only sprawdzona_mag; the "P|S" branch clears both flags; "S" also sets every position's
        /// scanned total to 0. The scan rows themselves are not deleted here, so a later scan that
        /// recomputes a position's total from dostawa_poz_skanowanie counts them again.
        /// </summary>
        public Boolean UsunZnacznikSprawdzonejDostawy(int doksp_id, string mag_pm)
        {
            using var polaczenie = GetConnectionPostG();
            var sqlTran = polaczenie.BeginTransaction();
            try
            {
                string sql = "delete from dostawa_sprawdzona where doksp_id = :dokid and mag_pm=:magpm";
                PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
                command.Parameters.AddWithValue("dokid", doksp_id);
                command.Parameters.AddWithValue("magpm", mag_pm);
                command.ExecuteNonQuery();
                if (mag_pm == "M")
                {
                    sql = $"update dokument_sp set sprawdzona_mag='N' where doksp_id = {doksp_id}";
                }

                if ( mag_pm.ContainsAny("P|S") )
                {
                    sql = $"update dokument_sp set sprawdzona_pm='N', sprawdzona_mag='N'  where doksp_id = {doksp_id}";
                }

                PgSqlCommand command2 = new PgSqlCommand(sql, polaczenie);
                command2.ExecuteNonQuery();

                if (mag_pm == "S")
                {
                    sql = "UPDATE pozycja set ilosc_w_dostawie = 0 where doksp_id = :dokId";
                    PgSqlCommand command3 = new PgSqlCommand(sql, polaczenie);
                    command3.Parameters.AddWithValue("dokId", doksp_id);
                    command3.ExecuteNonQuery();
                }

                sqlTran.Commit();
                return true;
            }
            catch (System.Exception ex)
            {
                sqlTran.Rollback();
                SVLog svLogger = new SVLog();
                svLogger.ZapiszBlad("UsunZnacznikSprawdzonejjDostawy", "doksp_id = " + doksp_id.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes one scan row and subtracts its quantity from the position and from its parent.
        /// It returns false without deleting anything when the position already appears in
        /// pozycja_zrodlo.
        /// </summary>
        public Boolean UsunPojenynczySkan(int poz_skan_id, int pozdost_id)
        {
            using var polaczenie = GetConnectionPostG();
            var sqlTran = polaczenie.BeginTransaction();

            try
            {
                //sprawdz czy ten skan nie poszedl na PZ
                PgSqlCommand command = new PgSqlCommand("select 1 from pozycja_zrodlo where poz_id = :pid", polaczenie);
                command.Parameters.AddWithValue("pid", pozdost_id);

                var result = command.ExecuteScalar();
                if (result != null)
                {
                    return false;
                }

                PgSqlCommand command2 = new PgSqlCommand("select ilosc from DOSTAWA_POZ_SKANOWANIE ps where Ps.poz_skan_ID = :psid", polaczenie);
                command2.Parameters.AddWithValue("psid", poz_skan_id);
                decimal ilos = 0;
                result = command2.ExecuteScalar();
                // A missing scan id leaves ilos at 0, so the delete and updates below change
                // nothing.
                if (result != null && result.ToString() != "")
                {
                    ilos = decimal.Parse(result.ToString());
                }

                command2.CommandText = "delete from DOSTAWA_POZ_SKANOWANIE where POZ_skan_ID = :psid";
                command2.ExecuteNonQuery();

                command2.CommandText =
                    "update pozycja p set ilosc_w_dostawie = ilosc_w_dostawie - :il where poz_id  = :pid";
                // Parameters are cleared because the command still carries psid from the delete;
                // pid and il are then shared by both updates.
                command2.Parameters.Clear();
                command2.Parameters.AddWithValue("pid", pozdost_id);
                command2.Parameters.AddWithValue("il", ilos);
                command2.ExecuteNonQuery();

                // Unlike the scan path, which recomputes totals from scan rows, this path
                // decrements them. When the position has no reg_id, the parent update matches no
                // row.
                command2.CommandText =
                    "update pozycja p set ilosc_w_dostawie = ilosc_w_dostawie - :il where poz_id  = (select reg_id from pozycja where poz_id = :pid)";
                command2.ExecuteNonQuery();

                sqlTran.Commit();
                return true;
            }
            catch (System.Exception ex)
            {
                sqlTran.Rollback();
                SVLog svLogger = new SVLog();
                svLogger.ZapiszBlad("UsunPojenynczySkan", "poz_skan_id = " + poz_skan_id.ToString() +", pozdost_id = " + pozdost_id.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Lists unchecked delivery documents: rodzaj 'D', status 'P' or 'C', and both check flags
        /// 'N'. An art_id of 0 drops the article filter; otherwise only deliveries containing that
        /// article are returned, each once because of the IN subquery.
        /// </summary>
        public DataTable ZwrocDokumentyDostawySkanowanejPozycji(int art_id)
        {
            using var polaczenie = GetConnectionPostG();
            string czescSql = "";
            if (art_id != 0)
            {
                czescSql = " and p.art_id = :aid";
            }

            string sql =
                @" select doksp_id dok_id, numer, NR_FAKT_DOSTAWCY, DATA_WYSTAWIENIA, UZYT_ID,kontr_skrot
                                    from dokument_sp where doksp_id in 
                                        (select ds.doksp_id FROM DOKUMENT_SP ds, pozycja p
                                                where ds.rodzaj = 'D'
													and ds.status <> 'S'
                                                and ds.doksp_id = p.doksp_id
                                                and ds.status in ('P','C')
                                                and ds.sprawdzona_pm='N'
													and ds.sprawdzona_mag = 'N' " + czescSql + ") order by doksp_id ";

            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            // The parameter is added only when the clause that uses it was appended, which keeps
            // the query text and its parameters in step.
            if (art_id != 0)
            {
                command.Parameters.AddWithValue("aid", art_id);
            }

            DataSet dataSet = new DataSet();
            var dataAdapter = new PgSqlDataAdapter(command);
            dataAdapter.Fill(dataSet);

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Returns each scan row of a position with its quantity, date, user name and poz_skan_id,
        /// the id that UsunPojenynczySkan takes. The left join keeps scans whose user is not found.
        /// </summary>
        public DataTable ZwrocSzczegolySkanowaniaPozycjiDostawy(int poz_id)
        {
            using var polaczenie = GetConnectionPostG();
            string sql = @"select ilosc,data, nazwisko_imie, ps.poz_skan_id 
													from DOSTAWA_POZ_SKANOWANIE ps left outer join Uzytkownik u on PS.UZYT_mag_ID = u.uzyt_id
                                where poz_id = :pozid";

            PgSqlCommand command = new PgSqlCommand(sql, polaczenie);
            command.Parameters.AddWithValue("pozid", poz_id);
            DataSet dataSet = new DataSet();
            var dataAdapter = new PgSqlDataAdapter(command);
            dataAdapter.Fill(dataSet);

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Sets the sale price of every position in the delivery from a margin percentage, skipping
        /// articles of rodzaj 'K'. Each price is written through ZapiszCenazbytuPozycjiDostawy on
        /// the same connection while the reader is still open.
        /// </summary>
        public void UstawMarzeDlaDOstawy(decimal marza, int dokdost_id)
        {
            using var polaczenie = GetConnectionPostG();

            var svc = new SVCeny();

            var sql = @"select poz_id , cena, kurs,ds.nr_waluty,symbol wal_art, nr_waluty_zbytu, prefiks 
						from pozycja p , dokument_sp ds, artykul a, S_WALUTA sw 
									where p.doksp_id = ds.doksp_id 
									and a.art_id = p.art_id
									and a.nr_waluty_zbytu = SW.NR_WALUTY
									and a.rodzaj <> 'K'
									and ds.doksp_id = :dsid";

            var zap = new PgSqlCommand(sql, polaczenie);
            zap.Parameters.AddWithValue("dsid", dokdost_id);
            var odczyt = zap.ExecuteReader();

            while (odczyt.Read())
            {
                var kurs_detal_zb = svc.ZwrocKursDetalicznyDlaWaluty(decimal.Parse(odczyt.GetValue(odczyt.GetOrdinal("nr_waluty_zbytu")).ToString()),polaczenie);
                var kurs_e = svc.ZwrocKursEksportowyDlaWaluty(decimal.Parse(odczyt.GetValue(odczyt.GetOrdinal("nr_waluty")).ToString()),polaczenie);
                
                // The prefix multiplier defaults to 1 when the prefix has no entry, and the
                // dictionary is fetched again for every row.
                if (!svc.ZwrocPrzelicznikiPrefiks(polaczenie).TryGetValue(odczyt.GetValue(odczyt.GetOrdinal("prefiks")).ToString(), out var przelicznik ))
                {
                    przelicznik = 1;
                }
                
                var cena_nw = decimal.Parse(odczyt.GetValue(odczyt.GetOrdinal("cena")).ToString());
                var kurs_walut = decimal.Parse(odczyt.GetValue(odczyt.GetOrdinal("kurs")).ToString());
                var cena_zb = new decimal();

                // A margin of exactly 100 would make 1 - marza/100 zero and the division fail, so
                // it is lowered to 99.99. Values above 100 are left unchanged and give a negative
                // divisor.
                if(marza == 100m)
                {
                    marza = 99.99m;
                }

                // Example: cena 10, kurs 4, marza 20, retail rate 1, multiplier 1. Then 10*4 = 40,
                // 40/(1-0.2) = 50 and 50/1 = 50.00, rounded to two places with midpoints away from
                // zero.
                cena_zb = Math.Round(cena_nw*kurs_walut /(1 - marza/100) /(kurs_detal_zb*przelicznik),2,MidpointRounding.AwayFromZero);

                ZapiszCenazbytuPozycjiDostawy(int.Parse(odczyt.GetValue(odczyt.GetOrdinal("poz_id")).ToString()), dokdost_id,
                    cena_zb, polaczenie);
            }
        }
    }
}
