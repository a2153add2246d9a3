/*
 * Reads and writes GTU codes attached to documents in the gtu_dokument table, keyed by document id
 * and a document type. Rows of type "F" are logged in history under DOKUMENT_SP and any other type
 * under DOKUMENT_MAG. Each public method opens its own connection and rethrows any failure as a
 * new Exception whose message carries the ids and the inner message only. Inserts and deletes are
 * paired with a change-history entry through SVHistoria. SetDocumentGTUValues reconciles a
 * document's codes with a requested set inside a transaction. AnalizujKorekte decides whether a
 * correction document inherits the MPP code from the invoice it corrects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.MotoCls;
using SelroTro.MotoDB.SplitPayment;

namespace SelroTro.MotoDB.ProceduryVATGTU
{
    public class GTUCodeValueRepository : SVDBManager
    {
        /// <summary>
        /// The table name is interpolated into every statement here, while the codes, ids and types
        /// are passed as bound parameters.
        /// </summary>
        string GtuDocTable = "gtu_dokument";

        /// <summary>
        /// Returns the first matching code, or null when the document has none. With several codes
        /// the row picked is not fixed, because the query has no ordering.
        /// </summary>
        public string GetDocumentGTUValue(int dokId, string docType)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    string sql = $@"select kod from {GtuDocTable} where dok_id = :dokId and rodzaj = :docType";

                    return conn.QueryFirstOrDefault<string>(
                                                    sql: sql
                                                    ,param: new
                                                    {
                                                        dokId,
                                                        docType
                                                    }
                        );
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd pobierania danych {GtuDocTable} id:{dokId} rodzaj:{docType} [{ex.Message}]");
            }
        }

        /// <summary>
        /// Returns every code of the document as GTUKod objects mapped from the kod column, or an
        /// empty array when there are none. The single query is read as the first and only result
        /// set of QueryMultiple.
        /// </summary>
        public GTUKod[] GetDocumentGTUValues(int dokId, string docType)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    string sql = $@"select kod from {GtuDocTable} where dok_id = :dokId and rodzaj = :docType";

                    using (var multi = conn.QueryMultiple(
                                                    sql: sql
                                                    , param: new
                                                    {
                                                        dokId,
                                                        docType
                                                    }
                        ))
                    {
                        return multi.Read<GTUKod>(true).ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd pobierania danych {GtuDocTable} id:{dokId} rodzaj:{docType} [{ex.Message}]");
            }
        }

        /// <summary>
        /// Inserts one code and records "Kod=&lt;code&gt;|" as the new value in history. Both run
        /// on the caller's connection, which the caller opens and disposes.
        /// </summary>
        internal void SetDocumentGTUValue(string gtuCode, int dokId, string docType, PgSqlConnection conn, int userId)
        {
            string sql = $@"insert into {GtuDocTable} (kod, dok_id, rodzaj) values (:gtuCode, :dokId, :docType)";

            conn.Execute(
                sql: sql,
                param: new
                {
                    gtuCode,
                    dokId,
                    docType
                }
            );

            SVHistoria historia = new SVHistoria();
            List<string> nowe = new List<string>() { $@"Kod={gtuCode}|" };
            historia.ZapiszWHistorii(userId, docType == "F" ? "DOKUMENT_SP" : "DOKUMENT_MAG", dokId, nowe, conn);
        }

        /// <summary>
        /// Public wrapper that opens a connection for a single insert. GTUAutomat and
        /// AnalizujKorekte call it with user id 0.
        /// </summary>
        public void SetDocumentGTUValue(string gtuCode, int dokId, string docType, int userId)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    SetDocumentGTUValue(gtuCode, dokId, docType, conn, userId);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd aktulizacji danych {GtuDocTable} id:{dokId} rodzaj:{docType} kod:{gtuCode} [{ex.Message}]");
            }
        }

        /// <summary>
        /// Makes the stored codes of the document equal to gtuCodesToUpdate. Codes present in both
        /// are left untouched and get no history entry, requested codes that are missing are
        /// inserted, and stored codes that were not requested are deleted. For example, stored {EE,
        /// TP} and requested {TP, MPP} keeps TP, inserts MPP and deletes EE. An empty request
        /// deletes every stored code of that document and type.
        /// </summary>
        public void SetDocumentGTUValues(GTUKod[] gtuCodesToUpdate, int dokId, string docType, int userId)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    using (PgSqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            SVHistoria historia = new SVHistoria();

                            string sql = $@"select kod from {GtuDocTable} where dok_id = :dokId and rodzaj = :docType";

                            using (var multi = conn.QueryMultiple(
                                                            sql: sql
                                                            , param: new
                                                            {
                                                                dokId,
                                                                docType
                                                            }
                                ))
                            {
                                // This list starts as the stored codes and shrinks to those that
                                // must be deleted.
                                List<GTUKod> docGtuCodes = multi.Read<GTUKod>(true).ToList();

                                foreach (var gtuCode in gtuCodesToUpdate)
                                {
                                    // The list is not extended after an insert, so a code that
                                    // appears twice in the request and was not stored is inserted
                                    // once per occurrence.
                                    if (docGtuCodes.Any(x => x.kod == gtuCode.kod))
                                    {
                                        docGtuCodes.RemoveAll(x => x.kod == gtuCode.kod); //usuniecie jezeli juz bylo na dokumenci - bez wpisu do jednostek bez zmian
                                    }
                                    else
                                    {
                                        //dodanie w bazie nowego kodu
                                        string insertSql = $@"insert into {GtuDocTable} (kod, dok_id, rodzaj) values (:kod, :dokId, :docType)";

                                        conn.Execute(
                                            sql: insertSql,
                                            param: new
                                            {
                                                kod = gtuCode.kod,
                                                dokId,
                                                docType
                                            });

                                        List<string> nowe = new List<string>() { $@"Kod={gtuCode.kod}|" };
                                        historia.ZapiszWHistorii(userId, docType == "F" ? "DOKUMENT_SP" : "DOKUMENT_MAG", dokId, nowe, conn);
                                    }
                                }

                                foreach (var gtuDocCode in docGtuCodes)
                                {
                                    string delSql = $@"delete from {GtuDocTable} where kod = :kod and dok_id = :dokId and rodzaj = :docType";

                                    conn.Execute(
                                                sql: delSql
                                                , param: new
                                                {
                                                    kod = gtuDocCode.kod,
                                                    dokId,
                                                    docType
                                                });

                                    // A deletion is logged with the code after the '|' as the old
                                    // value, the mirror of the "Kod=X|" form used for inserts.
                                    List<string> nowe = new List<string>() { $@"Kod=|{gtuDocCode.kod}" };
                                    historia.ZapiszWHistorii(userId, docType == "F" ? "DOKUMENT_SP" : "DOKUMENT_MAG", dokId, nowe, conn);
                                }
                            }

                            // The commit happens only after both loops finish. Any failure inside
                            // them rolls back and rethrows to the outer catch, which wraps the
                            // error.
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            tran.Rollback();
                            throw;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd aktulizacji danych {GtuDocTable} id:{dokId} rodzaj:{docType} [{ex.Message}]");
            }
        }

        /// <summary>
        /// Moves every GTU row of oldDokId, whatever its type, to newDokId. Nothing changes when no
        /// row has oldDokId, and no history is written.
        /// </summary>
        public void UpdateDokId(int oldDokId, int newDokId)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    string sql = $@"update {GtuDocTable} set dok_id = :newDokId where dok_id = :oldDokId";

                    conn.Execute(
                                sql: sql
                                , param: new
                                {
                                    newDokId,
                                    oldDokId
                                });
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd aktulizacji danych {GtuDocTable} idOld:{oldDokId} idnew:{newDokId} [{ex.Message}]");

            }
        }

        /// <summary>
        /// Gives the correction document doksp_id the MPP code with type "K". That happens only
        /// when the linked invoice carries MPP and the invoice value minus the correction
        /// difference still reaches the split payment threshold for the invoice's export kind. The
        /// connection belongs to the caller and is not disposed here.
        /// </summary>
        internal void AnalizujKorekte(int doksp_id, PgSqlConnection conn)
        {
            try
            {
                SplitPaymentService splitPaymentService = new SplitPaymentService();

                // The linked invoice id comes from id_powiazanego. With no matching row, the
                // default 0 is used.
                int dokFa_Id = conn.QuerySingleOrDefault<int>(
                    sql: @"select id_powiazanego from mbiz.dokument_sp where doksp_id = :doksp_id",
                    param: new
                    {
                        doksp_id
                    });

                // This read runs on a new connection of its own, not on conn.
                var gtuKodsFa = GetDocumentGTUValues(dokFa_Id, "F");

                if (!gtuKodsFa.Any(x => x.kod == "MPP")) return;

                DoksSPDataSplit fakturaData = splitPaymentService.GetSplitPaymentData(dokFa_Id, conn);

                // Sums, per invoice position, the gross drop brought by its correction positions.
                // For example, 10 × 100 before and 10 × 90 after at 23% VAT gives round(100 ×
                // 1.23, 2) = 123.00.
                decimal kwotaRabatu = conn.QueryFirstOrDefault<decimal>(
                    sql: @"select sum(round((pkor.ilosc_przed* pkor.cena_przed - pkor.ilosc * pkor.cena) * (1 + (svat.procent_vat / 100)),2))
										from mbiz.pozycja p join mbiz.pozycja pkor on p.poz_id = pkor.koryg_id
										join mbiz.s_stawka_vat svat on svat.nr_stawki_vat = p.nr_stawki_vat
										where p.doksp_id = :dokFa_id",
                    param: new
                    {
                        dokFa_Id
                    }
                    );

                CLAdnotacjaSplit adnotacja = splitPaymentService.ZwrocAdnotacjeRodzaj(fakturaData.Eksportowa);

                // For example, WartoscPLN 5000, a discount of 123 and SplitPaymentValue 4000 give
                // 4877 ≥ 4000, so MPP is set. Reaching the threshold exactly also counts.
                bool mppTreba = (fakturaData.WartoscPLN - kwotaRabatu) >= adnotacja.SplitPaymentValue;

                if (mppTreba)
                {
                    // The code is inserted through the public overload, so it runs on a separate
                    // connection from conn and with user id 0.
                    SetDocumentGTUValue("MPP", doksp_id, "K", 0);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Błąd analizy korekty {GtuDocTable} id:{doksp_id} [{ex.Message}]");
            }
        }
    }
}
