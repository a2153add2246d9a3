/*
 * Declares warehouse-document operations: creating a document from header values, then setting its
 * delivery slot and route, a chosen delivery date, or personal pickup.
 */
namespace SelroTro.MotoDB.Documents.Services
{
    /// <summary>Creates warehouse documents and assigns their delivery slot, route and personal pickup.</summary>
    public interface IDokumentMagazynowyService
    {
        /// <summary>
        /// Unlike PrzypiszWybranyTerminDostawy, this also takes the slot's text dostawa alongside
        /// the slot and route ids.
        /// </summary>
        void EdytujDostawe(int dokumentMagazynowyId, string dostawa, int dostawaId, int trasaId);
        void ZaktualizujInformacjeDotyczaceOdbioruOsobistego(int dokumentMagazynowyId, bool czyUstawicOdbiorOsobisty);
        /// <summary>
        /// The last parameter, external_id, is optional and defaults to null. Every other header
        /// value must be passed.
        /// </summary>
        int StworzDokumentMagazynowy(char rodzaj, char status, string numerDokumentu, string uwagi,
            char drukowanieUwag, int uzytkownikId, decimal kurs, int kontrahentId, decimal netto, decimal vat,
            int nr_waluty, int nr_magazynu, string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia,
            char docelowo, char dok_sprzedazy, decimal skonto, int filiaId, string nr_fakt_dostawcy, ZnacznikDokMag znacznik,
            char zbiorcze_wydanie, string sposob_przelicz, string trasaOdbior, string external_id = null);
        /// <summary>
        /// Takes the contractor rather than a slot; choosing which delivery is nearest is left to
        /// the implementation.
        /// </summary>
        void PrzypiszNajblizszaDostawe(int kontrahentId, int dokumentMagazynowyId);
        void StworzDostaweDlaWzNaPodstawieRz(int rezerwacjaId, int wzId);
        void PrzypiszWybranyTerminDostawy(int dokumentMagazynowyId, int dostawaId, int trasaId);
    }
}
