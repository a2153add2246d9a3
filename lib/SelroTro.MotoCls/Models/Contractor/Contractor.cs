/*
 * Exchange model whose DataAnnotations attributes mark the two numbers and the common address as
 * required. The class itself enforces nothing, so validation happens only where a caller checks
 * these attributes.
 */
using System.ComponentModel.DataAnnotations;
using SelroTro.MotoCls.Models.Entities;

namespace SelroTro.MotoCls.Models.Contractor
{
    /// <summary>
    /// Contractor as exchanged with the e-shop integrations.
    /// </summary>
    public class Contractor
    {
        public int Id { get; set; }
        [Required(ErrorMessage = "Wartość nie może być pusta !")]
        public string CyvedorNumber { get; set; }
        [Required(ErrorMessage = "Wartość nie może być pusta !")]
        public string FiksNumber { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string NIP { get; set; }
        public string MainPhoneNumber { get; set; }
        public string Email { get; set; }
        /// <summary>Default sales document (kontrahent.dokument_sprzedazy).</summary>
        public string Document { get; set; }
        /// <summary>
        /// Required on a reference type only rejects null, so an empty address object still passes.
        /// </summary>
        [Required]
        public AddressBase CommonAddress { get; set; }
        public AddressBase DeliveryAddress { get; set; }
        public AddressBase InvoiceAddress { get; set; }
    }
}
