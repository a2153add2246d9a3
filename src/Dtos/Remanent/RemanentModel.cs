/*
 * Holds the settings for a document-generation run: FiliaId, UserId, CurrencyId, WarehouseId,
 * SumOption, Option and LocalisationId. It also keeps the list of documents the run produced, each
 * stored as an id with its GenerateDocumentType.
 */
using SelroTro.Ogolne.Dto.Magazyn;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Dtos.Remanent
{
    public class TempRemanentDoc
    {
        /// <summary>
        /// The list is initialized here so callers can add documents without first checking for
        /// null.
        /// </summary>
        public List<GeneratedDocument> GeneratedDoc { get; set; } = new List<GeneratedDocument>();
        public int FiliaId { get; set; }
        public int UserId { get; set; }
        public int CurrencyId { get; set; }
        public int WarehouseId { get; set; }
        public int SumOption { get; set; }
        public GenerateDocumentType Option { get; set; }
        public int LocalisationId { get; set; }
    }

    /// <summary>
    /// GeneratedDocument is a struct, so an item read from the list is a copy. Changing that copy
    /// leaves the list entry unchanged.
    /// </summary>
    public struct GeneratedDocument
    {
        public int Id { get; set; }
        public GenerateDocumentType DocumentType { get; set; }
    }
}
