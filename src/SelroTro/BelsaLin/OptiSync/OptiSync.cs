/*
 * Derives the VAT year and month for a document from its transaction and issue dates, translates
 * local document types into OptiSync document types, and writes error records into
 * mbiz.log_bledow. It also holds plain data carriers: the VAT period pair, a record linking an id
 * from another system to an OptiSync id with dates and extra data, and a pair of document id and
 * one-character type. These types share no state, and each method works only on its arguments,
 * except that logging opens its own database connection.
 */
using Dapper;
using SelroTro.MotoDB;
using Devart.Data.PostgreSql;
using Microsoft.SqlServer.Server;
using SelroTro.BelsaLin.OptiSync;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Prints;
using SelroTro.BelsaLin;
using OptiSync;
using OptiSync.Enums;
using System;
using SelroTro.Ogolne.Prints;

namespace SelroTro.BelsaLin.OptiSync
{
    /// <summary>
    /// Plain year and month pair; a default instance holds zero for both.
    /// </summary>
    public struct VatDate
    {
        public int VatYear { get; set; }

        public int VatMonth { get; set; }
    }
    public static class DocumentDateHandler
    {
        public static VatDate GetVatDate(string series, DateTime transactionDate, DateTime issueDate)
        {
            return GetVatDateBase(transactionDate, issueDate);
        }

        public static VatDate GetVatDateBase(DateTime transactionDate, DateTime issueDate)
        {
            // Switches to the issue month only when the invoice is issued after the 20th of a
            // later month. The check compares year and month together, so year boundaries are
            // handled: transaction 15 Dec 2020 with issue 25 Jan 2021 gives Jan 2021.
            if (issueDate.Day > 20 && issueDate.Year * 12 + issueDate.Month >= transactionDate.Year * 12 + transactionDate.Month + 1)
            {
                return new VatDate() { VatYear = issueDate.Year, VatMonth = issueDate.Month };
            }
            else
            {
                // The transaction month stands otherwise: transaction 10 Mar with issue 25 Mar is
                // the same month, so Mar; with issue 15 Apr the day is not above 20, so still Mar.
                return new VatDate() { VatYear = transactionDate.Year, VatMonth = transactionDate.Month };
            }
        }
    }
    public class DocumentTypeMapping
    {

        /// <summary>
        /// Several local types fold into one OptiSync type (Sales, WZW and ProformaPriced all give
        /// WDT), so the mapping cannot be reversed; any type not listed gives Undefined rather than
        /// throwing.
        /// </summary>
        public global::OptiSync.DocumentType GetOptiSyncDocumentType(Ogolne.Consts.DocumentType documentType)
        {
            switch (documentType)
            {
                case Ogolne.Consts.DocumentType.Sales:
                case Ogolne.Consts.DocumentType.WZW:
                case Ogolne.Consts.DocumentType.ProformaPriced:
                    return global::OptiSync.DocumentType.WDT;
                case Ogolne.Consts.DocumentType.Corrective:
                    return global::OptiSync.DocumentType.WKorekta2019;
                case Ogolne.Consts.DocumentType.CorrectiveProforma:
                    return global::OptiSync.DocumentType.Proforma;
                case Ogolne.Consts.DocumentType.Proforma:
                case Ogolne.Consts.DocumentType.Reminder:
                    return global::OptiSync.DocumentType.DowodMrozWew;
                case Ogolne.Consts.DocumentType.Wz:
                case Ogolne.Consts.DocumentType.Ww:
                    return global::OptiSync.DocumentType.DowodZew;
                case Ogolne.Consts.DocumentType.Wp:
                    return global::OptiSync.DocumentType.DowodPrzychod;
                case Ogolne.Consts.DocumentType.Wydanie:
                    return global::OptiSync.DocumentType.DowodRozchod;
                case Ogolne.Consts.DocumentType.Przesun:
                    return global::OptiSync.DocumentType.DowodPz;
                default:
                    return global::OptiSync.DocumentType.Undefined;
            }
        }
    }

    

    public class ErrorLogger : IErrorLogger
    {
        public void LogError(string method, string message, Exception exception)
        {
            // ToString is called on the exception, so it must not be null; the stored text is the
            // message, a space, then the exception's full description including its stack trace.
            string fullMessage = string.Format("{0} {1}", message, exception.ToString());
            string query = @"INSERT INTO mbiz.log_bledow( funkcja, opis, data)
											 VALUES (:funkcja, :opis, :data);";
            // A new connection is opened for every logged error and disposed after the insert;
            // nothing here catches, so a failed open or insert reaches the caller.
            using (var con = new SVDBManager().GetConnectionPostG())
            {
                // Dapper binds :funkcja, :opis and :data from the anonymous object's property
                // names; the scalar result is ignored, and the stored time is the local clock from
                // DateTime.Now.
                con.ExecuteScalar<string>(query, new {funkcja = method, opis=fullMessage, data= DateTime.Now });
            }
        }
    }

    public class OptiSyncMapping
    {
        public const int ErrorId = -1;

        public MPInterface MPInterface { get; set; }

        /// <summary>
        /// Id z systemu OptiManagera
        /// </summary>
        public int PbrId { get; set; }

        /// <summary>
        /// Id z systemu OptiSync.
        /// </summary>
        public int OptiSyncId { get; set; }

        /// <summary>
        /// Data utworzenia.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Data modyfikacji.
        /// </summary>
        public DateTime ModificationDate { get; set; }

        /// <summary>
        /// Dane dodatkowe powiązania.
        /// </summary>
        public string MappingData { get; set; }
    }

    

    /// <summary>
    /// Pairs a document id with a one-character type code; the constructor sets both in one step.
    /// </summary>
    public struct DocumentArgs
    {
        public int Id { get; set; }
        public char Type { get; set; }

        public DocumentArgs(int id, char type)
        {
            this.Id = id;
            this.Type = type;
        }
    }
}
