/*
 * Declares reads and writes of delivery routes, delivery slots and their assignment to
 * contractors. Reads return DataTables or string arrays. Most writes report success as a bool,
 * while ZapiszDostawa, UsunDostawe and UsunTrase return an int.
 */
using System.Collections.Generic;
using System.Data;
using ProfiBiznesRynkowy.Dostawy.DTO;

namespace SelroTro.MotoDB
{
    /// <summary>Delivery routes (s_trasa), delivery slots (s_dostawa) and their assignment to contractors.</summary>
    public interface ISVTrasyDostawy
    {
        DataTable ZwrocSlownikDostaw();
        DataTable ZwrocSlownikTras();
        DataTable ZwrocDostawyKontrahenta(int kontr_id);
        DataTable ZwrocDostawyKontrahentowDlaTrasy(int trId);
        /// <summary>
        /// Takes a whole string array plus the user id, unlike the single-record writes below.
        /// </summary>
        bool AktualizujTrasaKodKontrahenci(string[] lista, int uzytId);
        bool ZapiszDostaweKontrahenta(int kontr_id, int tr_id, int dost_id, string komentarz);
        bool AktualizujDostaweKontrahenta(int kontr_id, int tr_id, int dost_id, string komentarz);
        /// <summary>
        /// Deletes by contractor and slot alone; unlike saving and updating, it needs no route id.
        /// </summary>
        bool UsunDostaweKontrahenta(int kontr_id, int dost_id);
        DataTable ZwrocTabeleTrasa();
        bool EdytujTrasa(int idTrasa, string symbol, string nazwa, string opis, string priorytet, string przewoznik, string kosztTransportu);
        bool ZapiszTrasa(string symbol, string nazwa, string opis, string priorytet, string przewoznik, string kosztTransportu);
        DataTable ZwrocTabelaDostawa();
        bool EdytujDostawa(int idDostawa, string nazwa, string godzina, int dzien, string opis, char rodzaj, string symbol);
        int ZapiszDostawa(string nazwa, string godzina, int dzien, string opis, char rodzaj, string symbol);
        int UsunDostawe(int dost_id);
        int UsunTrase(int tr_id);
        string[] ZaladujKontrahentowDlaTrasy(int tr_id);
        string[] ZaladujKontrahentowDlaDostawy(int dost_id);
        /// <summary>
        /// This is the only member returning typed DeliveryDTO objects, the type IFormaterTras
        /// turns into route text.
        /// </summary>
        List<DeliveryDTO> ZwrocTrasyKontrahenta(int kontrahentId);
    }
}
