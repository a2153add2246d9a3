/*
 * Sets up and clears the warehouse tests' rows with direct SQL through Dapper. Each call opens its
 * own connection from SVDBManager, runs one batch and disposes the connection. Article, Location,
 * User and Branch first delete whatever holds the given ids and then insert fresh rows, so a test
 * can call them again and always starts from a known state. Several batches hold more than one
 * semicolon-separated statement in a single command.
 */
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Warehouse
{
    /// <summary>Direct SQL for the warehouse tests' own rows (ids 96000-96999, warehouse numbers 96x, prefixes "W6").</summary>
    internal static class Db
    {
        /// <summary>
        /// Returns Dapper's affected-row count. p supplies the :name parameters and can be null
        /// when there are none.
        /// </summary>
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        /// <summary>
        /// Converts the first column of the first row to T. The tests pair it with count and
        /// string_agg so that a whole table state compares as one value.
        /// </summary>
        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>Fresh article with its stock row (mag_id = art id) in the warehouse.</summary>
        public static void Article(int artId, int nrMag, decimal stan = 0, string prefiks = "W6", string cyvedor = null)
        {
            // magazyn is cleared by both art_id and mag_id because the stock row reuses the
            // article id as mag_id, so a leftover row under either key would clash with the insert
            // below.
            Exec("delete from artykul where art_id = :artId; delete from magazyn where art_id = :artId or mag_id = :artId", new { artId });
            // With the default prefix, article 96001 gets indeks "I96001" and prefiks_indeks
            // "W6I96001", which LocationHistoryTests expects.
            string indeks = "I" + artId;
            Exec("insert into artykul (art_id, prefiks, indeks, prefiks_indeks, nazwa, nr_cyvedor, rodzaj, aktywny) values (:artId, :prefiks, :indeks, :pi, :nazwa, :cyvedor, 'T', 'T')",
                new { artId, prefiks, indeks, pi = prefiks + indeks, nazwa = "ART " + artId, cyvedor });
            // The stock row's mag_id equals the article id, so the tests can pass one number as
            // both article and stock row.
            Exec("insert into magazyn (mag_id, art_id, nr_magazynu, stan_calkowity) values (:artId, :artId, :nrMag, :stan)", new { artId, nrMag, stan });
        }

        /// <summary>Fresh location of the warehouse; flags is an SQL "col = 'T', ..." list or null.</summary>
        public static void Location(int id, int nrMag, string nazwa, string flags = null)
        {
            // Also drops the location's article links so the new location starts with no stock on
            // it.
            Exec("delete from s_lokalizacja where lokalizacja_id = :id; delete from mag_lokalizacja where lokalizacja_id = :id", new { id });
            Exec("insert into s_lokalizacja (lokalizacja_id, nr_magazynu, nazwa, opis) values (:id, :nrMag, :nazwa, :nazwa)", new { id, nrMag, nazwa });
            // flags is spliced into the SQL text as written; for example "komis = 'T'" becomes
            // "update s_lokalizacja set komis = 'T' where lokalizacja_id = :id".
            if (flags != null) Exec("update s_lokalizacja set " + flags + " where lokalizacja_id = :id", new { id });
        }

        public static void User(int id, string name)
        {
            Exec("delete from uzytkownik where uzyt_id = :id; insert into uzytkownik (uzyt_id, nazwisko_imie) values (:id, :name)", new { id, name });
        }

        public static void Branch(int filiaId, int nrMag, string katalog = null, string online = "N")
        {
            // s_magazyn is cleared by warehouse number or by branch, so neither one keeps a
            // warehouse left by an earlier run.
            Exec("delete from s_filia where filia_id = :filiaId; delete from s_magazyn where nr_magazynu = :nrMag or filia_id = :filiaId", new { filiaId, nrMag });
            Exec("insert into s_filia (filia_id, nazwa, skrot_katalog) values (:filiaId, :nazwa, :katalog)", new { filiaId, nazwa = "F" + filiaId, katalog });
            // The warehouse is named "MAG" plus its number; Branch(96, 964) gives "MAG964", which
            // LocationTests passes to GetAllArticlesWithoutLocalisations.
            Exec("insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii, do_sprzedazy_online, obsluga_terminali) values (:nrMag, :nazwa, :filiaId, 'T', :online, 'T')",
                new { nrMag, nazwa = "MAG" + nrMag, filiaId, online });
        }
    }
}
