/*
 * Carries one contractor to OptiSync. AddEntity serializes it with default Newtonsoft settings, so
 * the enums Typ and ExpoKraj travel as their numbers, and posts it to the AddContrahent path. The
 * answer's Data, read back into this class, brings the DocelowyId that OptiSync gave the
 * contractor.
 */
using System.Collections.Generic;
using OptiSync.Enums;

namespace OptiSync.Dto.AddContrahent
{
    /// <summary>A contractor sent to OptiSync (method AddContrahent).</summary>
    public class AddContrahentMessage : IOptiSyncEnity
    {
        public int? ZrodlowyId { get; set; }
        public int? DocelowyId { get; set; }
        public ContrahentType Typ { get; set; }
        public string Kod { get; set; }
        public string Nazwa1 { get; set; }
        public string Kraj { get; set; }
        public string Miasto { get; set; }
        public string Ulica { get; set; }
        public string Adres { get; set; }
        public string KodPocztowy { get; set; }
        public string Nip { get; set; }
        public string NipKraj { get; set; }
        public bool PlatnikVAT { get; set; }
        public ContrahentCountryType ExpoKraj { get; set; }
        public string Regon { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        public List<Account> Rachunki { get; set; }
        public List<Attribute> Atrybuty { get; set; }

        public Method GetMethodType() => Method.AddContrahent;
        public MPInterface GetMPInterface() => MPInterface.AddContrahent;
        /// <summary>
        /// Returns Kod when it is set, else the source id as text, and null when both are null.
        /// </summary>
        public string GetIdentificator() => Kod ?? ZrodlowyId?.ToString();
    }
}
