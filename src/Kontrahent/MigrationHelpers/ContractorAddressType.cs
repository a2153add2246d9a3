/*
 * Pairs a contractor id with one of its addresses and serves as the key of the migration error
 * dictionaries.
 */
using SelroTro.MotoCls.Models.Entities;

namespace SelroTro.MotoDB.Kontrahent.MigrationHelpers
{
    public class ContractorAddressType
    {
        /// <summary>
        /// Equals and GetHashCode are not overridden, so keys compare by reference.
        /// </summary>
        public int kontr_id { get; set; }
        public AddressDB address { get; set; }
        public ContractorAddressType(int kontr_id, AddressDB address)
        {
            this.kontr_id = kontr_id;
            this.address = address;
        }
        /// <summary>
        /// Gives text such as "42 AddressType:COMMON".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} AddressType:{1}", this.kontr_id, this.address.AddressType.ToString());
        }
    }
}
