/*
 * Reads every row of s_filia into FiliaDto objects with Dapper. Each column is aliased to a
 * property name so Dapper can bind it. Yes/no columns land in the text *Proxy and *String
 * properties, and their bool twins compare those against "T". If the query or mapping fails, the
 * error goes to SVLog and the caller gets an empty list. That looks the same as a table with no
 * rows.
 */
using SelroTro.MotoDB.DanePodmiotu.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using Dapper;

namespace SelroTro.MotoDB.DanePodmiotu
{
    public class Queries : IQueries<FiliaDto>
    {
        public Queries()
        { }

        /// <summary>
		/// Metoda do zwrócenia danych o danej filii
		/// </summary>
		/// <returns></returns>
        public List<FiliaDto> GetDataAboutBranch()
        {
            // Aliases must match FiliaDto property names; Dapper binds by name, ignoring case. A
            // property with no matching alias keeps its default value, such as null, 0 or
            // TimeSpan.Zero.
            string sql_selectBranch = $@"SELECT filia_id as FiliaId ,
									centrala as Centrala ,
									nazwa as Nazwa , 
									skrot as Skrot ,   
									ulica as UlicaNr ,
									kod as Kod ,
									miasto as Miasto ,
									kasa_id as Kasa_id ,
									nr_telefonu as Telefon ,
									email as Email ,               
									num_id as Rejnum_id ,
									skrot_katalog as SkrotKatalog , 
									nip as Nip ,  
									fax as Fax ,
									bank as Bank , 
									rachunek as Rachunek , 
									www as WWW ,
									kasy_stanowiskowe as KasyStanowiskoweProxy , 
									automat_wz as AutomatWz ,
									komis as Komis ,
									info_punkt as InfoPunkt ,
									kontrola_dostaw_skan as KontrolaDostaw_Skan_Proxy ,
									filia_id_nadrzedna as FiliaIdNadrzedna ,
									pobieranie_wz_komis as PobieranieWzKomisProxy ,
									skanowanie_wz_wlaczone as SkanowanieWzWlaczoneProxy ,
									kraj as Kraj ,
									wojewodztwo as Wojewodztwo ,
									powiat as Powiat ,
									gmina as Gmina ,
									nr_domu as NrDomu ,
									nr_lokalu as NrLokalu ,
									poczta as Poczta ,
									regon as Regon ,
									kod_us as KodUS ,
									ulica_bez_numeru as Ulica ,
									obsluga_magazyn as ObslugaMagazynProxy ,
									rozdzielanie_wz_obsluga_magazynowa as RozdzielanieWzObslugaMagazynowaProxy ,
									lp_bez_obsl_mag as LpBezObslugiMagazynuProxy ,
									zamowienie_od as ZamowienieOd ,
									zamowienie_do as ZamowienieDo ,
									weekend_zamowienie_od as WeekendZamowienieOd ,
									weekend_zamowienie_do as WeekendZamowienieDo ,
									obsluga_zamawiania_godzinowego as ObslugaZamawianiaGodzinowegoString
									FROM s_filia";
            // The connection is created outside the try, so a failure there propagates to the
            // caller. The using block disposes the connection after either return.
            using (PgSqlConnection db = new SVDBManager().GetConnectionPostG())
            {
				try
				{
					// ToList fills the list while the connection is still open, before the using
					// block disposes it.
					return db.Query<FiliaDto>(sql_selectBranch).ToList();
				}
				catch (Exception ex)
				{
					// The method name, a description and the exception are passed to ZapiszBlad,
					// then an empty list is returned instead of rethrowing.
					new SVLog().ZapiszBlad("GetDataAboutBranch", "Zwracanie danych o filii glownej", ex);
					return new List<FiliaDto>();
				}
            }
        }
    }
}
