namespace SelroTro.Ogolne.Dto.Magazyn
{
    /// <summary>Kind of document generated from a stocktaking (remanent) difference.</summary>
    /// <remarks>A PLUS document is a dokument_sp (closed into a PZ, history by doksp_id), a MINUS one a dokument_mag
    /// (history by dokmag_id), so the names used by the closing, location-update and history steps stand for one value.</remarks>
    public enum GenerateDocumentType
    {
        Undefined = 0,
        PlusR,
        MinusR,
        PlusZewnetrzny,
        MinusZewnetrzny,
        Pz = PlusZewnetrzny,
        WZ = MinusZewnetrzny,
        FVP = PlusZewnetrzny,
    }
}
