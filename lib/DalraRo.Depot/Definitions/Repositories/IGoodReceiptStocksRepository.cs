namespace DalraRo.Depot.Definitions.Repositories
{
    public interface IGoodReceiptStocksRepository
    {
        /// <summary>Regular (non-commission) stock of the article still on hand in the warehouse.</summary>
        decimal QueryAvailableRegularStock(int articleId, int depotId);
    }
}
