/*
 * Test helpers that drive the database directly for the accounting-sync tests. Each helper call
 * opens and closes its own connection, so separate calls never share a transaction. Base resets
 * the 913 fixture: it deletes every row the tests may have left in the 913000-913999 range, then
 * re-inserts the shared dictionaries, contractor, article and branch. SalesDoc adds sales
 * documents that point at those fixture rows, so Base has to run first.
 */
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.AccountingSync
{
    /// <summary>Direct SQL for the accounting-sync tests' own rows (ids 913000-913999, dictionaries 913).</summary>
    internal static class Db
    {
        /// <summary>
        /// Returns the affected-row count reported by Dapper; the SQL may contain several
        /// statements separated by semicolons.
        /// </summary>
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        /// <summary>
        /// Returns the first column of the first row, converted by Dapper to T; use a nullable T
        /// where the query can return no row.
        /// </summary>
        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>Dictionaries, one contractor, one article and one branch shared by the tests; every document of the range removed.</summary>
        public static void Base()
        {
            // The deletes come before the inserts in one script so the method can run on a
            // database left by any earlier test. Documents, lines, cash rows, mappings and
            // contractor history are removed before the article, contractor and dictionary rows
            // they refer to. Mappings in 301150-301159 are cleared as well, because the regular
            // cash report is mapped under that id rather than a 913xxx id.
            Exec(@"delete from dokument_sp where doksp_id between 913000 and 913999; delete from dokument_mag where dokmag_id between 913000 and 913999;
                   delete from pozycja where poz_id between 913000 and 913999; delete from gtu_dokument where dok_id between 913000 and 913999;
                   delete from dokument_mpp where dok_id between 913000 and 913999; delete from kasa_raport where rap_id between 913000 and 913999;
                   delete from kasa_dokument where dok_id between 913000 and 913999; delete from kasa_pozycja where poz_id between 913000 and 913999;
                   delete from dokument_sp_pobrane where doksp_id between 913000 and 913999; delete from dokument_mag_pobrane where dokmag_id between 913000 and 913999;
                   delete from korekta_zbiorcza where zbiorcza_id between 913000 and 913999; delete from optisync_mapping where pbr_id between 913000 and 913999 or pbr_id between 301150 and 301159; delete from kontrahent_hist where kontr_id = 913001;
                   delete from s_waluta where nr_waluty = 913; delete from s_sposob_platnosci where nr_sposobu_platnosci in (91301, 91302);
                   delete from s_stawka_vat where nr_stawki_vat = 913; delete from s_jednostka_miary where nr_jednostki_miary = 913;
                   delete from artykul where art_id in (913001, 913002); delete from kontrahent where kontr_id = 913001; delete from s_filia where filia_id = 913;
                   insert into s_waluta (nr_waluty, symbol, nazwa) values (913, 'X13', 'test 13');
                   insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa, gotowka, polcard) values (91301, 'przelew 13', 'N', 'N'), (91302, 'GOTÓWKA', 'T', 'N');
                   insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (913, 23, '23');
                   insert into s_jednostka_miary (nr_jednostki_miary, oznaczenie) values (913, 'szt13');
                   insert into artykul (art_id, prefiks, indeks, prefiks_indeks, nazwa, nr_cyvedor, kod_gtu, nr_jednostki_miary, nr_stawki_vat)
                       values (913001, 'T13', 'A1', 'T13A1', 'Filtr 13', 'CV913', 'GTU_07', 913, 913);
                   insert into kontrahent (kontr_id, skrot, nazwa, fiks, nip, rodzaj_kraj, miejscowosc, kod, ulica_nr, panstwo, pobieranie_faktur_data)
                       values (913001, 'KONTR913', 'Kontrahent 913', '91301', '913-000-00-01', 'K', 'Lodz', '90-001', 'Prosta 1', 'PL', date '2003-01-01');
                   insert into s_filia (filia_id, num_id, nazwa, centrala, kasa_id, rachunek) values (913, 913, 'Filia 913', 'N', 913, 'PL13 0000');");
        }

        /// <summary>A sales document with one line: price 10.00, 3 pcs, 3% discount.</summary>
        public static void SalesDoc(int id, string rodzaj, string numer, System.DateTime date, int sposob = 91301, int? dokmagId = null, string status = "W")
        {
            // The document row and its single line share the same id. The header totals come from
            // the line: 3 × 10.00 = 30.00, less the 3% skonto, is 29.10 net, and 23% VAT on that
            // is 6.693, stored as 6.69. The payment term is the issue date plus 14 days. Currency
            // 913, VAT rate 913, contractor 913001 and branch 913 all exist only after Base.
            Exec(@"insert into dokument_sp (doksp_id, kontr_id, numer, rodzaj, status, data_wystawienia, data_transakcji, termin_platnosci, nr_waluty, kurs, skonto,
                       netto, vat, nr_sposobu_platnosci, filia_id, znacznik, sposob_przelicz)
                   values (:id, 913001, :numer, :rodzaj, :status, :d, :d, :d + interval '14 days', 913, 1, 3, 29.10, 6.69, :sposob, 913, 0, 'N');
                   insert into pozycja (poz_id, doksp_id, dokmag_id, art_id, ilosc, cena, nr_stawki_vat, status) values (:id, :id, :dokmagId, 913001, 3, 10, 913, 'O')",
                new { id, numer, rodzaj, d = date, sposob, dokmagId, status });
        }
    }
}
