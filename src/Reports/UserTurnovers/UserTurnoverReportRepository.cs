/*
 * Loads the line-level rows for one user's turnover report from PostgreSQL, for one branch and
 * date range, in five sets: invoices, invoice corrections, receipts, receipt corrections and
 * cancelled documents. The constructor fixes the user, the branch, the Tryb mode and three
 * inclusion flags. GetTurnoverGeneratorParams passes one command builder per set to a shared
 * reader loop, which turns each row into a TurnoverTableCalculationRow. Each builder picks its SQL
 * by mode, and Rozliczeniowo_Platnosciowy keeps only documents with a paid receivable and a
 * 'przelew' payment method. A switched-off set runs a query that returns no rows, so it comes back
 * as an empty array rather than null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.Ogolne.Dto.Raporty;
using SelroTro.Ogolne.Dto.Raporty.Params;

namespace SelroTro.MotoDB.Reports.UserTurnovers
{
    /// <summary>
    /// One instance is bound to a single user, branch, mode and flag set, and only the date range
    /// changes between calls; a report with other settings needs a new instance.
    /// </summary>
    public class UserTurnoverReportRepository
    {
        /// <summary>
        /// Every command built below is created on this connection, and nothing in this class
        /// opens, closes or disposes it.
        /// </summary>
        private readonly PgSqlConnection _dbConnection;
        private readonly int _branchId;
        private readonly int _userId;
        /// <summary>
        /// Gates three builders at once: invoice corrections, receipt corrections and cancelled
        /// documents. When false, each of them returns the empty placeholder query.
        /// </summary>
        private readonly bool _includeCorrections;
        /// <summary>
        /// Each builder switches on this value; only Tryb.Rozliczeniowy and
        /// Tryb.Rozliczeniowo_Platnosciowy have SQL, and for any other value the text is left
        /// empty.
        /// </summary>
        private readonly Tryb _mode;
        /// <summary>
        /// Read only in Rozliczeniowy mode: it controls the 'F' invoice query and the 'G' receipt
        /// query. In Rozliczeniowo_Platnosciowy mode those queries run whatever its value.
        /// </summary>
        private readonly bool _includeAssignedDeliveryNotes;
        /// <summary>
        /// Read only by the invoice builder in Rozliczeniowy mode, where it adds the dokument_mag
        /// rodzaj 'W' lines. Receipts never look at it.
        /// </summary>
        private readonly bool _includeUnassignedDeliveryNotes;

        public UserTurnoverReportRepository(UserTurnoverReportRepositoryQueryParams @params,IDbConnection dbConnection)
        {
            _branchId = @params.FiliaId;
            _userId = @params.UserId;
            _includeCorrections = @params.Korekty;
            _includeAssignedDeliveryNotes = @params.WzPrzypisane;
            _includeUnassignedDeliveryNotes = @params.WzNieprzypisane;
            _mode = @params.Tryb;
            // A direct cast, so a connection of any other provider type throws
            // InvalidCastException here, while a null connection passes through as null.
            _dbConnection = (PgSqlConnection)dbConnection;
        }
        /// <summary>
        /// The five sets are fetched one after another, in initializer order, from the same
        /// connection. Each reader is disposed before the next command runs, so the queries never
        /// overlap.
        /// </summary>
        public TurnoverGeneratorParams GetTurnoverGeneratorParams(DateTime fromDate, DateTime toDate)
        {
            return new TurnoverGeneratorParams
            {
                EntriesFromInvoices = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForInvoices),
                EntriesFromInvoicesCorrections = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForInvoiceCorrections),
                EntriesFromReceipts = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForReceipts),
                EntriesFromReceiptsCorrections = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForReceiptCorrections),
                EntriesFromCancelledDocuments = GetReaderWithDataSetForDocument(fromDate, toDate, GetTurnoverDataSetCommandForCancelledDocuments),
            };
        }
        /// <summary>
        /// Runs the command that the given builder makes for the fixed user and branch, then
        /// materializes every row before returning. An empty result gives a zero-length array. The
        /// builder's parameter order is (userId, branchId, fromDate, toDate), matching the call
        /// below.
        /// </summary>
        private ITurnoverCalculationRow[] GetReaderWithDataSetForDocument(DateTime fromDate, DateTime toDate, Func<int, int, DateTime, DateTime, IDbCommand> dataReaderFactory)
        {
            // A fresh dictionary is made for each of the five sets, so whatever SafeFill records
            // in it for one set does not carry into another.
            IDictionary<string, bool> columnsDictionary = new TurnoverDictionaries().ColumnsDictionary;
            // Disposing the command at the end of this block is why callers get finished arrays
            // instead of live readers.
            using (var command = dataReaderFactory(_userId, _branchId, fromDate, toDate))
            {
                var listItems = new List<ITurnoverCalculationRow>();
                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var row = new TurnoverTableCalculationRow();
                        // The dictionary is passed by ref, so if SafeFill replaces it, later rows
                        // in this same set see the replacement.
                        row.SafeFill(dataReader, ref columnsDictionary);
                        listItems.Add(row);
                    }
                }
                return listItems.ToArray();
            }
        }

        /// <summary>
        /// Receipt corrections come from dokument_sp rows with rodzaj 'T' and status 'W', whose
        /// lines have status 'K'. The self-join to pozycja pk through koryg_id filters by the user
        /// on the corrected line (pk.uzyt_id), not on the correction line itself. The ilosc_przed
        /// and cena_przed columns carry the values the line had before the correction.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceiptCorrections(int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            var sqlCommand = string.Empty;
            // The command is created with empty text and gets its final CommandText just before it
            // is returned, after the branches below have chosen it.
            var command = new PgSqlCommand(sqlCommand, _dbConnection);
            
            // When corrections are excluded, the else branch supplies a query with no parameters
            // that yields zero rows.
            if (_includeCorrections)
            {
                switch (_mode)
                {
                    case Tryb.Rozliczeniowy:
                        // date() on both sides compares whole days, so a toDate with any time of
                        // day still includes every document issued on that day.
                        sqlCommand = "select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\t\r\n\t\t\t\t\t\tpoz.srednia_cena_zakupu, poz.cena_przed, poz.ilosc_przed, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d\r\n\t\t\t\t\tjoin pozycja poz \r\n\t\t\t\t\t\ton d.doksp_id = poz.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id = a.art_id\r\n                    join pozycja pk on pk.poz_id = poz.koryg_id\r\n                \r\n\t\t\t\t\twhere d.rodzaj = 'T'\r\n\t\t\t\t\t\tand d.status = 'W'\r\n\t\t\t\t\t\tand poz.status = 'K'\r\n\t\t\t\t\t\tand d.filia_id = :branchId\r\n                        and pk.uzyt_id = :userId\r\n\t\t\t\t\t\tand date(d.data_wystawienia) between date(:fromDate) and date(:toDate)";
                        break;
                    case Tryb.Rozliczeniowo_Platnosciowy:
                        // Compared with Rozliczeniowy, this text adds inner joins to
                        // s_sposob_platnosci and wierzytelnosc. A document is kept only if its
                        // w.splacona is 'T' and its payment-method name equals 'przelew' after
                        // lower(). A document with no wierzytelnosc row drops out, and one with
                        // several matching rows can repeat its lines.
                        sqlCommand = "select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n\t\t\t\t\t\tpoz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d \r\n                    join pozycja poz\r\n\t\t\t\t\t\ton poz.doksp_id=d.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id=a.art_id\r\n                    join s_sposob_platnosci sp\r\n                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci\r\n                    join wierzytelnosc w\r\n                        on d.doksp_id=w.doksp_id\r\n                    join pozycja pk on pk.poz_id = poz.koryg_id\r\n                    where d.rodzaj = 'T'\r\n\t\t\t\t\t\tand w.splacona='T' \r\n                        and lower(sp.nazwa)='przelew'\r\n\t\t\t\t\t\tand d.status='W' \r\n\t\t\t\t\t\tand poz.status = 'K'\r\n                        and pk.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)\r\n                        and d.filia_id=:branchId";
                        break;
                }

                // The parameter names match the :fromDate, :toDate, :branchId and :userId
                // placeholders in both texts. They are added only in this branch, because the
                // placeholder query uses none of them.
                command.Parameters.AddWithValue("fromDate", fromDate);
                command.Parameters.AddWithValue("toDate", toDate);
                command.Parameters.AddWithValue("branchId", branchId);
                command.Parameters.AddWithValue("userId", userId);
            }
            else
            {
                // A query with an always-false condition, so the reader loop yields an empty array
                // instead of a null set.
                sqlCommand = "select 0 where 1 = 0";
            }
            command.CommandText = sqlCommand;
            return command;
        }
        /// <summary>
        /// Receipt lines come from dokument_sp rows with rodzaj 'G'. Unlike the correction
        /// builders, the user filter here is on the line's own poz.uzyt_id.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceipts(int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            var sqlCommand = string.Empty;
            var command = new PgSqlCommand(sqlCommand, _dbConnection);

            switch (_mode)
            {
                case Tryb.Rozliczeniowy:
                    // In this mode receipt lines are read only when _includeAssignedDeliveryNotes
                    // is set, and only lines with status 'O' qualify.
                    if (_includeAssignedDeliveryNotes)
                    {
                        sqlCommand = "select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, \r\n                                a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\t\t\tfrom dokument_sp d \r\n                            join pozycja poz on \r\n\t\t\t\t\t\t\t\td.doksp_id = poz.doksp_id \r\n\t\t\t\t\t\t\tjoin s_stawka_vat sv on \r\n\t\t\t\t\t\t\t\tpoz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\t\t\tjoin artykul a on\r\n\t\t\t\t\t\t\t\tpoz.art_id = a.art_id \r\n\t\t\t\t\t\t\twhere  \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\td.rodzaj = 'G'\r\n\t\t\t\t\t\t\t\tand d.status = 'W'\r\n\t\t\t\t\t\t\t\tand poz.status =  'O'\r\n\t\t\t\t\t\t\t\tand d.filia_id = :branchId\r\n                                and poz.uzyt_id = :userId\r\n    \t\t\t\t\t\t\tand date(d.data_wystawienia) between date(:fromDate) and date(:toDate)";
                        command.Parameters.AddWithValue("fromDate", fromDate);
                        command.Parameters.AddWithValue("toDate", toDate);
                        command.Parameters.AddWithValue("branchId", branchId);
                        command.Parameters.AddWithValue("userId", userId);
                    }
                    else
                    {
                        // Parameters are added only alongside the real query, never to this empty
                        // placeholder.
                        sqlCommand = "select 0 where 1 = 0";
                    }
                    break;
                case Tryb.Rozliczeniowo_Platnosciowy:
                    // This mode ignores both delivery-note flags. It accepts any line status
                    // except 'S', and the inner join to dokument_mag keeps only lines with a
                    // matching dokmag_id, on top of the paid and 'przelew' conditions.
                    sqlCommand = "select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, \r\n                            a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d \r\n                    join pozycja poz\r\n\t\t\t\t\t\ton poz.doksp_id=d.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id=a.art_id\r\n                    join dokument_mag dm\r\n                        on poz.dokmag_id=dm.dokmag_id\r\n                    join s_sposob_platnosci sp\r\n                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci\r\n                    join wierzytelnosc w\r\n                        on d.doksp_id=w.doksp_id\r\n                    where d.rodzaj = 'G'\r\n\t\t\t\t\t\tand w.splacona='T' \r\n                        and lower(sp.nazwa)='przelew'\r\n\t\t\t\t\t\tand d.status='W' \r\n                        and poz.status<>'S' \r\n                        and poz.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate) \r\n                        and d.filia_id=:branchId";
                    command.Parameters.AddWithValue("fromDate", fromDate);
                    command.Parameters.AddWithValue("toDate", toDate);
                    command.Parameters.AddWithValue("branchId", branchId);
                    command.Parameters.AddWithValue("userId", userId);
                    break;
            }
            command.CommandText = sqlCommand;
            return command;
        }

        /// <summary>
        /// Unlike the other builders, this one fixes the SQL text first and creates the command
        /// afterwards. It then binds all four parameters on every path, the empty placeholder
        /// included.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoices(int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            var sqlCommand = string.Empty;
            switch (_mode)
            {
                case Tryb.Rozliczeniowy:
                    if (_includeAssignedDeliveryNotes)
                    {
                        // Invoice lines come from dokument_sp rows with rodzaj 'F', status 'W' and
                        // line status 'O', filtered by the line's own poz.uzyt_id.
                        sqlCommand = "select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, \r\n                            a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\t\tfrom dokument_sp d \r\n                        join pozycja poz on\r\n\t\t\t\t\t\t\td.doksp_id = poz.doksp_id\r\n\t\t\t\t\t\tjoin s_stawka_vat sv on\r\n\t\t\t\t\t\t\tpoz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\t\tjoin artykul a on\r\n\t\t\t\t\t\t\tpoz.art_id = a.art_id\r\n\t\t\t\t\t\twhere d.doksp_id = poz.doksp_id \r\n\t\t\t\t\t\t\tand d.rodzaj = 'F'\r\n\t\t\t\t\t\t\tand d.status = 'W'\r\n\t\t\t\t\t\t\tand poz.status =  'O'\r\n\t\t\t\t\t\t\tand d.filia_id = :branchId\r\n                            and poz.uzyt_id = :userId\r\n\t\t\t\t\t\t\tand date(d.data_wystawienia) between date(:fromDate) and date(:toDate)";
                    }

                    if (_includeUnassignedDeliveryNotes)
                    {
                        // The unassigned-note query is appended with "union" only when the
                        // assigned-invoice query is already present; with both flags off no
                        // invoice lines are read.
                        if (sqlCommand != string.Empty)
                        {
                            sqlCommand += " union ";
                        }
                        // Two dokument_mag rodzaj 'W' sources are united here: lines with no
                        // doksp_id at all, and lines whose doksp_id points to a dokument_sp with
                        // status 'Z'. The purchase price falls back to magazyn.cena_zakupu_fifo
                        // when the line's own value is null or 0. For example, srednia_cena_zakupu
                        // 0 with a fifo price of 12.50 yields 12.50, while 10 stays 10. Because
                        // "union" removes duplicates, a row matched by more than one branch
                        // appears once.
                        sqlCommand += "select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, \r\n                            a.prefiks, a.rodzaj, coalesce(nullif(poz.srednia_cena_zakupu, 0), m.cena_zakupu_fifo) srednia_cena_zakupu, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\t\tfrom dokument_mag d \r\n\t\t\t\t\t\tjoin pozycja poz\r\n\t\t\t\t\t\t\ton poz.dokmag_id=d.dokmag_id\r\n\t\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\t\ton poz.art_id=a.art_id\r\n\t\t\t\t\t\tjoin magazyn m\r\n                            on m.nr_magazynu=poz.nr_magazynu_poz \r\n\t\t\t\t\t\t\tand m.art_id=a.art_id\r\n\t\t\t\t\t\twhere d.rodzaj='W' \r\n\t\t\t\t\t\t\tand poz.doksp_id is null \r\n\t\t\t\t\t\t\tand d.status<>'S' \r\n\t\t\t\t\t\t\tand poz.status<>'S' \r\n\t                        and poz.uzyt_id = :userId\r\n\t\t\t\t\t\t\tand date(d.data_wystawienia) between date(:fromDate) and date(:toDate) \r\n\t\t\t\t\t\t\tand d.filia_id=:branchId\r\n                        union\r\n                            select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, \r\n                               a.rodzaj, coalesce(nullif(poz.srednia_cena_zakupu, 0), m.cena_zakupu_fifo) srednia_cena_zakupu, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\t\tfrom dokument_mag d\r\n\t\t\t\t\t\tjoin pozycja poz\r\n\t\t\t\t\t\t\ton poz.dokmag_id=d.dokmag_id\r\n\t\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\t\ton poz.art_id=a.art_id\r\n\t\t\t\t\t\tjoin dokument_sp dsp\r\n\t\t\t\t\t\t\ton poz.doksp_id=dsp.doksp_id\r\n\t\t\t\t\t\tjoin magazyn m\r\n                            on m.nr_magazynu=poz.nr_magazynu_poz \r\n\t\t\t\t\t\t\tand m.art_id=a.art_id\r\n\t\t\t\t\t\twhere \r\n\t\t\t\t\t\t\tdsp.status='Z' \r\n\t\t\t\t\t\t\tand d.rodzaj='W'  \r\n\t\t\t\t\t\t\tand poz.doksp_id is not null \r\n\t\t\t\t\t\t\tand d.status<>'S' \r\n\t\t\t\t\t\t\tand poz.status<>'S' \r\n                            and poz.uzyt_id = :userId\r\n\t\t\t\t\t\t\tand date(d.data_wystawienia) between date(:fromDate) and date(:toDate) \r\n\t\t\t\t\t\t\tand d.filia_id=:branchId";
                    }
                    // Only when neither flag is set is the text still empty here, and then the
                    // zero-row placeholder is used.
                    if (sqlCommand == string.Empty)
                        sqlCommand = "select 0 where 1 = 0";
                    break;
                case Tryb.Rozliczeniowo_Platnosciowy:
                    // The paid 'przelew' variant for 'F' invoices. Like the receipt version, it
                    // requires a matching dokument_mag row and accepts any line status except 'S'.
                    // It does not read the delivery-note flags.
                    sqlCommand = "select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks,\r\n                        a.rodzaj, poz.srednia_cena_zakupu, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d \r\n                    join pozycja poz\r\n\t\t\t\t\t\ton poz.doksp_id=d.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id=a.art_id\r\n                    join dokument_mag dm\r\n                        on poz.dokmag_id=dm.dokmag_id\r\n                    join s_sposob_platnosci sp\r\n                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci\r\n                    join wierzytelnosc w\r\n                        on d.doksp_id=w.doksp_id\r\n\t\t\t\t\twhere d.rodzaj = 'F'\r\n\t\t\t\t\t\tand w.splacona='T' \r\n                        and lower(sp.nazwa)='przelew'\r\n\t\t\t\t\t\tand d.status='W' \r\n                        and poz.status<>'S'\r\n                        and poz.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)\r\n                        and d.filia_id=:branchId";
                    break;
            }
            var command = new PgSqlCommand(sqlCommand, _dbConnection);
            command.Parameters.AddWithValue("fromDate", fromDate);
            command.Parameters.AddWithValue("toDate", toDate);
            command.Parameters.AddWithValue("branchId", branchId);
            command.Parameters.AddWithValue("userId", userId);
            return command;
        }
        /// <summary>
        /// Invoice corrections are dokument_sp rows with rodzaj 'K', with the same structure as the
        /// receipt-correction builder. The user is taken from the corrected line, pk.uzyt_id,
        /// reached through koryg_id.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoiceCorrections(int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            var sqlCommand = string.Empty;
            var command = new PgSqlCommand(sqlCommand, _dbConnection);
            if (_includeCorrections)
            {
                switch (_mode)
                {
                    case Tryb.Rozliczeniowy:
                        // Only lines with status 'K' on issued ('W') documents are read, together
                        // with their before-correction quantity and price.
                        sqlCommand = "select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n                                poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, a.litraz*poz.ilosc as litraz \r\n\t\t\t\t\tfrom dokument_sp d\r\n\t\t\t\t\tjoin pozycja poz\r\n\t\t\t\t\t\ton d.doksp_id = poz.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat \r\n\t\t\t\t\tjoin artykul a on a.art_id = poz.art_id \r\n                    join pozycja pk on pk.poz_id = poz.koryg_id\r\n                \r\n                        where d.rodzaj ='K'\r\n\t\t\t\t\t    and d.status = 'W'\r\n\t\t\t\t\t    and poz.status = 'K'  \r\n\t\t\t\t\t    and d.filia_id = :branchId\r\n                        and pk.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)";
                        break;
                    case Tryb.Rozliczeniowo_Platnosciowy:
                        // The same correction selection, further limited to documents with a paid
                        // wierzytelnosc and a 'przelew' payment method.
                        sqlCommand = "select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n\t\t\t\t\t\tpoz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d \r\n                    join pozycja poz\r\n\t\t\t\t\t\ton poz.doksp_id=d.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id=a.art_id\r\n                    join s_sposob_platnosci sp\r\n                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci\r\n                    join wierzytelnosc w on d.doksp_id=w.doksp_id\r\n                    join pozycja pk on pk.poz_id = poz.koryg_id\r\n                        where d.rodzaj = 'K'\r\n\t\t\t\t\t\tand w.splacona='T' \r\n                        and lower(sp.nazwa)='przelew'\r\n\t\t\t\t\t\tand d.status='W' \r\n\t\t\t\t\t\tand poz.status = 'K'\r\n                        and pk.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)\r\n                        and d.filia_id=:branchId";
                        break;
                }

                command.Parameters.AddWithValue("fromDate", fromDate);
                command.Parameters.AddWithValue("toDate", toDate);
                command.Parameters.AddWithValue("branchId", branchId);
                command.Parameters.AddWithValue("userId", userId);
            }
            else
            {
                // With corrections excluded, invoice corrections are an empty set as well, so all
                // three correction-type sets switch off together.
                sqlCommand = "select 0 where 1 = 0";
            }
            command.CommandText = sqlCommand;
            return command;
        }
        /// <summary>
        /// Cancellation lines are dokument_sp rows with rodzaj 'J' and line status 'K'. Each links
        /// through koryg_id to the line it cancels, and each output row is tagged in
        /// cancelled_doc_type with 'F' or 'G' according to which kind of document held that
        /// original line. A 'J' line whose koryg_id matches neither an 'F' line nor a 'G' line is
        /// not returned.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForCancelledDocuments(int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            var sqlCommand = string.Empty;
            var command = new PgSqlCommand(sqlCommand, _dbConnection);
            // The two CTEs list every line id and its uzyt_id from all 'F' and all 'G' documents,
            // with no branch, date or status limits. Those limits apply only to the cancelling 'J'
            // document in the outer queries.
            const string cteCommand = "with entries_for_invoices as (\r\n              \t select p.poz_id , p.uzyt_id\r\n              \t\t\t\t\tfrom dokument_sp d\r\n              \t\t\t\t\tjoin pozycja p on d.doksp_id = p.doksp_id\r\n              \t\t\t\t\twhere d.rodzaj  = 'F'\r\n              ), entries_for_receipts as (\r\n              \t select p.poz_id , p.uzyt_id\r\n              \t\t\t\t\tfrom dokument_sp d\r\n              \t\t\t\t\tjoin pozycja p on d.doksp_id = p.doksp_id\r\n              \t\t\t\t\twhere d.rodzaj  = 'G'\r\n              )";
            // This set is governed by the same corrections flag as the two correction builders.
            if (_includeCorrections)
            {
                switch (_mode)
                {
                    case Tryb.Rozliczeniowy:
                        // In this mode the user filter is on the original line's uzyt_id
                        // (inv.uzyt_id or rec.uzyt_id), so a cancellation is counted for the user
                        // who made the cancelled line.
                        sqlCommand = $"{cteCommand}\r\n                    select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n\t\t\t\t\t     poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, 'F' as cancelled_doc_type, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d\r\n\t\t\t\t\tjoin pozycja poz\r\n\t\t\t\t\t\ton d.doksp_id = poz.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat \r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton a.art_id = poz.art_id\r\n                    join entries_for_invoices inv \r\n                        on poz.koryg_id = inv.poz_id\r\n\t\t\t\t\twhere d.rodzaj ='J'\r\n\t\t\t\t\t    and d.status = 'W'\r\n\t\t\t\t\t    and poz.status = 'K'  \r\n\t\t\t\t\t    and d.filia_id = :branchId\r\n                        and inv.uzyt_id = :userId\r\n\t\t\t\t        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)\r\n                    union \r\n                    select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n\t\t\t\t\t    poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, 'G' as cancelled_doc_type, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d\r\n\t\t\t\t\tjoin pozycja poz\r\n\t\t\t\t\t\ton d.doksp_id = poz.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat \r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton a.art_id = poz.art_id\r\n                    join entries_for_receipts rec \r\n                        on poz.koryg_id = rec.poz_id\r\n\t\t\t\t\twhere d.rodzaj ='J'\r\n\t\t\t\t\t    and d.status = 'W'\r\n\t\t\t\t\t    and poz.status = 'K'  \r\n\t\t\t\t\t    and d.filia_id = :branchId\r\n                        and rec.uzyt_id = :userId\r\n\t\t\t\t        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)";
                        break;
                    case Tryb.Rozliczeniowo_Platnosciowy:
                        // In this mode the user filter is on the cancelling line's own
                        // poz.uzyt_id, not on inv.uzyt_id or rec.uzyt_id, and both halves also
                        // require a paid wierzytelnosc and a 'przelew' payment method.
                        sqlCommand = $"{cteCommand}\r\n                    select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n\t\t\t\t\t\tpoz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, 'F' as cancelled_doc_type, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d \r\n                    join pozycja poz\r\n\t\t\t\t\t\ton poz.doksp_id=d.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id=a.art_id\r\n                    join s_sposob_platnosci sp\r\n                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci\r\n                    join wierzytelnosc w\r\n                        on d.doksp_id=w.doksp_id\r\n                    join entries_for_invoices inv \r\n                        on poz.koryg_id = inv.poz_id\r\n\t\t\t\t\twhere d.rodzaj = 'J'\r\n\t\t\t\t\t\tand w.splacona='T' \r\n                        and lower(sp.nazwa)='przelew'\r\n\t\t\t\t\t\tand d.status='W' \r\n\t\t\t\t\t\tand poz.status = 'K'\r\n                        and poz.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)\r\n                        and d.filia_id=:branchId\r\n                    union\r\n                    select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,\r\n\t\t\t\t\t\tpoz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, 'G' as cancelled_doc_type, a.litraz*poz.ilosc as litraz\r\n\t\t\t\t\tfrom dokument_sp d \r\n                    join pozycja poz\r\n\t\t\t\t\t\ton poz.doksp_id=d.doksp_id\r\n\t\t\t\t\tjoin s_stawka_vat sv\r\n\t\t\t\t\t\ton poz.nr_stawki_vat = sv.nr_stawki_vat\r\n\t\t\t\t\tjoin artykul a\r\n\t\t\t\t\t\ton poz.art_id=a.art_id\r\n                    join s_sposob_platnosci sp\r\n                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci\r\n                    join wierzytelnosc w\r\n                        on d.doksp_id=w.doksp_id\r\n                    join entries_for_receipts rec \r\n                        on poz.koryg_id = rec.poz_id\r\n\t\t\t\t\twhere d.rodzaj = 'J'\r\n\t\t\t\t\t\tand w.splacona='T' \r\n                        and lower(sp.nazwa)='przelew'\r\n\t\t\t\t\t\tand d.status='W' \r\n\t\t\t\t\t\tand poz.status = 'K'\r\n                        and poz.uzyt_id = :userId\r\n                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)\r\n                        and d.filia_id=:branchId";
                        break;
                }

                command.Parameters.AddWithValue("fromDate", fromDate);
                command.Parameters.AddWithValue("toDate", toDate);
                command.Parameters.AddWithValue("branchId", branchId);
                command.Parameters.AddWithValue("userId", userId);
            }
            else
            {
                // The empty placeholder, bound to no parameters, gives an empty
                // cancelled-documents array.
                sqlCommand = "select 0 where 1 = 0";
            }
            command.CommandText = sqlCommand;
            return command;
        }
    }
}
