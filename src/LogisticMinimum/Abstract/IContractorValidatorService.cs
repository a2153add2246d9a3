/*
 * Yes/no check that receives a whole MLContractor object rather than a bare id.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;

namespace SelroTro.MotoDB.LogisticMinimum.Abstract
{
    public interface IContractorValidatorService
    {
        bool IsContractorMeetRequirement(MLContractor contractorId);
    }
}
