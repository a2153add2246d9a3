namespace OptiSync.Enums
{
    /// <summary>
    /// Interfaces of the trade system whose records are mapped to OptiSync ids (optisync_mapping.mp_interface).
    /// The names of the older interface list stand for the same values.
    /// </summary>
    public enum MPInterface
    {
        AddContrahent = 1,
        AddDocument = 2,
        AddDocumentCorrection = 3,
        AddRaport = 4,
        CashRaport = 5,
        RegularRaport = 6,
        RegularRaportDocument = 7,
        MagazineDocument = 8,
        MagazineDocumentCorrection = 9,
        Contrahents = AddContrahent,
        SalesPackage = AddDocument,
        SalesPackageCorrection = AddDocumentCorrection,
        StationaryCashRegisterReport = AddRaport,
    }
}
