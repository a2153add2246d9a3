/*
 * Builds an SQL query that lists articles whose warehouse total minus WZ stock differs from the
 * sum over their locations, plus the Dapper parameters for it. The query is joined from four
 * fragments: select, from, optional filters, and group/having. GetParameters finds the names by
 * scanning the finished query for space-separated tokens that begin with a colon, so it needs the
 * query built from the same arguments.
 */
using Dapper;
using System;
using System.Linq;


namespace SelroTro.MotoDB.Utilities
{
  public class GenerateSqlHelper
  {
    private string LocalisationStatusSelect()
    {
      var sql = $@"SELECT art.art_id AS ArticleID, art.prefiks AS Prefix, art.indeks AS Index, 
                            art.nazwa AS Name, mag.stan_calkowity AS WarehouseQty, SUM(lok.stan_calkowity) AS LocalisationQty, 
                            mag.stan_wz AS WZ, mag.stan_rezerwacji AS RZ ";
      return sql;
    }

    private string LocalisationStatusFrom()
    {
      var sql = $@"FROM mag_lokalizacja lok
                            LEFT JOIN magazyn mag ON mag.mag_id = lok.mag_id
                            RIGHT JOIN artykul art ON mag.art_id = art.art_id
                            RIGHT JOIN s_magazyn smag ON smag.nr_magazynu = mag.nr_magazynu ";
      return sql;
    }

    /// <summary>
    /// Warehouse name and location list each open their own WHERE, and the check below throws when
    /// both are given; e.g. name "A" with branch 2 gives " WHERE smag.nazwa = :warehouse AND
    /// smag.filia_id = :selectedBranch ".
    /// </summary>
    private string LocalisationStatusGroupWhere(string warehouseName, int selectedBranch, int[] localisations)
    {
      string sql = string.Empty;

      if (!string.IsNullOrEmpty(warehouseName))
        sql += " WHERE smag.nazwa = :warehouse ";

      if (localisations.Length != 0)
        sql += " WHERE lok.lokalizacja_id IN :localisations ";

      if (sql.Contains("nazwa") && sql.Contains("lokalizacja_id"))
      {
        throw new Exception("Nie powiodło się konstruowanie zapytania do bazy (Weryfikacja stanow lokalizacji)");

      }
      // -1 is the only value that skips the branch filter; it opens the WHERE when no other filter did.
      if (selectedBranch != -1)
        sql += (sql.Length == 0 ? " WHERE " : "AND ") + "smag.filia_id = :selectedBranch ";

      return sql;
    }

    /// <summary>
    /// HAVING keeps only article-warehouse groups whose total minus WZ stock differs from the
    /// summed location stock.
    /// </summary>
    private string LocalisationStatusGroupByAndHaving()
    {
      var sql = $@" GROUP BY art.art_id, art.prefiks, art.indeks, art.nazwa, mag.nr_magazynu, mag.art_id, mag.stan_calkowity, mag.stan_wz, mag.stan_rezerwacji 
                            HAVING (mag.stan_calkowity - mag.stan_wz ) <> SUM(lok.stan_calkowity);";
      return sql;
    }

    public string GetLocalisationStatusBasedOnWarehouseNameQuery(string warehouseName, int selectedBranch, int[] localisations)
    {
      return LocalisationStatusSelect()
          + LocalisationStatusFrom()
          + LocalisationStatusGroupWhere(warehouseName, selectedBranch, localisations)
          + LocalisationStatusGroupByAndHaving();
    }

    public DynamicParameters GetParameters(string query, string warehouseName, int selectedBranch, int[] localisations)
    {
      // Every parameter in the fragments is followed by a space, which lets a split on spaces find
      // ":warehouse", ":localisations" and ":selectedBranch" as whole tokens.
      var queryParams = query.Split(' ').Where(w => w.StartsWith(":")).ToArray();
      var parametersSql = new DynamicParameters();

      for (int i = 0; i < queryParams.Length; i++)
      {
        if (queryParams[i] == ":warehouse")
        {
          parametersSql.Add("warehouse", warehouseName);
        }

        if (queryParams[i] == ":localisations")
        {
          parametersSql.Add("localisations", localisations);
        }

        if (queryParams[i] == ":selectedBranch")
        {
          // The branch is passed as a string, not an int.
          parametersSql.Add("selectedBranch", selectedBranch.ToString());
        }
      }
      
      return parametersSql;
    }
  }
}
