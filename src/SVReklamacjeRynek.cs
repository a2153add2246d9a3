/*
 * Provides PostgreSQL data access for market claims stored in reklamacje_rynek: creating, editing,
 * loading, changing status, logical deletion, an edit lock, print queue entries and a history
 * trail in mbiz.reklamacje_rynek_historia. Creating and editing each write the claim row and then
 * append a history row through insertDoHistorii, which opens its own connection. The edit lock is
 * the claim's edycja_id column. Creation sets it to the creating user,
 * ZablokujReklamacjeRynkDoEdycji sets it and ZwolnijReklamacjeRynkDoEdycji clears it.
 * UtworzNowyDokWzDTylkoDlaReg runs a chain of private helpers in one transaction: it copies a
 * warehouse document, moves its positions that have reg_id set onto the copy, links them and
 * requests a print. The create, edit, status, print, delete and document methods log exceptions
 * through SVLog and return 0, false or the message, while the loading, lookup and lock methods let
 * exceptions propagate.
 */
using System;
using System.Linq;
using System.Data;
using Devart.Data.PostgreSql;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Uses GetConnectionPostG and PobierzNumer from SVDBManager. Each public method opens its own
    /// connection in a using block, so calls share no connection and the class keeps no instance
    /// state.
    /// </summary>
    public class SVReklamacjeRynek:SVDBManager
    {
        /// <summary>
        /// Metoda dodająca nową reklamację do bazy
        /// </summary>
        /// <param name="poz_id">Id pozycji</param>
        /// <param name="numer_fabryczny">Numer fabryczny artykułu</param>
        /// <param name="marka"></param>
        /// <param name="model"></param>
        /// <param name="rok_produkcji"></param>
        /// <param name="numer_nadwozia"></param>
        /// <param name="numer_silnika"></param>
        /// <param name="montaz_warsztat">Nazwa warsztatu na którym montowany był element</param>
        /// <param name="montaz_adres">Adres warsztatu na którym montowany był element</param>
        /// <param name="montaz_data">Data montażu</param>
        /// <param name="montaz_stan_licznika">Stan licznika podczas montażu</param>
        /// <param name="demontaz_warsztat">Nazwa warsztatu na którym element był demontowany</param>
        /// <param name="demontaz_adres">Adres warsztatu na którym element był demontowany</param>
        /// <param name="demontaz_data">Data demontażu</param>
        /// <param name="demontaz_stan_licznika">Stan licznika podczas demontażu</param>
        /// <param name="opis_wady">Opis wady</param>
        /// <param name="wykrycie_wady">Opis kiedy wykryto wadę</param>
        /// <param name="uwagi"></param>
        /// <param name="wymiana_korekta"></param>
        /// <param name="czy_zwrot_kosztow"></param>
        /// <param name="ilosc"></param>
        /// <param name="czy_montowane"></param>
        /// <param name="kontr_id"></param>
        /// <param name="uwagi_operator"></param>
        /// <param name="art_id"></param>
        /// <param name="numer_dokumentu_sp"></param>
        /// <param name="data_sprzedazy"></param>
        /// <param name="termin_rozpatrzenia"></param>
        /// <param name="filia_id"></param>
        /// <param name="uzyt_id">Identyfikator użytkownika aktualizującego reklamację</param>
        /// <param name="status">Status w jakim ma zostać utworzona reklamacja</param>
        /// <returns></returns>
        public int UtworzReklamacjeRynek(int poz_id, string numer_fabryczny, string marka, string model, string rok_produkcji, string numer_nadwozia,
            string numer_silnika, string montaz_warsztat, string montaz_adres, DateTime montaz_data, int montaz_stan_licznika, string demontaz_warsztat,
            string demontaz_adres, DateTime demontaz_data, int demontaz_stan_licznika, string opis_wady, string wykrycie_wady, string uwagi,
            string wymiana_korekta, decimal czy_zwrot_kosztow, decimal ilosc, string czy_montowane, int kontr_id, string uwagi_operator,
            int art_id, string numer_dokumentu_sp, DateTime data_sprzedazy, DateTime termin_rozpatrzenia, int filia_id, int uzyt_id,
            string status = "T")
        {
            // The supplier lookup, the number allocation and the insert all run on this
            // connection, and it is disposed when the block ends, including on the return from the
            // catch. The history row is written on a separate connection.
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                try
                {
                    string rozroznijDostawce;
                    int dostawca_id;
                    // Picks the supplier for the position: the position's own kontr_id if set,
                    // otherwise the article's leading supplier, otherwise 0. The returned query
                    // text is not used; the variable is reassigned to the INSERT statement just
                    // below.
                    SprobujPobracDostawce(poz_id, pgsqlconn, out rozroznijDostawce, out dostawca_id);

                    string kontrIdTreScript = kontr_id.ToString();
                    // KONTR_ID has no bound parameter. Zero is written into the SQL text as the
                    // literal null, and any other value is inlined as digits. For example,
                    // kontr_id 17 yields ":CZY_MONTOWANE,17," in the VALUES list.
                    if (kontr_id == 0)
                    {
                        kontrIdTreScript = "null";
                    }
                    // The column list and the VALUES list must stay in the same order. Every value
                    // except KONTR_ID is a named parameter bound below, and "returning rekl_id"
                    // makes ExecuteScalar yield the new row's key.
                    rozroznijDostawce = @"INSERT INTO REKLAMACJE_RYNEK
										  (
											 NUMER_REKLAMACJI,
											 POZ_ID,
											 NUMER_FABRYCZNY,
											 MARKA,
											 MODEL,
											 ROK_PRODUKCJI,
											 NUMER_NADWOZIA,
											 NUMER_SILNIKA,
											 MONTAZ_WARSZTAT,
											 MONTAZ_ADRES,
											 MONTAZ_DATA,
											 MONTAZ_STAN_LICZNIKA,
											 DEMONTAZ_WARSZTAT,
											 DEMONTAZ_ADRES,
											 DEMONTAZ_DATA,
											 DEMONTAZ_STAN_LICZNIKA,
											 OPIS_WADY,
											 WYKRYCIE_WADY,
											 UWAGI,
											 WYMIANA_KOREKTA,
											 CZY_ZWROT_KOSZTOW,
											 ILOSC,
											 CZY_MONTOWANE,
											 KONTR_ID,
											 STATUS,
											 UWAGI_OPERATOR,
											 ART_ID,
											 NUMER_DOKUMENTU_SP,
											 DATA_SPRZEDAZY,	
											 TERMIN_ROZPATRZENIA,
											 FILIA_ID,
											 DOSTAWCA_ID,
											 EDYCJA_ID,
											 UZYT_ID_UTWORZYL
										  )
										  VALUES
										  (
											 :NUMER_REKLAMACJI,
											 :POZ_ID,
											 :NUMER_FABRYCZNY,
											 :MARKA,
											 :MODEL,
											 :ROK_PRODUKCJI,
											 :NUMER_NADWOZIA,
											 :NUMER_SILNIKA,
											 :MONTAZ_WARSZTAT,
											 :MONTAZ_ADRES,
											 :MONTAZ_DATA,
											 :MONTAZ_STAN_LICZNIKA,
											 :DEMONTAZ_WARSZTAT,
											 :DEMONTAZ_ADRES,
											 :DEMONTAZ_DATA,
											 :DEMONTAZ_STAN_LICZNIKA,
											 :OPIS_WADY,
											 :WYKRYCIE_WADY,
											 :UWAGI,
											 :WYMIANA_KOREKTA,
											 :CZY_ZWROT_KOSZTOW,
											 :ILOSC,
											 :CZY_MONTOWANE," + kontrIdTreScript + @",
											 :STATUS,
											 :UWAGI_OPERATOR,
											 :ART_ID,
											 :NUMER_DOKUMENTU_SP,
											 :DATA_SPRZEDAZY,
											 :TERMIN_ROZPATRZENIA,
											 :FILIA_ID,
											 :DOSTAWCA_ID,
											 :EDYCJA_ID,
											 :UZYT_ID_UTWORZYL	
											) returning rekl_id";

                    // The claim number comes from the inherited PobierzNumer with a fixed
                    // character and the branch id, on the same connection as the insert.
                    string numer_reklamacji = PobierzNumer(')', filia_id, pgsqlconn);

                    PgSqlCommand cmdwstaw = new PgSqlCommand(rozroznijDostawce, pgsqlconn);
                    // Parameters are matched by name, so the order of these calls need not follow
                    // the SQL text.
                    cmdwstaw.Parameters.AddWithValue("POZ_ID", poz_id);
                    cmdwstaw.Parameters.AddWithValue("NUMER_FABRYCZNY", numer_fabryczny);
                    cmdwstaw.Parameters.AddWithValue("MARKA", marka);
                    cmdwstaw.Parameters.AddWithValue("MODEL", model);
                    cmdwstaw.Parameters.AddWithValue("ROK_PRODUKCJI", rok_produkcji);
                    cmdwstaw.Parameters.AddWithValue("NUMER_NADWOZIA", numer_nadwozia);
                    cmdwstaw.Parameters.AddWithValue("NUMER_SILNIKA", numer_silnika);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_WARSZTAT", montaz_warsztat);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_ADRES", montaz_adres);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_DATA", montaz_data);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_STAN_LICZNIKA", montaz_stan_licznika);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_WARSZTAT", demontaz_warsztat);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_ADRES", demontaz_adres);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_DATA", demontaz_data);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_STAN_LICZNIKA", demontaz_stan_licznika);
                    cmdwstaw.Parameters.AddWithValue("OPIS_WADY", opis_wady);
                    cmdwstaw.Parameters.AddWithValue("WYKRYCIE_WADY", wykrycie_wady);
                    cmdwstaw.Parameters.AddWithValue("UWAGI", uwagi);
                    cmdwstaw.Parameters.AddWithValue("WYMIANA_KOREKTA", wymiana_korekta);
                    cmdwstaw.Parameters.AddWithValue("CZY_ZWROT_KOSZTOW", czy_zwrot_kosztow);
                    cmdwstaw.Parameters.AddWithValue("ILOSC", ilosc);
                    cmdwstaw.Parameters.AddWithValue("CZY_MONTOWANE", czy_montowane);
                    cmdwstaw.Parameters.AddWithValue("NUMER_REKLAMACJI", numer_reklamacji);
                    cmdwstaw.Parameters.AddWithValue("STATUS", status);
                    cmdwstaw.Parameters.AddWithValue("UWAGI_OPERATOR", uwagi_operator);
                    cmdwstaw.Parameters.AddWithValue("ART_ID", art_id);
                    cmdwstaw.Parameters.AddWithValue("NUMER_DOKUMENTU_SP", numer_dokumentu_sp);
                    cmdwstaw.Parameters.AddWithValue("DATA_SPRZEDAZY", data_sprzedazy);
                    cmdwstaw.Parameters.AddWithValue("TERMIN_ROZPATRZENIA", termin_rozpatrzenia);
                    cmdwstaw.Parameters.AddWithValue("FILIA_ID", filia_id);
                    // A supplier of 0 from the lookup means none was found, so DOSTAWCA_ID
                    // receives null rather than 0.
                    if (dostawca_id == 0)
                    {
                        cmdwstaw.Parameters.AddWithValue("DOSTAWCA_ID", null);
                    }
                    else
                    {
                        cmdwstaw.Parameters.AddWithValue("DOSTAWCA_ID", dostawca_id);
                    }
                    // EDYCJA_ID is set to the creator, so a new claim starts out locked for
                    // editing by that user. A later ZablokujReklamacjeRynkDoEdycji call therefore
                    // reports that user as the holder. UZYT_ID_UTWORZYL records the same user.
                    cmdwstaw.Parameters.AddWithValue("EDYCJA_ID", uzyt_id);
                    cmdwstaw.Parameters.AddWithValue("UZYT_ID_UTWORZYL", uzyt_id);

                    // The RETURNING clause supplies the new rekl_id. The history row then records
                    // the initial remarks, defect fields, quantity and status under that id.
                    int rekl_id = (cmdwstaw.ExecuteScalar()).ToInt();
                    insertDoHistorii(rekl_id, uwagi, uwagi_operator, opis_wady, wymiana_korekta, wykrycie_wady, ilosc, status);
                    return rekl_id;
                }
                catch (Exception ex)
                {
                    // Any exception in the block is logged under the name UtworzReklamacje and the
                    // method returns 0, so callers must treat 0 as failure. This includes an
                    // exception from the history insert after the claim row was already written.
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UtworzReklamacje", "", ex);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Looks up one position joined with its article and returns the supplier id through
        /// dostawca_id. pozycja.kontr_id wins, then artykul.id_dostawcy_wiodacego, and the result
        /// is 0 when the position is missing or both columns are null. For example, a null kontr_id
        /// with a leading supplier of 42 gives 42. Both columns are read with GetDecimal and cast
        /// to int, and the query text is handed back through the out parameter.
        /// </summary>
        private static void SprobujPobracDostawce(int poz_id, PgSqlConnection conn, out string query, out int dostawca_id)
        {
            query = "select p.kontr_id, a.id_dostawcy_wiodacego from pozycja p, artykul a where p.art_id=a.art_id and p.poz_id=" + poz_id.ToString();
            PgSqlCommand cmd = new PgSqlCommand(query, conn);
            PgSqlDataReader myReader = cmd.ExecuteReader();
            dostawca_id = 0;
            // Only the first row is read, even if the join returns several.
            if (myReader.HasRows)
            {
                myReader.Read();
                if (!myReader.IsDBNull(0))
                {
                    dostawca_id = (int)myReader.GetDecimal(0);
                }
                else if (!myReader.IsDBNull(1))
                {
                    dostawca_id = (int)myReader.GetDecimal(1);
                }
            }
            // Closing the reader frees the connection so the caller can run its INSERT on it next.
            myReader.Close();
        }

        /// <summary>
        /// Appends a snapshot row with the remark, status, defect and quantity fields and the
        /// server time from now(). It uses its own connection and catches nothing, so its
        /// exceptions surface in the caller's catch. Create and edit both call it, so each
        /// successful save leaves one history row. ZmienStatusReklamacjiRynek and
        /// UsunReklamacjeRynek add none.
        /// </summary>
        private void insertDoHistorii(int rekl_id, string uwagi, string uwagiOperator, string opisWady, string wymianaKorekta, string wykrycieWady, decimal ilosc, string status = "T")
        {
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"INSERT INTO mbiz.reklamacje_rynek_historia
                        (rekl_id, uwagi, status, uwagi_operator, data_modyfikacji, opis_wady, wymiana_korekta, wykrycie_wady, ilosc)
                        VALUES( :rekl_id,:UWAGI,:STATUS,:UWAGI_OPERATOR, now(), :OPIS_WADY, :WYMIANA_KOREKTA,:WYKRYCIE_WADY, :ILOSC)", pgsqlconn);
                cmd.Parameters.AddWithValue("rekl_id", rekl_id);
                cmd.Parameters.AddWithValue("UWAGI", uwagi);
                cmd.Parameters.AddWithValue("STATUS", status);
                cmd.Parameters.AddWithValue("UWAGI_OPERATOR", uwagiOperator);
                cmd.Parameters.AddWithValue("OPIS_WADY", opisWady);
                cmd.Parameters.AddWithValue("WYMIANA_KOREKTA", wymianaKorekta);
                cmd.Parameters.AddWithValue("WYKRYCIE_WADY", wykrycieWady);
                cmd.Parameters.AddWithValue("ILOSC", ilosc);
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Metoda aktualizująca reklamację w bazie
        /// </summary>
        /// <param name="reklId"></param>
        /// <param name="numerFabryczny"></param>
        /// <param name="marka"></param>
        /// <param name="model"></param>
        /// <param name="rokProdukcji"></param>
        /// <param name="numerNadwozia"></param>
        /// <param name="numerSilnika"></param>
        /// <param name="montazWarsztat"></param>
        /// <param name="montazAdres"></param>
        /// <param name="montazData"></param>
        /// <param name="montazStanLicznika"></param>
        /// <param name="demontazWarsztat"></param>
        /// <param name="demontazAdres"></param>
        /// <param name="demontazData"></param>
        /// <param name="demontazStanLicznika"></param>
        /// <param name="opisWady"></param>
        /// <param name="wykrycieWady"></param>
        /// <param name="uwagi"></param>
        /// <param name="wymianaKorekta"></param>
        /// <param name="czyZwrotKosztow"></param>
        /// <param name="czyMontowane"></param>
        /// <param name="uwagiOperator"></param>
        /// <param name="terminRozpatrzenia"></param>
        /// <param name="ilosc"></param>
        /// <returns></returns>
        public Boolean EdytujReklamacjeRynek(
            int reklId,
            string numerFabryczny,
            string marka,
            string model,
            string rokProdukcji,
            string numerNadwozia,
            string numerSilnika,
            string montazWarsztat,
            string montazAdres,
            DateTime montazData,
            int montazStanLicznika,
            string demontazWarsztat,
            string demontazAdres,
            DateTime demontazData,
            int demontazStanLicznika,
            string opisWady,
            string wykrycieWady,
            string uwagi,
            string wymianaKorekta,
            decimal czyZwrotKosztow,
            string czyMontowane,
            string uwagiOperator,
            DateTime terminRozpatrzenia,
            int ilosc,
            string status)
        {
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                try
                {
                    // Overwrites every listed column, so callers must pass the full current state
                    // rather than only changed fields. kontr_id, art_id, dostawca_id, filia_id,
                    // the claim number and edycja_id are not touched.
                    PgSqlCommand cmdwstaw = new PgSqlCommand(@"update reklamacje_rynek set
											 NUMER_FABRYCZNY=:NUMER_FABRYCZNY,
											 MARKA=:MARKA,
											 MODEL=:MODEL,
											 ROK_PRODUKCJI=:ROK_PRODUKCJI,
											 NUMER_NADWOZIA=:NUMER_NADWOZIA,
											 NUMER_SILNIKA=:NUMER_SILNIKA,
											 MONTAZ_WARSZTAT=:MONTAZ_WARSZTAT,
											 MONTAZ_ADRES=:MONTAZ_ADRES,
											 MONTAZ_DATA=:MONTAZ_DATA,
											 MONTAZ_STAN_LICZNIKA=:MONTAZ_STAN_LICZNIKA,
											 DEMONTAZ_WARSZTAT=:DEMONTAZ_WARSZTAT,
											 DEMONTAZ_ADRES=:DEMONTAZ_ADRES,
											 DEMONTAZ_DATA=:DEMONTAZ_DATA,
											 DEMONTAZ_STAN_LICZNIKA=:DEMONTAZ_STAN_LICZNIKA,
											 OPIS_WADY=:OPIS_WADY,
											 WYKRYCIE_WADY=:WYKRYCIE_WADY,
											 UWAGI=:UWAGI,
											 WYMIANA_KOREKTA=:WYMIANA_KOREKTA,
											 CZY_ZWROT_KOSZTOW=:CZY_ZWROT_KOSZTOW,
											 CZY_MONTOWANE=:CZY_MONTOWANE,
											 UWAGI_OPERATOR=:UWAGI_OPERATOR,
											 TERMIN_ROZPATRZENIA=:TERMIN_ROZPATRZENIA,
											 ILOSC=:ILOSC,
                                             STATUS=:STATUS
											where rekl_id=:REKL_ID", pgsqlconn);
                    cmdwstaw.Parameters.AddWithValue("NUMER_FABRYCZNY", numerFabryczny);
                    cmdwstaw.Parameters.AddWithValue("MARKA", marka);
                    cmdwstaw.Parameters.AddWithValue("MODEL", model);
                    cmdwstaw.Parameters.AddWithValue("ROK_PRODUKCJI", rokProdukcji);
                    cmdwstaw.Parameters.AddWithValue("NUMER_NADWOZIA", numerNadwozia);
                    cmdwstaw.Parameters.AddWithValue("NUMER_SILNIKA", numerSilnika);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_WARSZTAT", montazWarsztat);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_ADRES", montazAdres);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_DATA", montazData);
                    cmdwstaw.Parameters.AddWithValue("MONTAZ_STAN_LICZNIKA", montazStanLicznika);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_WARSZTAT", demontazWarsztat);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_ADRES", demontazAdres);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_DATA", demontazData);
                    cmdwstaw.Parameters.AddWithValue("DEMONTAZ_STAN_LICZNIKA", demontazStanLicznika);
                    cmdwstaw.Parameters.AddWithValue("OPIS_WADY", opisWady);
                    cmdwstaw.Parameters.AddWithValue("WYKRYCIE_WADY", wykrycieWady);
                    cmdwstaw.Parameters.AddWithValue("UWAGI", uwagi);
                    cmdwstaw.Parameters.AddWithValue("WYMIANA_KOREKTA", wymianaKorekta);
                    cmdwstaw.Parameters.AddWithValue("CZY_ZWROT_KOSZTOW", czyZwrotKosztow);
                    cmdwstaw.Parameters.AddWithValue("CZY_MONTOWANE", czyMontowane);
                    cmdwstaw.Parameters.AddWithValue("UWAGI_OPERATOR", uwagiOperator);
                    cmdwstaw.Parameters.AddWithValue("REKL_ID", reklId);
                    cmdwstaw.Parameters.AddWithValue("TERMIN_ROZPATRZENIA", terminRozpatrzenia);
                    cmdwstaw.Parameters.AddWithValue("ILOSC", ilosc);
                    cmdwstaw.Parameters.AddWithValue("STATUS", status);
                    // The row count is not inspected. The method returns true whenever no
                    // exception occurs, even if no row matched reklId, and a history row is added
                    // in every such case.
                    cmdwstaw.ExecuteNonQuery();
                    // Here ilosc is an int and widens to the decimal parameter of
                    // insertDoHistorii.
                    insertDoHistorii(reklId, uwagi, uwagiOperator, opisWady, wymianaKorekta, wykrycieWady, ilosc, status);
                    return true;
                }
                catch (Exception ex)
                {
                    // Failures are logged under EdytujReklamacje and reported as false.
                    SVLog log = new SVLog(); log.ZapiszBlad("EdytujReklamacje", "", ex); return false;
                }
            }
        }

        /// <summary>
        /// Metoda wczytująca reklamacje z bazy
        /// </summary>
        /// <param name="rekl_id"></param>
        /// <param name="kontr_id"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public System.Data.DataTable ZaladujReklamacjeRynek(int rekl_id, int kontr_id, string status)
        {
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                // Each id filter is appended only for a positive value, so passing 0 for both ids
                // returns claims for every claim and every client.
                string where_rekl_id = "";
                if (rekl_id > 0)
                    where_rekl_id = " and rr.rekl_id=" + rekl_id.ToString();
                string where_kontr_id = "";
                if (kontr_id > 0)
                    where_kontr_id = " and rr.kontr_id=" + kontr_id.ToString();
                string where_status = "";
                // Maps the requested code to stored values. "D" keeps rows with status 'T', and
                // "O" keeps rows with status 'Z' or 'O'. Any other value adds no status filter, so
                // rows set to 'S' by UsunReklamacjeRynek are returned as well.
                if (status == "D")
                    where_status = @" and rr.status ='T'";
                if (status == "O")
                    where_status = @" and rr.status in ('Z','O')";

                // Client, supplier and both users are outer-joined, so a missing reference gives
                // null columns. artykul is joined through the WHERE clause, so a claim whose
                // art_id has no article row is left out. The supplier's short name is returned as
                // dostawca_skrot.
                PgSqlCommand cmdreklamacje = new PgSqlCommand(@"select rr.*, a.prefiks, a.indeks, k.skrot, kdost.skrot as dostawca_skrot, uu.nazwisko_imie as uzyt_utworzyl, us.nazwisko_imie as uzyt_skasowal, data_skasowania 
						from reklamacje_rynek rr left outer join kontrahent k on rr.kontr_id=k.kontr_id
												left outer join kontrahent kdost on rr.dostawca_id=kdost.kontr_id
												left outer join uzytkownik uu on rr.uzyt_id_utworzyl=uu.uzyt_id
												left outer join uzytkownik us on rr.uzyt_id_skasowal=us.uzyt_id,
							artykul a
						where a.art_id=rr.art_id  " + where_rekl_id + where_kontr_id + where_status,
                    pgsqlconn);

                DataSet ds = new DataSet();
                (new PgSqlDataAdapter(cmdreklamacje)).Fill(ds);
                // Returns the single table the adapter filled, which is empty when no claim
                // matches.
                return ds.Tables[0];
            }
        }
        
        /// <summary>
        /// Metoda zwracająca dostawcę reklacji
        /// </summary>
        /// <param name="poz_id"></param>
        /// <returns></returns>
        public string ZwrocDostawceReklRyn(int poz_id)
        {
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                // Uses the same precedence as SprobujPobracDostawce: the position's kontr_id
                // first, then the article's leading supplier.
                PgSqlCommand cmd = new PgSqlCommand("select p.kontr_id, a.id_dostawcy_wiodacego from pozycja p, artykul a where p.art_id=a.art_id and p.poz_id=" + poz_id.ToString(), pgsqlconn);
                PgSqlDataReader myReader = cmd.ExecuteReader();
                int dostawca_id = 0;
                if (myReader.HasRows)
                {
                    myReader.Read();
                    if (!myReader.IsDBNull(0))
                    {
                        dostawca_id = (int)myReader.GetDecimal(0);
                    }
                    else if (!myReader.IsDBNull(1))
                    {
                        dostawca_id = (int)myReader.GetDecimal(1);
                    }
                }
                myReader.Close();

                string result = "";
                // The kontrahent short name is fetched only for a positive id. An unknown
                // position, or one with no supplier, returns an empty string.
                if (dostawca_id > 0)
                    result = new PgSqlCommand("select skrot from kontrahent where kontr_id=" + dostawca_id.ToString(), pgsqlconn).ExecuteScalar().ToString();

                return result;
            }
        }
        /// <summary>
        /// Metoda zminiająca status reklamacji
        /// </summary>
        /// <param name="rekl_id"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool ZmienStatusReklamacjiRynek(int rekl_id, string status)
        {

            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                try
                {
                    // Only the status column changes, and no history row is written. The row count
                    // is not inspected, so an unknown rekl_id still returns true.
                    PgSqlCommand cmdstat = new PgSqlCommand("update reklamacje_rynek set status=:stat where rekl_id=:reklid", pgsqlconn);
                    cmdstat.Parameters.AddWithValue("stat", status);
                    cmdstat.Parameters.AddWithValue("reklid", rekl_id);
                    cmdstat.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog log = new SVLog(); log.ZapiszBlad("ZmienStatusReklamacjiRynek", "", ex); return false;
                }

            }
        }
        /// <summary>
        /// Metoda drukująca reklamację
        /// </summary>
        /// <param name="reklId"></param>
        /// <param name="stacja"></param>
        /// <param name="uzytId"></param>
        /// <param name="filiaId"></param>
        /// <returns></returns>
        public bool DrukujReklamacjeRynek(int reklId, string stacja, int uzytId, int filiaId)
        {

            // A '|' anywhere in the station name removes every pipe and clears the branch. For
            // example, "PC7|" with filiaId 3 becomes "PC7" with a null filia_id in the queue row.
            if (stacja.IndexOf('|') != -1)
            {
                stacja = stacja.Replace("|", "");
                filiaId = 0;
            }

            // filia_id is bound only for a positive branch. Otherwise the literal null goes into
            // the SQL text and no filia_id parameter is added, which keeps the text and the
            // parameters in step.
            string filia_id_pp = "null";
            if (filiaId > 0)
                filia_id_pp = ":filia_id";
            // Queues one row with the claim id as dok_id, the station as pc_id and the user.
            // current_date is the entry date, and the remaining columns take fixed literal values.
            string inssql = @"INSERT INTO KOLEJKA_WYDRUKU (dok_id, rodzaj_dokumentu, pc_id, stan_przed, stan_po, uzyt_id, data_wprowadzenia, rodzaj_wydruku, status, znacznik, filia_id)
								 VALUES (:rekl_id, 'S', :stacja, 'O', 'O', :uzyt_id, current_date, 'Z', 'N', 9,  " + filia_id_pp + " )";

            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                // The insert runs inside a transaction that is committed on success and rolled
                // back before the error is logged and false is returned.
                PgSqlTransaction trans = pgsqlconn.BeginTransaction();
                PgSqlCommand cmdpp = pgsqlconn.CreateCommand();
                cmdpp.CommandText = inssql;
                cmdpp.Parameters.AddWithValue("rekl_id", reklId);
                cmdpp.Parameters.AddWithValue("stacja", stacja);
                cmdpp.Parameters.AddWithValue("uzyt_id", uzytId);
                if (filiaId > 0)
                {
                    cmdpp.Parameters.AddWithValue("filia_id", filiaId);
                }

                try
                {
                    int ff = cmdpp.ExecuteNonQuery();
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("DrukujReklamacjeRynek", "", ex); return false;
                }
            }
        }

        /// <summary>
        /// Metoda blokująca edycję reklamacji
        /// </summary>
        /// <param name="reklId"></param>
        /// <param name="uzytId"></param>
        /// <returns></returns>
        public string ZablokujReklamacjeRynkDoEdycji(int reklId, int uzytId)
        {

            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                // Reads the name of the user holding the lock through the claim's edycja_id, using
                // FOR UPDATE. A claim with a null edycja_id joins no user, so the scalar is null.
                PgSqlCommand cmdpp = new PgSqlCommand(@"select nazwisko_imie from uzytkownik u, reklamacje_rynek r 
																where u.uzyt_id=r.edycja_id and rekl_id=:reklid  for update", pgsqlconn);
                cmdpp.Parameters.AddWithValue("reklid", reklId);
                object uzyt = cmdpp.ExecuteScalar();
                // Any non-empty name is returned as the holder, including the caller's own. So a
                // creator who asks to lock their new claim gets their own name back.
                if (uzyt != null && uzyt.ToString() != "")
                    return uzyt.ToString();

                // Takes the lock for uzytId. The results are: a name means someone holds the lock,
                // an empty string means the lock was taken, and "ADMINISTRATOR" means no row has
                // reklId so nothing was updated.
                PgSqlCommand cmdu = new PgSqlCommand("update reklamacje_rynek set edycja_id= :uzytid where rekl_id= :reklid", pgsqlconn);
                cmdu.Parameters.AddWithValue("uzytid", uzytId);
                cmdu.Parameters.AddWithValue("reklid", reklId);
                if (cmdu.ExecuteNonQuery() == 0)
                    return "ADMINISTRATOR";
                return "";
            }
        }
        /// <summary>
        /// Metoda resetująca zablokowaną reklamację
        /// </summary>
        /// <param name="reklId"></param>
        public void ZwolnijReklamacjeRynkDoEdycji(int reklId)
        {
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                // Clears the lock unconditionally, whoever holds it. An unknown reklId changes
                // nothing and raises no error here.
                PgSqlCommand cmdu = new PgSqlCommand("update reklamacje_rynek set edycja_id=null where rekl_id=:reklid", pgsqlconn);
                cmdu.Parameters.AddWithValue("reklid", reklId);
                cmdu.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Metoda usuwająca reklamację
        /// </summary>
        /// <param name="reklId"></param>
        /// <param name="uzytId"></param>
        /// <returns></returns>
        public bool UsunReklamacjeRynek(int reklId, int uzytId)
        {
            using (PgSqlConnection pgsqlconn = GetConnectionPostG())
            {
                // The deletion is logical. The row stays, its status becomes 'S', and the deleting
                // user and current_timestamp are stored. ZaladujReklamacjeRynek shows these as
                // uzyt_skasowal and data_skasowania.
                PgSqlTransaction trans = pgsqlconn.BeginTransaction();
                try
                {
                    PgSqlCommand cmdu = new PgSqlCommand(@"update reklamacje_rynek 
																set status='S', uzyt_id_skasowal=:uzytid, data_skasowania=current_timestamp
																where rekl_id=:reklid", pgsqlconn);
                    cmdu.Parameters.AddWithValue("uzytid", uzytId);
                    cmdu.Parameters.AddWithValue("reklid", reklId);
                    cmdu.ExecuteNonQuery();

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog(); log.ZapiszBlad("UsunReklamacjeRynek", "", ex); return false;
                }
            }
        }

        /// <summary>
        /// Metoda zwracająca historię reklamacji
        /// </summary>
        /// <param name="reklId"></param>
        /// <returns></returns>
        public DataTable ZwrocHistorieReklamacji(int reklId)
        {
            // Returns the history rows of one claim ordered by the history table's id column. The
            // table is empty when the claim has no history.
            string sql = @"SELECT  uwagi, status, uwagi_operator, data_modyfikacji, opis_wady, wymiana_korekta, wykrycie_wady, ilosc
                        FROM mbiz.reklamacje_rynek_historia where rekl_id =:rekl_id order by id";
            using (PgSqlConnection pgSqlConnection = GetConnectionPostG())
            {
                PgSqlCommand cmdu = new PgSqlCommand(sql, pgSqlConnection);
                cmdu.Parameters.AddWithValue("rekl_id", reklId);
                DataSet result = new DataSet();
                new PgSqlDataAdapter(cmdu).Fill(result);
                return result.Tables[0];
            }
        }
    
        /// <summary>
        /// Metoda zmienia reklamację regeneracyjną na powiązany dokument WZD, jej powiązanie musi być ustawione w bazie
        /// </summary>
        /// <param name="originalWzD">Id oryginalnego dokumentu WZD</param>
        /// <param name="positionReg">Pozycja reklamacji regeneracyjnej przekazana przez Control</param>
        /// <param name="positionArt">Powiązana pozycja artykułu wraz z regenerowaną reklamacją</param>
        /// <param name="userId">Id użytkownika wykonującego operację</param>
        /// <param name="stacja">Stacja na którą wysyłany jest dokument </param>
        /// <param name="wydrukFizyczny">Informacja czy dokument ma być wydrukowany czy wyświetlony</param>  
        /// <returns></returns>
        public string UtworzNowyDokWzDTylkoDlaReg(int originalWzD, int positionReg, int positionArt, int userId, string stacja, string wydrukFizyczny, int filiaId)
        {
            using (PgSqlConnection pgsqlConnection = GetConnectionPostG())
            {
                // Every step shares this transaction, and the order is required. The copy needs
                // the new number, the new id can only be looked up by number once the copy exists,
                // and that id is needed to move positions, link them and print.
                PgSqlTransaction transaction = pgsqlConnection.BeginTransaction();
                try
                {   
                    //Utworzenie nowego dokumentu
                    string newWzdNumber = GetNewWzdNumber(filiaId, pgsqlConnection, transaction);
                    
                    //skopiowanie i ustawienie nowego numeru dokumentu
                    CreateNewWzDDocument(originalWzD, pgsqlConnection, transaction, newWzdNumber);
                   
                    //pobranie id nowego dokumentu
                    int newWzdId = GetIdFromNewWzdDoc(pgsqlConnection, newWzdNumber);
                    
                    //Ustawienie nowego magid dla reklamacji
                    UpdateRegPosition(originalWzD, pgsqlConnection, transaction, newWzdId);
                    
                    //ustawienie powiązania między pozycjami
                    AddDataToTableLinkedBothArticlesPositions(originalWzD, positionReg, positionArt, pgsqlConnection, transaction, newWzdId);

                    //wydruk
                    Print(userId, stacja, wydrukFizyczny, filiaId, pgsqlConnection, newWzdId);
                    // Commit happens only after all steps, including the print call, have
                    // returned. An exception from any step reaches the catch and rolls back.
                    transaction.Commit();
                    return newWzdNumber;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    var log = new SVLog();
                    log.ZapiszBlad("UtworzNowyDokWzDTylkoDlaReg", "", ex);
                    // On failure the exception text is returned in place of a document number, so
                    // the caller receives a string in both cases.
                    return ex.Message;
                }
            }
        }
        /// <summary>
        /// Passes the new document id, user, station, print mode and branch to
        /// SVDokument.ZmienStanWydrukuDok on the shared connection, with two true flags and the
        /// code "B" fixed.
        /// </summary>
        private static void Print(int userId, string stacja, string wydrukFizyczny, int filiaId, PgSqlConnection conn, int newWzdId)
        {
            SVDokument rDokument = new SVDokument();
            rDokument.ZmienStanWydrukuDok(newWzdId, true, true, userId, stacja, wydrukFizyczny, "B", filiaId, conn);
        }
        private static void AddDataToTableLinkedBothArticlesPositions(int originalWzD, int positionReg, int positionArt, PgSqlConnection conn, PgSqlTransaction transaction, int newWzdId)
        {
            // The insert has no column list, so the values rely on the table's column order. They
            // are: a new id from dokument_mag_dokmag_id_seq, the original document, the article
            // position, the new document, the regeneration position twice, and the current local
            // time as text formatted by the current culture. Anything other than exactly one
            // inserted row throws, which makes the caller roll back.
            PgSqlCommand insertPosToLink = new PgSqlCommand("insert into reklamacje_rozbite_pozycje_regeneracyjne values " +
                                                           "((SELECT nextval('dokument_mag_dokmag_id_seq')) " +
                                                            String.Format(", :originalMagId, :fPosition, :newMagId, :sPosition, :regId, '{0}')", DateTime.Now), conn, transaction);
            insertPosToLink.Parameters.AddWithValue("originalMagId", originalWzD);
            insertPosToLink.Parameters.AddWithValue("fPosition", positionArt);
            insertPosToLink.Parameters.AddWithValue("newMagId", newWzdId);
            insertPosToLink.Parameters.AddWithValue("sPosition", positionReg);
            insertPosToLink.Parameters.AddWithValue("regId", positionReg);
            if (insertPosToLink.ExecuteNonQuery() != 1)
            {
                throw new Exception("Nie udało się dodać pozycji do tabeli reklamacje_rozbite_pozycje_regeneracyjne");
            }
        }
        private static void UpdateRegPosition(int originalWzD, PgSqlConnection conn, PgSqlTransaction transaction, int newWzdId)
        {
            // Moves every position of the original document whose reg_id is set onto the new
            // document. Exactly one such position must exist. Zero or several updated rows throw,
            // which rolls back the copy made just before.
            PgSqlCommand updatePosInTable = new PgSqlCommand("update pozycja set dokmag_id = :newMagId where dokmag_id = :oldMagId " +
                                                             "and reg_id is not null", conn, transaction);
            updatePosInTable.Parameters.AddWithValue("newMagId", newWzdId);
            updatePosInTable.Parameters.AddWithValue("oldMagId", originalWzD);
            if (updatePosInTable.ExecuteNonQuery() != 1)
            {
                throw new Exception("Update tabeli zawierającej pozycje artykułów się nie powiódł");
            }
        }
        private static int GetIdFromNewWzdDoc(PgSqlConnection conn, string newWzdNumber)
        {
            // Finds the new document by its number. int.Parse reads the scalar's text, so a number
            // that matches no row fails here.
            PgSqlCommand getIdCommand = new PgSqlCommand("SELECT dokmag_id FROM dokument_mag WHERE numer = :newNumber", conn);
            getIdCommand.Parameters.AddWithValue("newNumber", newWzdNumber);
            return int.Parse(getIdCommand.ExecuteScalar().ToString());
        }
        private static void CreateNewWzDDocument(int originalWzD, PgSqlConnection conn, PgSqlTransaction transaction, string newWzdNumber)
        {
            // Copies the original dokument_mag row with INSERT ... SELECT, relying on the table's
            // column order. The new row gets a fresh id from dokument_mag_dokmag_id_seq, the new
            // number, the current local time as text in three date positions and the literal 'N'.
            // cena and wartosc_vat come from the original's position with reg_id set, and the
            // other columns are copied unchanged. PostgreSQL rejects those two scalar subqueries
            // if more than one such position exists. An unknown originalWzD inserts nothing, and
            // the later lookup by number then fails.
            PgSqlCommand createNewWzDDocument = new PgSqlCommand( "insert into dokument_mag " +
                                                                    "select " +
                                                                    "(select nextval('dokument_mag_dokmag_id_seq')), rodzaj, status, :newNumber, " +
                                                                    String.Format("'{0}', ", DateTime.Now) +
                                                                    "'N', uwagi, " +
                                                                    "drukowanie_uwag, uzyt_id, " +
                                                                    String.Format("'{0}', ", DateTime.Now) +
                                                                    "kurs, kontr_id, " +
                                                                    "(select cena from pozycja where dokmag_id = :originalWzD and reg_id is not null) "+
                                                                    ", (select wartosc_vat from pozycja where dokmag_id = :originalWzD" +
                                                                       " and reg_id is not null), nr_waluty, przesunieta, nr_magazynu, " +
                                                                    String.Format("'{0}', ", DateTime.Now) +
                                                                    "nr_dok_powiazanego, id_tabeli_kursu," +
                                                                    " nr_zlecenia, docelowo, dok_sprzedazy, skonto, edycja_id, " +
                                                                    "filia_id, znacznik_mag, nr_fakt_dostawcy, " +
                                                                    "sposob_przelicz, kontr_skrot, aktualizacja_pz, " +
                                                                    "marza, narzut, odbiorca_id,  trasa, dok_sprzedazy_fgn, numer_rz," +
                                                                    " zbiorcze_wydanie, " +
                                                                    "utworzyl_id, kwota_pozostala, aktualizacja_cen, pzk_plus, " +
                                                                    "trasa_odbior, priorytet_id " +
                                                                    "from dokument_mag where dokmag_id = :originalWzD", conn, transaction);
            createNewWzDDocument.Parameters.AddWithValue("originalWzD", originalWzD);
            createNewWzDDocument.Parameters.AddWithValue("newNumber", newWzdNumber);
            createNewWzDDocument.ExecuteNonQuery();
        }
        private static string GetNewWzdNumber(int filiaId, PgSqlConnection conn, PgSqlTransaction transaction)
        {
            // Allocates the next document number through a new SVDBManager, passing a fixed
            // character, the branch, the open connection and the transaction.
            var baseManager = new SVDBManager();
            return baseManager.PobierzNumer('V', filiaId, conn, transaction);
        }
    }
}
