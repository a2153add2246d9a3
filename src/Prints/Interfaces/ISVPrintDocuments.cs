/*
 * Supplies data for printed documents: issuer, header data and annotations as untyped objects,
 * table rows typed by the caller's T, WZ strings, and a string for ZwrocZadluzenie by contractor
 * id.
 */
using SelroTro.MotoDB.Prints.Request;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Prints.Interfaces
{
    public interface ISVPrintDocuments
    {
        object GetIssuer();
        object GetDocumentData(DocumentDataRequest dataRequest);
        List<T> GetDocumentTableData<T>(DocumentTableDataRequest dokumentTableDataRequest);
        /// <summary>
        /// isDokMag defaults to false, so callers who omit it get the non-DokMag annotation.
        /// </summary>
        object GetDocumentAnnotation(DocumentDataRequest dataRequest, bool isDokMag = false);
        IEnumerable<string> GetDocumentWZs(DocumentDataRequest dataRequest);
        string ZwrocZadluzenie(int kontrId);
    }
}
