/*
 * CryptoException subclass with no added members. Handlers for CryptoException catch it, and each
 * constructor forwards the message and inner exception.
 */
namespace Bc.Org.BouncyCastle.Crypto
{
    using System;

    [Serializable]
    public class InvalidCipherTextException : CryptoException
    {
        public InvalidCipherTextException()
        {
        }

        public InvalidCipherTextException(string message) : base(message)
        {
        }

        public InvalidCipherTextException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
