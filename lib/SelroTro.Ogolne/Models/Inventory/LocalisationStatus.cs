namespace SelroTro.Ogolne.Models.Inventory
{
    /// <summary>State of a location in a partial stocktake; the value is the one-letter code stored in remanent_cz_lokalizacje.status.</summary>
    public enum LocalisationStatus
    {
        None = 'N',
        /// <summary>Being counted.</summary>
        Active = 'A',
        /// <summary>Free again (count reverted).</summary>
        Available = 'D',
        Ready = Available,
        /// <summary>Counting finished without documents.</summary>
        ScanningFinished = 'S',
        Scanned = ScanningFinished,
        /// <summary>Documents closed / location finished.</summary>
        Finished = 'F',
        Finalized = Finished,
        /// <summary>Closed to everyone but the user who started it.</summary>
        Closed = 'C',
    }
}
