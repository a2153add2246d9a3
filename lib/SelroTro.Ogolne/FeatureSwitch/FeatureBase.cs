namespace SelroTro.Ogolne.FeatureSwitch
{
    /// <summary>A feature flag; Init sets it at start, ReInit when it is switched at run time.</summary>
    public abstract class FeatureBase
    {
        public abstract void Init(bool isActive);

        public abstract void ReInit(bool isActive);
    }
}
