namespace Crypto
{
	using System;
	using System.Linq;
	using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

	/// <summary>
	/// Static methods for common type conversions that convert from hex to other encoding, as well as decryption.
	/// </summary>
	internal static class HexCodec
	{
		public const int NoFlags = 0;

		/// <summary>
		/// Key.
		/// </summary>
		private static readonly byte[] key = new byte[16];
		/// <summary>
		/// Initial counter.
		/// </summary>
		private static readonly byte[] counter = new byte[16];

		/// <summary>
		/// Convert a hex string to bytes.
		/// </summary>
		/// <param name="hexString">The string.</param>
		/// <returns>The corresponding bytes.</returns>
		public static byte[] HexToBytes(String hexString)
		{
			if (hexString != null)
			{
				byte[] b = new byte[hexString.Length / 2];
				HexCodec.HexDecodeInto(hexString, b, 0);
				return b;
			}
			return null;
		}
		/// <summary>
		/// Convert a hex string to bytes.
		/// </summary>
		/// <param name="hexString">The hex string.</param>
		/// <param name="bytes">The byte array to store the result.</param>
		/// <param name="offset">The offset in the byte array where to store the result.</param>
		/// <returns>The number of bytes decoded.</returns>
		public static int HexDecodeInto(String hexString, byte[] bytes, int offset)
		{
			if (hexString == null)
			{
				throw new TorsaRel.Image.Exceptions.ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
			}

			int length = hexString.Length / 2;
			if (bytes == null || (bytes.Length < length + offset))
			{
				throw new TorsaRel.Image.Exceptions.ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}

			for (int i = 0; i < length; i++)
			{
				var firstChar = hexString[2 * i];
				var firstByte = ConvertHex(firstChar);

				var secondChar = hexString[2 * i + 1];
				var secondByte = ConvertHex(secondChar);

				bytes[i + offset] = (byte)((firstByte << 4) + secondByte);
			}
			return length;
		}

		/// <summary>
		/// Check whether a string only contains hex characters 0-9, A-F.
		/// </summary>
		/// <param name="hex">The string.</param>
		/// <returns>True if it contains only hex characters, false otherwise.</returns>
		public static bool IsHexString(string hex)
		{
			return string.IsNullOrEmpty(hex) || !hex.ToCharArray().Any(c => !IsHex(c));
		}

		public static CryptoResult Decrypt(byte[] challengeRaw)
		{
			if (challengeRaw == null)
			{
				return new CryptoResult(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}
			try
			{
				var decryptedBytes = DecryptAes(challengeRaw);
				return new CryptoResult(0, decryptedBytes);
			}
			catch (TorsaRel.Image.Exceptions.ImageGeneratorSDKException e)
			{
				return new CryptoResult(e.ErrorCode);
			}
		}

		#region Private methods
		private static byte[] DecryptAes(byte[] data)
		{
			var aesInverse = new AesCounterCipher(key, counter);
			var result = new byte[data.Length];
			aesInverse.Transform(result, data, data.Length);
			return result;
		}

		/// <summary>
		/// Convert a character to its corresponding hex index.
		/// </summary>
		/// <param name="hexCharacter">The character.</param>
		/// <returns>The hex index of the character.</returns>
		private static byte ConvertHex(char hexCharacter)
		{
			byte resultByte;

			if (hexCharacter >= 'a')
			{
				resultByte = (byte)(Convert.ToInt32(hexCharacter) - Convert.ToInt32('a') + 10);
			}
			else if (hexCharacter >= 'A')
			{
				resultByte = (byte)(Convert.ToInt32(hexCharacter) - Convert.ToInt32('A') + 10);
			}
			else
			{
				resultByte = (byte)(Convert.ToInt32(hexCharacter) - Convert.ToInt32('0'));
			}

			return resultByte;
		}

		/// <summary>
		/// Check whether a character is a hex character 0-9, A-F.
		/// </summary>
		/// <param name="ch">The character.</param>
		/// <returns>True if it is hex, false otherwise.</returns>
		private static bool IsHex(char ch)
		{
			// w3c specification: A character is a hexadecimal digit if its Unicode
			//  is in any of the following ranges:
			//    0030 - 0039 INCLUSIVE (ISOLatin-1 characters 0-9)
			//    0041 - 0046 INCLUSIVE (ISOLatin-1 characters A-F)
			//    0061 - 0066 INCLUSIVE (ISOLatin-1 characters a-f)
			return ((ch <= '9' && ch >= '0') || (ch <= 'f' && ch >= 'a') || (ch <= 'F' && ch >= 'A'));
		}
		#endregion
	}
}
