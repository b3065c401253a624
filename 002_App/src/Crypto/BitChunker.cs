/*
 * Turns a bit array into error-corrected blocks of byte values, then into a flat stream of 2-bit
 * symbols handed to ImageScrambler. PackBits packs the bits eight to a value, splits the values so
 * each block plus its share of ECC fits in 255, and encodes each block with
 * ErrorCorrectionEncoder. ConcatAndEncode takes a list of that shape, joins the blocks and splits
 * each value into four symbols before scrambling.
 */
using System;
using System.Collections.Generic;
using TorsaRel.Image.Exceptions;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

namespace Crypto
{
    internal static class BitChunker
    {
        private const short BitsPerByte = 8;
        private const int MaxBlockLength = 255;

        public static List<short[]> PackBits(bool[] bits, int eccLength)
        {
            return EncodeBlocks(SplitIntoBlocks(BitsToBytes(bits), eccLength), eccLength);
        }

        private static List<short[]> EncodeBlocks(List<short[]> blocks, int eccLength)
        {
            // The ECC total must split evenly across blocks, so 20 ECC over 3 blocks throws while
            // 20 over 2 gives 10 each.
            if (eccLength%blocks.Count != 0)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
            }
            var eccPerBlock = eccLength/blocks.Count;
            var result = new List<short[]>();
            var encoder = new ErrorCorrectionEncoder((short) eccPerBlock);
            for (var index = 0; index < blocks.Count; index++)
            {
                var encoded = encoder.Encode(blocks[index]);
                result.Add(encoded);
            }
            return result;
        }

        private static List<short[]> SplitIntoBlocks(short[] data, int eccLength)
        {
            var result = new List<short[]>();
            // Small inputs stay one block, so blocks.Count is at least 1 and the division in
            // EncodeBlocks never sees zero.
            if (data.Length + eccLength <= 255)
            {
                result.Add(data);
                return result;
            }
            // Example: 301 data values with 60 ECC gives ceil(361/255) = 2 blocks, blockLength
            // 150, remainder 1, so the first block holds 151 and the second 150.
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

        private static short[] BitsToBytes(bool[] bits)
        {
            // Integer division means trailing bits beyond the last full group of eight are not
            // packed.
            var bytes = new short[bits.Length/8];
            for (var index = 0; index < bytes.Length; index++)
            {
                var offset = 8*index;
                var byteBits = ArrayUtil.Slice<bool>(bits, offset, 8);
                bytes[index] = (short) BitPacking.BoolsToInt(byteBits);
            }
            return bytes;
        }

        public static short[] ConcatAndEncode(List<short[]> blocks, bool setMarker, bool remove2DBarcode, short imageHeight)
        {
            // Blocks must be non-empty, since an empty list fails at index 0.
            var joined = blocks[0];
            for (var index = 1; index < blocks.Count; index++)
            {
                joined = ArrayUtil.Concat<short>(joined, blocks[index]);
            }
            return ImageScrambler.Scramble(SplitIntoSymbols(joined), setMarker, remove2DBarcode, imageHeight);
        }

        private static short[] SplitIntoSymbols(short[] data)
        {
            // Four 2-bit symbols per 8-bit value, so 3 values yield 12 symbols, each in the range
            // 0 to 3.
            short symbolsPerByte = 4;
            var symbols = new short[data.Length*symbolsPerByte];
            for (var index = 0; index < data.Length; index++)
            {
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
}
