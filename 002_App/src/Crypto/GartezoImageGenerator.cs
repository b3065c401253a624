/*
 * Turns a hex string into a Gartezo colour-matrix image. The string and square size are validated
 * first, then the hex is decoded to bytes and the IGartezoGenerator picks layout parameters for
 * that byte count. The bytes go into a length-prefixed buffer, which is passed to
 * HexCodec.Decrypt. The resulting bits go through Crc24.AppendChecksum, are packed and encoded by
 * BitChunker, and are handed to GartezoImageRenderer. The generator also decides whether the
 * length prefix takes one byte or two.
 */
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using System;
using System.Collections.Generic;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace Crypto
{
    /// <summary>
    /// Builds a colour matrix image from a hex string, with layout chosen by the given
    /// IGartezoGenerator.
    /// </summary>
    internal static class GartezoImageGenerator
    {
        public static GartezoImageResponse GenerateGartezoImage(IGartezoGenerator gartezoGenerator, int squareSize, string inputValue, bool onPaper)
        {
            // Validation runs outside the try, so its exceptions reach the caller with their own
            // error codes instead of being wrapped.
            Validate(gartezoGenerator, squareSize, inputValue);

            try
            {
                byte[] input = HexCodec.HexToBytes(inputValue);
                var imageParam = gartezoGenerator.GetImageParams(input.Length);
                return CreateGartezoImageHelper(imageParam, squareSize, input, gartezoGenerator.LengthInTwoBytes, onPaper);
            }
            catch (ImageGeneratorSDKException)
            {
                // Exceptions that already carry an SDK error code, such as the decrypt failure
                // below, keep it. Anything else, for example Array.Copy failing when the input
                // does not fit the buffer, becomes a generation error.
                throw;
            }
            catch (Exception ex)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR, ex);
            }
        }

        private static GartezoImageResponse CreateGartezoImageHelper(GartezoParams imageParams, int size, byte[] inputBytes, bool lengthInTwoBytes, bool onPaper)
        {
            List<short[]> rsEncodedCode = BitChunker.PackBits(GetByteArrayForGartezoImg(inputBytes, imageParams.InputLengthByte, lengthInTwoBytes), imageParams.ParityBytes);
            // Vertical layout is used for every parity count except 50 and 336.
            // ShortGartezoGenerator picks 50 for messages up to 88 bytes, and LongGartezoGenerator
            // picks 336 for 352 to 401 bytes.
            bool vertical = imageParams.ParityBytes != 50 && imageParams.ParityBytes != 336;
            return GartezoImageRenderer.CreateGartezoImage(BitChunker.ConcatAndEncode(rsEncodedCode, onPaper, vertical, imageParams.CodeSquaresPerSide), size, imageParams.CodeSquaresPerSide);
        }

        private static bool[] GetByteArrayForGartezoImg(byte[] inputBytes, int inputArrayLength, bool lengthInTwoBytes)
        {
            // The buffer is sized by the layout, not by the input, so bytes past the message stay
            // zero.
            var bytes = new byte[inputArrayLength];
            if (lengthInTwoBytes == false)
            {
                bytes[0] = (byte)inputBytes.Length;
            }
            else
            {
                // The two-byte length is big-endian: a 300-byte input gives bytes[0] = 1 and
                // bytes[1] = 44.
                bytes[0] = (byte)(inputBytes.Length >> 8);
                bytes[1] = (byte)inputBytes.Length;
            }

            Array.Copy(inputBytes, 0, bytes, lengthInTwoBytes ? 2 : 1, inputBytes.Length);
            CryptoResult result = HexCodec.Decrypt(bytes);
            if (result.ErrorCode != 0)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR);
            }

            return Crc24.AppendChecksum(BitPacking.BytesToBools(result.Data));
        }

        private static void Validate(IGartezoGenerator gartezoGenerator, int squareSize, string inputValue)
        {
            if (string.IsNullOrEmpty(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
            }
            gartezoGenerator.ValidateInputValueLength(inputValue);

            CheckIfInputIsValidHex(inputValue);

            if (squareSize < ImageGeneratorSDKConstants.CRONTOSIGN_MIN_SQUARE_SIZE || squareSize > ImageGeneratorSDKConstants.CRONTOSIGN_MAX_SQUARE_SIZE)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE);
            }
        }

        private static void CheckIfInputIsValidHex(string inputValue)
        {
            if (!HexCodec.IsHexString(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_NOT_HEXA);
            }

            if (inputValue.Length % 2 != 0)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_NOT_EVEN);
            }
        }
    }
}
