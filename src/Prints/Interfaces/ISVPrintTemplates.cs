/*
 * Create, read, update and delete over PrintTemplateDTO, looked up by int id or char type; Insert
 * returns a long, while Update and Delete return a bool.
 */
using SelroTro.Ogolne.Dto.Prints;

namespace SelroTro.MotoDB.Prints.Interfaces
{
    public interface ISVPrintTemplates
    {
        PrintTemplateDTO[] GetAll();
        PrintTemplateDTO GetByID(int id);
        PrintTemplateDTO GetByType(char type);
        long Insert(PrintTemplateDTO dto);
        bool Update(PrintTemplateDTO dto);
        bool Delete(PrintTemplateDTO dto);
    }
}
