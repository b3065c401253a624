/*
 * Validates input and turns it into bitmaps. A hexadecimal payload is parsed to bytes, given a
 * length prefix, passed through a big-number and bit-array pipeline, split into short rows and
 * drawn by ImageMatrixRenderer. Any text is encoded by ZXing into a QR bit matrix, which is copied
 * pixel by pixel into a black-and-white bitmap and a matching boolean grid. All methods are static
 * and share no state. Every failure surfaces as ImageGeneratorSDKException: validation codes pass
 * through unchanged, and other exceptions are wrapped as -5001 during matrix building and -5000
 * elsewhere.
 */
namespace Com.Zenmerex.Image.Generator
{
    using Com.Zenmerex.Image.Exception;
    using Com.Zenmerex.Image.Internal;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using ZXing;
    using ZXing.Common;
    using ZXing.QrCode;
    using ZXing.QrCode.Internal;

    public class ImageGeneratorSDK
    {
        public const string VERSION = "4.22.13";

        public static Bitmap GenerateGartezoSign(int squareSize, string inputValue)
        {
            return GenerateGartezoSign(squareSize, inputValue, true);
        }

        public static Bitmap GenerateGartezoSign(int squareSize, string inputValue, bool onPaper)
        {
            Bitmap bitmap = null;
            try
            {
                // Checks run in this order, so an empty string reports -5004 before any hex,
                // length or square-size error.
                VerifyEmptyValue(inputValue);
                VerifyHexadecimalValue(inputValue);
                // 200 hex characters is at most 100 bytes, which with the one-byte length prefix
                // exactly fills the larger 101-byte layout.
                if (inputValue.Length > ImageGeneratorSDKConstants.CRONTOSIGN_MAX_INPUT_VALUE_LENGTH)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
                }
                if ((squareSize < ImageGeneratorSDKConstants.CRONTOSIGN_MIN_SQUARE_SIZE) || (squareSize > ImageGeneratorSDKConstants.CRONTOSIGN_MAX_SQUARE_SIZE))
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE);
                }
                // Both layouts in this method use height 25.
                short heightImageArea = 25;
                byte[] bytes = ImageUtils.HexToBytes(inputValue);
                try
                {
                    // The +1 counts the length prefix byte. Example: 88 bytes gives 89, which is
                    // not above 89, so 89 bytes at width 50; 90 bytes gives 91, so 101 bytes at
                    // width 38.
                    int sizeMatrix = (bytes.Length + 1) > 89 ? 101 : 89;
                    short widthImageArea = (short) ((sizeMatrix == 101) ? 38 : 50);
                    bitmap = GenerateImageMatrix(squareSize, bytes, sizeMatrix, false, widthImageArea, onPaper, heightImageArea);
                }
                catch (ImageGeneratorSDKException)
                {
                    // Rethrown as is, so a specific code raised while building the matrix is not
                    // replaced by -5001.
                    throw;
                }
                catch (Exception exception)
                {
                    // Any other failure while building or drawing, such as a payload that does not
                    // fit the buffer, becomes -5001 with the original kept as cause.
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR, exception);
                }
            }
            catch (ImageGeneratorSDKException)
            {
                throw;
            }
            catch (Exception exception2)
            {
                // Failures outside the inner block, for example during hex parsing, become -5000.
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, exception2);
            }
            return bitmap;
        }

        public static Bitmap GenerateDynamicGartezoImage(int squareSize, string inputValue, bool onPaper)
        {
            Bitmap bitmap = null;
            try
            {
                VerifyEmptyValue(inputValue);
                VerifyHexadecimalValue(inputValue);
                // Payloads of up to 200 hex characters go to GenerateGartezoSign, so they get the
                // one-byte-prefix layout together with that method's own checks and codes.
                if (inputValue.Length <= ImageGeneratorSDKConstants.CRONTOSIGN_MAX_INPUT_VALUE_LENGTH)
                {
                    return GenerateGartezoSign(squareSize, inputValue, onPaper);
                }
                if ((squareSize < ImageGeneratorSDKConstants.CRONTOSIGN_MIN_SQUARE_SIZE) || (squareSize > ImageGeneratorSDKConstants.CRONTOSIGN_MAX_SQUARE_SIZE))
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE);
                }
                // 1070 hex characters, that is 535 bytes.
                if (inputValue.Length > ImageGeneratorSDKConstants.DYNAMIC_GARTEZO_IMAGE_MAX_INPUT_VALUE_LENGTH)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
                }
                byte[] bytes = ImageUtils.HexToBytes(inputValue);
                try
                {
                    int length = bytes.Length;
                    short widthImageArea;
                    short heightImageArea;
                    int sizeMatrix;
                    // Each tier sets a width, a height and a buffer size that holds the payload
                    // plus its two-byte prefix: under 200 bytes gives 201, under 352 gives 353,
                    // under 402 gives 403, and up to 535 gives 541. Example: 300 hex characters
                    // are 150 bytes, giving width 88, height 35 and 201 bytes.
                    if (length < 200)
                    {
                        widthImageArea = 88;
                        heightImageArea = 35;
                        sizeMatrix = 201;
                    }
                    else if (length < 352)
                    {
                        widthImageArea = 136;
                        heightImageArea = 45;
                        sizeMatrix = 353;
                    }
                    else if (length < 402)
                    {
                        widthImageArea = 336;
                        heightImageArea = 55;
                        sizeMatrix = 403;
                    }
                    else
                    {
                        widthImageArea = 198;
                        heightImageArea = 55;
                        sizeMatrix = 541;
                    }
                    bitmap = GenerateImageMatrix(squareSize, bytes, sizeMatrix, true, widthImageArea, onPaper, heightImageArea);
                }
                catch (ImageGeneratorSDKException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR, exception);
                }
            }
            catch (ImageGeneratorSDKException)
            {
                throw;
            }
            catch (Exception exception2)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, exception2);
            }
            return bitmap;
        }

        private static bool[] GenerateDataMatrix(byte[] data, int sizeMatrix, bool useTwoBytesLengthDataField)
        {
            // The buffer is exactly sizeMatrix bytes long; bytes after the payload stay zero.
            byte[] destinationArray = new byte[sizeMatrix];
            // The two-byte prefix is big-endian, so 300 bytes are written as 0x01 then 0x2C. The
            // one-byte form holds at most 255, and its only caller sends at most 100.
            if (useTwoBytesLengthDataField)
            {
                destinationArray[0] = (byte) (data.Length >> 8);
                destinationArray[1] = (byte) data.Length;
            }
            else
            {
                destinationArray[0] = (byte) data.Length;
            }
            // Array.Copy throws if the payload does not fit after the prefix, and the callers
            // report that as -5001.
            Array.Copy(data, 0, destinationArray, useTwoBytesLengthDataField ? 2 : 1, data.Length);
            BigNumber bigNumber = ImageUtils.ToBigNumber(destinationArray);
            if (bigNumber.GetSignum() == 0)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.CRONTOSIGN_GENERATION_ERROR);
            }

            // The big number's bytes pass through ByteArrayConverter and then
            // BooleanArrayConverter to give the bool sequence that MatrixConverter lays out.
            bool[] flagsArray = BooleanArrayConverter.Convert(ByteArrayConverter.Convert(bigNumber.ToByteArray()));
            return flagsArray;
        }

        private static Bitmap GenerateImageMatrix(int squareSize, byte[] data, int sizeMatrix, bool useTwoBytesLengthDataField, int widthImageArea, bool onPaper, short heightImageArea)
        {
            List<short[]> matrix = MatrixConverter.Convert(GenerateDataMatrix(data, sizeMatrix, useTwoBytesLengthDataField), widthImageArea);
            // Only widths 50 and 336 are drawn without rotation. That covers the 89-byte
            // layout and the 353-to-403-byte tier; all other widths set rotate.
            bool rotate = (widthImageArea != 50) && (widthImageArea != 336);
            return ImageMatrixRenderer.GenerateImageMatrix(MatrixConverter.CreateImage(matrix, onPaper, rotate, heightImageArea), squareSize, heightImageArea);
        }

        public static BWQRCodeResponse GenerateBWQRCode(int imageSize, string inputValue, int errorCorrectionLevel)
        {
            BWQRCodeResponse response = null;
            try
            {
                // Image size, text and level are all validated inside GenerateQRCodeMatrix before
                // anything is drawn.
                BitMatrix matrix = GenerateQRCodeMatrix(imageSize, inputValue, errorCorrectionLevel);
                int height = matrix.Height;
                int width = matrix.Width;
                bool[][] booleanMatrix = new bool[width][];
                Bitmap image = new Bitmap(width, height);
                for (int j = 0; j < width; j++)
                {
                    booleanMatrix[j] = new bool[height];
                }
                for (int i = 0; i < height; i++)
                {
                    // ZXing's BitArray stores row position i in word i/32 at bit i%32.
                    ZXing.Common.BitArray row = matrix.getRow(i, null);
                    int[] array = row.Array;
                    // This is rounded up to whole 32-bit words, so values can be longer than
                    // width; the extra entries are never read.
                    bool[] values = new bool[array.Length * 32];
                    for (int k = 0; k < array.Length; k++)
                    {
                        // BitConverter emits each word in machine byte order, and
                        // System.Collections.BitArray numbers bits from the low bit of the first
                        // byte. On a little-endian machine values[32k + b] is therefore row
                        // position 32k + b; for example, bit 5 of word 1 lands in values[37].
                        new System.Collections.BitArray(BitConverter.GetBytes(array[k])).CopyTo(values, 32 * k);
                    }
                    for (int m = 0; m < width; m++)
                    {
                        booleanMatrix[i][m] = values[m];
                        // A set module is drawn black and recorded as true; a clear one is drawn
                        // white and recorded as false.
                        if (values[m])
                        {
                            image.SetPixel(m, i, Color.Black);
                        }
                        else
                        {
                            image.SetPixel(m, i, Color.White);
                        }
                    }
                }
                response = new BWQRCodeResponse(image, booleanMatrix);
            }
            catch (ImageGeneratorSDKException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, exception);
            }
            return response;
        }

        private static BitMatrix GenerateQRCodeMatrix(int qRCodeImageSize, string inputValue, int errorCorrectionLevel)
        {
            VerifyEmptyValue(inputValue);
            // The size must be 25 to 2800 inclusive. It is checked before the level, so a bad size
            // reports -5002 even when the level is also bad.
            if ((qRCodeImageSize < ImageGeneratorSDKConstants.QRCODE_MIN_IMAGE_SIZE) || (qRCodeImageSize > ImageGeneratorSDKConstants.QRCODE_MAX_IMAGE_SIZE))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE);
            }
            IDictionary<EncodeHintType, object> dictionary = new Dictionary<EncodeHintType, object>();
            // Levels 1 to 4 map to L, M, Q and H. Each level caps the text at the largest QR
            // symbol's alphanumeric capacity for that level: 4296, 3391, 2420 and 1852 characters.
            if (errorCorrectionLevel == ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW)
            {
                if (inputValue.Length > ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW_MAX_INPUT_VALUE_LENGTH)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
                }
                dictionary.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.L);
            }
            else if (errorCorrectionLevel == ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE)
            {
                if (inputValue.Length > ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE_MAX_INPUT_VALUE_LENGTH)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
                }
                dictionary.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.M);
            }
            else if (errorCorrectionLevel == ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY)
            {
                if (inputValue.Length > ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY_MAX_INPUT_VALUE_LENGTH)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
                }
                dictionary.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.Q);
            }
            else
            {
                if (errorCorrectionLevel != ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH)
                {
                    // Any level number outside 1 to 4 is rejected here.
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
                }
                if (inputValue.Length > ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH_MAX_INPUT_VALUE_LENGTH)
                {
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_TOO_LONG);
                }
                dictionary.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H);
            }
            QRCodeWriter writer = new QRCodeWriter();
            // Exceptions from the writer, such as text that still does not fit in its chosen
            // encoding, propagate unwrapped and are turned into -5000 by GenerateBWQRCode.
            return writer.encode(inputValue, BarcodeFormat.QR_CODE, qRCodeImageSize, qRCodeImageSize, dictionary);
        }

        private static void VerifyEmptyValue(string inputValue)
        {
            // ImageUtils.IsEmpty decides what counts as empty; such input reports -5004.
            if (ImageUtils.IsEmpty(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
            }
        }

        private static void VerifyHexadecimalValue(string inputValue)
        {
            if (!ImageUtils.IsHexadecimal(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_NOT_HEXA);
            }
            // Evenness is checked after the digit check, so "abc" reports -5007 while "xyz"
            // reports -5006; an odd count cannot be split into whole bytes.
            if ((inputValue.Length % 2) != 0)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_NOT_EVEN);
            }
        }
    }
}
