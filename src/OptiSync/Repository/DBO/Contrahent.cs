/*
 * Holds a contractor record: id and type, name and address fields, the tax identifiers Nip, Nipx
 * and Regon, phone, email, short name, account number and currency. Every value except the id and
 * type is a string, and nothing here checks them.
 */
namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class Contrahent
    {
        public int Kontr_Id { get; set; }
        public int Typ { get; set; }
        public string Rodzaj_Kraj { get; set; }
        public string Fiks { get; set; }
        public string F_Nazwa { get; set; }
        public string F_Panstwo { get; set; }
        public string F_Miejscowosc { get; set; }
        public string F_Ulica_Nr { get; set; }
        public string F_Kod { get; set; }
        public string Nip { get; set; }
        public string Nipx { get; set; }
        public string Regon { get; set; }
        public string Telefon { get; set; }
        public string Email_1 { get; set; }
        public string Skrot { get; set; }
        public string Numer_Konta { get; set; }
        public string Waluta { get; set; }
    }
}
