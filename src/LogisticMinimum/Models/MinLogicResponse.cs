/*
 * Three outcomes of a logistic-minimum check, as returned by ILogisticMinService.
 */
namespace SelroTro.MotoDB.LogisticMinimum.Models
{
    public enum MinLogicResponse
    {
        MinimumLogisticNotTurnedOn,
        ContractorMeetRequirement,
        RequirementNotMeet,
    }
}
