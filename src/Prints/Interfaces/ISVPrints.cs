/*
 * PrintsDTO storage: headers listed by contractor, type, month and year; lookups by contractor
 * plus id, or by document id plus char type; writes return a bool.
 */
using SelroTro.Ogolne.Dto.Prints;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Prints.Interfaces
{
    public interface ISVPrints
    {
        List<PrintsHeadresDTO> GetDocumentsHeaders(int contractorID, string type, int month, int year);
        PrintsDTO GetByID(int contractorID, int id);
        PrintsDTO GetByDocIdAndType(int docId, char type);
        bool Insert(PrintsDTO dto);
        bool Update(PrintsDTO dto);
        bool UpdateDocTextByDocId(PrintsDTO dto);
        bool Delete(PrintsDTO dto);
    }
}
