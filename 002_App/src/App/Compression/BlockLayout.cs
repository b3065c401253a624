/*
 * Packs a bit sequence into 8-bit symbols and splits them into blocks whose data plus
 * error-correction share stays within 255. Each block goes through an ErrorCorrectionEncoder.
 * BuildCodeword then joins the blocks returned by SplitIntoBlocks and expands each symbol into
 * four 2-bit values for FramePatternBuilder. Crc24 separately computes a table-driven 24-bit
 * checksum over a bit sequence's packed bytes and appends it.
 */
using System;
using System.Collections.Generic;
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

namespace App.Compression
{
	internal static class BlockLayout
	{
		private const short BitsPerSymbol = 8;

		private const int MaxBlockLength = 255;

		/// <summary>
		/// Runs three stages in order: bits to symbols, symbols to blocks sized against eccLength,
		/// then each block through the encoder with an equal share of eccLength.
		/// </summary>
		public static List<short[]> SplitIntoBlocks(bool[] bits, int eccLength)
		{
			return EncodeBlocks(SplitSymbols(BitsToSymbols(bits), eccLength), eccLength);
		}

		private static List<short[]> EncodeBlocks(List<short[]> blocks, int eccLength)
		{
			// Every block gets the same error-correction share, so the total must divide evenly:
			// 20 over 2 blocks gives 10 each, while 20 over 3 throws.
			if (eccLength % blocks.Count != 0)
			{
				throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
			}
			int eccPerBlock = eccLength / blocks.Count;
			List<short[]> result = new List<short[]>();
			ErrorCorrectionEncoder encoder = new ErrorCorrectionEncoder((short)eccPerBlock);
			short[] encoded = default(short[]);
			for (int index = 0; index < blocks.Count; index++)
			{
				encoded = encoder.Encode(blocks[index]);
				result.Add(encoded);
			}
			return result;
		}

		private static List<short[]> SplitSymbols(short[] symbols, int eccLength)
		{
			List<short[]> result = new List<short[]>();
			// When data plus error correction fit in one 255-symbol block, the symbols are
			// returned unsplit.
			if (checked((long)symbols.Length + (long)eccLength) <= 255L)
			{
				result.Add(symbols);
			}
			else
			{
				// The block count is the smallest that keeps each block's combined length within
				// 255, and the remainder goes to the first block. For example, 301 symbols with
				// eccLength 20 gives ceil(321/255) = 2 blocks with base length 150 and remainder
				// 1, so the first block holds 151 symbols and the second 150.
				int blockCount = (int)Math.Ceiling(checked((double)((long)symbols.Length + (long)eccLength) / 255.0));
				int blockLength = checked(symbols.Length / blockCount);
				int remainder = checked(symbols.Length % blockCount);
				int firstLength = checked(blockLength + remainder);
				result.Add(ArrayHelpers.Slice(symbols, 0, firstLength));
				// The remaining blocks start right after the first and each take the base length,
				// so together the blocks cover every symbol exactly once.
				for (int blockIndex = 0; blockIndex < blockCount - 1; blockIndex++)
				{
					result.Add(ArrayHelpers.Slice(symbols, firstLength + blockIndex * blockLength, blockLength));
				}
			}
			return result;
		}

		private static short[] BitsToSymbols(bool[] bits)
		{
			checked
			{
				bool[] byteBits = default(bool[]);
				// Integer division drops trailing bits that do not fill a whole 8-bit symbol.
				short[] symbols = new short[unchecked(bits.Length / 8)];
				int offset = default(int);
				for (int index = 0; index < symbols.Length; index++)
				{
					offset = 8 * index;
					byteBits = ArrayHelpers.Slice(bits, offset, 8);
					symbols[index] = (short)BitConverterHelper.BoolsToInt(byteBits);
				}
				return symbols;
			}
		}

		public static short[] BuildCodeword(List<short[]> blocks, bool setMarker, bool remove2DBarcode, short size)
		{
			// Starts from the first block, so an empty list throws on this index; later blocks are
			// appended in order.
			short[] joined = blocks[0];
			for (int index = 0; index < blocks.Count; index++)
			{
				if (index == 0)
				{
					continue;
				}
				joined = ArrayHelpers.Concat(joined, blocks[index]);
			}
			return FramePatternBuilder.BuildPattern(ExpandToPairs(joined), setMarker, remove2DBarcode, size);
		}

