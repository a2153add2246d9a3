/*
 * Holds one position id with the document number read for it.
 */
using System.Web;

namespace SelroTro.MotoDB.InboundManagement.Models
{
    public class DocumentPosition
    {
        public int Id { get; set; }
        public string DocNumber { get; set; }
    }
}
