/*
 * Raw-SQL helpers that rebuild the inventory tests' fixture rows. Each call opens its own
 * connection through SVDBManager, runs the SQL with Dapper and disposes the connection. Article,
 * Location, User and Branch first delete rows with the same keys and then insert, so they can be
 * run again before every test. Stock only inserts, so a test should call Location for that
 * location first: Location removes the location's mag_lokalizacja rows, which would otherwise be
 * counted twice.
 */
using Dapper;
using SelroTro.MotoDB;

namespace MotoDB.Tests.Inventory
{
    /// <summary>Direct SQL for the inventory tests' own rows (ids 94000-94999, branches/warehouses 94x, prefix "I4").</summary>
    internal static class Db
    {
        /// <summary>
        /// Several statements separated by semicolons run in one call. The result is Dapper's count
        /// of affected rows.
        /// </summary>
        public static int Exec(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.Execute(sql, p);
        }

        /// <summary>
        /// Returns the first column of the first row converted to T. Callers use a nullable T such
        /// as int? when they expect SQL null.
        /// </summary>
        public static T Scalar<T>(string sql, object p = null)
        {
            using (var c = SVDBManager.OpenConnection()) return c.ExecuteScalar<T>(sql, p);
        }

        /// <summary>Fresh article with its stock row (mag_id = art id) in the warehouse.</summary>
        public static void Article(int artId, int nrMag, decimal stan = 0, decimal fifo = 0, int? regId = null)
        {
            // magazyn is cleared by art_id and by mag_id because the new stock row reuses artId as
            // its mag_id and would collide with a leftover row holding that id.
            Exec("delete from artykul where art_id = :artId; delete from magazyn where art_id = :artId or mag_id = :artId", new { artId });
            // VAT rate 94 is shared by every test article. The conflict clause lets each call
            // after the first skip the insert.
            Exec("insert into s_stawka_vat (nr_stawki_vat, procent_vat, oznaczenie) values (94, 23, 'I4') on conflict do nothing");
            // Every value is derived from the id. For 94041 this gives indeks "I94041",
            // prefiks_indeks "I4I94041" and name "ART 94041".
            Exec("insert into artykul (art_id, prefiks, indeks, prefiks_indeks, nazwa, rodzaj, aktywny, regeneracja_id, nr_stawki_vat) values (:artId, 'I4', :indeks, :pi, :nazwa, 'T', 'T', :regId, 94)",
                new { artId, indeks = "I" + artId, pi = "I4I" + artId, nazwa = "ART " + artId, regId });
            // The fifo argument fills both the FIFO and the last purchase price.
            Exec("insert into magazyn (mag_id, art_id, nr_magazynu, stan_calkowity, cena_zakupu_fifo, cena_zakupu_ostatnia) values (:artId, :artId, :nrMag, :stan, :fifo, :fifo)", new { artId, nrMag, stan, fifo });
        }

        /// <summary>Fresh location (with no stock rows) of the warehouse.</summary>
        public static void Location(int id, int nrMag, string nazwa, string komis = "N")
        {
            Exec("delete from s_lokalizacja where lokalizacja_id = :id; delete from mag_lokalizacja where lokalizacja_id = :id", new { id });
            Exec("insert into s_lokalizacja (lokalizacja_id, nr_magazynu, nazwa, komis) values (:id, :nrMag, :nazwa, :komis)", new { id, nrMag, nazwa, komis });
        }

        public static void Stock(int lokId, int artId, decimal stan, string domyslna = "N")
        {
            Exec("insert into mag_lokalizacja (lokalizacja_id, mag_id, art_id, stan_calkowity, domyslna) values (:lokId, :artId, :artId, :stan, :domyslna)", new { lokId, artId, stan, domyslna });
        }

        public static void User(int id, string name)
        {
            // The login is derived from the id, for example "u94041".
            Exec("delete from uzytkownik where uzyt_id = :id; insert into uzytkownik (uzyt_id, login, nazwisko_imie) values (:id, :login, :name)", new { id, login = "u" + id, name });
        }

        public static void Branch(int filiaId, int nrMag)
        {
            Exec("delete from s_filia where filia_id = :filiaId; delete from s_magazyn where nr_magazynu = :nrMag or filia_id = :filiaId", new { filiaId, nrMag });
            // num_id is set equal to filiaId so that the numbering rows inserted below, which are
            // keyed by num_id, belong to this branch. The name for 945 is "F945".
            Exec("insert into s_filia (filia_id, num_id, nazwa, skrot) values (:filiaId, :filiaId, :nazwa, :nazwa)", new { filiaId, nazwa = "F" + filiaId });
            Exec("delete from dokumenty_numeracja where num_id = :filiaId", new { filiaId });
            // Inserts one numbering row per listed document kind, each with counter 0 and a format
            // such as "N/I4/{NR}".
            foreach (var r in new[] { "N", "Y", "B", "P", "D", "(" })
                Exec("insert into dokumenty_numeracja (rodzaj, format, zerowanie, numer, num_id) values (:r, :f, 'N', 0, :filiaId)", new { r, f = r + "/I4/{NR}", filiaId });
            // The warehouse is the branch's main one and is enabled for terminals. For 945 its
            // name is "MAG945", which the scanner tests read back.
            Exec("insert into s_magazyn (nr_magazynu, nazwa, filia_id, glowny_dla_filii, obsluga_terminali) values (:nrMag, :nazwa, :filiaId, 'T', 'T')", new { nrMag, nazwa = "MAG" + nrMag, filiaId });
        }
    }
}
