namespace SelroTro.Ogolne.Dto.Slowniki
{
    /// <summary>
    /// An entry of the attribute dictionary (table atrybut).
    /// </summary>
    public class AttributeDto
    {
        public int AttributeId { get; set; }
        public string AttributeName { get; set; }
    }
}
