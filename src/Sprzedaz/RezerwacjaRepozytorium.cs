/*
 * Exposes reservation operations through the sales service, bound to a PostgreSQL connection that
 * is checked once in the constructor. Both methods pass their arguments straight through and add
 * that connection as the last argument.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.Sprzedaz
{
    public class RezerwacjaRepozytorium : IRezerwacjaRepozytorium
    {
        private readonly PgSqlConnection _dbConnection;
        private readonly SVSprzedaz _pbrSprzedaz;

        public RezerwacjaRepozytorium( IDbConnection dbConnection ,  SVSprzedaz pbrSprzedaz)
        {
            // A null connection fails with ArgumentNullException. A connection of any type other
            // than PgSqlConnection fails with ArgumentException naming both types, so later calls
            // never receive a null from the cast.
            if( dbConnection == null ) throw new ArgumentNullException( "dbConnection" );
            _dbConnection = dbConnection as PgSqlConnection;
            if( _dbConnection == null )
                throw new ArgumentException( string.Format( "Expected instance of {0} got {1}",
                    typeof (PgSqlConnection), dbConnection.GetType()) );
            _pbrSprzedaz = pbrSprzedaz;
        }


        public int UtworzNowaRezerwacje( int filia_id, int kontr_id, bool drukowanie_uwag,
            int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu,
            int id_tabeli_kursu , char docelowo )
        {
            // drukowanie_uwag is converted with the ToChar extension. Every other argument,
            // including the char docelowo, is forwarded as given, and the service's int result is
            // returned.
            return _pbrSprzedaz.UtworzNowaRezerwacje(filia_id , kontr_id , drukowanie_uwag.ToChar() , uzyt_id , kurs , nr_waluty , nr_magazynu , id_tabeli_kursu , docelowo , _dbConnection);
        }

        public SelroTro.Ogolne.Abstractions.Sprzedaz.Results.RezerwacjaArtykuluNaMagazynieResult RezerwacjaArtykuluNaMagazynie ( SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters.RezerwacjaArtykuluNaMagazynieParams param )
        {
            return _pbrSprzedaz.RezerwacjaArtykuluNaMagazynie ( param , _dbConnection );
        }
    }
}
