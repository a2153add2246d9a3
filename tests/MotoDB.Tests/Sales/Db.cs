/*
 * Gives the sales tests direct SQL access. Exec and Scalar each open their own connection through
 * SVDBManager.OpenConnection, make one Dapper call and dispose it, so nothing is shared between
 * calls. Base resets and seeds the common rows that the sales fixtures build on.
 */
using System;
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Sales
{
    /// <summary>Direct SQL for the sales tests' own rows (ids 92000-92999).</summary>
    internal static class Db
    {
        /// <summary>
        /// Returns Dapper's affected-row count; p supplies named parameters and may be null.
        /// </summary>
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        public static T Scalar<T>(string sql, object p = null)
        {
            // Returns the first column of the first row, converted to T.
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>Customer 92001, articles 92001 (and its regeneration twin 92002), VAT rate 92 (23%), warehouse 92, branch 92; regeneration control on.</summary>
        public static void Base()
        {
            // Deletes before inserting so reruns reuse the same ids; the ustawienia insert adds a
            // row only when the table is empty, and the update then sets kontrola_reg on every
            // row.
            Exec(@"delete from pozycja where art_id between 92001 and 92009; delete from artykul where art_id between 92001 and 92009;
                   delete from kontrahent where kontr_id between 92001 and 92009; delete from s_stawka_vat where nr_stawki_vat = 92;
                   delete from magazyn where art_id between 92001 and 92009;
                   insert into s_stawka_vat(nr_stawki_vat, procent_vat, oznaczenie) values (92, 23, '23');
                   insert into kontrahent(kontr_id, skrot, nazwa) values (92001, 'K92', 'Klient 92');
                   insert into artykul(art_id, prefiks, indeks, prefiks_indeks, nazwa, rodzaj, nr_stawki_vat, regeneracja_id) values
                       (92001, 'P92', 'I1', 'P92I1', 'Art 92 1', 'T', 92, null), (92002, 'P92', 'I2', 'P92I2', 'Art 92 2', 'T', 92, null);
                   insert into magazyn(art_id, nr_magazynu, stan_rezerwacji) values (92001, 92, 0), (92002, 92, 0);
                   delete from s_magazyn where nr_magazynu = 92; insert into s_magazyn(nr_magazynu, filia_id, nazwa, glowny_dla_filii) values (92, 92, 'M92', 'T');
                   insert into ustawienia(kontrola_reg) select 'T' where not exists (select 1 from ustawienia); update ustawienia set kontrola_reg = 'T'");
        }
    }
}
