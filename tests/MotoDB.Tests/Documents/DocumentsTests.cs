using System;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB;
using SelroTro.Ogolne.Models.Documents;
using Xunit;

namespace MotoDB.Tests.Documents
{
    /// <summary>Jobs of SVDokument against the database; rows use ids and names in the 95xxx range.</summary>
    public class DocumentsTests
    {
        internal static object Sql(string sql, params object[] p)
        {
            using (var conn = new SVDBManager().GetConnectionPostG())
            {
                var cmd = new PgSqlCommand(sql, conn);
                for (int i = 0; i < p.Length; i++) cmd.Parameters.AddWithValue("p" + i, p[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        internal static void Clean(string table, string column, int id) => Sql($"delete from {table} where {column} = :p0", id);

        [Fact]
        public void AnnotationIsSavedOnceByNameAndListed()
        {
            var sv = new SVDokument();
            Sql("delete from s_adnotacja where nazwa like 'T95-%'");
            var da = new DocAnnotation { Nazwa = "T95-adn", Tekst = "Tekst", Aktywna = 'T', NaWZ = 'T', NrWaluty = 0, Kontr_id = 0 };

            Assert.Equal('o', sv.ZapiszAdnotacje(da));
            Assert.Equal('s', sv.ZapiszAdnotacje(da));
            // Currency 0 and no contractor are stored as NULL.
            Assert.Equal(DBNull.Value, Sql("select nr_waluty from s_adnotacja where nazwa = 'T95-adn'"));
            Assert.Equal(DBNull.Value, Sql("select kontr_id from s_adnotacja where nazwa = 'T95-adn'"));
            var rows = sv.ZaladujAdnotacje(true).Rows.Cast<System.Data.DataRow>();
            Assert.Contains(rows, r => r["nazwa"].ToString() == "T95-adn");

            Sql("update s_adnotacja set aktywna = 'N' where nazwa = 'T95-adn'");
            Assert.DoesNotContain(sv.ZaladujAdnotacje(true).Rows.Cast<System.Data.DataRow>(), r => r["nazwa"].ToString() == "T95-adn");
        }

        [Fact]
        public void NewWarehouseDocumentGetsHeaderAndDefaultWzNotes()
        {
            var sv = new SVDokument();
            Sql("delete from dokument_mag where numer = 'T95/W/2'");
            Sql("delete from s_adnotacja where nazwa like 'T95-%'");
            Clean("kontrahent", "kontr_id", 95003); Clean("kontrahent", "kontr_id", 95005);
            Sql("insert into kontrahent(kontr_id, skrot, nazwa) values (95003, 'T95K', 'Kontrahent T95'), (95005, 'T95O', 'Other T95')");
            Sql("insert into s_adnotacja(nazwa, aktywna, domyslnie_do_wz) values ('T95-wz', 'T', 'T')");
            Sql("insert into s_adnotacja(nazwa, aktywna, domyslnie_do_wz, kontr_id) values ('T95-other', 'T', 'T', 95005)");

            int id;
            using (var conn = sv.GetConnectionPostG())
                id = sv.UtworzNowyDokumentMag('W', 'Z', "T95/W/2|RZ", "", 'N', 95001, 1m, 95003, 0m, 0m, 1, 1, "", -1, "",
                    'F', 'N', 0m, 1, "", ZnacznikDokMag.BRAK, 'N', conn);

            Assert.True(id > 0);
            Assert.Equal("T95K", Sql("select kontr_skrot from dokument_mag where dokmag_id = :p0", id));
            Assert.Equal("T95/W/2", Sql("select numer from dokument_mag where dokmag_id = :p0", id));
            var notes = Convert.ToInt32(Sql("select count(*) from adnotacja a join s_adnotacja s on s.adn_id = a.adn_id where a.dokmag_id = :p0 and s.nazwa like 'T95-%'", id));
            Assert.Equal(1, notes);
        }
    }
}
