using System.Collections.Generic;

namespace SelroTro.Ogolne.Models.Reports
{
    /// <summary>A service agent (uzytkownik) with the abbreviations of the contractors they look after.</summary>
    public class CustomerStaff
    {
        public string Name { get; set; }
        public int StaffId { get; set; }
        public List<string> Contractors { get; set; }
    }
}
