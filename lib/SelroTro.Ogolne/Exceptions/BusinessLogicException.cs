using System;

namespace SelroTro.Ogolne.Exceptions
{
    /// <summary>A rule of the business was broken; the message is meant for the user.</summary>
    public class BusinessLogicException : Exception
    {
        public BusinessLogicException(string message) : base(message)
        {
        }
    }
}
