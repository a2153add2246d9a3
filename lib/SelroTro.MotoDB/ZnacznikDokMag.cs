namespace SelroTro.MotoDB
{
    /// <summary>Bit flags of dokument_mag.znacznik_mag.</summary>
    [System.Flags]
    public enum ZnacznikDokMag
    {
        BRAK = 0,
        /// <summary>Receipt PZK ('B') of a goods exchange (ZT): its supplier invoice number is the ZT number, so no source invoice is looked up.</summary>
        DOKUMENT_ZT = 16,
        /// <summary>Shortage document ('C') of a consignment receipt.</summary>
        KomisPrzyjecie = 32,
        /// <summary>Shortage document ('C') of a delivery still being received (delivery kind 'Q'); cleared when receiving ends.</summary>
        DostawaWTrakciePrzyjecia = 64,
        /// <summary>The customer collects the goods in person (bit 0x200, also read by the WZ print).</summary>
        ODBIOR_OSOBISTY = 0x200,
        /// <summary>Consignment PZ ('P'): receipt stock owned by the supplier; left out of the regular FIFO sale sources.</summary>
        KOMIS = 4096,
        /// <summary>PLUS-R/MINUS-R made by a partial (per-location) stocktake; also set in dokument_sp.znacznik of its PLUS-R.</summary>
        REM_CZ = 16384,
    }
}
