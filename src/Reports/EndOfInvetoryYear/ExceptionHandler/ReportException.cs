/*
 * Exception raised by the report query builders when a requested column is not recognised, with
 * the standard three constructors.
 */
using System;

namespace SelroTro.MotoDB.Reports.EndOfInvetoryYear.ExceptionHandler
{
    public class ReportException: Exception
    {
        public ReportException() : base()
        {
        }

        public ReportException(string message) : base(message)
        {
        }

        public ReportException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
