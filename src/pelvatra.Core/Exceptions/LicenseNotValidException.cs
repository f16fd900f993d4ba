/*
 * Exception type with a message constructor and a parameterless one that keeps the default base
 * message.
 */
using System;

namespace pelvatra.Core.Exceptions
{
    public class LicenseNotValidException : System.Exception
    {
        public LicenseNotValidException(string message) : base(message){}
        public LicenseNotValidException(){}
    }
}
