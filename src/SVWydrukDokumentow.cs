/*
 * Declares a class deriving from SVDBManager that adds only an empty parameterless constructor.
 */
using Devart.Data;
using Devart.Data.PostgreSql;



namespace SelroTro.MotoDB
{
    public class SVWydrukDokumentow : SVDBManager
    {
        public SVWydrukDokumentow()
        {

        }
    }
}
