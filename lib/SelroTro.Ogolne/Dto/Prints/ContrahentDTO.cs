/*
 * Plain holder for the buyer block of a printout. Every field is settable and unchecked, so any
 * string may be null.
 */
namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>Buyer data printed on a document.</summary>
    public class ContrahentDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ContrahentCode { get; set; }
        public string Nip { get; set; }
        public string Adress { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
    }
}
