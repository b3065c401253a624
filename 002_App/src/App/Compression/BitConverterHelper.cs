/*
 * Converts between bool arrays and numbers or bytes, always treating index 0 as the most
 * significant bit.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

namespace App.Compression
{
	internal static class BitConverterHelper
	{
		public static int BoolsToInt(bool[] bits)
		{
			// More than 31 bits could overflow a signed int, so longer arrays are refused.
			// Example: [true, false, true] gives 4 + 1 = 5.
			if (bits.Length > 31)
			{
				throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}
			int result = 0;
			int weight = 1;
			for (int i = bits.Length - 1; i >= 0; i--)
			{
				if (bits[i])
				{
					result += weight;
				}
				weight *= 2;
			}
			return result;
		}

		public static byte[] BoolsToBytes(bool[] bits)
		{
			// Bits are right-aligned: 10 bits fill two bytes, the last eight in the second byte
			// and the first two in the low end of the first, whose top six bits stay 0.
			int byteCount = (bits.Length + 7) / 8;
			byte[] result = new byte[byteCount];
			int byteIndex = byteCount - 1;
			int bitIndex = 0;
			for (int i = bits.Length - 1; i >= 0; i--)
			{
				if (bits[i])
				{
					result[byteIndex] = (byte)(result[byteIndex] | (1 << bitIndex));
				}
				bitIndex++;
				if (bitIndex == 8)
				{
					byteIndex--;
					bitIndex = 0;
				}
			}
			return result;
		}

		public static bool[] BytesToBools(ReadOnlyCollection<byte> bytes)
		{
			bool[] result = new bool[bytes.Count * 8];
			int index = 0;
			for (int i = 0; i < bytes.Count; i++)
			{
				byte value = bytes[i];
				for (int bit = 7; bit >= 0; bit--)
				{
					result[index] = ((value >> bit) & 1) == 1;
					index++;
				}
			}
			return result;
		}

		public static bool[] LongToBits(long value, short numBits)
		{
			// A negative value is reinterpreted as unsigned, giving its 64-bit two's complement
			// pattern.
			string binary = ToBinaryString((ulong)value);
			// Shorter patterns are padded on the left with false up to numBits; longer ones are
			// kept whole, so the result can exceed numBits.
			bool[] result = new bool[Math.Max(binary.Length, numBits)];
			int position = result.Length - binary.Length;
			for (int i = 0; position < result.Length; i++)
			{
				result[position] = '1' == binary[i];
				position++;
			}
			return result;
		}

		private static string ToBinaryString(ulong value)
		{
			// Zero takes a fixed string from StringTable, because the loop below would yield an
			// empty string.
			if (value == 0UL)
			{
				return StringTable.gn(14288);
			}
			StringBuilder builder = new StringBuilder();
			while (value != 0UL)
			{
				builder.Insert(0, (value & 1UL) == 1UL ? '1' : '0');
				value >>= 1;
			}
			return builder.ToString();
		}
	}
}
