/*
 * Loads one article's id, name, prefix-index and VAT percentage by joining the article table to
 * the VAT-rate table. It opens its own connection on each call.
 */
using System;
using System.Text;
using Dapper;
using PBR.Integrations.BaseLinker.Common.Entities;

namespace SelroTro.MotoDB.Articles.Commands
{
    public class ArticleDBCommands 
    {
        public SimpleArticle GetSimpleArticle(int artId)
        {
            StringBuilder commandText = new StringBuilder();
            commandText.AppendLine("SELECT ");
            commandText.AppendLine("	a.art_id AS Id ,");
            commandText.AppendLine("	a.nazwa AS Name ,");
            commandText.AppendLine("	a.prefiks_indeks AS PrefixIndex ,");
            commandText.AppendLine("	sv.procent_vat AS PercentVatRate ");
            commandText.AppendLine("FROM artykul a");
            // This is an inner join, so an article whose VAT rate number has no match in
            // s_stawka_vat returns no row, and the method then returns null.
            commandText.AppendLine("	JOIN s_stawka_vat sv ON a.nr_stawki_vat = sv.nr_stawki_vat ");
            commandText.AppendLine("WHERE a.art_id = :artId ");

            // Any failure while opening or querying is logged with the article id and becomes
            // null, the same result as a missing article.
            try
            {
                using (var dbConnection = SVDBManager.OpenConnection())
                {
                    return dbConnection.QueryFirstOrDefault<SimpleArticle>(commandText.ToString(), new {artId = artId});
                }
            }
            catch (Exception ex)
            {
                var logger = new SVLog();
                logger.ZapiszBlad("GetSimpleArticle", $"Wystąpił błąd podczas odczytu artykułu po Id :{artId}", ex);

                return null;
            }

        }
    }
}
