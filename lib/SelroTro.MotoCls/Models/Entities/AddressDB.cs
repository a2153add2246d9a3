namespace SelroTro.MotoCls.Models.Entities
{
    /// <summary>
    /// Address row of the address table: the address with its id, type and contractor.
    /// </summary>
    public class AddressDB : AddressBase
    {
        public int Id { get; set; }
        public AddressType AddressType { get; set; }
        public int Contractor_Id { get; set; }

        /// <summary>
        /// The type as its one-letter database code (C, D, I).
        /// </summary>
        public string AddressTypeStr
        {
            get { return ((char)AddressType).ToString(); }
            set { AddressType = string.IsNullOrEmpty(value) ? AddressType.COMMON : (AddressType)char.ToUpper(value[0]); }
        }

        public AddressDB() { }

        public AddressDB(AddressBase address)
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

        public override string ToString()
        {
            return $"{AddressTypeStr} {Name}, {StreetName} {BuildingNumber}/{FlatNumber}, {PostCode} {City}, {CountryCode}";
        }
    }
}
