using System.Configuration;
using Xunit;

// All tests share one database: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotoDB.Tests
{
    internal static class TestConfig
    {
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["MotoDB"].ConnectionString;
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
