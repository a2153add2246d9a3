/*
 * A public contract that returns a string per dokumentMagazynowyId, and an internal one that
 * returns a KontrahentTechnicznyDto.
 */
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Kontrahent.Repositories
{
    public interface IKontrahentRepozytorium
    {    
        string ZwrocTraseDoKontrahentaDlaDokumentuMagazynowego(int dokumentMagazynowyId);     
    }    

    interface IKontrahentTechniczny
    {
        KontrahentTechnicznyDto ZwrocKontrahenta();
    }
}
