using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Articles
{
    /// <summary>Direct SQL for the articles tests' own rows (ids 96000-96999).</summary>
    internal static class Db
    {
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>Fresh article row (and its stock row in warehouse 1) with the given id, at VAT rate 1 (23%, added when missing, as is the settings row).</summary>
        public static void Article(int id, string prefiks, string indeks, decimal basePrice = 0, decimal salesPrice = 0)
        {
            Exec("delete from artykul where art_id = :id; delete from magazyn where art_id = :id", new { id });
            Exec(@"insert into artykul (art_id, prefiks, indeks, prefiks_indeks, nazwa, cena_bazowa, podstawowa_cena_zbytu, nr_stawki_vat)
                   values (:id, :prefiks, :indeks, :pi, :nazwa, :basePrice, :salesPrice, 1)",
                new { id, prefiks, indeks, pi = prefiks + indeks, nazwa = "Art " + indeks, basePrice, salesPrice });
            Exec(@"insert into magazyn (art_id, nr_magazynu) values (:id, 1); insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (1, 23, '23') on conflict do nothing;
                   insert into ustawienia (kontrola_reg) select 'T' where not exists (select 1 from ustawienia)", new { id });
        }
    }
}
