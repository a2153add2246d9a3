namespace GALBEVIA.Integrations.BaseLinker.Common.Config
{
    /// <summary>
    /// BaseLinker integration settings. Every public static field is filled from the token of the
    /// same name in the BaseLinkerConfigJson setting; Loaded tells that this has happened.
    /// </summary>
    public static class ConfigCommon
    {
        /// <summary>Technical contractor that e-shop documents are made for.</summary>
        public static int? ContractorId;

        public static bool Loaded;
    }
}
