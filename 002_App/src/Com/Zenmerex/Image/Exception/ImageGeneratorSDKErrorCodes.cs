/*
 * Numeric codes carried by ImageGeneratorSDKException. INTERNAL_ERROR wraps unexpected failures
 * outside matrix building, and the generation error covers failures inside it, usually with the
 * original exception kept as cause.
 */
namespace Com.Zenmerex.Image.Exception
{
    using System;

    public static class ImageGeneratorSDKErrorCodes
    {
        public const int INTERNAL_ERROR = -5000;
        public const int CRONTOSIGN_GENERATION_ERROR = -5001;
        public const int QRCODE_IMAGE_SIZE_INVALID_VALUE = -5002;
        public const int CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE = -5003;
        public const int INPUT_VALUE_EMPTY = -5004;
        public const int INPUT_VALUE_TOO_LONG = -5005;
        public const int INPUT_VALUE_NOT_HEXA = -5006;
        public const int INPUT_VALUE_NOT_EVEN = -5007;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE = -5008;
    }
}
