/*
 * Maps a document type code to a new log repository on each Get call: "F" for invoices, "W" for
 * goods issues, "K" for invoice corrections.
 */
namespace SelroTro.MotoDB
{
    namespace WSAPI.Repositories
    {
        internal class DownloadLogRepositoryFactory
        {
            private string _dokType;

            internal DownloadLogRepositoryFactory(string dokType)
            {
                _dokType = dokType;
            }

            public IDownloadLogRepository Get()
            {
                // The match is exact and case-sensitive. "f", null or any other code falls through
                // to null.
                if (_dokType == "F")
                {
                    return new DownloadInvioceLogRepository();
                }

                if (_dokType == "W")
                {
                    return new DownloadGoodsIssueLogRepository();
                }

                if (_dokType == "K")
                {
                    return new DownloadInvoiceCorrectionLogRepository();
                }

                return null;
            }

        }
    }
}
