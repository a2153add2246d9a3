/*
 * A plain holder of settable properties with no logic of its own. Seventeen of the properties are
 * strings and stay null until they are set. The other three are PodatnikVAT, Termin and
 * BlokadaSprzedazy.
 */
namespace GALBEVIA.Enova.Repository.DTOs
{
    /// <summary>
    /// Contractor card in the shape the Enova accounting system takes.
    /// </summary>
    public class EnovaContractorDTO
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public string NIP { get; set; }
        /// <summary>
        /// This is nullable, so an unset value stays null and can be told apart from false.
        /// </summary>
        public bool? PodatnikVAT { get; set; }
        public string KontaktTelefonKomorkowy { get; set; }
        public string KontaktEmail { get; set; }
        public string SposobZaplaty { get; set; }
        /// <summary>
        /// This is nullable, so null means no value was set, which is not the same as zero.
        /// </summary>
        public int? Termin { get; set; }
        public string RodzajPodmiotu { get; set; }
        public string FormaPrawna { get; set; }
        /// <summary>
        /// This is not nullable, so it is false unless set.
        /// </summary>
        public bool BlokadaSprzedazy { get; set; }
        public string Waluta { get; set; }
        public string REGON { get; set; }
        public string AdresKodPocztowy { get; set; }
        /// <summary>
        /// This is a separate field from AdresKodPocztowy; nothing here fills one from the other or
        /// chooses between them.
        /// </summary>
        public string AdresZagranicznyKodPocztowy { get; set; }
        public string AdresPoczta { get; set; }
        public string AdresMiejscowosc { get; set; }
        public string AdresKodKraju { get; set; }
        public string AdresUlica { get; set; }
        public string NrRachunku { get; set; }
    }
}
