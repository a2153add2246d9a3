namespace DalraRo.Depot.Definitions.Repositories
{
    public interface ICommissionStocksRepository
    {
        /// <summary>Commission stock of the article still on hand in the warehouse.</summary>
        decimal QueryAvailableCommissionStock(int articleId, int depotId);
    }
}
