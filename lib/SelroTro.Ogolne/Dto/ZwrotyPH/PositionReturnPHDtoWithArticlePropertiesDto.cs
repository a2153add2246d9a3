namespace SelroTro.Ogolne.Dto.ZwrotyPH
{
    /// <summary>A sales-rep return line with the name, prefix and index of its article.</summary>
    public class PositionReturnPHDtoWithArticlePropertiesDto : PositionReturnPHDto
    {
        public string ArticleName { get; set; }
        public string ArticlePrefix { get; set; }
        public string ArticleIndex { get; set; }
    }
}
