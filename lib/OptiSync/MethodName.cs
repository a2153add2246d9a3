using System;

namespace OptiSync
{
    /// <summary>Method names as the service and its logs write them.</summary>
    public static class MethodName
    {
        public static string GetMethodName(Method method)
        {
            return method.ToString();
        }

        /// <summary>The method of a logged name (case ignored); an unknown name gives the undefined value 0.</summary>
        public static Method GetMethod(string methodName)
        {
            Method method;
            return Enum.TryParse((methodName ?? "").Trim(), true, out method) && Enum.IsDefined(typeof(Method), method) ? method : 0;
        }
    }
}
