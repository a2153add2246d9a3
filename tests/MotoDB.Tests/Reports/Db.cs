/*
 * Test helpers that open a new connection through SVDBManager.OpenConnection for each call and run
 * SQL through Dapper, with parameters bound by :name. Each row builder deletes rows with the same
 * id before inserting, so tests can be rerun on the same database. The builders refer to VAT rate
 * 93 and currency 93, which Dictionaries creates, so Prepare methods call Dictionaries first. Doc
 * also deletes the document's lines, so a document must be written before its lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Reports
{
    /// <summary>Direct SQL for the reports tests' own rows (ids 93000-93999, branches/warehouses 93x, prefixes "R3").</summary>
    internal static class Db
    {
        /// <summary>
        /// Returns Dapper's affected-row count; the connection is disposed after each statement.
        /// </summary>
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        /// <summary>
        /// The result is turned into a List before the using block disposes the connection.
        /// </summary>
        public static List<dynamic> Rows(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Query(sql, p).ToList();
        }

        /// <summary>Fresh article (kind rodzaj) with its stock row in warehouse nrMag.</summary>
        public static void Article(int artId, string prefiks, int nrMag = 931, decimal stan = 0, char rodzaj = 'T', string aktywny = "T", decimal sredniaCena = 0)
        {
            // Clears the article, its magazyn row and its stany_magazynowe rows.
            Exec("delete from artykul where art_id = :artId; delete from magazyn where art_id = :artId; delete from stany_magazynowe where art_id = :artId", new { artId });
            // Index and name are built from the id, e.g. 93041 gives "I93041" and "ART 93041"; VAT
            // rate 93 and litraz 1.5 are fixed.
            Exec("insert into artykul (art_id, prefiks, indeks, nazwa, rodzaj, aktywny, nr_stawki_vat, litraz) values (:artId, :prefiks, :indeks, :nazwa, :rodzaj, :aktywny, 93, 1.5)",
                new { artId, prefiks, indeks = "I" + artId, nazwa = "ART " + artId, rodzaj = rodzaj.ToString(), aktywny });
            // mag_id is the article id, so each article has one stock row, and the average and
            // FIFO prices both get sredniaCena.
            Exec("insert into magazyn (mag_id, art_id, nr_magazynu, stan_calkowity, cena_zakupu_srednia, cena_zakupu_fifo) values (:artId, :artId, :nrMag, :stan, :sredniaCena, :sredniaCena)", new { artId, nrMag, stan, sredniaCena });
        }

        /// <summary>Fresh sales document (dokument_sp) of the given kind, status 'W' by default.</summary>
        public static void Doc(int id, char rodzaj, DateTime data, int filia = 931, string status = "W", decimal kurs = 1, int? sposob = null, int? kontr = null, string numer = null, decimal netto = 0, decimal vat = 0, int znacznik = 0, int? uzyt = null, int? powiazany = null)
        {
            // Also deletes the document's lines and receivables, so lines added before Doc for the
            // same id are lost.
            Exec("delete from dokument_sp where doksp_id = :id; delete from pozycja where doksp_id = :id; delete from wierzytelnosc where doksp_id = :id", new { id });
            // The number defaults to "R3/<id>", and data fills both the issue and transaction
            // dates. Discount is 0 and currency 93.
            Exec("insert into dokument_sp (doksp_id, rodzaj, status, data_wystawienia, data_transakcji, filia_id, kurs, skonto, nr_sposobu_platnosci, kontr_id, numer, netto, vat, znacznik, uzyt_id, id_powiazanego, nr_waluty) values (:id, :rodzaj, :status, :data, :data, :filia, :kurs, 0, :sposob, :kontr, :numer, :netto, :vat, :znacznik, :uzyt, :powiazany, 93)",
                new { id, rodzaj = rodzaj.ToString(), status, data, filia, kurs, sposob, kontr, numer = numer ?? "R3/" + id, netto, vat, znacznik, uzyt, powiazany });
        }

        /// <summary>Fresh document line; status 'O' for sales lines, 'K' for correction/cancellation lines.</summary>
        public static void Line(int pozId, int? doksp, int artId, decimal ilosc, decimal cena, int uzyt, string status = "O", int? koryg = null, decimal iloscPrzed = 0, decimal cenaPrzed = 0, int? dokmag = null, decimal srednia = 0, int nrMag = 931, int znacznik = 0)
        {
            // Only the line with this poz_id is replaced.
            Exec("delete from pozycja where poz_id = :pozId", new { pozId });
            // data_modyfikacji is fixed, and the VAT rate is always 93.
            Exec("insert into pozycja (poz_id, doksp_id, dokmag_id, art_id, ilosc, cena, uzyt_id, status, koryg_id, ilosc_przed, cena_przed, nr_stawki_vat, srednia_cena_zakupu, nr_magazynu_poz, data_modyfikacji, znacznik) " +
                 "values (:pozId, :doksp, :dokmag, :artId, :ilosc, :cena, :uzyt, :status, :koryg, :iloscPrzed, :cenaPrzed, 93, :srednia, :nrMag, timestamp '2031-01-15 10:20:00', :znacznik)",
                new { pozId, doksp, dokmag, artId, ilosc, cena, uzyt, status, koryg, iloscPrzed, cenaPrzed, srednia, nrMag, znacznik });
        }

        /// <summary>VAT rate 93 (23%), currency 93 and payment methods 931 'Przelew' / 932 'Gotowka'.</summary>
        public static void Dictionaries()
        {
            // Rate 93 is 23% and its label is "R3".
            Exec("delete from s_stawka_vat where nr_stawki_vat = 93; insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (93, 23, 'R3')");
            Exec("delete from s_waluta where nr_waluty = 93; insert into s_waluta (nr_waluty, symbol) values (93, 'R3W')");
            // Both payment methods are replaced together.
            Exec("delete from s_sposob_platnosci where nr_sposobu_platnosci in (931, 932); insert into s_sposob_platnosci (nr_sposobu_platnosci, nazwa) values (931, 'Przelew'), (932, 'Gotowka')");
        }

        /// <summary>Receivable of a document, settled ('T') or not.</summary>
        public static void Receivable(int doksp, string splacona) =>
            Exec("insert into wierzytelnosc (doksp_id, splacona) values (:doksp, :splacona)", new { doksp, splacona });
    }
}
