using SelroTro.Ogolne.FeatureSwitch;

namespace SelroTro.MotoDB.Utilities
{
  /// <summary>
  /// Static switch read once at type load; Init and ReInit overwrite it at runtime.
  /// </summary>
  public class EntryCheckerFeature : FeatureBase
  {
    public static bool IsActive = FeatureSwitch.IsActive<EntryCheckerFeature>();

    public override void Init(bool isActive)
    {
      IsActive = isActive;
    }

    public override void ReInit(bool isActive)
    {
      IsActive = isActive;
    }
  }
}
