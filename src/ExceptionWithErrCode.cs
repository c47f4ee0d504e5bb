/*
 * Pairs an exception message, and optionally an inner exception, with a caller-supplied string
 * error code kept in ErrorCode.
 */
using System;

namespace bridazo
{
    public class ExceptionWithErrCode : Exception
    {
        public string ErrorCode { get; set; }

        public ExceptionWithErrCode(string Error_cd, string message) : base(message)
        {   
            ErrorCode = Error_cd;
        }
        public ExceptionWithErrCode(string Error_cd, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = Error_cd;
        }
    }
}
