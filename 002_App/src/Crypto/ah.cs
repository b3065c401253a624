using System;
using System.Collections.Generic;
using TorsaRel.Image.Exceptions;

namespace Crypto
{
    internal static class BitChunker
    {
        private const short BitsPerByte = 8;
        private const int MaxBlockLength = 255;

        /// <summary>
        /// Pipeline: bits to bytes, split into blocks of at most 255 with their share of ecc, then
        /// encode each block.
        /// </summary>
        public static List<short[]> PackBits(bool[] bits, int eccLength)
        {
            return EncodeBlocks(SplitIntoBlocks(BitsToBytes(bits), eccLength), eccLength);
        }

        private static List<short[]> EncodeBlocks(List<short[]> blocks, int eccLength)
        {
            // Each block gets the same share of error-correction symbols, so the total must divide
            // evenly by the block count or error -5000 is thrown.
            if (eccLength%blocks.Count != 0)
            {
                throw new ImageGeneratorSDKException(-5000);
            }
            var eccPerBlock = eccLength/blocks.Count;
            var result = new List<short[]>();
            var encoder = new ConstantProvider((short) eccPerBlock);
            for (var index = 0; index < blocks.Count; index++)
            {
                var encoded = encoder.el(blocks[index]);
                result.Add(encoded);
            }
            return result;
        }

        private static List<short[]> SplitIntoBlocks(short[] data, int eccLength)
        {
            var result = new List<short[]>();
            // A message whose data plus error-correction fits in 255 symbols stays one block,
            // since a block is limited to 255 symbols.
            if (data.Length + eccLength <= 255)
            {
                result.Add(data);
                return result;
            }
            // For example, 400 data bytes and 120 ecc bytes give 520 / 255 rounded up = 3 blocks
            // of 133; the remainder of 1 goes to the first block, which gets 134.
            var blockCount = (int)Math.Ceiling((data.Length + eccLength)/255.0);
            var blockLength = data.Length/blockCount;
            var remainder = data.Length%blockCount;
            var firstLength = blockLength + remainder;
            result.Add(ArrayUtil.Slice<short>(data, 0, firstLength));
            for (var block = 0; block < blockCount - 1; block++)
            {
                result.Add(ArrayUtil.Slice<short>(data, firstLength + block*blockLength, blockLength));
            }
            return result;
        }

        /// <summary>
        /// Trailing bits that don't fill a whole byte are dropped, because the length is divided
        /// down to whole bytes.
        /// </summary>
        private static short[] BitsToBytes(bool[] bits)
        {
            var bytes = new short[bits.Length/8];
            for (var index = 0; index < bytes.Length; index++)
            {
                var offset = 8*index;
                var byteBits = ArrayUtil.Slice<bool>(bits, offset, 8);
                bytes[index] = (short) BitPacking.BoolsToInt(byteBits);
            }
            return bytes;
        }

        /// <summary>
        /// Blocks are joined in list order, so at least one block is required; the first block must
        /// come first, matching the split order.
        /// </summary>
        public static short[] ConcatAndEncode(List<short[]> blocks, bool by, bool @do, short @if)
        {
            var joined = blocks[0];
            for (var index = 1; index < blocks.Count; index++)
            {
                joined = ArrayUtil.Concat<short>(joined, blocks[index]);
            }
            return ImageScrambler.Scramble(SplitIntoSymbols(joined), by, @do, @if);
        }

        /// <summary>
        /// Each byte yields four 2-bit symbols in the order the bit array gives them, so the output
        /// is four times the input length.
        /// </summary>
        private static short[] SplitIntoSymbols(short[] data)
        {
            short symbolsPerByte = 4;
            var symbols = new short[data.Length*symbolsPerByte];
            for (var index = 0; index < data.Length; index++)
            {
                // Takes the low 8 bits of each value; all values, including any error-correction
                // symbols, are expected to fit in a byte.
                var byteBits = BitPacking.LongToBools(data[index], 8);
                for (var symbol = 0; symbol < symbolsPerByte; symbol++)
                {
                    symbols[index*symbolsPerByte + symbol] =
                        (short) BitPacking.BoolsToInt(ArrayUtil.Slice<bool>(byteBits, symbol*2, 2));
                }
            }
            return symbols;
        }
    }

