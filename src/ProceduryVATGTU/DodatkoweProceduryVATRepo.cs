/*
 * Stores and reads extra VAT procedure flags for contractors, articles and purchase documents in
 * PostgreSQL through Dapper. Each public method opens its own connection from
 * SVDBManager.GetConnectionPostG and disposes it when done. All saves are upserts keyed on the
 * entity id, so saving again overwrites the earlier flags instead of failing. Saving a purchase
 * document also writes the changed flags to history through SVHistoria. Two batch helpers find
 * which articles in an id list carry EE = 'T'.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.DodatkoweProceduryVAT;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.ProceduryVATGTU
{
    public class DodatkoweProceduryVATRepo : SVDBManager
    {
        private const string TabelaHistoriiDokumentuZakupu = "GTU_DOKUMENT";

        /// <summary>
        /// Inserts the contractor's EE and TP flags, or updates both if a row for kontr_id already
        /// exists.
        /// </summary>
        public void ZapiszDodatkoweProceduryKontrahenta(int kontrId, DodatkoweProceduryVATKontrahent proceduryVATKontrahent)
        {
            using (var conn = this.GetConnectionPostG())
            {
                conn.Execute(" INSERT INTO gtu_inne_kontrahent (kontr_id, EE, TP) values (:kontrId, :EE, :TP)" +
                    " on conflict (kontr_id) do UPDATE SET EE = :EE, TP = :TP", new
                    {
                        kontrId = kontrId,
                        EE = proceduryVATKontrahent.EE,
                        TP = proceduryVATKontrahent.TP
                    });
            }
        }

        /// <summary>
        /// Same upsert pattern for articles, keyed on art_id, with the EE and B_SPV flags.
        /// </summary>
        public void ZapiszDodatkoweProceduryArtykul(int artId, DodatkoweProceduryVATArtykul proceduryVATArtykul)
        {
            using (var conn = this.GetConnectionPostG())
            {
                conn.Execute(" INSERT INTO gtu_inne_artykul (art_Id, EE, B_SPV) values (:artId, :EE, :B_SPV)" +
                    " on conflict(art_id) do UPDATE SET EE = :EE, B_SPV = :B_SPV", new
                    {
                        artId = artId,
                        EE = proceduryVATArtykul.EE,
                        B_SPV = proceduryVATArtykul.B_SPV
                    });
            }
        }

        public void ZapiszDodatkoweProceduryDokumentZakupu(int dokmagId, DodatkoweProceduryVATDokumentZak proceduryVATdokument, int userId)
        {
            using (var conn = this.GetConnectionPostG())
            {
                // Must run before the upsert below; reading afterwards would return the new values
                // and no change would ever be recorded.
                var starydokument = this.PobierzDodatkoweProceduryDokumentZak(dokmagId, conn);

                conn.Execute(" INSERT INTO gtu_inne_dokument_zak (dokmag_Id, I_42, I_63) values (:dokmagId, :I_42, :I_63)" +
                    " on conflict(dokmag_Id) do UPDATE SET I_42 = :I_42, I_63 = :I_63", new
                    {
                        dokmagId = dokmagId,
                        I_42 = proceduryVATdokument.I_42,
                        I_63 = proceduryVATdokument.I_63
                    });


                // ************ Historia dokumentów VAT:

                List<string> komentarze = new List<string>();

                // No earlier row means a first save, so nothing is compared and no history is
                // written.
                if (starydokument != null)
                {
                    if (starydokument.I_42 != proceduryVATdokument.I_42)
                    {
                        // Entry format is field name, new value, a pipe, then old value; e.g.
                        // going from N to T gives "I_42=T|N".
                        var komentarz = "I_42=" + proceduryVATdokument.I_42 + "|" + starydokument.I_42;
                        komentarze.Add(komentarz);
                    }

                    if (starydokument.I_63 != proceduryVATdokument.I_63)
                    {
                        var komentarz = "I_63=" + proceduryVATdokument.I_63 + "|" + starydokument.I_63;
                        komentarze.Add(komentarz);
                    }
                }

                // History is written only when at least one flag changed, under table DOKUMENT_MAG
                // keyed by the document id, on the same connection.
                if (komentarze.Count > 0)
                {
                    SVHistoria historia = new SVHistoria();
                    historia.ZapiszWHistorii(uzyt_id: userId, tabela: "DOKUMENT_MAG", klucz: dokmagId, komentarze, conn);
                }
            }
        }

        /// <summary>
        /// Returns null when the contractor has no row; Dapper's QuerySingleOrDefault throws if
        /// more than one row matches.
        /// </summary>
        public DodatkoweProceduryVATKontrahent PobierzDodatkoweProceduryKontrahenta(int kontrId)
        {
            using (var conn = this.GetConnectionPostG())
            {
                var wynik = conn.QuerySingleOrDefault<DodatkoweProceduryVATKontrahent>("select EE, TP from gtu_inne_kontrahent where kontr_id = :kontrId" +
                    "", new { kontrId = kontrId });
                return wynik;
            }
        }

        public DodatkoweProceduryVATArtykul PobierzDodatkoweProceduryArtykul(int artId)
        {
            using (var conn = this.GetConnectionPostG())
            {
                var wynik = conn.QuerySingleOrDefault<DodatkoweProceduryVATArtykul>("select EE, B_SPV from gtu_inne_artykul where art_id = :artId" +
                    "", new { artId = artId });
                return wynik;
            }
        }

        public DodatkoweProceduryVATDokumentZak PobierzDodatkoweProceduryDokumentZak(int dokmagId)
        {
            using (var conn = this.GetConnectionPostG())
            {
                return PobierzDodatkoweProceduryDokumentZak(dokmagId, conn);
            }
        }

        /// <summary>
        /// Takes the caller's open connection so the save method can read the old row without
        /// opening a second connection.
        /// </summary>
        private DodatkoweProceduryVATDokumentZak PobierzDodatkoweProceduryDokumentZak(int dokmagId, PgSqlConnection conn)
        {
            var wynik = conn.QuerySingleOrDefault<DodatkoweProceduryVATDokumentZak>("select I_42, I_63 from gtu_inne_dokument_zak where dokmag_id = :dokmagId" +
                "", new { dokmagId = dokmagId });
            return wynik;
        }

        /// <summary>
        /// Flags of the articles on a document's positions, skipping positions whose status is 'S';
        /// articles with no flag row are simply absent.
        /// </summary>
        public IEnumerable<DodatkoweProceduryVATArtykul> PobierzDodatkoweProceduryArtykulDlaDokumentu(int dokspId)
        {
            using (var conn = this.GetConnectionPostG())
            {
                return conn.Query<DodatkoweProceduryVATArtykul>(
                    "select EE, B_SPV from gtu_inne_artykul where art_id in (select art_id from mbiz.pozycja where status <> 'S' and doksp_id = :dokspId)",
                    new { dokspId = dokspId });
            }
        }

        /// <summary>
        /// An empty array returns false without querying. The ids are joined into the IN list text,
        /// e.g. {3, 7} becomes "3,7", and the result is true if any of them has ee = 'T'.
        /// </summary>
        public bool CheckAtriclesAreEE(int[] artId)
        {
            if (artId.Length == 0)
            {
                return false;
            }
            var ids = string.Join(",", artId);
            using (var conn = this.GetConnectionPostG())
            {
                return conn.QuerySingleOrDefault<bool>(" select exists(select 1 from gtu_inne_artykul where art_id IN (" + ids + ") and ee = 'T')");
            }
        }

        /// <summary>
        /// An empty input returns null rather than an empty array, so callers must check for null;
        /// otherwise only the ids flagged ee = 'T' are returned.
        /// </summary>
        public int[] GetArticlesIdWithEE(int[] artId)
        {
            if (artId.Length == 0)
            {
                return null;
            }
            var ids = string.Join(",", artId);
            using (var conn = this.GetConnectionPostG())
            {
                return conn.Query<int>("select art_id from gtu_inne_artykul where art_id IN (" + ids + ") and ee = 'T'").ToArray();
            }
        }
    }
}
