/*
 * Looks up an MLContractor by id, or a contractor id by document name.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;

namespace SelroTro.MotoDB.LogisticMinimum.Abstract
{
    public interface IMLContractorHandler
    {
        MLContractor GetContractor(int id);

        int GetContractorIdByDocumentName(string name);

    }
}
