/*
 * Reads and edits the s_trasa and s_dostawa dictionary tables and the kontr_dostawy rows that link
 * a kontrahent to a route and a delivery, over PostgreSQL through Devart's PgSql classes. Every
 * method opens its own connection from the inherited GetConnectionPostG inside a using block, so
 * no state is shared between calls and nothing stays open afterwards. Read methods fill a
 * DataTable or a string array. Write methods report their outcome as a bool or as an int code: 1
 * when done, 0 when refused because a guard found a row, and -1 when an error was logged.
 * ZwrocTrasyKontrahenta instead wires a scheduler, a repository and an ordering policy onto the
 * connection and delegates to a query handler.
 */
using SelroTro.Ogolne;
using SelroTro.Ogolne.Extensions;
using ProfiBiznesRynkowy.Dostawy.Abstracts;
using ProfiBiznesRynkowy.Dostawy.Models.Capabilities;
using ProfiBiznesRynkowy.Dostawy.Providers;
using ProfiBiznesRynkowy.Dostawy.Queries.Handlers;
using ProfiBiznesRynkowy.Dostawy.Queries.Queries;
using ProfiBiznesRynkowy.Dostawy.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Implements ISVTrasyDostawy on top of SVDBManager, which supplies GetConnectionPostG; the
    /// class declares no fields, so an instance carries no state between calls.
    /// </summary>
    public class SVTrasyDostawy : SVDBManager, ISVTrasyDostawy
    {

        /// <summary>
        /// Returns the whole s_dostawa dictionary in dost_id order; the adapter fills a fresh
        /// DataSet and only its first table is returned, so an empty dictionary gives a table with
        /// columns and no rows.
        /// </summary>
        public DataTable ZwrocSlownikDostaw()
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter(@"select dost_id, nazwa, godzina, dzien, rodzaj, symbol
													from s_dostawa order by dost_id", pConn);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Orders routes by symbol, not by tr_id, so callers get them sorted by code.
        /// </summary>
        public DataTable ZwrocSlownikTras()
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter(@"select tr_id, symbol, nazwa, priorytet from s_trasa order by symbol", pConn);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Lists every kontr_dostawy row of one kontrahent, joined to its route and delivery. Each
        /// row carries both symbols, aliased symbol_tr and symbol_d to keep the two same-named
        /// columns apart, plus the route's priorytet and koszt_transportu and the link's komentarz.
        /// </summary>
        public DataTable ZwrocDostawyKontrahenta(int kontr_id)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"select tr.tr_id, tr.symbol as symbol_tr, d.dost_id, d.nazwa, d.godzina, tr.priorytet, 
														kd.komentarz, d.dzien, d.symbol as symbol_d, d.rodzaj, tr.koszt_transportu
													from s_trasa tr, s_dostawa d, kontr_dostawy kd 
														where kd.tr_id=tr.tr_id and kd.dost_id=d.dost_id and kd.kontr_id=:kid
															order by d.dost_id", pConn);
                cmd.Parameters.AddWithValue("kid", kontr_id);

                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }
        /// <summary>
        /// Returns all kontr_dostawy rows, on any route, of each kontrahent that has at least one
        /// row on route trId. The inner select finds those kontr_id values and the outer query
        /// fetches their full set plus kontrahent.trasa_kod. For example, if kontrahent 7 has
        /// deliveries on routes 2 and 5, calling with 2 returns both rows of 7, ordered by
        /// kontr_id.
        /// </summary>
        public DataTable ZwrocDostawyKontrahentowDlaTrasy(int trId)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@" select KD.KONTR_ID, tr.tr_id, tr.symbol as symbol_tr, d.dost_id, d.nazwa, d.godzina, tr.priorytet, 
														kd.komentarz, d.dzien, d.symbol as symbol_d, d.rodzaj,k.trasa_kod, tr.koszt_transportu
													from s_trasa tr, s_dostawa d, kontr_dostawy kd,kontrahent k
														where kd.tr_id=tr.tr_id and kd.dost_id=d.dost_id and k.kontr_id = kd.kontr_id and  kd.kontr_id in (select DISTINCT kd.kontr_id from s_trasa tr, s_dostawa d, kontr_dostawy kd ,kontrahent k
														where kd.tr_id=tr.tr_id and kd.dost_id=d.dost_id and TR.TR_ID=:tr_id and k.kontr_id = kd.kontr_id)
															order by KD.KONTR_ID", pConn);
                cmd.Parameters.AddWithValue("tr_id", trId);

                PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }


        /// <summary>
        /// Applies trasa_kod updates given as pipe-separated strings and records each one in
        /// history, all on one connection. Each item is read as kontr_id|code|third part, and the
        /// third part is only copied into the history text. For example "12|R3|R1" sets trasa_kod
        /// of kontrahent 12 to R3 and writes the history parameter "trasa_kod=R3|R1".
        /// </summary>
        public bool AktualizujTrasaKodKontrahenci(string[] lista, int uzytId)
        {
            // The history writer is handed pConn below, so its writes go through the same
            // connection as the updates.
            SVHistoria historia = new SVHistoria();
            using (var pConn = GetConnectionPostG())
            {
                String strSQL =
@"update kontrahent set trasa_kod=:trasa_kod where kontr_id =:kontr_id";


                pConn.BeginTransaction();
                PgSqlCommand pCmd = new PgSqlCommand(strSQL, pConn);
                // Parameters are declared once with their types, and only their values change per
                // item, so one command serves the whole list.
                pCmd.Parameters.Add("kontr_id", PgSqlType.Int);
                pCmd.Parameters.Add("trasa_kod", PgSqlType.VarChar);
                try
                {
                    foreach (var item in lista)
                    {
                        // A non-numeric first part makes int.Parse throw, and an item with fewer
                        // than three parts makes the indexer throw; either case ends in the catch
                        // below, which returns false.
                        var kontrId = int.Parse(item.Split('|')[0]);
                        pCmd.Parameters["kontr_id"].Value = kontrId;
                        var trKod = item.Split('|')[1];
                        pCmd.Parameters["trasa_kod"].Value = trKod;
                        pCmd.ExecuteNonQuery();
                        List<string> parametry = new List<string>();
                        parametry.Add("trasa_kod=" + trKod + "|" + item.Split('|')[2]);
                        // History is written for each item right after its update, under the name
                        // KONTRAHENT and the kontr_id.
                        historia.ZapiszWHistorii(uzytId, "KONTRAHENT", kontrId, parametry, pConn);
                    }
                    // Commit is reached only after every item has been updated and logged; an
                    // empty list updates nothing and still returns true.
                    pCmd.Transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // The error is logged under the method name, and the method reports false
                    // instead of throwing.
                    SVLog log = new SVLog();
                    log.ZapiszBlad("AktualizujTrasaKodKontrahenci", String.Empty, ex);
                    pCmd.Transaction.Rollback();
                    return false;
                }
            }
        }


        /// <summary>
        /// Inserts one kontr_dostawy link with its komentarz. Any exception from the insert or the
        /// commit is swallowed without logging and reported as false.
        /// </summary>
        public bool ZapiszDostaweKontrahenta(int kontr_id, int tr_id, int dost_id, string komentarz)
        {
            using (var pConn = GetConnectionPostG())
            {
                String strSql =
@"insert into kontr_dostawy (kontr_id, tr_id, dost_id, komentarz)
													values (:kid, :tid, :did, :kom)";


                pConn.BeginTransaction();
                PgSqlCommand cmd = new PgSqlCommand(strSql, pConn);
                cmd.Parameters.AddWithValue("kid", kontr_id);
                cmd.Parameters.AddWithValue("tid", tr_id);
                cmd.Parameters.AddWithValue("did", dost_id);
                cmd.Parameters.AddWithValue("kom", komentarz);
                try
                {
                    cmd.ExecuteNonQuery();

                    cmd.Transaction.Commit();
                    return true;
                }
                catch
                {
                    cmd.Transaction.Rollback();
                    return false;
                }
            }
        }
        /// <summary>
        /// Moves an existing link to route tr_id and replaces its komentarz. The row is found by
        /// kontr_id and dost_id, so tr_id is not part of the match here. When no row matches, zero
        /// rows are affected and the method still returns true.
        /// </summary>
        public bool AktualizujDostaweKontrahenta(int kontr_id, int tr_id, int dost_id, string komentarz)
        {
            using (var pConn = GetConnectionPostG())
            {
                String strSql =
@"update kontr_dostawy set tr_id=:tid, komentarz=:kom 
													where kontr_id=:kid and dost_id=:did";


                pConn.BeginTransaction();
                PgSqlCommand cmd = new PgSqlCommand(strSql, pConn);
                cmd.Parameters.AddWithValue("kid", kontr_id);
                cmd.Parameters.AddWithValue("tid", tr_id);
                cmd.Parameters.AddWithValue("did", dost_id);
                cmd.Parameters.AddWithValue("kom", komentarz);
                try
                {
                    cmd.ExecuteNonQuery();

                    cmd.Transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("AktualizujDostaweKontrahenta", String.Empty, ex);
                    return false;
                }
            }
        }


        /// <summary>
        /// Deletes the link for the kontr_id and dost_id pair, whatever its route; a missing pair
        /// affects nothing and still returns true.
        /// </summary>
        public bool UsunDostaweKontrahenta(int kontr_id, int dost_id)
        {
            using (var pConn = GetConnectionPostG())
            {
                String strSql =
@"delete from kontr_dostawy  
													where kontr_id=:kid and dost_id=:did";


                pConn.BeginTransaction();
                PgSqlCommand cmd = new PgSqlCommand(strSql, pConn);
                cmd.Parameters.AddWithValue("kid", kontr_id);
                cmd.Parameters.AddWithValue("did", dost_id);
                try
                {
                    cmd.ExecuteNonQuery();

                    cmd.Transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunDostaweKontrahenta", String.Empty, ex);
                    return false;
                }
            }
        }




        /// <summary>
        /// Like ZwrocSlownikTras, but also returns opis, przewoznik and koszt_transportu, giving
        /// the full s_trasa rows for editing.
        /// </summary>
        public DataTable ZwrocTabeleTrasa()
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter(
                                                        @"select tr_id, symbol, nazwa,opis, priorytet, przewoznik, koszt_transportu from s_trasa order by symbol", pConn);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Overwrites every editable column of s_trasa row idTrasa; priorytet and kosztTransportu
        /// are bound as the strings given. Any exception becomes false with nothing logged, and an
        /// unknown idTrasa updates no row yet returns true.
        /// </summary>
        public bool EdytujTrasa(int idTrasa, string symbol, string nazwa, string opis, string priorytet,string przewoznik,string kosztTransportu)
        {
            using (var pConn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand();
                    cmd.Connection = pConn;
                    String strSQL =
@"update s_trasa 
								set symbol = :symbol,
									nazwa = :nazwa,
									opis = :opis,
                                    priorytet=:priorytet,
                                    przewoznik=:przewoznik,
									koszt_transportu = :ktrans
									where tr_id = :tr_id";

                    cmd.CommandText = strSQL;
                    cmd.Parameters.AddWithValue("symbol", symbol);
                    cmd.Parameters.AddWithValue("nazwa", nazwa);
                    cmd.Parameters.AddWithValue("opis", opis);
                    cmd.Parameters.AddWithValue("priorytet", priorytet);
                    // Parameters are bound by name, so their order here need not follow the
                    // placeholders in the SQL.
                    cmd.Parameters.AddWithValue("tr_id", idTrasa);
                    cmd.Parameters.AddWithValue("przewoznik", przewoznik);
                    cmd.Parameters.AddWithValue("ktrans", kosztTransportu);
                    cmd.ExecuteNonQuery();

                    return true;
                }
                catch
                { return false; }
            }

        }
        /// <summary>
        /// Inserts a new s_trasa row without tr_id, so the database supplies it from the column
        /// default. Nothing checks for an existing symbol first, no transaction is opened, and
        /// errors become false without logging.
        /// </summary>
        public bool ZapiszTrasa(string symbol, string nazwa, string opis, string priorytet, string przewoznik, string kosztTransportu)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = pConn;
                try
                {
                    String strSQL =
    @"insert into s_trasa
								  (symbol,nazwa,opis,priorytet,przewoznik,koszt_transportu) 
							values(:symbol,:nazwa,:opis,:priorytet,:przewoznik,:ktrans)";

                    cmd.CommandText = strSQL;
                    cmd.Parameters.AddWithValue("symbol", symbol);
                    cmd.Parameters.AddWithValue("nazwa", nazwa);
                    cmd.Parameters.AddWithValue("opis", opis);
                    cmd.Parameters.AddWithValue("priorytet", priorytet);
                    cmd.Parameters.AddWithValue("przewoznik", przewoznik);
                    cmd.Parameters.AddWithValue("ktrans", kosztTransportu);
                    cmd.ExecuteNonQuery();

                    return true;
                }
                catch
                { return false; }
            }
        }



        /// <summary>
        /// Returns full s_dostawa rows, including opis, in dost_id order for editing;
        /// ZwrocSlownikDostaw returns the same rows without opis.
        /// </summary>
        public DataTable ZwrocTabelaDostawa()
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlDataAdapter da = new PgSqlDataAdapter(
                                                        @"select dost_id, nazwa, godzina, dzien,opis, rodzaj, symbol
													from s_dostawa order by dost_id", pConn);
                DataSet dataSet = new DataSet();
                da.Fill(dataSet);

                return dataSet.Tables[0];
            }
        }
        /// <summary>
        /// Overwrites all editable columns of s_dostawa row idDostawa, with rodzaj bound as a
        /// single char and dzien as an int. Exceptions give false with nothing logged, and an
        /// unknown id returns true after updating nothing.
        /// </summary>
        public bool EdytujDostawa(int idDostawa, string nazwa, string godzina, int dzien, string opis, char rodzaj,
            string symbol)
        {
            using (var pConn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand();
                    cmd.Connection = pConn;
                    String strSQL =
@"update s_dostawa 
								   set nazwa = :nazwa,
                                    godzina = :godzina,
                                    dzien = :dzien,
									opis = :opis,
                                    rodzaj = :rodzaj,
                                    symbol=:symbol
									where dost_id = :dost_id";

                    cmd.CommandText = strSQL;
                    cmd.Parameters.AddWithValue("nazwa", nazwa);
                    cmd.Parameters.AddWithValue("godzina", godzina);
                    cmd.Parameters.AddWithValue("dzien", dzien);
                    cmd.Parameters.AddWithValue("opis", opis);
                    cmd.Parameters.AddWithValue("rodzaj", rodzaj);
                    cmd.Parameters.AddWithValue("symbol", symbol);
                    cmd.Parameters.AddWithValue("dost_id", idDostawa);
                    cmd.ExecuteNonQuery();

                    return true;
                }
                catch
                { return false; }
            }
        }
        /// <summary>
        /// Adds an s_dostawa row unless one with the same godzina, rodzaj and symbol already
        /// exists. It returns 1 when the row is inserted, 0 when such a row is found and -1 after
        /// logging an error. For example, saving godzina "08:00", rodzaj 'P' and symbol "A" twice
        /// gives 1 and then 0; nazwa, dzien and opis play no part in the check.
        /// </summary>
        public int ZapiszDostawa(string nazwa, string godzina, int dzien, string opis, char rodzaj,
            string symbol)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand();
                cmd.Connection = pConn;
                // The probe and the insert run inside one transaction on this connection; the 0
                // path rolls back and the 1 path commits.
                PgSqlTransaction trans = pConn.BeginTransaction();
                try
                {
                    PgSqlCommand czyInn = new PgSqlCommand(@"select 1 from s_dostawa where godzina=:godz and rodzaj=:rodz and symbol=:symb", pConn);
                    czyInn.Parameters.AddWithValue("godz", godzina);
                    czyInn.Parameters.AddWithValue("rodz", rodzaj);
                    czyInn.Parameters.AddWithValue("symb", symbol);
                    // The probe selects the constant 1, so ExecuteScalar yields 1 when a match
                    // exists and null when none does, and IsNotEmpty decides between the two.
                    if (czyInn.ExecuteScalar().IsNotEmpty())
                    {
                        trans.Rollback();
                        return 0;
                    }
                    String strSQL =
@"insert into s_dostawa
								  (nazwa,godzina,dzien,opis,rodzaj,symbol) 
							values(:nazwa,:godzina,:dzien,:opis,:rodzaj,:symbol)";

                    cmd.CommandText = strSQL;
                    cmd.Parameters.AddWithValue("nazwa", nazwa);
                    cmd.Parameters.AddWithValue("godzina", godzina);
                    cmd.Parameters.AddWithValue("dzien", dzien);
                    cmd.Parameters.AddWithValue("opis", opis);
                    cmd.Parameters.AddWithValue("rodzaj", rodzaj);
                    cmd.Parameters.AddWithValue("symbol", symbol);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    return 1;
                }
                catch(Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZapiszDostawa", String.Empty, ex);
                    return -1;
                }
            }
        }
        /// <summary>
        /// Deletes an s_dostawa row only when no kontr_dostawy link uses it. A result of 0 means it
        /// is still in use and nothing was deleted, 1 means the delete ran, and -1 means it failed
        /// and was logged. A dost_id that does not exist passes the check, deletes nothing and
        /// still returns 1.
        /// </summary>
        public int UsunDostawe(int dost_id)
        {
            using (var pConn = GetConnectionPostG())
            {
                // The usage probe runs before the transaction is opened, so only the delete itself
                // is inside the transaction.
                PgSqlCommand czyInn = new PgSqlCommand(@"select 1 from kontr_dostawy where dost_id=:dostid", pConn);
                czyInn.Parameters.AddWithValue("dostid", dost_id);
                if (czyInn.ExecuteScalar().IsNotEmpty())
                {
                    return 0;
                }
                PgSqlTransaction trans = pConn.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand(@"delete from s_dostawa where dost_id=:dostid", pConn);
                    cmd.Parameters.AddWithValue("dostid", dost_id);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    return 1;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunDostawe", String.Empty, ex);
                    return -1;
                }
            }
        }
        /// <summary>
        /// Follows the same contract as UsunDostawe, but for s_trasa: 0 while any kontr_dostawy row
        /// references tr_id, 1 after the delete, and -1 on a logged error.
        /// </summary>
        public int UsunTrase(int tr_id)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand czyInn = new PgSqlCommand(@"select 1 from kontr_dostawy where tr_id=:trid", pConn);
                czyInn.Parameters.AddWithValue("trid", tr_id);
                if (czyInn.ExecuteScalar().IsNotEmpty())
                {
                    return 0;
                }
                PgSqlTransaction trans = pConn.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand(@"delete from s_trasa where tr_id=:trid", pConn);
                    cmd.Parameters.AddWithValue("trid", tr_id);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    return 1;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UsunTrase", String.Empty, ex);
                    return -1;
                }
            }
        }
        /// <summary>
        /// Collects the skrot of each kontrahent linked to route tr_id. The query has no DISTINCT,
        /// so a kontrahent linked through several deliveries on that route appears once per link.
        /// An unused route yields an empty array.
        /// </summary>
        public string[] ZaladujKontrahentowDlaTrasy(int tr_id)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"select skrot from kontrahent k, kontr_dostawy kd where k.kontr_id=kd.kontr_id and kd.tr_id=:trid", pConn);
                cmd.Parameters.AddWithValue("trid", tr_id);
                List<string> lista = new List<string>();
                PgSqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    lista.Add(dr["skrot"].ToString());
                }
                // The reader is closed before the connection is disposed; ToString turns a
                // database null skrot into an empty string.
                dr.Close();
                return lista.ToArray();
            }
        }
        /// <summary>
        /// Works like ZaladujKontrahentowDlaTrasy but filters by dost_id, so each link to that
        /// delivery contributes one skrot.
        /// </summary>
        public string[] ZaladujKontrahentowDlaDostawy(int dost_id)
        {
            using (var pConn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"select skrot from kontrahent k, kontr_dostawy kd where k.kontr_id=kd.kontr_id and kd.dost_id=:dostid", pConn);
                cmd.Parameters.AddWithValue("dostid", dost_id);
                List<string> lista = new List<string>();
                PgSqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    lista.Add(dr["skrot"].ToString());
                }
                dr.Close();
                return lista.ToArray();
            }
        }



        /// <summary>
        /// Builds a delivery schedule for one kontrahent. It composes a weekly scheduler, a
        /// repository over this connection and an ordering policy fed by a TimeProvider, then hands
        /// a query for kontrahentId to the handler. The handler returns the list before the using
        /// block disposes the connection. Any exception is logged and yields null rather than an
        /// empty list, so callers must test for null.
        /// </summary>
        public List<ProfiBiznesRynkowy.Dostawy.DTO.DeliveryDTO> ZwrocTrasyKontrahenta(int kontrahentId)
        {
            using (var pConn = GetConnectionPostG())
            {
                try
                {
                    IDeliveryScheluderProvider scheduler = new WeeklyDeliveryScheluderProvider(new DeliveryDayProvider());

                    // The Devart connection is passed as an IDbConnection, so the repository uses
                    // it through the plain ADO.NET interface.
                    IDeliveryRepository repository = new DeliveryRepository((IDbConnection)pConn);

                    IOrderingDeliveryPolicy postPolicy = new OrganizerForthcomingDeliveriesPolicy(new TimeProvider());

                    ScheduleOfContractorDeliveriesQuery commandDeliveryContractor =
                        new ScheduleOfContractorDeliveriesQuery(kontrahentId);

                    ISchedulerOfContractorDeliveriesQueryHandler handlerSchedulerDeliveryContractor =
                        new SchedulerOfContractorDeliveriesQueryHandler(scheduler, repository, postPolicy);

                    return handlerSchedulerDeliveryContractor.Handle(commandDeliveryContractor);
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZwrocTrasyKontrahenta", String.Empty, ex);
                    return null;
                }
            }
        }
    }
}
