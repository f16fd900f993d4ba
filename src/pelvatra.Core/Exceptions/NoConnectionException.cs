/*
 * Exception type with a message constructor and a parameterless one that keeps the default base
 * message.
 */
namespace pelvatra.Core.Exceptions
{
    using System;

    public class NoConnectionException : Exception
    {
        public NoConnectionException(string message) : base(message) {}
        public NoConnectionException() {}
    }
}
