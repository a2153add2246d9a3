/*
 * Loads user ids and names from uzytkownik for one filia_id, maps the rows to UserDBO through
 * Dapper and turns them into dictionaries keyed by user id. One query returns every user of the
 * filia. The other returns only users who appear on positions of matching dokument_mag or
 * dokument_sp rows.
 */
using Devart.Data.PostgreSql;
using Dapper;
using System.Data;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Uzytkownik
{
    /// <summary>
    /// Repozytorium dla klasy UsersRepository.
    /// </summary>
    public class UsersRepository : SelroTro.Ogolne.Abstractions.Uzytkownik.IUsersRepository
    {
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        public UsersRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Zwraca dictionary <int:id, s:surnameandname>.
        /// </summary>
        public Dictionary<int, string> ZwrocUzytkownikow(int filiaId)
        {
            string sql = @"SELECT uzyt_id as Id, nazwisko_imie as SurnameAndName
                    FROM uzytkownik
                    WHERE filia_id = :FILIA_ID";

            // ToDictionary throws if two returned rows share the same Id.
            return _dbConnection.Query<UserDBO>(sql, new { FILIA_ID = filiaId }).ToDictionary(x => x.Id, x => x.SurnameAndName);
        }

        /// <summary>
        /// Zwraca uzytkowników przypisanych do opuczonych dokumentów WZ. Przekazuje id użytkownika + imię i naziwsko.
        /// </summary>
        public Dictionary<int, string> ZwrocUzytkownikowNaDokumentachWzOrazSpDlaFilii(int filiaId)
        {
            // The first branch takes positions of dokument_mag rows with rodzaj 'W' and status
            // other than 'S'. The second takes positions of dokument_sp rows with rodzaj F, K, J,
            // G or T. Both branches are limited to the same filia_id. UNION ALL keeps repeated
            // ids, and the outer DISTINCT removes them.
            string sql = @"select distinct x.uzyt_id as Id, u.nazwisko_imie as SurnameAndName 
                from (
                    select poz.uzyt_id
                    FROM dokument_mag dm
                    join pozycja poz
                        on dm.dokmag_id=poz.dokmag_id 
                    where dm.rodzaj = 'W'
                        and dm.status<>'S'
                        and dm.filia_id = :FILIA_ID
                    union all
                    select poz.uzyt_id
                    FROM dokument_sp ds
                    join pozycja poz
                        on ds.doksp_id=poz.doksp_id
                    where ds.rodzaj in ('F','K','J','G','T') 
                        and ds.filia_id = :FILIA_ID
                )
                as x
                join uzytkownik u
                    on x.uzyt_id = u.uzyt_id";

            // The inner join drops any uzyt_id that has no matching uzytkownik row, including null
            // ids. The single FILIA_ID value is bound to both placeholders.
            return _dbConnection.Query<UserDBO>(sql, new { FILIA_ID = filiaId }).ToDictionary(x => x.Id, x => x.SurnameAndName);
        }

    }
}
