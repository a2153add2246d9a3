namespace SelroTro.MotoCls.MCOnlineCennik
{
    /// <summary>An article offered in the MC Online price list (filled from the article register).</summary>
    public class CLOferta : CLBazaCennikOferta
    {
    }
}
