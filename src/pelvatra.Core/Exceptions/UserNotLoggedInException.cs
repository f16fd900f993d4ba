/*
 * Exception type that can only be created with a message string.
 */
namespace pelvatra.Core.Exceptions
{
    using System;

    public class UserNotLoggedInException : Exception
    {
        public UserNotLoggedInException(string message) : base(message) {}
    }
}
