/*
 * Defines a custom exception type whose three constructors pass no arguments, a message, or a
 * message with an inner exception straight to Exception.
 */
using System;

namespace bridazo
{
    public class PKCS11LibNotFoundException : Exception
    {
        public PKCS11LibNotFoundException() : base() { }

        public PKCS11LibNotFoundException(String message) : base(message) { }

        public PKCS11LibNotFoundException(String message, System.Exception innerException) : base(message, innerException) { }
    }
}
