/*
 * Holds an error code and a read-only wrapper over an optional data array; null data leaves Data
 * null.
 */
using System;
using System.Collections.ObjectModel;

namespace App.Compression
{
	internal class OperationResult
	{
		public readonly ReadOnlyCollection<byte> Data;

		public readonly int? ErrorCode;

		public OperationResult(int errorCode) : this(errorCode, null)
		{
		}

		public OperationResult(int errorCode, byte[] data)
		{
			ErrorCode = errorCode;
			Data = data == null ? null : Array.AsReadOnly(data);
		}
	}
}
