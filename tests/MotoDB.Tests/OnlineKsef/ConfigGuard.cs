using System;
using System.Configuration;
using System.Reflection;

namespace MotoDB.Tests.OnlineKsef
{
    /// <summary>
    /// Under Mono the first SOAP proxy made installs System.Web's configuration system in ConfigurationManager, after
    /// which the test assembly's App.config (appSettings such as xpAdresSerwera) is no longer read. Make one proxy
    /// before any test, then put the original configuration system back (proxies keep working).
    /// </summary>
    internal static class ConfigGuard
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            if (field == null || Type.GetType("Mono.Runtime") == null)
                return;
            var original = field.GetValue(null);
            new SelroTro.MotoDB.WSEnovaRef.WSEnova().Dispose();
            field.SetValue(null, original);
        }
    }
}
