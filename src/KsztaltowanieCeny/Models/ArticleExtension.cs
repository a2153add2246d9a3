/*
 * Carries an article id, its PrefixIndex text and a nullable ArticleOrg number.
 */
namespace SelroTro.MotoDB.KsztaltowanieCeny.Models
{
    public class ArticleExtension
    {
        public int ArticleId { get; set; }

        public string PrefixIndex { get; set; }

        public int? ArticleOrg { get; set; }
    }
}
