namespace OnlineSuppliers.Structures.Interfaces
{
    /// <summary>Maps own articles to a supplier's article symbols and back.</summary>
    public interface ISupplierArticleDbConfiguration
    {
        string GetSupplierArticleId(int contractorId, int articleId);
        string GetSupplierArticleId(int contractorId, string cyvedorNumber);
        int GetPBRArticleId(string cyvedorNumber);
    }
}
