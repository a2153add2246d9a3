/*
 * Maintains three GTU code dictionaries for articles, purchase documents and sales documents, each
 * in its own table. The public methods only choose the table name and pass it to shared private
 * helpers that read, add or delete rows. Each helper opens its own connection and wraps any
 * exception in a new one whose message carries the table name and the inner message. Adding
 * records one grouped history write for all inserted rows, while deleting records a single history
 * entry.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using System;
using System.Linq;

namespace SelroTro.MotoDB.ProceduryVATGTU
{
    public class GTUCodeDefinitionRepository : SVDBManager
    {
        /// <summary>
        /// These table names are concatenated directly into the SQL text of every helper.
        /// </summary>
        private string GTUArticle = "s_gtu_artykul";
        private string GTUPurchaseDoc = "s_GTU_Dokument_zakupu";
        private string GTUSalesDoc = "s_GTU_Dokument_sprzedazy";

        public GTUKod[] GetArticleGTU() => GetGTUKod(GTUArticle);

        public GTUKod[] GetSalesDocumentGTU() => GetGTUKod(GTUSalesDoc);

        public GTUKod[] GetPurchaseDocumentGTU() => GetGTUKod(GTUPurchaseDoc);

        /// <summary>
        /// Returns every kod and opis row of the chosen table.
        /// </summary>
        private GTUKod[] GetGTUKod(string queryTable)
        {
            try
            {
                using (var conn = this.GetConnectionPostG())
                {
                    return conn.Query<GTUKod>("select kod, opis from " + queryTable).ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd pobierania danych " + queryTable + " [" + ex.Message + "]");
            }
        }

        public void AddArticleGTU(GTUKod[] gtuList, int userId) => Add(gtuList, GTUArticle, userId);

        public void AddSalesDocumentGTU(GTUKod[] gtuList, int userId) => Add(gtuList, GTUSalesDoc, userId);

        public void AddPurchaseDocumentGTU(GTUKod[] gtuList, int userId) => Add(gtuList, GTUPurchaseDoc, userId);

        /// <summary>
        /// Each record is checked for an existing code before it is inserted; the first duplicate
        /// throws, which ends the loop and skips the history write, and that exception is then
        /// wrapped by the catch below.
        /// </summary>
        private void Add(GTUKod[] listaGtuKod, string queryTable, int userId)
        {
            try
            {
                using (var conn = this.GetConnectionPostG())
                {
                    SVHistoria Historia = new SVHistoria();
                    System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>> zapiszRow = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>();
                    foreach (GTUKod rekord in listaGtuKod)
                    {
                        if (CheckIfRowExists(rekord, queryTable, conn))
                        {
                            throw new Exception("Rekord " + rekord.kod + " istnieje już w systemie.");
                        }
                        else
                        {
                            // The insert names the kod and opis columns; the id is auto-filled.
                            int id = conn.ExecuteScalar<int>("insert into " + queryTable + " (kod, opis) values (:kod, :opis) returning id", rekord);
                            // History entry in "Kod=new|old" form with an empty old value, keyed
                            // by the returned id.
                            System.Collections.Generic.List<string> komentarze = new System.Collections.Generic.List<string> { "Kod=" + rekord.kod + "|", };
                            zapiszRow.Add(id, komentarze);
                        }
                    }
                    // The history table is the dictionary table name in upper case, e.g.
                    // "S_GTU_ARTYKUL".
                    Historia.ZapiszWHistoriiGrupe(uzyt_id: userId, tabela: queryTable.ToUpper(), slow_hist: zapiszRow);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd zapisu danych " + queryTable + " [" + ex.Message + "]");
            }
        }

        private bool CheckIfRowExists(GTUKod gtuKod, string queryTable, PgSqlConnection conn)
        {
            // The count is converted to bool, so 0 gives false and any positive count gives true.
            return conn.ExecuteScalar<bool>("select count(1) from " + queryTable + " where kod = :kod ", gtuKod);
        }

        /// <summary>
        /// For deletes the history table is the related document or article table, not the
        /// dictionary table name used when adding.
        /// </summary>
        public void DelSalesDocGTU(GTUKod kod, int userId) => DelGTU(kod, this.GTUSalesDoc, userId, "DOKUMENT_SP");

        public void DelPurchaseDocGTU(GTUKod kod, int userId) => DelGTU(kod, this.GTUPurchaseDoc, userId, "DOKUMENT_MAG");

        public void DelArticleGTU(GTUKod kod, int userId) => DelGTU(kod, this.GTUArticle, userId, "ARTYKUL");

        public void DelGTU(GTUKod kod, string queryTable, int userId, string tabHistoria)
        {
            try
            {
                using (var conn = this.GetConnectionPostG())
                {
                    var wpis = conn.ExecuteScalar<int>("delete from " + queryTable + " where kod = :kod returning id", new { kod = kod.kod });
                    SVHistoria historia = new SVHistoria();
                    // Mirrors the add format with the values swapped: an empty new value and the
                    // deleted code as the old value.
                    var komentarze = new System.Collections.Generic.List<string> { "Kod=|" + kod.kod, };
                    historia.ZapiszWHistorii(uzyt_id: userId, tabela: tabHistoria, klucz: wpis, komentarze, conn);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd kasowania danych " + queryTable + " [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Looks only in the sales document table. QuerySingle throws when no row or more than one
        /// row matches, and that exception is wrapped like the others.
        /// </summary>
        public GTUKod GetDocumentGtuByCode(string code)
        {
            try
            {

                using (var conn = this.GetConnectionPostG())
                {
                    return conn.QuerySingle<GTUKod>("select kod, opis from " + GTUSalesDoc + " where kod = :code", new { code = code });
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd pobierania danych " + GTUSalesDoc + " [" + ex.Message + "]");
            }
        }
    }
}
