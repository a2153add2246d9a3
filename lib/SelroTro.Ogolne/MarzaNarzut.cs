namespace SelroTro.Ogolne
{
    /// <summary>How a selling price is derived from a purchase price: as a margin on the selling price or as a markup on the purchase price.</summary>
    public enum MarzaNarzut
    {
        Marza,
        Narzut
    }
}
