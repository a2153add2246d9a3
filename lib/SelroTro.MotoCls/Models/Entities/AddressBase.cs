namespace SelroTro.MotoCls.Models.Entities
{
    /// <summary>
    /// Address data of a contractor (common, delivery or invoice).
    /// </summary>
    public class AddressBase
    {
        public string Name { get; set; }
        public string StreetName { get; set; }
        public string BuildingNumber { get; set; }
        public string FlatNumber { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }

        public AddressBase() { }

        /// <summary>
        /// Copies the address fields of a stored address; a missing (null) address gives an empty one.
        /// </summary>
        public AddressBase(AddressDB address)
        {
            if (address == null)
                return;
            Name = address.Name;
            StreetName = address.StreetName;
            BuildingNumber = address.BuildingNumber;
            FlatNumber = address.FlatNumber;
            City = address.City;
            PostCode = address.PostCode;
            CountryCode = address.CountryCode;
            Country = address.Country;
            PhoneNumber = address.PhoneNumber;
        }
    }
}
