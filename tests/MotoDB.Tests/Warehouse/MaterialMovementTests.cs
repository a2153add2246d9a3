/*
 * Checks that a transfer's target branch and warehouse are stored per transfer, that a second save
 * replaces the first, and that a receipt draft finds the target warehouse through the transfer it
 * links to via id_powiazanego.
 */
using SelroTro.MotoDB.MaterialMovment;
using Xunit;

namespace MotoDB.Tests.Warehouse
{
    // Inter-warehouse transfer (MM): transfer 96091 and its receipt draft 96092.
    public class MaterialMovementTests
    {
        [Fact]
        public void TargetBranchAndWarehouse_SavedOverwrittenAndReadThroughReceiptDraft()
        {
            Db.Exec("delete from dok_sp_mm_docelowy where doksp_id = 96091; delete from dokument_sp where doksp_id in (96091, 96092)");
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj) values (96091, 'MM/96091', 'M')");
            Db.Exec("insert into dokument_sp (doksp_id, numer, rodzaj, id_powiazanego) values (96092, 'PWM/96092', '*', 96091)");
            var mm = new MaterialMovmentBase();
            // With nothing stored yet the lookup returns null, not an empty object.
            Assert.Null(mm.ZwrocMMFilieMagazynDocelowy(96091));
            mm.ZapiszFilieMagazynDocelowy(96091, 96, 964);
            mm.ZapiszFilieMagazynDocelowy(96091, 97, 965);
            var d = mm.ZwrocMMFilieMagazynDocelowy(96091);
            Assert.Equal("97|965", d.FiliaId + "|" + d.NrMagazynu);
            Assert.Equal(965, new MaterialMovemenWithDeliveryCheckingMode().ZwrocMagazynDocelowy(96092));
        }
    }
}
