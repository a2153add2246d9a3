/*
 * Holds a cash report row: its register, the times it was opened and closed, the amounts at
 * opening and closing, and its number.
 */
using System;

namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class CashRaport
    {
        public int Rap_Id { get; set; }
        public int Kasa_Id { get; set; }
        public DateTime Data_Otwarcia { get; set; }
        public DateTime Data_Zamkniecia { get; set; }
        public decimal Wart_Otwarcia { get; set; }
        public decimal Wart_Zamkniecia { get; set; }
        public string Numer { get; set; }
    }
}
