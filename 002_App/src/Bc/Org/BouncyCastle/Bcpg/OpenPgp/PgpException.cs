/*
 * Base exception for OpenPGP errors; its constructors forward the message and inner exception to
 * Exception.
 */
namespace Bc.Org.BouncyCastle.Bcpg.OpenPgp
{
    using System;
    using System.Runtime.CompilerServices;

    [Serializable]
    public class PgpException : Exception
    {
        public PgpException()
        {
        }

        public PgpException(string message) : base(message)
        {
        }

        public PgpException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Returns the same object as InnerException; the attribute points callers to that property
        /// instead.
        /// </summary>
        [Obsolete("Use InnerException property")]
        public Exception UnderlyingException =>
            base.InnerException;
    }
}
