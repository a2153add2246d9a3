using SelroTro.MotoDB;
using Xunit;

namespace MotoDB.Tests.Reports
{
    public partial class DailySalesTests
    {
        [Fact]
        public void ReturnDailyTurnover_GivesQuantityWorthMarginAndOwnBrandNets()
        {
            Prepare();
            // quantity 5 sold - 2 corrected/cancelled; net and gross from the headers of F, G (rate 2), K, T;
            // margin from lines at purchase price 6; net of kind 'Z' 20, of kind 'R' 10 sold - 10 cancelled
            var r = new SVRaport().DailySalesWorthGenerator.ReturnDailyTurnover(Day, 934);
            Assert.Equal(new[] { 3m, 60m, 73.8m, 32m, 20m, 0m }, r);
        }
    }
}
