namespace SelroTro.MotoDB
{
    /// <summary>Bit flags of pozycja.znacznik.</summary>
    public enum ZnacznikPozycja
    {
        /// <summary>The line is issued from the shop counter, not picked in the warehouse.</summary>
        LADA = 2048
    }
}
