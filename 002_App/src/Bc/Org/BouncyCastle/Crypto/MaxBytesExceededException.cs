/*
 * CryptoException subclass with no added members. It is caught by CryptoException handlers, and
 * its constructors only forward to the base.
 */
namespace Bc.Org.BouncyCastle.Crypto
{
    using System;

    [Serializable]
    public class MaxBytesExceededException : CryptoException
    {
        public MaxBytesExceededException()
        {
        }

        public MaxBytesExceededException(string message) : base(message)
        {
        }

        public MaxBytesExceededException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
