/*
 * Checks that WarehouseDocumentRepository sets and clears bit 0x200 of znacznik_mag without
 * touching other bits.
 */
using SelroTro.MotoDB;
using SelroTro.MotoDB.Documents.Repositories;
using Xunit;

namespace MotoDB.Tests.CashPrintsMisc
{
    public class FlagColumnTests
    {
        [Fact]
        public void SettingAFlagThatIsAlreadySetKeepsTheOtherBits()
        {
            // 520 is 0x200 | 8, so the bit is already set before the first call.
            Db.Exec("delete from dokument_mag where dokmag_id = 99981; insert into dokument_mag(dokmag_id, rodzaj, znacznik_mag) values (99981, 'W', 520)");
            using (var conn = SVDBManager.OpenConnection())
            {
                var repo = new WarehouseDocumentRepository(conn);
                repo.UstawZnacznikOdbioruOsobistego(99981, true);
                // Setting the bit again leaves 520 unchanged.
                Assert.Equal(0x200 | 8, Db.Scalar<int>("select znacznik_mag from dokument_mag where dokmag_id = 99981"));
                repo.UstawZnacznikOdbioruOsobistego(99981, false);
                // Clearing it removes only 0x200, which leaves 8.
                Assert.Equal(8, Db.Scalar<int>("select znacznik_mag from dokument_mag where dokmag_id = 99981"));
            }
        }
    }
}
