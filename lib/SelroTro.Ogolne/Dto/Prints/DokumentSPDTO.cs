/*
 * Flat header row of a sales document printout. DokspId is its only non-nullable value, so any
 * other number or date may arrive as null rather than zero or DateTime.MinValue. The buyer
 * (F-prefixed) and recipient (O-prefixed) groups have the same four parts: name, postcode, town
 * and street.
 */
using System;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>Header of a sales document printout: document, buyer, recipient, payment and KSeF data.</summary>
    public class DokumentSPDTO
    {
        public int DokspId { get; set; }
        public string Numer { get; set; }
        public DateTime? DataWystawienia { get; set; }
        public DateTime? DataWprowadzenia { get; set; }
        /// <summary>
        /// Kurs, Skonto, Netto and Vat are nullable decimals, so a printer must handle null before
        /// any arithmetic or formatting.
        /// </summary>
        public decimal? Kurs { get; set; }
        public decimal? Skonto { get; set; }
        public decimal? Netto { get; set; }
        public decimal? Vat { get; set; }
        /// <summary>
        /// A nullable id. NrDokPowiazanego, DataWystawieniaPow and NrFaktDostawcyPow are separate
        /// fields, and nothing here ties them to this id.
        /// </summary>
        public int? IdPowiazanego { get; set; }
        public DateTime? TerminPlatnosci { get; set; }
        public string Uwagi { get; set; }
        /// <summary>
        /// Uwagi and DrukowanieUwag are both plain strings; this type does not combine them.
        /// </summary>
        public string DrukowanieUwag { get; set; }
        public int? Znacznik { get; set; }
        public int? TytulKorektyId { get; set; }
        public int? FiliaId { get; set; }
        public string NrFaktDostawcy { get; set; }
        public string SposobPrzelicz { get; set; }
        public int? NrWaluty { get; set; }
        public string NazwaWaluty { get; set; }
        public string StanWydrukowania { get; set; }
        public DateTime? DataTransakcji { get; set; }
        public string Podtyp { get; set; }
        public string Faktor { get; set; }
        public string SpNazwa { get; set; }
        public string NumerTabeli { get; set; }
        public DateTime? DataPublikacji { get; set; }
        public string Nazwa { get; set; }
        /// <summary>
        /// The first of four F-prefixed buyer fields. OUlicaNr and its three O-prefixed siblings at
        /// the end form the recipient group.
        /// </summary>
        public string FNazwa { get; set; }
        public string FKod { get; set; }
        public string FMiejscowosc { get; set; }
        public string FUlicaNr { get; set; }
        public string Nip { get; set; }
        public string Fiks { get; set; }
        public string Skrot { get; set; }
        public int? KontrId { get; set; }
        public string TrasaKod { get; set; }
        public string RodzajKraj { get; set; }
        public string NrZr { get; set; }
        public string NrDostawcy { get; set; }
        public string NazwiskoImie { get; set; }
        public string Symbol { get; set; }
        public string NrDokPowiazanego { get; set; }
        public DateTime? DataWystawieniaPow { get; set; }
        public string NrFaktDostawcyPow { get; set; }
        public string SpNazwaKon { get; set; }
        public string FaktorKon { get; set; }
        public string ONazwa { get; set; }
        public string OKod { get; set; }
        public string OMiejscowosc { get; set; }
        public string OUlicaNr { get; set; }
        /// <summary>
        /// The three KSeF strings have no defaults and stay null unless filled.
        /// </summary>
        public string NumerReferencyjnyKsef { get; set; }
        public string NumerKsefPodQR { get; set; }
        public string FaUrlKsef { get; set; }
    }
}
