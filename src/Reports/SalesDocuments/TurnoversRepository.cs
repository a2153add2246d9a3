/*
 * Loads raw rows for turnover calculation from PostgreSQL. For one set of filters it builds five
 * SQL commands: sales invoices, sales receipts, corrections of positions on documents of kind 'F'
 * or 'G', invoice corrections and receipt corrections. It runs them in that order and maps every
 * result row into a TurnoversCalculationRow. All commands share the WHERE fragment and parameters
 * from QueryEntriesForTurnoverGeneratorParams, and they must keep the aliases ds, kon and art that
 * the fragment refers to. Each query is a UNION of two halves split on art.rodzaj 'Z', because
 * only the non-'Z' half is joined to source warehouse documents and suppliers.
 */
using System.Collections.Generic;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using System.Data;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.RODO;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.Reports.SalesDocuments
{
    public class TurnoversRepository
    {
        /// <summary>
        /// Every command builder casts this to PgSqlConnection, so it must be one. It must also
        /// already be open when a reader executes, because nothing in this class opens it.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public TurnoversRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Object initializer members are evaluated top to bottom, so the five queries run one
        /// after another on the same connection. Each reader is disposed inside QueryEntries before
        /// the next command executes.
        /// </summary>
        public TurnoverGeneratorParams QueryEntriesForTurnoverGenerator(QueryEntriesForTurnoverGeneratorParams @params)
        {
            return new TurnoverGeneratorParams
            {
                EntriesFromInvoices = QueryEntries(CreateSalesDocumentEntriesQuery(@params, DocumentType.SalesInvoice)),
                EntriesFromReceipts = QueryEntries(CreateSalesDocumentEntriesQuery(@params, DocumentType.SalesReceipt)),
                EntriesFromCancelledDocuments = QueryEntries(CreateCancelledDocumentsEntriesQuery(@params)),
                EntriesFromInvoicesCorrections = QueryEntries(CreateSalesDocumentCorrectionEntriesQuery(@params, DocumentType.SalesInvoiceCorrection)),
                EntriesFromReceiptsCorrections = QueryEntries(CreateSalesDocumentCorrectionEntriesQuery(@params, DocumentType.SalesReceiptCorrection))
            };
        }

        /// <summary>
        /// Reads every row of the command into a new TurnoversCalculationRow. A query with no rows
        /// yields an empty array, not null.
        /// </summary>
        private static ITurnoverCalculationRow[] QueryEntries(IDbCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                var result = new List<ITurnoverCalculationRow>();
                while (reader.Read())
                {
                    var turnoversCalculationRow = new TurnoversCalculationRow();
                    turnoversCalculationRow.Fill(reader);
                    result.Add(turnoversCalculationRow);
                }
                return result.ToArray();
            }
        }


        /// <summary>
        /// Builds the query for one document kind by writing the char value of documentType into
        /// the SQL as a literal: a type whose char is c produces ds.rodzaj = 'c'. Only documents
        /// with status 'W' are taken.
        /// </summary>
        private IDbCommand CreateSalesDocumentEntriesQuery(QueryEntriesForTurnoverGeneratorParams @params, DocumentType documentType)
        {
            // The first half covers articles whose rodzaj is not 'Z'. Each position is joined
            // through pozycja_zrodlo to its source position pz, its warehouse document dm and that
            // document's contractor kFakt, so a position with two source links yields two rows,
            // each carrying its own pzr.ilosc. With no link, coalesce falls back to poz.ilosc and
            // the supplier columns are NULL. The second half selects NULL for those columns so
            // both halves line up, and UNION then drops rows that are equal in every column.
            var command = new PgSqlCommand($@"select ds.data_wystawienia, ds.numer, art.prefiks, art.indeks, coalesce(pzr.ilosc, poz.ilosc) as ilosc,
                                        poz.cena, ds.kurs, poz.srednia_cena_zakupu, kon.skrot, u.Skrot as obsluga,
                                        art.nazwa, wal.symbol, ds.rodzaj as rodzaj_doksp, ds.skonto, vat.procent_vat, kon.nip,
                                        wyst.nazwisko_imie, dm.nr_fakt_dostawcy, dm.numer as pz_numer, dsFakt.data_transakcji,
                                        kFakt.skrot as dostawca, art.rodzaj, u.nazwisko_imie as obslNazwisko, poz.poz_id, poz.doksp_id,
                                        CASE WHEN ds.id_powiazanego IS NOT NULL 
                                             THEN (SELECT numer from dokument_sp spk where ds.id_powiazanego = spk.doksp_id) 
                                             ELSE NULL END numer_dokumentu_glownego
								   from dokument_sp ds
										left outer join {RodoDataSources.Contractors} kon on ds.kontr_id = kon.kontr_id
										left outer join s_waluta wal on ds.nr_waluty = wal.nr_waluty
										left outer join uzytkownik wyst on ds.uzyt_id = wyst.UZYT_ID
										left outer join uzytkownik u on kon.NR_OBSLUGI = u.UZYT_ID
										join pozycja poz on ds.doksp_id = poz.doksp_id
                                        join artykul art on poz.art_id  = art.art_id
										left outer join s_stawka_vat vat on poz.nr_stawki_vat = vat.nr_stawki_vat
										left outer join pozycja_zrodlo pzr on pzr.poz_id = poz.poz_id
										left outer join pozycja pz on pz.poz_id = pzr.pz_id
										left outer join dokument_mag dm on dm.dokmag_id = pz.dokmag_id 
										left outer join kontrahent kFakt on dm.kontr_id = kFakt.kontr_id
										join dokument_sp dsFakt on dsFakt.doksp_id = poz.doksp_id
								where ds.rodzaj = '{(char) documentType}'
										and ds.status = '{'W'}'
                                        and art.rodzaj <> '{'Z'}'
										{@params.WhereConstraints.Value}
                                union
                                select ds.data_wystawienia, ds.numer, art.prefiks, art.indeks, poz.ilosc,
                                        poz.cena, ds.kurs, poz.srednia_cena_zakupu, kon.skrot, u.Skrot as obsluga,
                                        art.nazwa, wal.symbol, ds.rodzaj as rodzaj_doksp, ds.skonto, vat.procent_vat, kon.nip,
                                        wyst.nazwisko_imie, null as nr_fakt_dostawcy, null as pz_numer, dsFakt.data_transakcji,
                                        null as dostawca, art.rodzaj, u.nazwisko_imie as obslNazwisko, poz.poz_id, poz.doksp_id,
                                        CASE WHEN ds.id_powiazanego IS NOT NULL 
                                             THEN (SELECT numer from dokument_sp spk where ds.id_powiazanego = spk.doksp_id) 
                                             ELSE NULL END numer_dokumentu_glownego
								   from dokument_sp ds
										left outer join {RodoDataSources.Contractors} kon on ds.kontr_id = kon.kontr_id
										left outer join s_waluta wal on ds.nr_waluty = wal.nr_waluty
										left outer join uzytkownik wyst on ds.uzyt_id = wyst.UZYT_ID
										left outer join uzytkownik u on kon.NR_OBSLUGI = u.UZYT_ID
										join pozycja poz on ds.doksp_id = poz.doksp_id
                                        join artykul art on poz.art_id  = art.art_id
										left outer join s_stawka_vat vat on poz.nr_stawki_vat = vat.nr_stawki_vat
										join dokument_sp dsFakt on dsFakt.doksp_id = poz.doksp_id
								where ds.rodzaj = '{(char) documentType}'
										and ds.status = '{'W'}'
                                        and art.rodzaj = '{'Z'}'
										{@params.WhereConstraints.Value}", (PgSqlConnection) _dbConnection);
            // The WhereConstraints fragment appears in both halves, and both share these parameter
            // names. CommandParameters builds a fresh array on each read, so these parameter
            // objects belong to this command alone.
            command.Parameters.AddRange(@params.CommandParameters.Value);
            return command;
        }

        /// <summary>
        /// Uses the same two-half shape as the sales query, but takes only positions with status
        /// 'K' and also selects cena_przed, ilosc_przed and koryg_id.
        /// </summary>
        private IDbCommand CreateSalesDocumentCorrectionEntriesQuery(QueryEntriesForTurnoverGeneratorParams @params, DocumentType documentType)
        {
            // Unlike the sales query, the quantity is always poz.ilosc, even in the first half
            // where pozycja_zrodlo is joined. A position with several source links therefore
            // repeats the same quantity on each linked row.
            var command = new PgSqlCommand($@"select ds.data_wystawienia, ds.numer, art.prefiks, art.indeks, poz.ilosc, poz.cena, ds.kurs,
                                       poz.srednia_cena_zakupu, kon.skrot, u.Skrot as obsluga, art.nazwa, wal.symbol,
                                       poz.cena_przed, poz.ilosc_przed, ds.rodzaj as rodzaj_doksp, ds.skonto, vat.procent_vat,
                                       kon.nip, wyst.nazwisko_imie, dm.nr_fakt_dostawcy, dm.numer as pz_numer, dsFakt.data_transakcji, 
                                       kFakt.skrot as dostawca, art.rodzaj, u.nazwisko_imie as obslNazwisko, poz.poz_id, poz.doksp_id,
                                       poz.koryg_id,
                                       CASE WHEN ds.id_powiazanego IS NOT NULL 
                                            THEN (SELECT numer from dokument_sp spk where ds.id_powiazanego = spk.doksp_id) 
                                            ELSE NULL END numer_dokumentu_glownego
								     from dokument_sp ds
										left outer join {RodoDataSources.Contractors} kon on ds.kontr_id = kon.kontr_id
										left outer join s_waluta wal on ds.nr_waluty = wal.nr_waluty
										left outer join uzytkownik wyst on ds.uzyt_id = wyst.UZYT_ID
										left outer join uzytkownik u on kon.NR_OBSLUGI = u.UZYT_ID
										join pozycja poz on ds.doksp_id = poz.doksp_id
                                        join artykul art on poz.art_id  = art.art_id
										left outer join s_stawka_vat vat on poz.nr_stawki_vat = vat.nr_stawki_vat
										left outer join pozycja_zrodlo pzr on pzr.poz_id = poz.poz_id
										left outer join pozycja pz on pz.poz_id = pzr.pz_id
										left outer join dokument_mag dm on dm.dokmag_id = pz.dokmag_id 
										left outer join kontrahent kFakt on dm.kontr_id = kFakt.kontr_id
										join dokument_sp dsFakt on dsFakt.doksp_id = poz.doksp_id
								where ds.rodzaj = '{(char) documentType}'
										and ds.status = '{'W'}'
                                        and art.rodzaj <> '{'Z'}'
										and poz.status = '{'K'}' 
                                        {@params.WhereConstraints.Value}
                                union
                                select ds.data_wystawienia, ds.numer, art.prefiks, art.indeks, poz.ilosc, poz.cena, ds.kurs,
                                       poz.srednia_cena_zakupu, kon.skrot, u.Skrot as obsluga, art.nazwa, wal.symbol,
                                       poz.cena_przed, poz.ilosc_przed, ds.rodzaj as rodzaj_doksp, ds.skonto, vat.procent_vat,
                                       kon.nip, wyst.nazwisko_imie, null as nr_fakt_dostawcy, null as pz_numer, dsFakt.data_transakcji, 
                                       null as dostawca, art.rodzaj, u.nazwisko_imie as obslNazwisko, poz.poz_id, poz.doksp_id,
                                       poz.koryg_id,
                                       CASE WHEN ds.id_powiazanego IS NOT NULL 
                                            THEN (SELECT numer from dokument_sp spk where ds.id_powiazanego = spk.doksp_id) 
                                            ELSE NULL END numer_dokumentu_glownego
								     from dokument_sp ds
										left outer join {RodoDataSources.Contractors} kon on ds.kontr_id = kon.kontr_id
										left outer join s_waluta wal on ds.nr_waluty = wal.nr_waluty
										left outer join uzytkownik wyst on ds.uzyt_id = wyst.UZYT_ID
										left outer join uzytkownik u on kon.NR_OBSLUGI = u.UZYT_ID
										join pozycja poz on ds.doksp_id = poz.doksp_id
                                        join artykul art on poz.art_id  = art.art_id
										left outer join s_stawka_vat vat on poz.nr_stawki_vat = vat.nr_stawki_vat
										join dokument_sp dsFakt on dsFakt.doksp_id = poz.doksp_id
								where ds.rodzaj = '{(char) documentType}'
										and ds.status = '{'W'}'
                                        and art.rodzaj = '{'Z'}'
										and poz.status = '{'K'}' 
                                        {@params.WhereConstraints.Value}", (PgSqlConnection) _dbConnection);
            command.Parameters.AddRange(@params.CommandParameters.Value);
            return command;
        }

        /// <summary>
        /// Selects correction positions on documents of kind 'J' with status 'W' whose koryg_id
        /// points at a position on a document of kind 'F' or 'G'. Each row is tagged with that
        /// document's kind as cancelled_doc_type. The inner join to the CTE drops every 'J'
        /// correction of any other position.
        /// </summary>
        private IDbCommand CreateCancelledDocumentsEntriesQuery(QueryEntriesForTurnoverGeneratorParams @params)
        {
            // The CTE has no date, branch, seller or contractor filter. Those come only from
            // WhereConstraints, which applies to the correction document ds, not to the document
            // being corrected.
            var entriesFromSalesDocumentsCte = $@" with entries_from_sales_document as (
              	                select p.poz_id, d.rodzaj as cancelled_doc_type 
              					from dokument_sp d
              					join pozycja p on d.doksp_id = p.doksp_id
              					where d.rodzaj in ('{'F'}','{'G'}')
              )";
            
            // Both halves join the CTE, so the 'Z' and non-'Z' halves follow the same kind rule.
            // As in the other queries, only the non-'Z' half reaches supplier data through
            // pozycja_zrodlo.
            var correctionsQuery = $@"select ds.data_wystawienia, ds.numer, art.prefiks, art.indeks, poz.ilosc, poz.cena, ds.kurs,
                                       poz.srednia_cena_zakupu, kon.skrot, u.Skrot as obsluga, art.nazwa, wal.symbol,
                                       poz.cena_przed, poz.ilosc_przed, ds.rodzaj as rodzaj_doksp, ds.skonto, vat.procent_vat,
                                       kon.nip, wyst.nazwisko_imie, dm.nr_fakt_dostawcy, dm.numer as pz_numer, dsFakt.data_transakcji, 
                                       kFakt.skrot as dostawca, art.rodzaj, u.nazwisko_imie as obslNazwisko, poz.poz_id, poz.doksp_id,
                                       poz.koryg_id, e.cancelled_doc_type,
                                       CASE WHEN ds.id_powiazanego IS NOT NULL 
                                            THEN (SELECT numer from dokument_sp spk where ds.id_powiazanego = spk.doksp_id) 
                                            ELSE NULL END numer_dokumentu_glownego
								     from dokument_sp ds
										left outer join {RodoDataSources.Contractors} kon on ds.kontr_id = kon.kontr_id
										left outer join s_waluta wal on ds.nr_waluty = wal.nr_waluty
										left outer join uzytkownik wyst on ds.uzyt_id = wyst.UZYT_ID
										left outer join uzytkownik u on kon.NR_OBSLUGI = u.UZYT_ID
										join pozycja poz on ds.doksp_id = poz.doksp_id
                                        join artykul art on poz.art_id  = art.art_id
										left outer join s_stawka_vat vat on poz.nr_stawki_vat = vat.nr_stawki_vat
										left outer join pozycja_zrodlo pzr on pzr.poz_id = poz.poz_id
										left outer join pozycja pz on pz.poz_id = pzr.pz_id
										left outer join dokument_mag dm on dm.dokmag_id = pz.dokmag_id 
										left outer join kontrahent kFakt on dm.kontr_id = kFakt.kontr_id
										join dokument_sp dsFakt on dsFakt.doksp_id = poz.doksp_id
                                        join entries_from_sales_document e on e.poz_id = poz.koryg_id
								where ds.rodzaj = '{'J'}'
										and ds.status = '{'W'}'
                                        and art.rodzaj <> '{'Z'}'
										and poz.status = '{'K'}' 
                                        {@params.WhereConstraints.Value}
                                union
                                select ds.data_wystawienia, ds.numer, art.prefiks, art.indeks, poz.ilosc, poz.cena, ds.kurs,
                                       poz.srednia_cena_zakupu, kon.skrot, u.Skrot as obsluga, art.nazwa, wal.symbol,
                                       poz.cena_przed, poz.ilosc_przed, ds.rodzaj as rodzaj_doksp, ds.skonto, vat.procent_vat,
                                       kon.nip, wyst.nazwisko_imie, null as nr_fakt_dostawcy, null as pz_numer, dsFakt.data_transakcji, 
                                       null as dostawca, art.rodzaj, u.nazwisko_imie as obslNazwisko, poz.poz_id, poz.doksp_id,
                                       poz.koryg_id, e.cancelled_doc_type,
                                       CASE WHEN ds.id_powiazanego IS NOT NULL 
                                            THEN (SELECT numer from dokument_sp spk where ds.id_powiazanego = spk.doksp_id) 
                                            ELSE NULL END numer_dokumentu_glownego
								     from dokument_sp ds
										left outer join {RodoDataSources.Contractors} kon on ds.kontr_id = kon.kontr_id
										left outer join s_waluta wal on ds.nr_waluty = wal.nr_waluty
										left outer join uzytkownik wyst on ds.uzyt_id = wyst.UZYT_ID
										left outer join uzytkownik u on kon.NR_OBSLUGI = u.UZYT_ID
										join pozycja poz on ds.doksp_id = poz.doksp_id
                                        join artykul art on poz.art_id  = art.art_id
										left outer join s_stawka_vat vat on poz.nr_stawki_vat = vat.nr_stawki_vat
										join dokument_sp dsFakt on dsFakt.doksp_id = poz.doksp_id
                                        join entries_from_sales_document e on e.poz_id = poz.koryg_id
								where ds.rodzaj = '{'J'}'
										and ds.status = '{'W'}'
                                        and art.rodzaj = '{'Z'}'
										and poz.status = '{'K'}' 
                                        {@params.WhereConstraints.Value}";

            // The WITH clause must come first so that both UNION halves can refer to
            // entries_from_sales_document.
            var command = new PgSqlCommand(entriesFromSalesDocumentsCte + " " + correctionsQuery, (PgSqlConnection) _dbConnection);
            command.Parameters.AddRange(@params.CommandParameters.Value);
            return command;
        }
    }
}
