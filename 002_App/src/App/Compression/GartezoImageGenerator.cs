/*
 * Turns a hexadecimal payload into a framed Gartezo matrix image of coloured squares.
 * GenerateGartezoImage validates the text through the supplied IGartezoGenerator and local hex
 * checks, decodes it to bytes, and asks the generator for layout parameters sized to the byte
 * count. The bytes are prefixed with their length, padded to the parameter's buffer size and
 * passed through HexCodec.EncryptSafe. The result is turned into bits with a checksum appended,
 * split into blocks, laid out as a codeword and drawn by GartezoImageRenderer. Any unexpected
 * exception is reported as -5001.
 */
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using System;
using System.Collections.Generic;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace App.Compression
{
    internal static class GartezoImageGenerator
    {
        public static GartezoImageResponse GenerateGartezoImage(IGartezoGenerator gartezoGenerator, int squareSize,
                                                        string inputValue, bool onPaper)
        {
            // Validation runs before the try block, so its coded errors reach the caller directly.
            ValidateParameters(gartezoGenerator, squareSize, inputValue);

            try
            {
                // Even-length hex validated above decodes to half as many bytes; for example, 200
                // characters give 100 bytes.
                byte[] inputValueBytes = HexCodec.FromHex(inputValue);
                GartezoImageParams imgParams = gartezoGenerator.GetImageParams(inputValueBytes.Length);
                return GenerateCroCBGartezoImage(imgParams, squareSize, inputValueBytes,
                    gartezoGenerator.LengthInTwoBytes, onPaper);
            }
            catch (ImageGeneratorSDKException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR, e);
            }
        }

        private static GartezoImageResponse GenerateCroCBGartezoImage(GartezoImageParams imgParams, int squareSize, byte[] inputValueBytes,
            bool addZeroBeforeMessageLength, bool onPaper)
        {
            bool[] inputBytesAsBitsInSquares = TransferBytesToSquares(inputValueBytes, imgParams.InputLengthByte, addZeroBeforeMessageLength);

            List<short[]> modulatedCodes = BlockLayout.SplitIntoBlocks(inputBytesAsBitsInSquares, imgParams.ParityBytes);
            // Only the parameter sets with 50 or 336 parity bytes turn this flag off: the short
            // set for up to 88 bytes and the long set for 352–401 bytes.
            bool generateCroCBImage = imgParams.ParityBytes != 50 &&
                imgParams.ParityBytes != 336;

            return GartezoImageRenderer.CreateGartezoImage(
                BlockLayout.BuildCodeword(modulatedCodes, onPaper, generateCroCBImage,
                    imgParams.CodeSquaresPerSide), squareSize, imgParams.CodeSquaresPerSide);
        }

        private static bool[] TransferBytesToSquares(byte[] inputValueInBytes, int inputByteLengthInRS, bool addZeroBeforeMessageLength)
        {
            byte[] inputValueInBytesWithLength = new byte[inputByteLengthInRS];
            if (addZeroBeforeMessageLength)
            {
                // The length is stored big-endian over two bytes when the generator asks for it,
                // otherwise in a single byte; bytes after the payload stay zero as padding.
                inputValueInBytesWithLength[0] = (byte)(inputValueInBytes.Length >> 8);
                inputValueInBytesWithLength[1] = (byte)inputValueInBytes.Length;
            }
            else
            {
                inputValueInBytesWithLength[0] = (byte)inputValueInBytes.Length;
            }
            // The buffer sizes chosen by the parameter classes leave room for the prefix; for
            // example, a 199-byte long message needs 2 + 199 = 201 bytes, exactly its
            // InputLengthByte.
            Array.Copy(inputValueInBytes, 0, inputValueInBytesWithLength, addZeroBeforeMessageLength ? 2 : 1, inputValueInBytes.Length);

            OperationResult encodeResult = HexCodec.EncryptSafe(inputValueInBytesWithLength);
            if (encodeResult.ErrorCode != 0)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR);
            }
            return Crc24.AppendChecksum(BitConverterHelper.BytesToBools(encodeResult.Data));
        }

        private static void ValidateParameters(IGartezoGenerator gartezoGenerator, int squareSize, string inputValue)
        {
            if (string.IsNullOrEmpty(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
            }

            gartezoGenerator.ValidateInputValueLength(inputValue);
            ValidateHexValue(inputValue);

            if (squareSize < ImageGeneratorSDKConstants.CRONTOSIGN_MIN_SQUARE_SIZE || squareSize > ImageGeneratorSDKConstants.CRONTOSIGN_MAX_SQUARE_SIZE)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE);
            }
        }

        private static void ValidateHexValue(string inputValue)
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
