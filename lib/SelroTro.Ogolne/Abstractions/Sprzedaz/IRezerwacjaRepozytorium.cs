using SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters;
using SelroTro.Ogolne.Abstractions.Sprzedaz.Results;

namespace SelroTro.Ogolne.Abstractions.Sprzedaz
{
    /// <summary>Reservation documents (RZ) and the articles reserved on them.</summary>
    public interface IRezerwacjaRepozytorium
    {
        /// <summary>Creates an empty reservation document and returns its id.</summary>
        int UtworzNowaRezerwacje(int filia_id, int kontr_id, bool drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo);

        RezerwacjaArtykuluNaMagazynieResult RezerwacjaArtykuluNaMagazynie(RezerwacjaArtykuluNaMagazynieParams param);
    }
}
