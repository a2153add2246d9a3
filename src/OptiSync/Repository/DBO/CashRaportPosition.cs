/*
 * Holds one entry of a cash report, tied to a report and a register by Rap_Id and Kasa_Id, with
 * its date, amount, number and description.
 */
using System;

namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class CashRaportPosition
    {
        public int Rap_Id { get; set; }
        public int Kasa_Id { get; set; }
        public DateTime Data_Wystawienia { get; set; }
        public decimal Wartosc { get; set; }
        public string Fiks { get; set; }
        public string Numer { get; set; }
        public string Opis { get; set; }
    }
}