		private static short[] ExpandToPairs(short[] symbols)
		{
			checked
			{
				bool[] bits = default(bool[]);
				int pair = default(int);
				int symbolIndex = default(int);
				short pairsPerSymbol = 4;
				// Each 8-bit symbol becomes four 2-bit values in the range 0 to 3, so 10 symbols
				// give 40 entries.
				short[] pairs = new short[symbols.Length * pairsPerSymbol];
				for (symbolIndex = 0; symbolIndex < symbols.Length; symbolIndex++)
				{
					bits = BitConverterHelper.LongToBits(symbols[symbolIndex], 8);
					for (pair = 0; pair < pairsPerSymbol; pair++)
					{
						pairs[symbolIndex * pairsPerSymbol + pair] = (short)BitConverterHelper.BoolsToInt(ArrayHelpers.Slice(bits, pair * 2, 2));
					}
				}
				return pairs;
			}
		}
	}
	internal static class Crc24
	{
		private static readonly int[] CrcTable = new int[256]
		{
			0, 8801531, 9098509, 825846, 9692897, 1419802, 1651692, 10452759, 10584377, 2608578,
			2839604, 11344079, 3303384, 11807523, 12104405, 4128302, 12930697, 4391538, 5217156, 13227903,
			5679208, 13690003, 14450021, 5910942, 6606768, 14844747, 15604413, 6837830, 16197969, 7431594,
			8256604, 16494759, 840169, 9084178, 8783076, 18463, 10434312, 1670131, 1434117, 9678590,
			11358416, 2825259, 2590173, 10602790, 4109873, 12122826, 11821884, 3289031, 13213536, 5231515,
			4409965, 12912278, 5929345, 14431610, 13675660, 5693559, 6823513, 15618722, 14863188, 6588335,
			16513208, 8238147, 7417269, 16212302, 1680338, 10481449, 9664223, 1391140, 9061683, 788936,
			36926, 8838341, 12067563, 4091408, 3340262, 11844381, 2868234, 11372785, 10555655, 2579964,
			14478683, 5939616, 5650518, 13661357, 5180346, 13190977, 12967607, 4428364, 8219746, 16457881,
			16234863, 7468436, 15633027, 6866552, 6578062, 14816117, 1405499, 9649856, 10463030, 1698765,
			8819930, 55329, 803287, 9047340, 11858690, 3325945, 4072975, 12086004, 2561507, 10574104,
			11387118, 2853909, 13647026, 5664841, 5958079, 14460228, 4446803, 12949160, 13176670, 5194661,
			7454091, 16249200, 16476294, 8201341, 14834538, 6559633, 6852199, 15647388, 3360676, 11864927,
			12161705, 4185682, 10527045, 2551230, 2782280, 11286707, 9619101, 1346150, 1577872, 10379115,
			73852, 8875143, 9172337, 899466, 16124205, 7357910, 8182816, 16421083, 6680524, 14918455,
			15678145, 6911546, 5736468, 13747439, 14507289, 5968354, 12873461, 4334094, 5159928, 13170435,
			4167245, 12180150, 11879232, 3346363, 11301036, 2767959, 2532769, 10545498, 10360692, 1596303,
			1360505, 9604738, 913813, 9157998, 8856728, 92259, 16439492, 8164415, 7343561, 16138546,
			6897189, 15692510, 14936872, 6662099, 5986813, 14488838, 13733104, 5750795, 13156124, 5174247,
			4352529, 12855018, 2810998, 11315341, 10498427, 2522496, 12124823, 4148844, 3397530, 11901793,
			9135439, 862644, 110658, 8912057, 1606574, 10407765, 9590435, 1317464, 15706879, 6940164,
			6651890, 14889737, 8145950, 16384229, 16161043, 7394792, 5123014, 13133629, 12910283, 4370992,
			14535975, 5997020, 5707818, 13718737, 2504095, 10516836, 11329682, 2796649, 11916158, 3383173,
			4130419, 12143240, 8893606, 129117, 876971, 9121104, 1331783, 9576124, 10389322, 1625009,
			14908182, 6633453, 6925851, 15721184, 7380471, 16175372, 16402682, 8127489, 4389423, 12891860,
			13119266, 5137369, 13704398, 5722165, 6015427, 14517560
		};

		public static int ComputeCrc24(byte[] data)
		{
			checked
			{
				int result = 11994318;
				for (int index = 0; index < data.Length; index++)
				{
					// XORs each byte with the register's top 8 bits to pick a table entry, then
					// XORs that entry into the register shifted left one byte. The mask keeps the
					// low 24 bits, so the result stays between 0 and 0xFFFFFF.
					result = ((result << 8) ^ CrcTable[(data[index] ^ (result >> 16)) & 0xFF]) & 0xFFFFFF;
				}
				return result;
			}
		}

		public static bool[] AppendChecksum(bool[] bits)
		{
			// The checksum covers the packed bytes, and its 24-bit form follows the unchanged
			// original bits, so the output is 24 bits longer.
			byte[] bytes = BitConverterHelper.BoolsToBytes(bits);
			int checksum = ComputeCrc24(bytes);
			bool[] checksumBits = BitConverterHelper.LongToBits(checksum, 24);
			return ArrayHelpers.Concat(bits, checksumBits);
		}
	}
}
