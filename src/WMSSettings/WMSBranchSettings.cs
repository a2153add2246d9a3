/*
 * Answers per-branch warehouse questions by loading every branch's WMS settings through SVInne,
 * taking the first record whose FiliaId matches and testing its flags. Each query reloads the
 * whole list.
 */
using SelroTro.Ogolne.Dto;
using System.Linq;

namespace SelroTro.MotoDB.WMSSettings
{
    public class WMSBranchSettings
    {
        public WMSSettingsDto[] ZwrocUstawieniaWMSFilii()
        {
            var svInne = new SVInne();
            return svInne.ZwrocUstawienieniaWMSDlaFilii();
        }

        /// <summary>
        /// Returns null when no record matches the branch id. If several records match, only the
        /// first is used.
        /// </summary>
        private WMSSettingsDto GetSettingeForBranches(int branchId)
        {
            return ZwrocUstawieniaWMSFilii().Where(x => x.FiliaId == branchId).FirstOrDefault();
        }

        public bool CzyRozdzielenieWZ(int filiaId)
        {
            var settingForBranch = GetSettingeForBranches(filiaId);

            // Both flags must equal exactly "T". The null-conditional makes an unknown branch give
            // false instead of throwing.
            return settingForBranch?.ObslugaMagazynu == "T" && settingForBranch?.RozdzielenieWz == "T";
        }

        public bool CzyObslugaMagazynowa(int filiaId)
        {
            var settingForBranch = GetSettingeForBranches(filiaId);

            return settingForBranch?.ObslugaMagazynu == "T";
        }
    }
}
