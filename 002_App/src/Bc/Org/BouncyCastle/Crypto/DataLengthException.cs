/*
 * Crypto exception for data of an unacceptable length. It is itself a CryptoException and is the
 * base of OutputLengthException.
 */
namespace Bc.Org.BouncyCastle.Crypto
{
    using System;

    [Serializable]
    public class DataLengthException : CryptoException
    {
        public DataLengthException()
        {
        }

        public DataLengthException(string message) : base(message)
        {
        }

        public DataLengthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
