/*
 * An exception that carries a LoginFailure value with its message; the constructor sets the value,
 * and the public setter can change it later.
 */
using System;

namespace BLL
{
    public class LoginException : Exception
    {
        private LoginFailure _FailureReason;

        public LoginFailure FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }

        public LoginException(string message, LoginFailure failureReason)
            : base(message)
        {
            _FailureReason = failureReason;
        }
    }
}
