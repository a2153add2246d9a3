using SelroTro.Ogolne.FeatureSwitch;

namespace SelroTro.MotoDB.RODO
{
    /// <summary>
    /// Klasa odpowiadająca za obsługę flagi włączenia zapytań RODO.
    /// </summary>
    public class RodoFeature : FeatureBase
    {
        /// <summary>
        /// Inicjalizacja wartości flagi.
        /// </summary>
        /// <param name="isActive">Czy zapytania RODO powinny być uwzględnione.</param>
        public override void Init(bool isActive)
        {
            // Writes the process-wide static flag, so every later read of RodoDataSources switches
            // between original and anonymised sources at once.
            RodoDataSources.Anonimize = isActive;
        }

        /// <summary>
        /// Ponowna inicjalizacja wartości flagi.
        /// </summary>
        /// <param name="isActive">Czy zapytania RODO powinny być uwzględnione.</param>
        public override void ReInit(bool isActive)
        {
            RodoDataSources.Anonimize = isActive;
        }
    }
}
