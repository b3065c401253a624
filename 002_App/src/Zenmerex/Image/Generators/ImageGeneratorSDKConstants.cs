/*
 * Holds the numeric limits the image generator checks against: Gartezo square size and input
 * lengths, QR image size, the four error-correction levels, and internal QR capacity caps.
 * GenerateDynamicGartezoImage compares input length with the 200 cap to choose between plain
 * GartezoSign and the dynamic canvas.
 */
namespace Zenmerex.Image.Generators
{
    public static class ImageGeneratorSDKConstants
    {
        /// <summary>
        /// The documented square-size range of 1 to 80, tied to
        /// CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE.
        /// </summary>
        public const int CRONTOSIGN_MIN_SQUARE_SIZE = 1;
        public const int CRONTOSIGN_MAX_SQUARE_SIZE = 80;
        /// <summary>
        /// Inputs up to this length go to plain GartezoSign even from GenerateDynamicGartezoImage;
        /// longer ones use the dynamic canvas.
        /// </summary>
        public const int CRONTOSIGN_MAX_INPUT_VALUE_LENGTH = 200;
        /// <summary>
        /// Upper cap for the dynamic path, so the dynamic canvas handles lengths 201 to 1070.
        /// </summary>
        public const int DYNAMIC_GARTEZO_IMAGE_MAX_INPUT_VALUE_LENGTH = 1070;

        /// <summary>
        /// The bounds apply to the side length, since QR images are imageSize x imageSize pixels.
        /// </summary>
        public const int QRCODE_MIN_IMAGE_SIZE = 25;
        public const int QRCODE_MAX_IMAGE_SIZE = 2800;
        /// <summary>
        /// These four values are what GenerateBWQRCode accepts as errorCorrectionLevel.
        /// </summary>
        public const int QRCODE_ERROR_CORRECTION_LEVEL_LOW = 1;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE = 2;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_QUALITY = 3;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_HIGH = 4;

        /// <summary>
        /// Maximum character counts per encoding mode and correction level; stronger correction
        /// leaves less room, as alphanumeric falls from 4296 at low to 1852 at high.
        /// </summary>
        internal const int QRCODE_MAX_ALPHANUMERIC_LENGTH_LOW = 4296;
        internal const int QRCODE_MAX_ALPHANUMERIC_LENGTH_MIDDLE = 3391;
        internal const int QRCODE_MAX_ALPHANUMERIC_LENGTH_QUALITY = 2420;
        internal const int QRCODE_MAX_ALPHANUMERIC_LENGTH_HIGH = 1852;
        internal const int QRCODE_MAX_NUMERIC_LENGTH_LOW = 7089;
        internal const int QRCODE_MAX_NUMERIC_LENGTH_MIDDLE = 5596;
        internal const int QRCODE_MAX_NUMERIC_LENGTH_QUALITY = 3993;
        internal const int QRCODE_MAX_NUMERIC_LENGTH_HIGH = 3057;
        internal const int QRCODE_MAX_BYTE_LENGTH_LOW = 2953;
        internal const int QRCODE_MAX_BYTE_LENGTH_MIDDLE = 2331;
        internal const int QRCODE_MAX_BYTE_LENGTH_QUALITY = 1663;
        internal const int QRCODE_MAX_BYTE_LENGTH_HIGH = 1273;
        internal const int QRCODE_MAX_KANJI_LENGTH_LOW = 1817;
        internal const int QRCODE_MAX_KANJI_LENGTH_MIDDLE = 1435;
        internal const int QRCODE_MAX_KANJI_LENGTH_QUALITY = 1024;
        internal const int QRCODE_MAX_KANJI_LENGTH_HIGH = 784;
    }
}
