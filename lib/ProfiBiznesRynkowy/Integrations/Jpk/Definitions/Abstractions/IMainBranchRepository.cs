/*
 * Contract with one query that returns the head-office data for JPK files.
 */
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions
{
    public interface IMainBranchRepository
    {
        DaneCentraliDto Query();
    }
}
