namespace SelroTro.Ogolne.Dto.Magazyn
{
    /// <summary>Kind of document generated from a stocktaking (remanent) difference.</summary>
    public enum GenerateDocumentType
    {
        Undefined = 0,
        PlusR,
        MinusR,
        PlusZewnetrzny,
        MinusZewnetrzny,
        Pz,
        WZ,
        FVP,
    }
}