    internal static class Crc24
    {
        public static int ComputeCrc24(byte[] data)
        {
            // Nonzero start value, so leading zero bytes still change the checksum; the result
            // stays within 24 bits.
            var crc = 11994318;
            for (var index = 0; index < data.Length; index++)
            {
                // The top byte of the 24-bit register, XORed with the input byte, indexes the
                // table; the final mask drops bits shifted above bit 23.
                crc = ((crc << 8) ^ Crc24Table[(data[index] ^ (crc >> 16)) & 255]) & 16777215;
            }
            return crc;
        }

        /// <summary>
        /// Packs the bits into bytes, takes their CRC-24 and appends those 24 bits, so the result
        /// is 24 bits longer than the input.
        /// </summary>
        public static bool[] AppendChecksum(bool[] bits)
        {
            var checksum = BitPacking.LongToBools(ComputeCrc24(BitPacking.BoolsToBytes(bits)), 24);
            return ArrayUtil.Concat(bits, checksum);
        }

        private static readonly int[] Crc24Table = {0, 8801531, 9098509, 825846, 9692897, 1419802, 1651692, 10452759, 10584377, 2608578, 2839604, 11344079, 3303384, 11807523, 12104405, 4128302, 12930697, 4391538, 5217156, 13227903, 5679208, 13690003, 14450021, 5910942, 6606768, 14844747, 15604413, 6837830, 16197969, 7431594, 8256604, 16494759, 840169, 9084178, 8783076, 18463, 10434312, 1670131, 1434117, 9678590, 11358416, 2825259, 2590173, 10602790, 4109873, 12122826, 11821884, 3289031, 13213536, 5231515, 4409965, 12912278, 5929345, 14431610, 13675660, 5693559, 6823513, 15618722, 14863188, 6588335, 16513208, 8238147, 7417269, 16212302, 1680338, 10481449, 9664223, 1391140, 9061683, 788936, 36926, 8838341, 12067563, 4091408, 3340262, 11844381, 2868234, 11372785, 10555655, 2579964, 14478683, 5939616, 5650518, 13661357, 5180346, 13190977, 12967607, 4428364, 8219746, 16457881, 16234863, 7468436, 15633027, 6866552, 6578062, 14816117, 1405499, 9649856, 10463030, 1698765, 8819930, 55329, 803287, 9047340, 11858690, 3325945, 4072975, 12086004, 2561507, 10574104, 11387118, 2853909, 13647026, 5664841, 5958079, 14460228, 4446803, 12949160, 13176670, 5194661, 7454091, 16249200, 16476294, 8201341, 14834538, 6559633, 6852199, 15647388, 3360676, 11864927, 12161705, 4185682, 10527045, 2551230, 2782280, 11286707, 9619101, 1346150, 1577872, 10379115, 73852, 8875143, 9172337, 899466, 16124205, 7357910, 8182816, 16421083, 6680524, 14918455, 15678145, 6911546, 5736468, 13747439, 14507289, 5968354, 12873461, 4334094, 5159928, 13170435, 4167245, 12180150, 11879232, 3346363, 11301036, 2767959, 2532769, 10545498, 10360692, 1596303, 1360505, 9604738, 913813, 9157998, 8856728, 92259, 16439492, 8164415, 7343561, 16138546, 6897189, 15692510, 14936872, 6662099, 5986813, 14488838, 13733104, 5750795, 13156124, 5174247, 4352529, 12855018, 2810998, 11315341, 10498427, 2522496, 12124823, 4148844, 3397530, 11901793, 9135439, 862644, 110658, 8912057, 1606574, 10407765, 9590435, 1317464, 15706879, 6940164, 6651890, 14889737, 8145950, 16384229, 16161043, 7394792, 5123014, 13133629, 12910283, 4370992, 14535975, 5997020, 5707818, 13718737, 2504095, 10516836, 11329682, 2796649, 11916158, 3383173, 4130419, 12143240, 8893606, 129117, 876971, 9121104, 1331783, 9576124, 10389322, 1625009, 14908182, 6633453, 6925851, 15721184, 7380471, 16175372, 16402682, 8127489, 4389423, 12891860, 13119266, 5137369, 13704398, 5722165, 6015427, 14517560};
    }
}
