/*
 * Holds a correcting invoice header: the same fields as Invoice plus a link to the corrected
 * document through Id_Powiazanego and Rodzaj_Powiazanego.
 */
using System;

namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class InvoiceCorrection
    {
        public int Doksp_Id { get; set; }
        public int Id_Powiazanego { get; set; }
        public char Rodzaj_Powiazanego { get; set; }
        public char Rodzaj { get; set; }
        public DateTime Termin_Platnosci { get; set; }
        public string Numer { get; set; }
        public string Waluta { get; set; }
        public decimal Kurs { get; set; }
        public DateTime Data_Wystawienia { get; set; }
        public DateTime Data_Transakcji { get; set; }
        public int Filia_Id { get; set; }
        public string Fiks { get; set; }
        public string Nazwa_Platnosci { get; set; }
        public string Nazwa_Platnosci_FK { get; set; }

        /// <summary>
        /// The correction title, plus the number and dates of the linked document; unlike this
        /// document's own dates, the linked dates are nullable, so they can be absent.
        /// </summary>
        public string Tytul_Korekty { get; set; }
        public string Numer_Powiazanego { get; set; }
        public DateTime? Data_Wystawienia_Powiazanego { get; set; }
        public DateTime? Data_Transakcji_Powiazanego { get; set; }
    }
}
