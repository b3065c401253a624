/*
 * Base type for the crypto exceptions shown here; the others derive from it, either directly or
 * through DataLengthException.
 */
namespace Bc.Org.BouncyCastle.Crypto
{
    using System;

    [Serializable]
    public class CryptoException : Exception
    {
        public CryptoException()
        {
        }

        public CryptoException(string message) : base(message)
        {
        }

        public CryptoException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
