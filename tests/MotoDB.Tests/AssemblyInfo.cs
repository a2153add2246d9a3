using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SelroTro.MotoDB;
using Xunit;
using Xunit.Abstractions;

// All tests share one database: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MotoDB.Tests.SoapLastOrderer", "MotoDB.Tests")]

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

    /// <summary>Runs the test classes of collection "Soap" (those that call a SOAP stand-in through a proxy) last,
    /// since after them the App.config settings can no longer be read (see TestConfig).</summary>
    public class SoapLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "Soap");
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
