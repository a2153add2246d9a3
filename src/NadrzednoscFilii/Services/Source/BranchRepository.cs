/*
 * Reads article stock and branch settings from PostgreSQL for ordering across a branch and its
 * parent branch. GetArticleAvailabilities loads magazyn rows for the requested prefix indexes in
 * the branch's warehouses. AddArticlesQuantity then attaches free stock summed over that branch
 * and over its parent, matched by article id. GetMainBranchId and GetBranchByContractor resolve
 * branch ids, and GetSelectedDateTimes reads each branch's two order cutoff times with a raw
 * reader. TryToGetDate and TryToGetNumber turn null columns into DateTime.MinValue and 0. Each
 * query opens its own connection, so no state is kept between calls.
 */
namespace SelroTro.MotoDB.NadrzednoscFilii.Services.Source {
    using SelroTro.MotoDB.Extensions;
    using SelroTro.MotoDB.NadrzednoscFilii.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class BranchRepository : IBranchRepository {

    // Methods
    public List<ArticleAvailability> GetArticleAvailabilities(List<string> prefixIndex, int branchId) {
        List<ArticleAvailability> result;
        result = new List<ArticleAvailability>();
        // An empty prefix list returns the empty result without querying the database.
        if (prefixIndex.Any<string>()) {
            string sql;
            // Every row carries the branch's parent id from s_filia, and AddArticlesQuantity reads
            // it from the first row.
            sql = "SELECT a.prefiks_indeks AS PrefixIndex\n                            , m.art_id AS ArticleId\n                            , m.nr_magazynu AS WarehouseNumber\n                            , sm.filia_id AS BranchId\n                            , sf.filia_id_nadrzedna AS MainBranchId\n                            FROM magazyn m \n                            LEFT JOIN artykul a ON a.art_id = m.art_id\n                            LEFT JOIN s_magazyn sm ON sm.nr_magazynu = m.nr_magazynu\n                            LEFT JOIN s_filia sf ON sf.filia_id = sm.filia_id\n                            WHERE sm.filia_id = :branchId AND a.prefiks_indeks IN :prefixIndex ;";
            Dapper.DynamicParameters DynParam;
            DynParam = DapperExtensions.CreateDynamicParams(new SortedList<string, object> {
                {
                    "prefixIndex",
                    prefixIndex
                },
                {
                    "branchId",
                    branchId
                }
            });
            result = DapperExtensions.GetQueryResult<ArticleAvailability>(sql, "GetArticleAvailabilities", "Metoda pobierajaca artykulu i ich stany", DynParam);
            // Sets ArtQuantity on the rows just loaded, in place.
            this.AddArticlesQuantity(ref result, prefixIndex, branchId);
        }
        return result;
    }
    /// <summary>
    /// Runs one quantity query for all rows, using the parent id of the first row. Every row was
    /// filtered to the same branch, so they share that parent. A null or empty list is left
    /// untouched.
    /// </summary>
    private void AddArticlesQuantity(ref List<ArticleAvailability> result, List<string> prefixIndex, int branchId) {
        List<ArticleAvailability.Quantity> articlesList;
        if ((result != null) && result.Any<ArticleAvailability>()) {
            articlesList = this.GetArticlesQuantity(prefixIndex, branchId, result[0].MainBranchId);
            result.ForEach(delegate (ArticleAvailability f) {
                // GROUP BY m.art_id gives at most one Quantity per article, so FirstOrDefault
                // finds that one. An article without a quantity row keeps ArtQuantity null.
                f.ArtQuantity = articlesList.FirstOrDefault<ArticleAvailability.Quantity>(delegate (ArticleAvailability.Quantity a) {
                    return a.ArticleId == f.ArticleId;
                });
            });
        }
    }
    /// <summary>
    /// Returns one Quantity per article found in the branch's own warehouses. The prefix filter
    /// applies to both the outer query and the MainBranch subquery.
    /// </summary>
    private List<ArticleAvailability.Quantity> GetArticlesQuantity(List<string> prefIndex, int branchId, int? mainBranchId) {
        string sql;
        // Free stock is stan_calkowity minus stan_rezerwacji minus stan_wz. Branch sums it per
        // article over the branch's warehouses, so 10, 3 and 2 give 5. MainBranch sums it over the
        // parent branch's warehouses for the same article.
        sql = "SELECT \n                            m.art_id AS ArticleId,\n                            SUM(m.stan_calkowity - m.stan_rezerwacji - m.stan_wz) AS Branch, \n                            (\n                            SELECT SUM(mm.stan_calkowity - mm.stan_rezerwacji - mm.stan_wz) \n                            FROM magazyn mm\n                            LEFT JOIN artykul aa ON aa.art_id = mm.art_id\n                            LEFT JOIN s_magazyn smm ON smm.nr_magazynu = mm.nr_magazynu \n                            LEFT JOIN s_filia sf ON sf.filia_id = smm.filia_id\n                            WHERE mm.art_id = m.art_id AND aa.prefiks_indeks IN :prefixIndex AND smm.nr_magazynu IN (SELECT nr_magazynu FROM s_magazyn WHERE filia_id = :mainBranchId) \n                            ) AS MainBranch\n\n                            FROM magazyn m \n                            LEFT JOIN artykul a ON a.art_id = m.art_id\n                            LEFT JOIN s_magazyn sm ON sm.nr_magazynu = m.nr_magazynu\n                            LEFT JOIN s_filia sf ON sf.filia_id = sm.filia_id\n                            WHERE sm.filia_id = :branchId AND m.nr_magazynu IN (SELECT nr_magazynu FROM s_magazyn WHERE filia_id = :branchId) AND a.prefiks_indeks IN :prefixIndex\n                            GROUP BY m.art_id;";
        Dapper.DynamicParameters DynParam;
        List<ArticleAvailability.Quantity> result;
        // A branch without a parent sends 0, so the MainBranch subquery sums over the warehouses
        // of filia_id 0.
        DynParam = DapperExtensions.CreateDynamicParams(new SortedList<string, object> {
            {
                "prefixIndex",
                prefIndex
            },
            {
                "branchId",
                branchId
            },
            {
                "mainBranchId",
                (mainBranchId != null) ? mainBranchId.GetValueOrDefault() : 0
            }
        });
        result = DapperExtensions.GetQueryResult<ArticleAvailability.Quantity>(sql, "GetArticlesQuantity", "Metoda pobierajaca artykulu i ich stany", DynParam);
        return result;
    }
    /// <summary>
    /// Loads the active contractor by Fiks and NrKontrahentaCyvedor. Returns 0 when no row comes
    /// back; otherwise returns the first row's filia_id converted by PBExtensions.ToInt.
    /// </summary>
    public int GetBranchByContractor(SelroTro.MotoDB.Online.PurchaseProductsOnlineCommand ppo) {
        System.Data.DataTable table;
        System.Data.DataRow row;
        table = new SVKontrahent().ZaladujKontrahentaAktywny(ppo.Fiks, ppo.NrKontrahentaCyvedor);
        if (table.Rows.Count == 0) {
            return 0;
        }
        row = table.Rows[0];
        return SelroTro.Ogolne.PBExtensions.ToInt(row["filia_id"]);
    }
    public int? GetMainBranchId(int branchId) {
        string sql;
        Dapper.DynamicParameters DynParam;
        int? result;
        sql = "SELECT filia_id_nadrzedna FROM s_filia WHERE filia_id = :branchId";
        DynParam = DapperExtensions.CreateDynamicParams(new SortedList<string, object>(1) {
            {
                "branchId",
                branchId
            }
        });
        // FirstOrDefault on int? yields null both when the branch is missing and when its
        // filia_id_nadrzedna is null.
        result = DapperExtensions.GetQueryResult<int?>(sql, "GetMainBranchId", "Pobieranie id filii nadrzednej", DynParam).FirstOrDefault<int?>();
        return result;
    }
    /// <summary>
    /// Adds two entries per s_filia row: OnStock from zamowienie_stan_godzina and NoStock from
    /// zamowienie_brak_stanu_godzina. A null column becomes DateTime.MinValue wrapped in a non-null
    /// DateTime?, so DateTime is never null in this list.
    /// </summary>
    public List<BranchOrderDateTimes> GetSelectedDateTimes() {
        List<BranchOrderDateTimes> result;
        string sql;
        Devart.Data.PostgreSql.PgSqlConnection connection;
        Devart.Data.PostgreSql.PgSqlCommand command;
        Devart.Data.PostgreSql.PgSqlDataReader reader;
        DateTime date;
        DateTime date1;
        int branchId;
        result = new List<BranchOrderDateTimes>();
        sql = "SELECT zamowienie_brak_stanu_godzina, zamowienie_stan_godzina, filia_id FROM s_filia ;";
        // The using block disposes the connection once the reader loop ends.
        using(connection = new SVDBManager().GetConnectionPostG()) 
        {
            command = new Devart.Data.PostgreSql.PgSqlCommand(sql, connection);
            reader = command.ExecuteReader();
            while ((reader != null) && reader.Read()) {
                date = this.TryToGetDate(reader, "zamowienie_brak_stanu_godzina");
                date1 = this.TryToGetDate(reader, "zamowienie_stan_godzina");
                branchId = this.TryToGetNumber(reader, "filia_id");
                result.Add(new BranchOrderDateTimes {
                    BranchId = branchId,
                    DateTime = new DateTime?(date1),
                    RestrictionName = DateRestrictions.OnStock
                });
                result.Add(new BranchOrderDateTimes {
                    BranchId = branchId,
                    DateTime = new DateTime?(date),
                    RestrictionName = DateRestrictions.NoStock
                });
            }
        }
        return result;
    }
    /// <summary>
    /// Converts the column to text and parses it with DateTime.Parse under the current culture.
    /// Text that cannot be parsed throws FormatException.
    /// </summary>
    private DateTime TryToGetDate(System.Data.Common.DbDataReader dr, string columnName) {
        DateTime result;
        string strDate;
        result = DateTime.MinValue;
        if (!dr.IsDBNull(dr.GetOrdinal(columnName))) {
            strDate = dr.GetValue(dr.GetOrdinal(columnName)).ToString();
            result = DateTime.Parse(strDate);
        }
        return result;
    }
    /// <summary>
    /// Uses the same text round trip with int.Parse. "12" gives 12, while "12.0" or a value above
    /// int.MaxValue throws.
    /// </summary>
    private int TryToGetNumber(System.Data.Common.DbDataReader dr, string columnName) {
        int result;
        string strNumber;
        result = 0;
        if (!dr.IsDBNull(dr.GetOrdinal(columnName))) {
            strNumber = dr.GetValue(dr.GetOrdinal(columnName)).ToString();
            result = int.Parse(strNumber);
        }
        return result;
    }
    }
}
