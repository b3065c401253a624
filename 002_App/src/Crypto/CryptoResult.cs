namespace Crypto
{
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Container class to implement the success/failure pattern with an error code as failure.
	/// </summary>
	internal class CryptoResult
	{
		public readonly Nullable<int> ErrorCode;
		public readonly ReadOnlyCollection<byte> Data;

		public CryptoResult(int errorCode) : this(errorCode, null)
		{
		}

		public CryptoResult(int errorCode, byte[] value)
		{
			this.ErrorCode = errorCode;
			this.Data = value == null ? null : Array.AsReadOnly(value);
		}
	}
}
