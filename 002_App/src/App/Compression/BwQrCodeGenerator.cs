/*
 * Turns a text string into a black-and-white QR code image plus a matching boolean module matrix.
 * GenerateBWQRCode first validates the size and text. GetBitMatrix then builds an error-correction
 * hint; while doing so, GetMaxCharsAllowed and GetCharLimit reject text longer than the limit for its
 * detected mode and level. ZXing then encodes the text into a BitMatrix, and ConstructBWQRCode
 * unpacks that matrix row by row into both an SKBitmap and a bool grid. Every failure leaves as an
 * ImageGeneratorSDKException carrying a negative error code.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using TorsaRel.Image.Exceptions;
using TorsaRel.Image.Generators;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;
using ImageGeneratorSDKConstants = Zenmerex.Image.Generators.ImageGeneratorSDKConstants;

namespace App.Compression
{
    internal static class BwQrCodeGenerator
    {
        public static BWQRCodeResponse GenerateBWQRCode(int imageSize, string inputValue, int errorCorrectionLevel)
        {
            try
            {
                // Validation must run before the hint is built, because the Regex checks in
                // GetMaxCharsAllowed would throw on a null string; here null or empty text fails with
                // -5004 instead.
                ValidateParameters(imageSize, inputValue);
                return ConstructBWQRCode(GetBitMatrix(imageSize, inputValue, errorCorrectionLevel));
            }
            catch (ImageGeneratorSDKException)
            {
                // Errors that already carry a code pass through unchanged, so codes such as -5002
                // or -5008 reach the caller instead of being replaced by -5000.
                throw;
            }
            catch (Exception e)
            {
                // Anything else, such as a ZXing or SkiaSharp exception, becomes -5000 with the
                // original kept as Cause.
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, e);
            }
        }

        private static BitMatrix GetBitMatrix(int imageSize, string inputValue, int errorCorrectionLevel)
        {
            IDictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
            // The hint builder also enforces the length limit, so an over-long text or a level
            // outside 1–4 fails here before any encoding is attempted.
            KeyValuePair<EncodeHintType, object> errorCorrectionLevelHint = GetErrorCorrectionLevelHint(errorCorrectionLevel, inputValue);
            hints.Add(errorCorrectionLevelHint);
            try
            {
                QRCodeWriter codeWriter = new QRCodeWriter();
                // Width and height are both imageSize, so the returned matrix is square; the only
                // hint is the error-correction level, so ZXing's other encoding defaults apply.
                var output = codeWriter.encode(inputValue, BarcodeFormat.QR_CODE, imageSize, imageSize, hints);
                return output;
            }
            catch (WriterException e)
            {
                // Encoder failures, such as text that does not fit at the chosen level, are
                // reported as -5002, the same code used for an out-of-range size.
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE, e);
            }
        }

        private static KeyValuePair<EncodeHintType, object> GetErrorCorrectionLevelHint(int errorCorrectionLevel, string inputValue)
        {
            // The limit depends on both the detected mode and the level, and an invalid level
            // already throws -5008 inside this lookup. Example: a 4000-character string taking the
            // digit branch at level 3 has limit 3993, so it fails with -5002.
            var maxLength = GetMaxCharsAllowed(inputValue, errorCorrectionLevel);
            if (inputValue.Length > maxLength)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE);
            }

            // Levels 1 to 4 map in order to ZXing's L, M, Q and H.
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

        private static BWQRCodeResponse ConstructBWQRCode(BitMatrix matrix)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            // bwMatrix is allocated with width as the outer dimension but filled as [y][x], so it
            // relies on the square matrix that GetBitMatrix requests by passing imageSize for both
            // sides.
            bool[][] bwMatrix = new bool[width][];
            for (int x = 0; x < width; x++)
            {
                bwMatrix[x] = new bool[height];
            }
            SkiaSharp.SKBitmap bitmap = new SkiaSharp.SKBitmap(width, height, false);
            // The same BitArray is passed back into getRow so ZXing can refill it for every row
            // instead of allocating a new one.
            ZXing.Common.BitArray row = null;
            for (int y = 0; y < height; y++)
            {
                row = matrix.getRow(y, row);
                int[] row_array = row.Array;
                // Each int word of the row holds 32 pixels, so the bool buffer is 32 times the
                // word count and may run past width; the tail entries beyond width are ignored.
                bool[] b_row = new bool[row_array.Length * 32];
                for (int i = 0; i < row_array.Length; i++)
                {
                    // Each word is split into bytes and expanded lowest bit first, which puts
                    // pixel 32*i + k at index 32*i + k when BitConverter emits the low byte first,
                    // as on little-endian machines. Example: a first word of value 5 sets pixels 0
                    // and 2.
                    new System.Collections.BitArray(BitConverter.GetBytes(row_array[i])).CopyTo(b_row, 32 * i);
                }
                for (int x = 0; x < width; x++)
                {
                    bwMatrix[y][x] = b_row[x];
                    // A set bit is a dark module painted black and an unset one is painted white,
                    // so the bitmap and bwMatrix agree pixel for pixel.
                    if (b_row[x] == true)
                    {
                        bitmap.SetPixel(x, y, SkiaSharp.SKColors.Black);
                    }
                    else
                        bitmap.SetPixel(x, y, SkiaSharp.SKColors.White);
                }

            }

            return new BWQRCodeResponse(bitmap, bwMatrix);
        }

        private static int GetMaxCharsAllowed(string inputValue, int errorCorrectionLevel)
        {
            QrEncodingMode mode;
            // Patterns are tried in order and the first that matches picks the mode, which only
            // selects a length limit and is not passed on to ZXing.
            if (Regex.IsMatch(inputValue, "[0-9]+"))
            {
                mode = QrEncodingMode.Numeric;
            }
            else if (Regex.IsMatch(inputValue, "[\u0061-\u007A \u0030-\u0039 \u0024 \u0025 \u002A \u002B \u002D \u002E \u002F \u003A]+"))
            {
                mode = QrEncodingMode.Alphanumeric;
            }
            else if (Regex.IsMatch(inputValue, "[0-9 \u0061-\u007A \u0041-\u005A \u0020 \u0024 \u0025 \u002A \u002B \u002D \u002E \u002F \u003A]+"))
            {
                mode = QrEncodingMode.ISO8859_1;
            }
            else if (Regex.IsMatch(inputValue, "^[\0-\u00FF]+$"))
            {
                mode = QrEncodingMode.ShiftJISX0208;
            }
            else
            {
                // Text matching none of the patterns fails with the generic -5000.
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
            }

            return GetCharLimit(mode, errorCorrectionLevel);
        }

        /// <summary>
        /// Returns the maximum input length stored in these tables for a mode and level; a level
        /// outside 1–4 throws -5008 in every mode.
        /// </summary>
        private static int GetCharLimit(QrEncodingMode mode, int errorCorrectionLevel)
        {
            switch (mode)
            {
                case QrEncodingMode.Numeric:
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
                        default:
                            throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
                    }
                case QrEncodingMode.Alphanumeric:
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
                        default:
                            throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
                    }
                case QrEncodingMode.ISO8859_1:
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
                        default:
                            throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
                    }
                case QrEncodingMode.ShiftJISX0208:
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
                        default:
                            throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
                    }
                default:
                    throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE);
            }
        }

        private static void ValidateParameters(int imageSize, string inputValue)
        {
            if (string.IsNullOrEmpty(inputValue))
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INPUT_VALUE_EMPTY);
            }

            // Sizes from 25 to 2800 inclusive are accepted; anything else is reported as -5002.
            if (imageSize < ImageGeneratorSDKConstants.QRCODE_MIN_IMAGE_SIZE || imageSize > ImageGeneratorSDKConstants.QRCODE_MAX_IMAGE_SIZE)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.QRCODE_IMAGE_SIZE_INVALID_VALUE);
            }
        }
    }
}
