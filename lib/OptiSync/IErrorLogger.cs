/*
 * Receives OptiSync failures; AddEntity passes its own name, a method:id context and the
 * exception.
 */
using System;

namespace OptiSync
{
    public interface IErrorLogger
    {
        void LogError(string method, string message, Exception exception);
    }
}
