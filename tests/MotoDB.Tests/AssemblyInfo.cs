using System.Configuration;
using SelroTro.MotoDB;
using Xunit;

// All tests share one database: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotoDB.Tests
{
    /// <summary>
    /// Under Mono, the first in-process use of a SOAP client proxy (System.Web.Services) swaps the configuration
    /// system, after which the test assembly's App.config is no longer read: take the connection before any test runs.
    /// </summary>
    internal static class TestConfig
    {
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["MotoDB"].ConnectionString;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            SVDBManager.OpenConnection().Dispose();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
