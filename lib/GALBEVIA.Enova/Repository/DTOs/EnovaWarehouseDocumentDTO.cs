using System;

namespace GALBEVIA.Enova.Repository.DTOs
{
    /// <summary>A sales or warehouse document handed to the Enova accounting system; an MM also carries its source and target warehouses.</summary>
    public class EnovaWarehouseDocumentDTO
    {
        public int DokId { get; set; }
        public string Rodzaj { get; set; }
        public string Numer { get; set; }
        public int Filia { get; set; }
        public DateTime DataWystawienia { get; set; }
        public DateTime? DataTransakcji { get; set; }
        public string NumerDostawcy { get; set; }
        public string SprzedazNumer { get; set; }
        public int? SprzedazDokId { get; set; }
        public int? MagazynZrodlowy { get; set; }
        public int? MagazynDocelowy { get; set; }
        public int? FiliaDocelowa { get; set; }
        public EnovaDocumentContractorDTO Kontrahent { get; set; }
        public EnovaPositionDTO[] Pozycje { get; set; }
    }
}
