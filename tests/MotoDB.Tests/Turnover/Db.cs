/*
 * Provides raw SQL helpers for the turnover tests. Exec and Scalar open a new connection through
 * SVDBManager on each call and run Dapper with named parameters. Each fixture builder deletes any
 * row with the same id before inserting, so a test can rebuild its data on every run, and SaleDoc
 * removes a document's lines before the document itself. Nums and D turn the code's '|' result
 * lines into decimals whichever decimal separator the culture wrote.
 */
using System;
using System.Globalization;
using System.Linq;
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Turnover
{
    /// <summary>Direct SQL for the turnover tests' own rows (ids and branches 98000-98999).</summary>
    internal static class Db
    {
        /// <summary>
        /// Returns the affected row count, and the connection is disposed after each statement.
        /// </summary>
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>A decimal written by the code in any culture.</summary>
        public static decimal D(object s) => decimal.Parse(s.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

        /// <summary>The numeric fields of a "|" line from the given index on.</summary>
        public static decimal[] Nums(string line, int from = 1) => line.Split('|').Skip(from).Select(D).ToArray();

        /// <summary>
        /// The given name is used both as full name and as short name.
        /// </summary>
        public static void User(int id, string name) =>
            Exec("delete from uzytkownik where uzyt_id=:id; insert into uzytkownik(uzyt_id,nazwisko_imie,skrot) values (:id,:name,:name)", new { id, name });

        /// <summary>
        /// The full name is "Firma " plus the short name and the tax number is "NIP" plus the id.
        /// opiekun fills nr_obslugi and may stay null.
        /// </summary>
        public static void Contractor(int id, string skrot, int? opiekun = null, char kraj = 'K', string fiks = null, string glowna = "T") =>
            Exec(@"delete from kontrahent where kontr_id=:id;
                   insert into kontrahent(kontr_id,skrot,nazwa,nr_obslugi,rodzaj_kraj,fiks,filia_glowna,miejscowosc,nip,aktywny)
                   values (:id,:skrot,:nazwa,:opiekun,:kraj,:fiks,:glowna,'Miasto','NIP'||:id,'T')",
                new { id, skrot, nazwa = "Firma " + skrot, opiekun, kraj = kraj.ToString(), fiks, glowna });

        /// <summary>
        /// Every article points at VAT rate 98, the row Vat writes, and its index and name are
        /// built from the id.
        /// </summary>
        public static void Article(int id, string prefiks, char rodzaj = 'T', int? manager = null) =>
            Exec(@"delete from artykul where art_id=:id;
                   insert into artykul(art_id,prefiks,indeks,nazwa,rodzaj,manager_uzyt_id,nr_stawki_vat,litraz) values (:id,:prefiks,'I'||:id,'Art '||:id,:rodzaj,:manager,98,0)",
                new { id, prefiks, rodzaj = rodzaj.ToString(), manager });

        /// <summary>
        /// Rate 98 is 23 percent, so 10 net gives 12.3 gross in the expected figures.
        /// </summary>
        public static void Vat() => Exec("delete from s_stawka_vat where nr_stawki_vat=98; insert into s_stawka_vat values (98,23,'23')");

        /// <summary>A sale document and returns its id.</summary>
        public static int SaleDoc(int id, char rodzaj, int? kontr, DateTime data, int filia, char status = 'W', decimal skonto = 0, char przelicz = 'F') =>
            Scalar<int>(@"delete from pozycja where doksp_id=:id; delete from dokument_sp where doksp_id=:id;
                insert into dokument_sp(doksp_id,rodzaj,kontr_id,data_wystawienia,data_transakcji,filia_id,status,skonto,kurs,numer,sposob_przelicz,nr_waluty,nr_sposobu_platnosci)
                values (:id,:rodzaj,:kontr,:data,:data,:filia,:status,:skonto,1,'DOC'||:id,:przelicz,1,1) returning doksp_id",
                new { id, rodzaj = rodzaj.ToString(), kontr, data, filia, status = status.ToString(), skonto, przelicz = przelicz.ToString() });

        /// <summary>
        /// ilosc_przed and cena_przed are filled only for correction lines, and koryg ties a
        /// correction to the line it changes.
        /// </summary>
        public static void Line(int id, int doksp, int art, decimal ilosc, decimal cena, char status = 'O', decimal iloscPrzed = 0, decimal cenaPrzed = 0, int mag = 1, decimal zakup = 0, int? koryg = null) =>
            Exec(@"delete from pozycja where poz_id=:id;
                insert into pozycja(poz_id,doksp_id,art_id,ilosc,cena,status,ilosc_przed,cena_przed,nr_magazynu_poz,nr_stawki_vat,srednia_cena_zakupu,koryg_id)
                values (:id,:doksp,:art,:ilosc,:cena,:status,:iloscPrzed,:cenaPrzed,:mag,98,:zakup,:koryg)",
                new { id, doksp, art, ilosc, cena, status = status.ToString(), iloscPrzed, cenaPrzed, mag, zakup, koryg });
    }
}
