namespace SelroTro.MotoCls.Models.Entities
{
    /// <summary>
    /// Kind of a contractor address; the value is the one-letter code kept in address.address_type.
    /// </summary>
    public enum AddressType
    {
        COMMON = 'C',
        DELIVERY = 'D',
        INVOICE = 'I'
    }
}
