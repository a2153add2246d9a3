/*
 * Returns an ITurnoversCalculator chosen by the given DocumentType.
 */
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    public interface ITurnoverCalculatorFactory
    {
        ITurnoversCalculator GetCalculator(DocumentType type);
    }
}
