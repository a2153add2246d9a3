/*
 * Holds a sales invoice header: id, kind as a single character, branch, currency and rate, issue,
 * transaction and payment due dates, number, and two payment names. The dates are non-nullable, so
 * they cannot represent a missing date.
 */
using System;

namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class Invoice
    {
        public int Doksp_Id { get; set; }
        public char Rodzaj { get; set; }
        public DateTime Termin_Platnosci { get; set; }
        public string Numer { get; set; }
        public int Filia_Id { get; set; }
        public string Waluta { get; set; }
        public decimal Kurs { get; set; }
        public DateTime Data_Wystawienia { get; set; }
        public DateTime Data_Transakcji { get; set; }
        public string Fiks { get; set; }
        public string Nazwa_Platnosci { get; set; }
        public string Nazwa_Platnosci_FK { get; set; }
    }
}
