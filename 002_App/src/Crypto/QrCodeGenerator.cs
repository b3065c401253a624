/*
 * Renders a black-and-white QR code with ZXing and SkiaSharp. GenerateBWQRCode checks the input
 * and image size, then looks up the character limit for the input's encoding mode at the requested
 * error-correction level and maps that level to a ZXing hint. It encodes with QRCodeWriter and
 * copies the resulting BitMatrix into both an SKBitmap and a bool grid. Errors that already carry
 * an SDK code pass through unchanged, and any other exception becomes an internal error.
 */
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using SkiaSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace Crypto
{
    internal static class QrCodeGenerator
    {
        /// <summary>
        /// errorCorrectionLevel must be one of the four QRCODE_ERROR_CORRECTION_LEVEL constants;
        /// anything else raises the invalid-level error during the length lookup.
        /// </summary>
        public static BWQRCodeResponse GenerateBWQRCode(int imageSize, string inputValue, int errorCorrectionLevel)
        {
            try
            {
                Validate(imageSize, inputValue);
                BitMatrix qrCodeBitMatrix = GetQRCodeMatrix(imageSize, inputValue, errorCorrectionLevel);

                return WriteQRCode(qrCodeBitMatrix);
            }
            catch (ImageGeneratorSDKException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, ex);
            }
        }

        private static BitMatrix GetQRCodeMatrix(int imageSize, string inputValue, int errorCorrectionLevel)
        {
            IDictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
            // The dictionary holds only the error-correction hint. Building that hint also runs
            // the length check, so an over-long input fails before ZXing is called.
            hints.Add(GetEncodingHints(errorCorrectionLevel, inputValue));

            try
            {
                // Width and height are both imageSize, and any WriterException from ZXing is
                // reported as an invalid image size.
                return new QRCodeWriter().encode(inputValue, ZXing.BarcodeFormat.QR_CODE, imageSize, imageSize, hints);
            }
            catch (WriterException weEx)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE, weEx);
            }
        }

        private static KeyValuePair<EncodeHintType, object> GetEncodingHints(int errorCorrectionLevel, string inputValue)
        {
            // GetMaxCharsFromMode already throws on an unknown level, so both that error and the
            // length check come before the switch below.
            int max = GetMaxCharsAllowed(inputValue, errorCorrectionLevel);
            if (inputValue.Length > max)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE);
            }

            switch (errorCorrectionLevel)
            {
                case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW:
                    return new KeyValuePair<EncodeHintType, object>(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.L);
                case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE:
                    return new KeyValuePair<EncodeHintType, object>(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.M);
                case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY:
                    return new KeyValuePair<EncodeHintType, object>(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.Q);
                case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH:
                    return new KeyValuePair<EncodeHintType, object>(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H);
                default:
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
            }
        }

        private static BWQRCodeResponse WriteQRCode(BitMatrix matrix)
        {
            // The bitmap has one pixel per matrix cell, so the image is exactly as large as the
            // BitMatrix ZXing returned, with no further scaling.
            int matrixWidth = matrix.Width;
            int matrixHeight = matrix.Height;
            SKBitmap bitmap = new SKBitmap(matrixWidth, matrixHeight, false);
            // The grid is indexed row first, then column, matching how it is filled below.
            bool[][] whiteBlackMatrix = new bool[matrixWidth][];

            for (int x = 0; x < matrixWidth; x++)
            {
                whiteBlackMatrix[x] = new bool[matrixHeight];
            }

            for (int rowIndex = 0; rowIndex < matrixHeight; rowIndex++)
            {
                // getRow returns ZXing's packed BitArray, and passing null lets it allocate a
                // fresh one for each row.
                var row = matrix.getRow(rowIndex, null);
                var intArray = row.Array;

                // Each int holds 32 cells, so the unpacked row can be longer than the matrix
                // width; the copy loop below ignores the extra trailing bits.
                bool[] rowBools = new bool[intArray.Length * 32];

                for (int j = 0; j < intArray.Length; j++)
                {
                    // BitConverter.GetBytes yields the int's bytes in host order, and BitArray
                    // reads each byte least-significant bit first. On a little-endian host, bit k
                    // of int j therefore lands at index 32*j+k, the same column ZXing stores
                    // there; for example, column 37 is bit 5 of int 1.
                    var bitArray = new System.Collections.BitArray(BitConverter.GetBytes(intArray[j]));
                    bitArray.CopyTo(rowBools, (32 * j));
                }

                for (int j = 0; j < matrixWidth; j++)
                {
                    whiteBlackMatrix[rowIndex][j] = rowBools[j];

                    // A set cell is a dark module and is painted black; clear cells are painted
                    // white.
                    if (rowBools[j])
                    {
                        bitmap.SetPixel(j, rowIndex, SKColors.Black);
                    }
                    else
                    {
                        bitmap.SetPixel(j, rowIndex, SKColors.White);
                    }
                }
            }

            // The response carries both the bitmap and the bool grid, where true means black.
            return new BWQRCodeResponse(bitmap, whiteBlackMatrix);
        }

        private static int GetMaxCharsAllowed(string inputValue, int errorCorrectionLevel)
        {
            EncodingMode mode;
            // Modes are tried in a fixed order and the first matching pattern wins, so an input
            // that several patterns accept is limited by the earliest mode's maximum. Input that
            // no pattern accepts is rejected as an internal error.
            if (Regex.IsMatch(inputValue, RegexPatterns.NumberModeMatcher))
            {
                mode = EncodingMode.Numeric;
            }
            else if (Regex.IsMatch(inputValue, RegexPatterns.AlphanumericModeMatcher))
            {
                mode = EncodingMode.Alphanumeric;
            }
            else if (Regex.IsMatch(inputValue, RegexPatterns.ISO88591ModeMatcher))
            {
                mode = EncodingMode.ISO8859_1;
            }
            else if (Regex.IsMatch(inputValue, RegexPatterns.ShiftJISModeMatcher))
            {
                mode = EncodingMode.ShiftJISX0208;
            }
            else
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
            }

            return GetMaxCharsFromMode(mode, errorCorrectionLevel);
        }

        private static int GetMaxCharsFromMode(EncodingMode qrMode, int errorCorrectionLevel)
        {
            // Each mode has its own four per-level limits; for example, Alphanumeric with the HIGH
            // constant returns QRCODE_MAX_ALPHANUMERIC_LENGTH_HIGH. An unknown level matches no
            // inner case, so it breaks out and falls through to the invalid-level error.
            switch (qrMode)
            {
                case EncodingMode.Numeric:
                    switch (errorCorrectionLevel)
                    {
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_NUMERIC_LENGTH_LOW;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_NUMERIC_LENGTH_MIDDLE;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_NUMERIC_LENGTH_QUALITY;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_NUMERIC_LENGTH_HIGH;
                    }
                    break;

                case EncodingMode.Alphanumeric:
                    switch (errorCorrectionLevel)
                    {
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_ALPHANUMERIC_LENGTH_LOW;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_ALPHANUMERIC_LENGTH_MIDDLE;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_ALPHANUMERIC_LENGTH_QUALITY;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_ALPHANUMERIC_LENGTH_HIGH;
                    }
                    break;

                case EncodingMode.ISO8859_1:
                    switch (errorCorrectionLevel)
                    {
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_BYTE_LENGTH_LOW;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_BYTE_LENGTH_MIDDLE;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_BYTE_LENGTH_QUALITY;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_BYTE_LENGTH_HIGH;
                    }
                    break;

                case EncodingMode.ShiftJISX0208:
                    switch (errorCorrectionLevel)
                    {
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_KANJI_LENGTH_LOW;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_KANJI_LENGTH_MIDDLE;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_KANJI_LENGTH_QUALITY;
                        case ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH:
                            return ImageGeneratorSDKConstants.QRCODE_MAX_KANJI_LENGTH_HIGH;
                    }
                    break;
            }

            throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
        }

        private static void Validate(int imageSize, string inputValue)
        {
            // Only emptiness and the image size range are checked here; mode, length and level are
            // checked while building the encoding hint.
            if (string.IsNullOrEmpty(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
            }

            if (imageSize < ImageGeneratorSDKConstants.QRCODE_MIN_IMAGE_SIZE || imageSize > ImageGeneratorSDKConstants.QRCODE_MAX_IMAGE_SIZE)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE);
            }
        }
    }
}
