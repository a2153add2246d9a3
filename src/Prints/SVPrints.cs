/*
 * Reads and writes rows of a prints table through Dapper, and each method opens its own connection
 * from the connection handler and disposes it when the call ends. Lookups return DTOs or lists,
 * and writes return a bool. Any exception is caught, logged through SVLog and turned into null or
 * false rather than rethrown. Insert calls GetByDocIdAndType and UpdateDocTextByDocId, so the pair
 * of document id and document type works as an upsert key. Both constructors turn on Dapper's
 * process-wide underscore name matching.
 */
using Dapper;
using SelroTro.MotoDB.Prints.Interfaces;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Dto.Prints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Prints
{
    public class SVPrints: ISVPrints
    {
        SVLog _log;
        /// <summary>
        /// Every method opens a fresh connection from this handler inside a using block, so no
        /// connection outlives a single method call.
        /// </summary>
        IConnectionHandler _conn;

        /// <summary>
        /// Creates a SimpleConnectionHandler here, while the other constructor takes the handler
        /// from the caller.
        /// </summary>
        public SVPrints()
        {
            _log = new SVLog();
            _conn = new SimpleConnectionHandler();
            // This is a static Dapper setting, so it changes mapping for every Dapper query in the
            // process, not just this class. It lets a column such as user_id map to UserId even
            // where no alias is given.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        public SVPrints(IConnectionHandler conn)
        {
            _log = new SVLog();
            _conn = conn;
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        /// <summary>
        /// Returns headers without the document text. The contractor filter is always applied and
        /// the other filters only when given. Returns null rather than an empty list when the query
        /// fails, so callers must tell a failure apart from no matches.
        /// </summary>
        public List<PrintsHeadresDTO> GetDocumentsHeaders(int contractorID, string type, int month, int year)
        {
            var builder = new SqlBuilder();
            // SqlBuilder replaces the where placeholder with all added conditions joined by AND.
            var template = builder.AddTemplate(@"SELECT p.id as Id, 
                                                        p.user_id as UserID, 
                                                        p.contractor_id as ContractorID, 
                                                        p.template_id as TemplateID, 
                                                        p.created_date as CreatedDate, 
                                                        p.document_id as DocumentID, 
                                                        p.document_type as DocumentType, 
                                                        p.document_name as DocumentName
                                                FROM prints p
                                                /**where**/");
            builder.Where("p.contractor_id = :contractor_id", new { contractor_id = contractorID });
            if (!string.IsNullOrEmpty(type))
                builder.Where("p.document_type = :document_type", new { document_type = type[0] });
            // A month or year of zero means no filter on it, so month 3 with year 0 returns March
            // rows from every year.
            if (month != 0)
                builder.Where("extract(month from p.created_date) = :month", new { month = month});
            if (year != 0)
                builder.Where("extract(year from p.created_date) = :year", new { year=year});

            try
            {
                using (var con = _conn.Open())
                {
                    return con.Query<PrintsHeadresDTO>(template.RawSql, template.Parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetDocumentsHeaders", "Pobieranie wszystkich wydruków", ex);
            }
            return null;
        }

        /// <summary>
        /// Filters by contractor as well as by id, so asking for an id that belongs to another
        /// contractor gives null, as does an error.
        /// </summary>
        public PrintsDTO GetByID(int contractorID, int id)
        {
            string query = @"SELECT p.id as Id, 
                                                        p.user_id as UserID, 
                                                        p.contractor_id as ContractorID, 
                                                        p.template_id as TemplateID, 
                                                        p.created_date as CreatedDate, 
                                                        p.document_id as DocumentID, 
                                                        p.document_type as DocumentType, 
                                                        p.document_name as DocumentName,
                                                        p.document_text as DocumentText
                            FROM prints p
                            WHERE contractor_id = :ContractorID AND id = :ID";
            try
            {
                using (var con = _conn.Open())
                {
                    return con.QueryFirstOrDefault<PrintsDTO>(query, new { contractorID = contractorID, ID = id });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByID", "Pobieranie wydruku po ID", ex);
            }
            return null;
        }

        /// <summary>
        /// Not limited to a contractor, and it returns the first row when several rows share the
        /// same document id and type.
        /// </summary>
        public PrintsDTO GetByDocIdAndType(int docId, char type)
        {
            string query = @"SELECT p.id as Id, 
                                                        p.user_id as UserID, 
                                                        p.contractor_id as ContractorID, 
                                                        p.template_id as TemplateID, 
                                                        p.created_date as CreatedDate, 
                                                        p.document_id as DocumentID, 
                                                        p.document_type as DocumentType, 
                                                        p.document_name as DocumentName,
                                                        p.document_text as DocumentText
                                FROM prints p
                                WHERE document_id = :DocId 
                                AND document_type = :Type";
            try
            {
                using (var con = _conn.Open())
                {
                    return con.QueryFirstOrDefault<PrintsDTO>(query, new { DocId = docId, Type = type });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByID", "Pobieranie wydruku po ID", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns true only when a new row was written. When a print with the same document id and
        /// type already exists, only its text is replaced through UpdateDocTextByDocId and false is
        /// returned, so false means either updated or failed.
        /// </summary>
        public bool Insert(PrintsDTO dto)
        {
            // The lookup runs on its own connection before the insert opens another, so the check
            // and the insert are not one atomic step.
            if(dto == null || GetByDocIdAndType(dto.DocumentID, dto.DocumentType)!= null)
            {
                UpdateDocTextByDocId(dto);
                return false;
            }

            // id and created_date are not listed, so the database has to supply them.
            string query = @"INSERT INTO prints(user_id, contractor_id, template_id, document_id, document_type, document_name, document_text)
                                VALUES(:UserID, :ContractorID, :TemplateID, :DocumentID, :DocumentType, :DocumentName, :DocumentText)";
            try
            {
                
                using (var db = _conn.Open())
                {
                    db.Execute(query, dto);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByID", "Dodawanie wydruku", ex);
                return false;
            }
        }

        /// <summary>
        /// Overwrites every listed column of the row whose id equals dto.Id. It returns true once
        /// the statement runs, even if no row matched.
        /// </summary>
        public bool Update(PrintsDTO dto)
        {
            string query = @"UPDATE prints
                              SET user_id = :UserID, contractor_id = :ContractorID, template_id = :TemplateID, document_id = :DocumentID, document_type = :DocumentType, document_name = :DocumentName, document_text = :DocumentText
                              WHERE id = :Id";
            try
            {
                using (var db = _conn.Open())
                {
                    db.Execute(query, dto);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByID", "Aktualizacja wydruku", ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the text of every row that shares the document id and type, whatever their ids
        /// are.
        /// </summary>
        public bool UpdateDocTextByDocId(PrintsDTO dto)
        {
            string query = @"UPDATE prints
                              SET document_text = :DocumentText
                              WHERE document_id = :DocumentID and document_type= :DocumentType ";
            try
            {
                using (var db = _conn.Open())
                {
                    db.Execute(query, dto);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("UpdateDocTextByDocId", "Aktualizacja wydruku", ex);
                return false;
            }
        }

        /// <summary>
        /// Only dto.Id is used and the other fields are ignored. Returns true even when no row had
        /// that id.
        /// </summary>
        public bool Delete(PrintsDTO dto)
        {
            string query = @"DELETE FROM prints
                              WHERE id = :Id";
            try
            {
                using (var db = _conn.Open())
                {
                    db.Execute(query, dto);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByID", "Usuwanie wydruku", ex);
                return false;
            }
        }
    }
}
