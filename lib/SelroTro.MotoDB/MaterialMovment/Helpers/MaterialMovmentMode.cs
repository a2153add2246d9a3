using SelroTro.Ogolne.FeatureSwitch;

namespace SelroTro.MotoDB.MaterialMovment.Helpers
{
    /// <summary>
    /// Switch of the transfer (MM) mode: on, the target gets a receipt draft (PwM) to be checked with a
    /// scanner; off, the receipt (PzM) is made at once. Read from the setting "Feature.MaterialMovmentMode".
    /// </summary>
    public class MaterialMovmentMode : FeatureBase
    {
        public static bool isDeliveryChecking()
        {
            return FeatureSwitch.IsActive<MaterialMovmentMode>();
        }

        public override void Init(bool isActive) { }

        public override void ReInit(bool isActive) { }
    }
}
