/*
 * Builds and runs PostgreSQL queries that return per-position turnover rows for one user, article
 * prefix and date range, split by document kind (invoices, receipts, their corrections, and
 * cancellations). Each public method passes one of the private command builders as a factory to
 * GetReaderWithDataSetForDocument. That method first copies the mode and include flags from the
 * params into instance fields, then invokes the factory, executes the command and maps every row
 * through UserTurnoverReportDetailsCalculationRow.Fill. The builders read those fields to choose
 * SQL, so the fields must be assigned before the factory runs, and each call overwrites what the
 * previous call set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelroTro.MotoDB.Reports.UserTurnovers.Models;
using SelroTro.Ogolne.Dto.Raporty;
using SelroTro.Ogolne.Dto.Raporty.Params;

namespace SelroTro.MotoDB.Reports.UserTurnovers
{
    public class UserTurnoverReportDetailsRepository
    {
        #region Private fields
        /// <summary>
        /// Supplied by the caller and shared by every command this class creates; nothing here
        /// opens or closes it, so it has to be usable whenever a public method runs.
        /// </summary>
        private readonly Devart.Data.PostgreSql.PgSqlConnection _dbConnection;
        /// <summary>
        /// Picks the SQL variant in every builder: Tryb.Ekspedient or Tryb.Techniczny. Holds
        /// whatever the last AssignConditionParameters call stored.
        /// </summary>
        private Tryb _mode;
        /// <summary>
        /// In expedient mode this gates the dokument_sp select of invoices and, alone, the whole
        /// receipts query.
        /// </summary>
        private bool _includeAssignedDeliveryNotes;
        /// <summary>
        /// In expedient mode this gates the two dokument_mag selects added to the invoice query; no
        /// other builder reads it.
        /// </summary>
        private bool _includeUnassignedDeliveryNotes;
        /// <summary>
        /// When false, the three correction and cancellation builders return the empty fallback
        /// query instead of real SQL.
        /// </summary>
        private bool _includeCorrections;
        #endregion Private fields

        #region Constructors
        public UserTurnoverReportDetailsRepository(IDbConnection dbConnection)
        {
            // The explicit cast throws InvalidCastException for any IDbConnection that is not a
            // Devart PgSqlConnection, so only that provider works here.
            _dbConnection = (Devart.Data.PostgreSql.PgSqlConnection)dbConnection;
        }
        #endregion Constructors

        #region Get data methods
        /// <summary>
        /// Shared runner for all five public methods. The factory receives prefix, user, branch and
        /// both dates in that order, which matches the parameter lists of every builder. An empty
        /// result set, including the "select 0 where 1 = 0" fallback, gives an empty array, never
        /// null.
        /// </summary>
        private UserTurnoverReportDetailsCalculationRow[] GetReaderWithDataSetForDocument(UserTurnoverReportDetailsRepositoryParams @params, Func<string, int, int, DateTime, DateTime, IDbCommand> dataReaderFactory)
        {
            // Must run before the factory is invoked, because the builders take mode and flags
            // from instance fields, not from their arguments.
            AssignConditionParameters(@params);

            // The using block disposes the command after the rows have been read into the list, so
            // no reader or command outlives this call.
            using (IDbCommand command = dataReaderFactory.Invoke(@params.Prefiks, @params.UserId, @params.FiliaId, @params.DataOd, @params.DataDo))
            {
                List<UserTurnoverReportDetailsCalculationRow> turnoverDetailsCalculationRow = new List<UserTurnoverReportDetailsCalculationRow>();
                using (IDataReader reader = command.ExecuteReader())
                {
                    // Reads forward one row at a time; the mapping from columns to properties
                    // lives wholly in row.Fill.
                    while (reader.Read())
                    {
                        UserTurnoverReportDetailsCalculationRow row = new UserTurnoverReportDetailsCalculationRow();
                        row.Fill(reader);
                        turnoverDetailsCalculationRow.Add(row);
                    }
                }

                // Copies the list into an array, so callers get a fixed-size snapshot of the rows.
                return turnoverDetailsCalculationRow.ToArray();
            }
        }
        #endregion Get data methods

        #region Assistant methods
        /// <summary>
        /// Copies the four settings that the builders depend on. Because they are instance state,
        /// the stored values remain after the call and are replaced on the next public call.
        /// </summary>
        private void AssignConditionParameters(UserTurnoverReportDetailsRepositoryParams @params)
        {
            this._mode = @params.Mode;
            this._includeCorrections = @params.IncludeCorrections;
            this._includeAssignedDeliveryNotes = @params.IncludeAssignedDeliveryNotes;
            this._includeUnassignedDeliveryNotes = @params.IncludeUnassignedDeliveryNotes;
        }

        /// <summary>
        /// Builds the invoice query. Expedient mode can combine up to three selects with "union":
        /// invoice items, delivery-note items not linked to a sales document, and delivery-note
        /// items whose linked sales document has status 'Z'. Technical mode counts only settled
        /// invoices paid by bank transfer. If expedient mode has both delivery-note flags off, no
        /// invoice lines are read.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoices(string prefix, int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            // The empty string marks that no select has been appended yet. The union and fallback
            // checks below depend on this.
            string commandText = string.Empty;
            switch (_mode)
            {
                case Tryb.Ekspedient:
                    // The dokument_sp select is added only under this flag. If only the other flag
                    // is on, the query holds just the dokument_mag selects.
                    if (_includeAssignedDeliveryNotes)
                    {
                        commandText = @"select poz.poz_id, poz.ilosc,  poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                            a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, a.indeks, poz.data_modyfikacji, d.numer, a.litraz
						from dokument_sp d 
                        join pozycja poz on
							d.doksp_id = poz.doksp_id
						join s_stawka_vat sv on
							poz.nr_stawki_vat = sv.nr_stawki_vat
						join artykul a on
							poz.art_id = a.art_id
						where d.RODZAJ = 'F'
							and d.status = 'W'
							and POZ.STATUS = 'O'
                            and poz.uzyt_id = :userId
							and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                            and a.prefiks=:prefix ";

                        // A branchId of -1 drops the branch clause so every branch is included.
                        // The same test decides at the end whether the branchId parameter is
                        // added, so placeholder and parameter always appear together.
                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }
                    }

                    if (_includeUnassignedDeliveryNotes)
                    {
                        // Adds the union keyword only if the first select was added. Example: with
                        // only the unassigned flag on, commandText is still empty here, so the
                        // text starts directly with the dokument_mag select.
                        if (commandText != string.Empty)
                        {
                            commandText += " union ";
                        }

                        // Reads warehouse-document positions with no doksp_id. The cost column
                        // falls back to magazyn.cena_zakupu_fifo when poz.srednia_cena_zakupu is 0
                        // or null: 0 gives the fifo value, while 12.5 is kept as 12.5.
                        commandText +=
                        @"select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                            a.prefiks, a.rodzaj, coalesce(nullif(poz.srednia_cena_zakupu, 0), m.cena_zakupu_fifo) srednia_cena_zakupu, 
                            a.indeks, poz.data_modyfikacji, d.numer, a.litraz 
						from dokument_mag d 
						join pozycja poz
							on poz.dokmag_id=d.dokmag_id
						join s_stawka_vat sv
							on poz.nr_stawki_vat = sv.nr_stawki_vat
						join artykul a
							on poz.art_id=a.art_id
						join magazyn m
                            on m.nr_magazynu=poz.nr_magazynu_poz 
							and m.art_id=a.art_id
						where d.rodzaj='W' 
							and poz.doksp_id is null 
							and d.status<>'S' 
							and poz.status<>'S' 
	                        and poz.uzyt_id = :userId
							and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                            and a.prefiks=:prefix ";
                        // Every appended fragment ends in a space (":prefix " or ":branchId ").
                        // That space lets the next "union select" join without a separator.
                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }

                        // Runs under the same flag as the previous select. It adds warehouse
                        // positions that do have a doksp_id, joined to that sales document and
                        // kept only when its status is 'Z'. Because plain union removes duplicate
                        // rows, identical rows from two selects appear once.
                        commandText += @"union select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                                a.prefiks, a.rodzaj, coalesce(nullif(poz.srednia_cena_zakupu, 0), m.cena_zakupu_fifo) srednia_cena_zakupu, 
                        a.indeks, poz.data_modyfikacji, d.numer, a.litraz 
						from dokument_mag d
						join pozycja poz
							on poz.dokmag_id=d.dokmag_id
						join s_stawka_vat sv
							on poz.nr_stawki_vat = sv.nr_stawki_vat
						join artykul a
							on poz.art_id=a.art_id
						join dokument_sp dsp
							on poz.doksp_id=dsp.doksp_id
						join magazyn m
                            on  m.nr_magazynu=poz.nr_magazynu_poz 
							and m.art_id=a.art_id
						where dsp.status='Z' 
							and d.rodzaj='W'  
							and poz.doksp_id is not null 
							and d.status<>'S' 
							and poz.status<>'S' 
                            and poz.uzyt_id = :userId
							and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                            and a.prefiks=:prefix ";
                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }
                    }
                    // Gives the command a valid query that returns no rows when neither flag added
                    // a select. The runner then returns an empty array.
                    if (commandText == string.Empty)
                        commandText = "select 0 where 1 = 0";
                    break;

                // Needs matches in dokument_mag, s_sposob_platnosci and wierzytelnosc through
                // inner joins. A position without dokmag_id, or a document without a wierzytelnosc
                // row with splacona 'T', is therefore dropped.
                case Tryb.Techniczny:
                    commandText = @"select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                        a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, a.indeks, poz.data_modyfikacji, d.numer, a.litraz 
					from dokument_sp d 
                    join pozycja poz
						on poz.doksp_id=d.doksp_id
					join s_stawka_vat sv
						on poz.nr_stawki_vat = sv.nr_stawki_vat
					join artykul a
						on poz.art_id=a.art_id
                    join dokument_mag dm
                        on poz.dokmag_id=dm.dokmag_id
                    join s_sposob_platnosci sp
                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci
                    join wierzytelnosc w
                        on d.doksp_id=w.doksp_id
					where d.rodzaj = 'F' 
						and w.splacona='T' 
                        and lower(sp.nazwa)='przelew'
						and d.status='W' 
                        and poz.status<>'S' 
                        and poz.uzyt_id = :userId
                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and a.prefiks= :prefix ";

                    if (branchId != -1)
                    {
                        commandText += " and d.filia_id = :branchId ";
                    }

                    break;
            }

            // A single command is built from whichever text the switch produced. The parameters
            // below are bound by name to the colon placeholders in that text.
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand(commandText, _dbConnection);
            // The SQL wraps both dates and the issue timestamp in date(), so times of day are
            // ignored and both end days count in full. Example: fromDate 10:30 on the 3rd and
            // toDate 00:00 on the 5th cover all of the 3rd, 4th and 5th.
            cmd.Parameters.AddWithValue("fromDate", fromDate);
            cmd.Parameters.AddWithValue("toDate", toDate);

            if (branchId != -1)
            {
                cmd.Parameters.AddWithValue("branchId", branchId);
            }

            // userId filters on poz.uzyt_id here, which is the user on the position itself.
            cmd.Parameters.AddWithValue("userId", userId);
            cmd.Parameters.AddWithValue("prefix", prefix);

            return cmd;
        }

        /// <summary>
        /// Returns positions of documents of kind 'T' with position status 'K'. Each row also
        /// carries the corrected position id (koryg_id), the before values and the author's name,
        /// or the empty fallback when corrections are excluded.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceiptCorrections(string prefix, int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            string commandText = string.Empty;
            // The command is created empty, and text and connection are set at the end. This way
            // both the real query and the fallback leave through the same return path.
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand();

            if (_includeCorrections)
            {
                // Shared column list for both modes. Compared with the plain queries it adds
                // koryg_id, cena_przed, ilosc_przed, art_id and uz.nazwisko_imie.
                string selectSqlCommand = @"select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                        a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.cena_przed, poz.ilosc_przed, poz.art_id, a.indeks, 
                        poz.data_modyfikacji, d.numer, uz.nazwisko_imie, a.litraz ";

                switch (_mode)
                {
                    // The user filter is applied to pk, the position that koryg_id points to in
                    // mbiz.pozycja. A correction is therefore counted for the user of the
                    // corrected position, while uz.nazwisko_imie names the user on the correction
                    // position.
                    case Tryb.Ekspedient:
                        commandText = selectSqlCommand + @"
					from dokument_sp d
					join pozycja poz 
						on d.doksp_id = poz.doksp_id
					join s_stawka_vat sv
						on poz.nr_stawki_vat = sv.nr_stawki_vat
					join artykul a
						on poz.art_id = a.art_id
                    join mbiz.pozycja pk on pk.poz_id = poz.koryg_id
                    join uzytkownik uz on uz.uzyt_id = poz.uzyt_id
					where d.RODZAJ = 'T'
						and d.status = 'W'
						and poz.status = 'K'
                        and pk.uzyt_id = :userId
						and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and a.prefiks=:prefix ";
                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }
                        break;

                    // Same correction filter as expedient mode, with the payment rules added: a
                    // wierzytelnosc row with splacona 'T' and a payment method name equal to
                    // 'przelew' in any letter case.
                    case Tryb.Techniczny:
                        commandText = selectSqlCommand + @"
					from dokument_sp d 
                    join pozycja poz
						on poz.doksp_id=d.doksp_id
					join s_stawka_vat sv
						on poz.nr_stawki_vat = sv.nr_stawki_vat
					join artykul a
						on poz.art_id=a.art_id
                    join s_sposob_platnosci sp
                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci
                    join wierzytelnosc w
                        on d.doksp_id=w.doksp_id
                    join mbiz.pozycja pk on pk.poz_id = poz.koryg_id
                    join uzytkownik uz on uz.uzyt_id = poz.uzyt_id
					where d.rodzaj = 'T'
						and w.splacona='T' 
                        and lower(sp.nazwa)='przelew'
						and d.status='W' 
						and poz.status = 'K'
                        and pk.uzyt_id = :userId
                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and a.prefiks=:prefix ";

                            if (branchId != -1)
                            {
                                commandText += " and d.filia_id = :branchId ";
                            }

                            break;
                }

                // Parameters are attached only in this branch, so the fallback command below has
                // none. That matches its text, which has no placeholders.
                cmd.Parameters.AddWithValue("fromDate", fromDate);
                cmd.Parameters.AddWithValue("toDate", toDate);

                if (branchId != -1)
                {
                    cmd.Parameters.AddWithValue("branchId", branchId);
                }

                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("prefix", prefix);
            }
            else
            {
                // Returns a query with no rows, so GetReceiptsCorrections yields an empty array
                // when corrections are off.
                commandText = "select 0 where 1 = 0";
            }

            cmd.CommandText = commandText;
            cmd.Connection = _dbConnection;
            return cmd;
        }

        /// <summary>
        /// Returns positions of documents of kind 'G'. Expedient mode consults only the
        /// assigned-delivery-notes flag and never the unassigned one. Technical mode uses no flag
        /// at all.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForReceipts(string prefix, int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            string commandText = string.Empty;
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand();
            switch (_mode)
            {
                case Tryb.Ekspedient:
                    // With the flag off, the else branch below returns no rows, so expedient
                    // receipts depend entirely on this one flag.
                    if (_includeAssignedDeliveryNotes)
                    {
                        commandText = @"select poz.poz_id, poz.ilosc, poz.cena, d.kurs,d.skonto,poz.nr_stawki_vat,sv.procent_vat,
                            a.prefiks,a.rodzaj ,poz.srednia_cena_zakupu, a.indeks, poz.data_modyfikacji, d.numer, a.litraz 
					    from dokument_sp d 
                        join pozycja poz on 
						    d.doksp_id = poz.doksp_id 
					    join s_stawka_vat sv on 
						    poz.nr_stawki_vat = sv.nr_stawki_vat
					    join artykul a on
						    poz.art_id = a.art_id 
					    where  									
					        d.RODZAJ = 'G'
					        and d.status = 'W'
					        and POZ.STATUS =  'O'
                            and poz.uzyt_id = :userId
    				        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                            and a.prefiks=:prefix ";

                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }

                        // Parameters are added beside the text they serve, so the fallback branch
                        // has no parameters.
                        cmd.Parameters.AddWithValue("fromDate", fromDate);
                        cmd.Parameters.AddWithValue("toDate", toDate);

                        if (branchId != -1)
                        {
                            cmd.Parameters.AddWithValue("branchId", branchId);
                        }

                        cmd.Parameters.AddWithValue("userId", userId);
                        cmd.Parameters.AddWithValue("prefix", prefix);
                    }
                    else
                    {
                        commandText = "select 0 where 1 = 0";
                    }
                    break;

                // Mirrors the technical invoice query with document kind 'G' instead of 'F',
                // including the inner join to dokument_mag.
                case Tryb.Techniczny:
                    commandText = @"select poz.poz_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                        a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, a.indeks, poz.data_modyfikacji, d.numer, a.litraz 
					from dokument_sp d 
                    join pozycja poz
						on poz.doksp_id=d.doksp_id
					join s_stawka_vat sv
						on poz.nr_stawki_vat = sv.nr_stawki_vat
					join artykul a
						on poz.art_id=a.art_id
                    join dokument_mag dm
                        on poz.dokmag_id=dm.dokmag_id
                    join s_sposob_platnosci sp
                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci
                    join wierzytelnosc w
                        on d.doksp_id=w.doksp_id
					where d.rodzaj = 'G'
						and w.splacona='T' 
                        and lower(sp.nazwa)='przelew'
						and d.status='W' 
                        and poz.status<>'S'
                        and poz.uzyt_id = :userId
                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and a.prefiks=:prefix ";

                    if (branchId != -1)
                    {
                        commandText += " and d.filia_id = :branchId ";
                    }

                    cmd.Parameters.AddWithValue("fromDate", fromDate);
                    cmd.Parameters.AddWithValue("toDate", toDate);

                    if (branchId != -1)
                    {
                        cmd.Parameters.AddWithValue("branchId", branchId);
                    }

                    cmd.Parameters.AddWithValue("userId", userId);
                    cmd.Parameters.AddWithValue("prefix", prefix);
                    break;
            }

            // Text and connection are set after the switch. This covers every branch that assigned
            // commandText.
            cmd.CommandText = commandText;
            cmd.Connection = _dbConnection;
            return cmd;
        }

        /// <summary>
        /// Returns positions of documents of kind 'K' with position status 'K', using the same user
        /// rule and extra columns as the receipt corrections, or the empty fallback when
        /// corrections are excluded.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForInvoiceCorrections(string prefix, int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            string commandText = string.Empty;
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand();

            if (_includeCorrections)
            {
                // Here ilosc_przed comes before cena_przed, the reverse of the receipt-corrections
                // list. Positional reads of the result see a different order between the two
                // methods.
                string selectSqlCommand = @"select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, a.prefiks, a.rodzaj,
						poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, poz.art_id, a.indeks, poz.data_modyfikacji, d.numer, uz.nazwisko_imie, a.litraz ";

                switch (_mode)
                {
                    // As in receipt corrections, the user is matched through pk, the corrected
                    // position in mbiz.pozycja, while uz gives the name of the user on the
                    // correction.
                    case Tryb.Ekspedient:
                        commandText = selectSqlCommand + @"
					from dokument_sp d
					join pozycja poz on d.doksp_id = poz.doksp_id
					join s_stawka_vat sv on poz.nr_stawki_vat = sv.nr_stawki_vat 
					join artykul a on a.art_id = poz.art_id
					join uzytkownik uz on uz.uzyt_id = poz.uzyt_id
                    join mbiz.pozycja pk on pk.poz_id = poz.koryg_id
					where d.RODZAJ = 'K'
					and d.status = 'W'
					and poz.status = 'K' 
                    and pk.uzyt_id = :userId
					and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                    and a.prefiks=:prefix ";

                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }
                        break;

                    // Adds the wierzytelnosc splacona 'T' and 'przelew' payment filters on top of
                    // the expedient correction conditions.
                    case Tryb.Techniczny:
                        commandText = selectSqlCommand + @"
					from dokument_sp d 
                    join pozycja poz
						on poz.doksp_id=d.doksp_id
					join s_stawka_vat sv
						on poz.nr_stawki_vat = sv.nr_stawki_vat
					join artykul a
						on poz.art_id=a.art_id
                    join s_sposob_platnosci sp
                        on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci
                    join wierzytelnosc w
                        on d.doksp_id=w.doksp_id
                    join mbiz.pozycja pk on pk.poz_id = poz.koryg_id
                    join uzytkownik uz on uz.uzyt_id = poz.uzyt_id
					where d.rodzaj = 'K'
						and w.splacona='T' 
                        and lower(sp.nazwa)='przelew'
						and d.status='W' 
						and poz.status = 'K'
                        and pk.uzyt_id = :userId
                        and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                        and a.prefiks=:prefix ";

                            if (branchId != -1)
                            {
                                commandText += " and d.filia_id = :branchId ";
                            }

                            break;
                }

                cmd.Parameters.AddWithValue("fromDate", fromDate);
                cmd.Parameters.AddWithValue("toDate", toDate);

                if (branchId != -1)
                {
                    cmd.Parameters.AddWithValue("branchId", branchId);
                }

                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("prefix", prefix);
            }
            else
            {
                // With corrections off, the command returns no rows and has no parameters.
                commandText = "select 0 where 1 = 0";
            }

            cmd.CommandText = commandText;
            cmd.Connection = _dbConnection;
            return cmd;
        }

        /// <summary>
        /// Returns positions of documents of kind 'J' with position status 'K'. Each row is tagged
        /// by cancelled_doc_type: 'F' when koryg_id points to a position on a kind 'F' document,
        /// 'G' when it points to one on a kind 'G' document.
        /// </summary>
        private IDbCommand GetTurnoverDataSetCommandForCancelledDocuments(string prefix, int userId, int branchId, DateTime fromDate, DateTime toDate)
        {
            string commandText = string.Empty;
            Devart.Data.PostgreSql.PgSqlCommand cmd = new Devart.Data.PostgreSql.PgSqlCommand();

            // The two CTEs list the position ids found on kind 'F' and kind 'G' sales documents.
            // Both selects below join koryg_id against one of them to decide the tag.
            string commonTbelExpressions = @"with entries_for_invoices as (
              	 select p.poz_id , p.uzyt_id
              					from dokument_sp d
              					join pozycja p on d.doksp_id = p.doksp_id
              					where d.rodzaj  = 'F'
              ), entries_for_receipts as (
              	 select p.poz_id , p.uzyt_id
              					from dokument_sp d
              					join pozycja p on d.doksp_id = p.doksp_id
              					where d.rodzaj  = 'G'
              )";

            // This builder is controlled by the corrections flag as well. With it off,
            // cancellations return no rows.
            if (_includeCorrections)
            {
                switch (_mode)
                {
                    case Tryb.Ekspedient:
                        // Expedient variant: the user filter goes through pk, the cancelled
                        // position in mbiz.pozycja. A cancellation counts for the user of the
                        // original sale.
                        commandText = commonTbelExpressions + @"
                              select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                                a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, poz.art_id, a.indeks, poz.data_modyfikacji, d.numer,
                                'F' as cancelled_doc_type, uz.nazwisko_imie, a.litraz
					          from dokument_sp d
					          join pozycja poz
					          	on d.doksp_id = poz.doksp_id
					          join s_stawka_vat sv
					          	on poz.nr_stawki_vat = sv.nr_stawki_vat 
					          join artykul a
					          	on a.art_id = poz.art_id
                              join entries_for_invoices inv 
                                on poz.koryg_id = inv.poz_id
                              join mbiz.pozycja pk on pk.poz_id = poz.koryg_id
                                join uzytkownik uz on uz.uzyt_id = poz.uzyt_id
					          where d.RODZAJ = 'J'
					            and d.status = 'W'
					            and poz.status = 'K' 
                                and pk.uzyt_id = :userId
					            and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                                and a.prefiks=:prefix ";

                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }

                        // The second select covers cancelled kind 'G' positions. Union joins the
                        // two halves, and the literal tag column keeps rows from each half
                        // distinct.
                        commandText +=
                            @"union
                            select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                                a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, poz.art_id, a.indeks, poz.data_modyfikacji, d.numer,
                                'G' as cancelled_doc_type, uz.nazwisko_imie, a.litraz
					        from dokument_sp d
					        join pozycja poz
					        	on d.doksp_id = poz.doksp_id
					        join s_stawka_vat sv
					        	on poz.nr_stawki_vat = sv.nr_stawki_vat 
					        join artykul a
					        	on a.art_id = poz.art_id
                             join entries_for_receipts rec 
                                on poz.koryg_id = rec.poz_id
                             join mbiz.pozycja pk on pk.poz_id = poz.koryg_id					        
                            join uzytkownik uz on uz.uzyt_id = poz.uzyt_id                             
                                where d.RODZAJ = 'J'
					            and d.status = 'W'
					            and poz.status = 'K' 
                                and pk.uzyt_id = :userId
					            and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                                and a.prefiks=:prefix ";

                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }

                        cmd.Parameters.AddWithValue("fromDate", fromDate);
                        cmd.Parameters.AddWithValue("toDate", toDate);

                        if (branchId != -1)
                        {
                            cmd.Parameters.AddWithValue("branchId", branchId);
                        }

                        cmd.Parameters.AddWithValue("userId", userId);
                        cmd.Parameters.AddWithValue("prefix", prefix);
                        break;

                    // Technical variant: it has no pk join and filters on poz.uzyt_id, the user on
                    // the cancellation position itself. It also requires a settled wierzytelnosc
                    // row and a 'przelew' payment method on the kind 'J' document.
                    case Tryb.Techniczny:
                        commandText = commonTbelExpressions + @"
                            select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                                a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, poz.art_id, a.indeks, poz.data_modyfikacji, d.numer,
                                'F' as cancelled_doc_type, uz.nazwisko_imie, a.litraz
					        from dokument_sp d 
                            join pozycja poz
					        	on poz.doksp_id=d.doksp_id
					        join s_stawka_vat sv
					        	on poz.nr_stawki_vat = sv.nr_stawki_vat
					        join artykul a
					        	on poz.art_id=a.art_id
                            join s_sposob_platnosci sp
                                on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci
                            join wierzytelnosc w
                                on d.doksp_id=w.doksp_id
                            join entries_for_invoices inv 
                                on poz.koryg_id = inv.poz_id
                            join uzytkownik uz on uz.uzyt_id = poz.uzyt_id
					        where d.rodzaj = 'J'
                                and w.splacona='T' 
                                and lower(sp.nazwa)='przelew'
						        and d.status='W' 
						        and poz.status = 'K'
                                and poz.uzyt_id = :userId
                                and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                                and a.prefiks=:prefix ";

                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }

                        // Same as the first technical select, but matched through
                        // entries_for_receipts and tagged 'G'.
                        commandText +=
                            @"union
                            select poz.poz_id, poz.koryg_id, poz.ilosc, poz.cena, d.kurs, d.skonto, poz.nr_stawki_vat, sv.procent_vat, 
                                a.prefiks, a.rodzaj, poz.srednia_cena_zakupu, poz.ilosc_przed, poz.cena_przed, poz.art_id, a.indeks, poz.data_modyfikacji, d.numer,
                                'G' as cancelled_doc_type, uz.nazwisko_imie, a.litraz
					        from dokument_sp d 
                            join pozycja poz
					        	on poz.doksp_id=d.doksp_id
					        join s_stawka_vat sv
					        	on poz.nr_stawki_vat = sv.nr_stawki_vat
					        join artykul a
					        	on poz.art_id=a.art_id
                            join s_sposob_platnosci sp
                                on d.nr_sposobu_platnosci=sp.nr_sposobu_platnosci
                            join wierzytelnosc w
                                on d.doksp_id=w.doksp_id
                            join entries_for_receipts rec 
                                on poz.koryg_id = rec.poz_id
                            join uzytkownik uz on uz.uzyt_id = poz.uzyt_id					        
                            where d.rodzaj = 'J'
					            and w.splacona='T' 
                                and lower(sp.nazwa)='przelew'
						        and d.status='W' 
						        and poz.status = 'K'
                                and poz.uzyt_id = :userId
                                and date(d.data_wystawienia) between date(:fromDate) and date(:toDate)
                                and a.prefiks=:prefix ";

                        if (branchId != -1)
                        {
                            commandText += " and d.filia_id = :branchId ";
                        }

                        // The parameter set matches the placeholders in both halves. Each name is
                        // bound once and reused wherever it appears in the text.
                        cmd.Parameters.AddWithValue("fromDate", fromDate);
                        cmd.Parameters.AddWithValue("toDate", toDate);

                        if (branchId != -1)
                        {
                            cmd.Parameters.AddWithValue("branchId", branchId);
                        }

                        cmd.Parameters.AddWithValue("userId", userId);
                        cmd.Parameters.AddWithValue("prefix", prefix);
                        break;
                }
            }
            else
            {
                // The fallback has neither the CTEs nor parameters and yields an empty array.
                commandText = "select 0 where 1 = 0";
            }

            // The connection is set here for every path, so the runner can execute whatever
            // command comes back.
            cmd.CommandText = commandText;
            cmd.Connection = _dbConnection;
            return cmd;
        }
        #endregion Assistant methods

        #region Public methods
        /// <summary>
        /// Result depends on mode and both delivery-note flags in the params.
        /// </summary>
        public UserTurnoverReportDetailsCalculationRow[] GetInvoices(UserTurnoverReportDetailsRepositoryParams @params)
        {
            return GetReaderWithDataSetForDocument(@params, GetTurnoverDataSetCommandForInvoices);
        }

        /// <summary>
        /// Returns nothing unless IncludeCorrections is set.
        /// </summary>
        public UserTurnoverReportDetailsCalculationRow[] GetInvoicesCorrections(UserTurnoverReportDetailsRepositoryParams @params)
        {
            return GetReaderWithDataSetForDocument(@params, GetTurnoverDataSetCommandForInvoiceCorrections);
        }

        /// <summary>
        /// In expedient mode only IncludeAssignedDeliveryNotes affects the result.
        /// </summary>
        public UserTurnoverReportDetailsCalculationRow[] GetReceipts(UserTurnoverReportDetailsRepositoryParams @params)
        {
            return GetReaderWithDataSetForDocument(@params, GetTurnoverDataSetCommandForReceipts);
        }

        /// <summary>
        /// Returns nothing unless IncludeCorrections is set.
        /// </summary>
        public UserTurnoverReportDetailsCalculationRow[] GetReceiptsCorrections(UserTurnoverReportDetailsRepositoryParams @params)
        {
            return GetReaderWithDataSetForDocument(@params, GetTurnoverDataSetCommandForReceiptCorrections);
        }

        /// <summary>
        /// Cancellations are also controlled by IncludeCorrections, not by a separate flag.
        /// </summary>
        public UserTurnoverReportDetailsCalculationRow[] GetCancelledDocuments(UserTurnoverReportDetailsRepositoryParams @params)
        {
            return GetReaderWithDataSetForDocument(@params, GetTurnoverDataSetCommandForCancelledDocuments);
        }
        #endregion Public methods
    }
}
