namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.Contracts
{
    /// <summary>
    /// Parts of an SQL query. Query combines the parts below.
    /// </summary>
    public interface IQueryBody
    {
        /// <summary>
        /// Joins the Select, From, Where, GroupBy and OrderBy parts.
        /// </summary>
        string Query();

        /// <summary>
        /// Select body part as string.
        /// example. SELECT "Prefiks","Indeks"
        /// </summary>   
        string Select();

        /// <summary>
        /// From body part as string.
        /// examples : "FROM", "WHERE" is calculated by structure.
        /// </summary>   
        string From();

        /// <summary>
        /// WHERE body part as string.
        /// example. WHERE "Aktywny" = true;
        /// </summary>   
        string Where();

        /// <summary>
        /// GroupBy body part as string.
        /// example. GROUP BY "Prefiks", "Indeks";
        /// </summary>   
        string GroupBy();

        /// <summary>
        /// OrderBy body part as string.
        /// example. ORDER BY "Prefiks", "Indeks";
        /// </summary>   
        string OrderBy();
    }

}
