/*
 * Decides whether a contractor qualifies: it needs at least one shipment and a non-empty
 * MinLogicDictionary whose first entry is not zero. Both checks count a null contractor as
 * failing, so null input returns false instead of throwing.
 */
using SelroTro.MotoDB.LogisticMinimum.Abstract;
using SelroTro.MotoDB.LogisticMinimum.Models;
using System.Linq;

namespace SelroTro.MotoDB.LogisticMinimum.Helpers
{
    public class ContractorValidatorService : IContractorValidatorService
    {
        public bool IsContractorMeetRequirement(MLContractor contractorId)
        {
            bool checkContractorRoute = CheckContractorRoute(contractorId);
            bool checkContractorLogisticValue = CheckContractorLogisticValue(contractorId);

            if (checkContractorRoute == false || checkContractorLogisticValue == false)
            {
                return false;
            }
            return true;
        }

        private bool CheckContractorRoute(MLContractor contractorId)
        {
            if (contractorId == null || contractorId.Shipments == null || !contractorId.Shipments.Any())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool CheckContractorLogisticValue(MLContractor contractorId)
        {
            // Only the first dictionary entry is checked; later entries never change the result.
            if (contractorId == null || contractorId.MinLogicDictionary == null || !contractorId.MinLogicDictionary.Any() || contractorId.MinLogicDictionary.First().Value == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
