/*
 * Evaluates a MinLogicInput and answers with one of the three MinLogicResponse values.
 */
using SelroTro.MotoDB.LogisticMinimum.Models;

namespace SelroTro.MotoDB.LogisticMinimum.Abstract
{
    public interface ILogisticMinService
    {
        MinLogicResponse CheckLogisticMinimum(MinLogicInput input);
    }
}
