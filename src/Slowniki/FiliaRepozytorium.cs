/*
 * Finds the head-office branch and its main warehouse. It fails with a configuration error if
 * either one is missing, and maps the raw row into a FiliaDto.
 */
using Dapper;
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Dto.Slowniki;
using SelroTro.Ogolne.Extensions;
using System.Configuration;
using System.Data;

namespace SelroTro.MotoDB.Slowniki
{
    public class FiliaRepozytorium : IFiliaRepozytorium
    {
        private readonly IDbConnection _dbConnection;

        public FiliaRepozytorium(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public FiliaDto ZwrocCentrale()
        {
            const string sql = @"select 
                     f.filia_id 
                    ,f.centrala
                    ,m.nr_magazynu
                FROM s_filia f
                    left outer join s_magazyn m on f.filia_id = m.filia_id and m.glowny_dla_filii = 'T'
                    where f.centrala ='T'";

            // Null means no branch has centrala = 'T'; more than one such row makes the call
            // throw.
            var result = _dbConnection.QuerySingleOrDefault<FiliaQueryResult>(sql);

            if (result == null) throw new ConfigurationErrorsException("Brak zdefiniowanej Centrali. Proszę zdefiniować Centralę w Słowniki > Filie");

            // The left join keeps the head office even when it has no main warehouse, and in that
            // case nr_magazynu arrives as null and is rejected here.
            if (result.nr_magazynu == null)
            {
                throw new ConfigurationErrorsException("Centrala nie ma zdefiniowanego magazynu głównego. Proszę zdefiniować Magazyn główny dla Centrali w Słowniki > Filie");
            }

            // centrala is always 'T' here because of the where clause, so IsCentrala comes out as
            // whatever ToBool gives for that value.
            return new FiliaDto
            {
                FiliaId = result.filia_id,
                MagazynGlownyNr = result.nr_magazynu.Value,
                IsCentrala = result.centrala.ToBool()
            };
        }
    }

    /// <summary>
    /// Property names match the selected column names exactly, so Dapper maps them without aliases.
    /// </summary>
    public class FiliaQueryResult
    {
        public int filia_id { get; set; }
        public string centrala { get; set; }
        /// <summary>
        /// Nullable so that the missing warehouse from the left join can be detected instead of
        /// reading as zero.
        /// </summary>
        public int? nr_magazynu { get; set; }
    }
}
