/*
 * Contractor data access through Dapper, using PostgreSQL-style ":name" parameters and "::" casts.
 * KontrahentTechnicznyRepository opens and disposes its own SVDBManager connection on each call
 * and reads the contractor referenced by the settings table. KontrahentRepozytorium works on an
 * injected IDbConnection whose lifetime belongs to the caller. It looks up a route code for a
 * warehouse document, a date-bounded special price and the branch records matched by NIP or id.
 */
using System;
using System.Linq;
using System.Web;
using SelroTro.Ogolne;
using System.Data;
using Dapper;
using AutoMapper;
using SelroTro.MotoDB.Kontrahent.Models;

namespace SelroTro.MotoDB.Kontrahent.Repositories
{
    public class KontrahentTechnicznyDto
    {
        public int KontrId { get; set; }
        public string Nazwa { get; set; }
        public string Skrot { get; set; }
        public int NrWaluty { get; set; }

    }

    public class KontrahentTechnicznyRepository : SVDBManager, IKontrahentTechniczny
    {
        public KontrahentTechnicznyDto ZwrocKontrahenta()
        {
            using (var connection = SVDBManager.OpenConnection())
            {
                // The settings table is joined to kontrahent through the text-to-integer cast of
                // kontr_id_tech.
                var sqlstring = @"select kontr_id_tech as KontrId,
									k.skrot as Skrot,
									k.nazwa as Nazwa,
									k.nr_waluty as NrWaluty
							from ustawienia u, kontrahent k where u.kontr_id_tech::integer = k.kontr_id";
                // Dapper's QuerySingle throws unless exactly one row comes back. The settings
                // table must therefore hold a single row whose kontr_id_tech matches an existing
                // contractor.
                var rows = connection.QuerySingle<KontrahentTechnicznyDto>(sqlstring);
                return rows;
            }
        }
    }

    public class KontrahentRepozytorium : IKontrahentRepozytorium
    {
        /// <summary>
        /// Never opened or disposed here; the caller owns it.
        /// </summary>
        private readonly IDbConnection _connection;

        public KontrahentRepozytorium(IDbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Metoda służy do zwrócenia kodu trasy dla danego dokumentu magazynownego
        /// </summary>
        /// <param name="dokumentMagazynowyId">Id dokumentu magazynowego</param>
        /// <returns></returns>
        public string ZwrocTraseDoKontrahentaDlaDokumentuMagazynowego(int dokumentMagazynowyId)
        {
            const string sql = @"SELECT

                            k.trasa_kod

                        FROM

                            dokument_mag d

                            INNER JOIN kontrahent k
                            ON d.kontr_id = k.kontr_id

                        WHERE

                            d.dokmag_id = :dokmagId";

            // Returns null when the document does not exist, and throws if the join yields more
            // than one row.
            var trasaId = _connection.QuerySingleOrDefault<string>(sql, new { dokmagId = dokumentMagazynowyId });

            return trasaId;
        }

        /// <summary>
        /// Metoda zwraca specjalną cenę jaką otrzymuje kontrahent na indeksie
        /// </summary>
        /// <param name="contractorId">Id kontrahenta</param>
        /// <param name="articleId">Id indeksu</param>
        /// <returns></returns>
        public decimal GetSpecialPrice(int contractorId, int articleId)
        {
            const string sql = @"SELECT 
							cena 
						FROM 
							cennik_kontrahenta 
						WHERE 
							kontr_id = :contractorId 
							AND art_id = :articleId
							AND	data_od	 <= current_date 
							AND data_do >=current_date";

            // Dapper returns default(decimal) for no row, so 0 means there is no price valid
            // today. Both date bounds are inclusive. If several rows are valid, the first row's
            // value is used.
            return _connection.ExecuteScalar<decimal>(sql, new { contractorId = contractorId, articleId = articleId });
        }

        public KontrahentFilie[] ZwrocWszystkieFilie(string value)
        {
            KontrahentFilie[] filie;
            try
            {
                // The length decides the lookup. For example, "5250001234" (10 chars) is matched
                // against nip, while "42" is parsed as kontr_id 42. A null value throws here and
                // is handled by the catch block.
                if (value.Length > 7)
                {
                    filie = _connection.Query<KontrahentFilie>("SELECT kontr_id as ID, skrot as Skrot, filia_glowna as Centrala, nazwa as Nazwa FROM kontrahent WHERE nip = :value ", new { value }, null, true).ToArray();
                }
                else
                {
                    int id;
                    // The TryParse result is ignored, so a short non-numeric value such as "abc"
                    // queries kontr_id = 0.
                    int.TryParse(value, out id);
                    filie = _connection.Query<KontrahentFilie>("SELECT kontr_id as ID, skrot as Skrot, filia_glowna as Centrala, nazwa as Nazwa FROM kontrahent WHERE kontr_id = :id ", new { id }, null, true).ToArray();
                }
                
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad("ZwrocWszystkieFilie", "Wyszukiwany parametr = " + value, ex);
                // On failure the caller gets an array of length one holding a null element, not an
                // empty array, so callers must check the element for null.
                filie = new KontrahentFilie[1];
            }
            
            return filie;

        }

    }

}
