using System;
using System.Runtime.InteropServices;

namespace ScanWIA
{
    /// <summary>
    /// WIA operation exception.
    /// </summary>
    public class WiaOperationException : Exception
    {
        #region Constructors

        public WiaOperationException(WiaScannerError errorCode)
        {
            this.ErrorCode = errorCode;
        }

        public WiaOperationException(string message, WiaScannerError errorCode) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// The signed HRESULT is reinterpreted as unsigned: -2145320860 becomes 0x80210064, which
        /// is OperationCancelled. Non-COM inner exceptions leave ErrorCode at 0.
        /// </summary>
        public WiaOperationException(string message, Exception innerException) : base(message, innerException)
        {
            COMException ce = innerException as COMException;
            if (ce != null)
            {
                this.ErrorCode = (WiaScannerError) (uint) ce.ErrorCode;
            }
        }

        public WiaOperationException(string message, Exception innerException, WiaScannerError errorCode)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        #endregion

        #region Properties

        private WiaScannerError _errorCode;

        public WiaScannerError ErrorCode
        {
            get
            {
                return _errorCode;
            }
            // Only constructors and subclasses can change the code.
            protected set
            {
                _errorCode = value;
            }
        }

        #endregion
    }
}
