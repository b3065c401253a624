/*
 * Converts between hex text and bytes, and runs a byte buffer through an AES counter-mode cipher.
 * Cipher errors come back as an error code instead of an exception.
 */
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

namespace App.Compression
{
	internal static class HexCodec
	{
		public const int ErrorNone = 0;

		/// <summary>
		/// Writes hex.Length / 2 bytes starting at offset, so an odd trailing character is ignored.
		/// Characters are not validated here; call IsHexString first. For example, "3F" becomes 3
		/// &lt;&lt; 4 plus 15, which is 63.
		/// </summary>
		public static int DecodeHexInto(string hex, byte[] bytes, int offset)
		{
			if (hex == null)
			{
				throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
			}
			int length = hex.Length / 2;
			if (bytes == null || bytes.Length < length + offset)
			{
				throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}
			for (int i = 0; i < length; i++)
			{
				byte high = HexValue(hex[i * 2]);
				byte low = HexValue(hex[i * 2 + 1]);
				bytes[i + offset] = (byte)((high << 4) + low);
			}
			return length;
		}

		/// <summary>
		/// A null string gives null rather than an exception. Otherwise the array is sized exactly
		/// to the decoded length.
		/// </summary>
		public static byte[] FromHex(string hex)
		{
			if (hex == null)
			{
				return null;
			}
			byte[] array = new byte[hex.Length / 2];
			DecodeHexInto(hex, array, 0);
			return array;
		}

		/// <summary>
		/// Null and empty strings count as valid hex.
		/// </summary>
		public static bool IsHexString(string hexString)
		{
			if (string.IsNullOrEmpty(hexString))
			{
				return true;
			}
			for (int i = 0; i < hexString.Length; i++)
			{
				char c = hexString[i];
				bool isHex = (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
				if (!isHex)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Works by ranges: 'f' gives 15 and 'B' gives 11. A non-hex character still yields some
		/// byte instead of failing.
		/// </summary>
		private static byte HexValue(char c)
		{
			byte result;
			if (c >= 'a')
			{
				result = (byte)(c - 'a' + 10);
			}
			else if (c >= 'A')
			{
				result = (byte)(c - 'A' + 10);
			}
			else
			{
				result = (byte)(c - '0');
			}
			return result;
		}

		/// <summary>
		/// A null input returns INTERNAL_ERROR. Only ImageGeneratorSDKException is turned into a
		/// result code; any other exception propagates to the caller.
		/// </summary>
		public static OperationResult EncryptSafe(byte[] cipher)
		{
			if (cipher == null)
			{
				return new OperationResult(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}
			try
			{
				byte[] data = ApplyCipher(cipher);
				return new OperationResult(0, data);
			}
			catch (ImageGeneratorSDKException ex)
			{
				return new OperationResult(ex.ErrorCode);
			}
		}

		/// <summary>
		/// A new cipher is built from Key and Iv on every call. The output has the same length as
		/// the input.
		/// </summary>
		private static byte[] ApplyCipher(byte[] cipher)
		{
			AesCounterCipher aes = new AesCounterCipher(Key, Iv);
			byte[] array = new byte[cipher.Length];
			aes.Process(array, cipher, cipher.Length);
			return array;
		}

		private static readonly byte[] Key = new byte[16];

		private static readonly byte[] Iv = new byte[16];
	}
}
