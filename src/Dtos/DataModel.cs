/*
 * Collects plain data carriers that have only settable members and no logic. The two contractor
 * parameter types implement IParameter: each pairs a Field name with its new value, and the update
 * type also carries the old value. DostawcaArtMapDto and ZamowienieSzczegolyOdpowiedziDto expose
 * public fields instead of properties. Code that reflects over properties alone will not see those
 * members.
 */
using System;

namespace SelroTro.MotoDB.Dtos
{
    public class PositionSourceDto
    {
        public int PositionId { get; set; }
        public int PositionSourceId { get; set; }
        public int ArtId { get; set; }
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public string Type { get; set; }
        public string DocNumber { get; set; }
        /// <summary>
        /// Date is non-nullable, so when it is not set it holds default(DateTime) rather than null.
        /// </summary>
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public int StoreId { get; set; }
    }

    public class ContractorInsertParameterDto : IParameter
    {
        public string Field { get; set; }
        /// <summary>
        /// NewValue is typed as object so that one list of parameters can hold values of any column
        /// type. Value types are boxed when assigned.
        /// </summary>
        public object NewValue { get; set; }
    }
    
    public class ContractorUpdateParameterDto : IParameter
    {
        public string Field { get; set; }
        public object NewValue { get; set; }
        /// <summary>
        /// OldValue is also object, so comparing it with NewValue uses reference or Equals
        /// semantics, not typed equality.
        /// </summary>
        public object OldValue { get; set; }
    }
    
    public class ArticleLocationDto
    {
        public int ArticleId { get; set; }
        public string Location { get; set; }
    }

    public class ArtykulDto
    {
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
    }

    public class ArtykulNumerDostawcyDto
    {
        public int KontrId { get; set; }
        public string Skrot { get; set; }
        public string Numer { get; set; }
    }

    public class DostawcaArtMapDto
    {
        public string Symbol;
        public int ArtId;
    }

    public class KodKreskowyDto
    {
        public string Kod {get;set;}
        public string Typ {get;set;}
    }

    public class MMFiliaMagazynDocelowyDto
    {
        public int FiliaId { get; set; }
        public int NrMagazynu { get; set; }
    }

    public class PositionDto
    {
        /// <summary>
        /// These lower-case snake_case names match column names of the same spelling, so a mapper
        /// that matches by name needs no aliases.
        /// </summary>
        public int poz_id { get; set; }
        public int art_id { get; set; }
        public int dokmag_id { get; set; }
        public decimal ilosc { get; set; }
        public decimal marza_wz { get; set; }
        public decimal narzut_wz { get; set; }
    }
    
    public class SimpleArticleDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string PrefixIndex { get; set; }
    }

    public class ZamowienieSzczegolyOdpowiedziDto
    {
        public int PozycjaId;
        public int ZamId;
        public string MagazynZrodlowyNazwa;
        public bool Centrala;
        public bool CzyAktywny;
        public bool CzyIstnieje;
        public decimal Ilosc;
    }
}
