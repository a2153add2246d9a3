/*
 * Computes decimal amounts for one entry from its id, an ArticleKind, TurnoverBasicInfo and a
 * margin-on-service flag; both methods take identical arguments.
 */
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    public interface IPurchaseWorthCalculator
    {
        decimal Calculate(int entryId, ArticleKind articleKind, TurnoverBasicInfo basicInfo, bool marginOnService);
        decimal CalculatePositionPrice(int entryId, ArticleKind articleKind, TurnoverBasicInfo basicInfo, bool marginOnService);
    }
}
