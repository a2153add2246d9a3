/*
 * Provides shared helpers for repositories that build messages from PostgreSQL sales documents.
 * LoadConsts turns per-branch, per-type JSON settings into AddDocumentConsts, which
 * CreateBasePositionMessage reads to seed a position. GetNumberFromDocumentNumer cuts the running
 * number out of a full document number. The two JPK queries each get a new connection from
 * SVDBManager, read every row into a list and return it, and GetDocumentJpkCodes chains the two
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;

using Devart.Data.PostgreSql;
using System.Text.RegularExpressions;

using Dapper;
using System.Linq.Expressions;
using OptiSync;
using OptiSync.Dto.AddDocument;

namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncBaseDocumentRepository
    {
        /// <summary>
        /// Must be set before LoadConsts is called; while it is null LoadConsts returns null and
        /// the message builders keep their defaults.
        /// </summary>
        public MethodsConsts.MethodConstSettings MethodConstSettings { get; set; }

        /// <summary>
        /// Returns null both when no setting exists for the branch and type and when its Data is
        /// null or empty; otherwise Data is parsed as JSON.
        /// </summary>
        protected MethodsConsts.AddDocumentConsts LoadConsts(int branchId, string type)
        {
            if (MethodConstSettings != null)
            {
                var constValue = MethodConstSettings.GetConstValue(branchId, type);
                if (constValue != null && !string.IsNullOrEmpty(constValue.Data))
                {
                    return global::OptiSync.Helpers.JsonHandler.ToObject<MethodsConsts.AddDocumentConsts>(constValue.Data);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Symbols that precede the running number in document numbers; they are public static and
        /// not readonly, so any code can change them for all instances.
        /// </summary>
        public static string invoiceSymbol = "FA";
        public static string invoiceCorrectionSymbol = "FK";

        public string GetNumberFromDocumentNumer(string documentSymbol, string number)
        {
            if(number == null)
            {
                return null;
            }
            // Takes the shortest text after the first occurrence of the symbol plus one space, up
            // to the first slash, e.g. symbol FK and "FK 15/03/XYZ" give "15"; if the symbol and
            // space are absent or no slash follows, the result is an empty string, not null.
            return new Regex(String.Format(@"(?<={0} )(.*?)(?=\/)", documentSymbol)).Match(number).Value;
        }

        protected DocumentPosition CreateBasePositionMessage(MethodsConsts.AddDocumentConsts consts)
        {
            var message = new DocumentPosition();

            if(consts != null)
            {
                // With no consts, or no RodzajPozycji configured, the position kind stays 0.
                message.Rodzaj = consts.RodzajPozycji.HasValue ? consts.RodzajPozycji.Value : 0;
            }

            return message;
        }

        public IEnumerable<global::OptiSync.Dto.JpkCode> GetDocumentArticleJpkCodes(int documentSpId)
        {

            List<global::OptiSync.Dto.JpkCode> jpkCodeList = new List<global::OptiSync.Dto.JpkCode>();
            // DISTINCT returns each GTU code once even when several positions use articles with
            // that code; null and empty codes are filtered out.
            string sqlSell = @"SELECT distinct a.kod_gtu
								FROM artykul a
								join pozycja p on p.art_id = a.art_id
								where p.doksp_id = :doksp_id and kod_gtu is not null and kod_gtu != ''";

            using (var connection = new SVDBManager().GetConnectionPostG())
            using (var cmd = new PgSqlCommand(sqlSell, connection))
            {
                cmd.Parameters.AddWithValue("doksp_id", documentSpId);
                // All rows are copied into the list before the reader and connection are disposed,
                // so the caller gets a complete result.
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var jpkCode = new global::OptiSync.Dto.JpkCode();
                        jpkCode.Rodzaj = global::OptiSync.JpkCodeType.GTU;
                        jpkCode.Wartosc = dr.GetString(dr.GetOrdinal("kod_gtu"));
                        jpkCodeList.Add(jpkCode);
                    }
                    return jpkCodeList;
                }
            }
        }

        public IEnumerable<global::OptiSync.Dto.JpkCode> GetDocumentJpkProcedures(int documentSpId)
        {

            List<global::OptiSync.Dto.JpkCode> jpkCodeList = new List<global::OptiSync.Dto.JpkCode>();
            // Reads the document's procedure codes, limited to rows of kind 'F'; the parameter
            // named doksp_id is compared with dok_id here.
            string sqlSell = @"SELECT p.kod 
								FROM gtu_dokument p
								where p.dok_id = :doksp_id and p.rodzaj = 'F'";

            using (var connection = new SVDBManager().GetConnectionPostG())
            using (var cmd = new PgSqlCommand(sqlSell, connection))
            {
                cmd.Parameters.AddWithValue("doksp_id", documentSpId);
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var jpkCode = new global::OptiSync.Dto.JpkCode();
                        jpkCode.Rodzaj = global::OptiSync.JpkCodeType.PROCEDURE;
                        jpkCode.Wartosc = dr.GetString(dr.GetOrdinal("kod"));
                        jpkCodeList.Add(jpkCode);
                    }
                    return jpkCodeList;
                }
            }
        }

        public IEnumerable<global::OptiSync.Dto.JpkCode> GetDocumentJpkCodes(int documentSpId)
        {
            var articleCodes = GetDocumentArticleJpkCodes(documentSpId);
            var procedures = GetDocumentJpkProcedures(documentSpId);
            // Both inputs are already full lists, so Concat only chains them: GTU codes first,
            // then procedure codes, with no de-duplication between the two.
            return articleCodes.Concat(procedures);
        }

    }
}
