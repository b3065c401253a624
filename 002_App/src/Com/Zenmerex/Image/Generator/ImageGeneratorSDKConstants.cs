/*
 * Named copies of the limits and level numbers that ImageGeneratorSDK enforces. The generator
 * compares against its own literals, so changing a value here does not change its behaviour, and
 * the two must be kept in step by hand.
 */
namespace Com.Zenmerex.Image.Generator
{
    public static class ImageGeneratorSDKConstants
    {
        public const int CRONTOSIGN_MIN_SQUARE_SIZE = 1;
        public const int CRONTOSIGN_MAX_SQUARE_SIZE = 80;
        public const int CRONTOSIGN_MAX_INPUT_VALUE_LENGTH = 200;
        /// <summary>
        /// 1070 hex characters, which is 535 payload bytes.
        /// </summary>
        public const int DYNAMIC_GARTEZO_IMAGE_MAX_INPUT_VALUE_LENGTH = 1070;
        public const int QRCODE_MIN_IMAGE_SIZE = 25;
        /// <summary>
        /// The accepted range is inclusive, from 25 to 2800.
        /// </summary>
        public const int QRCODE_MAX_IMAGE_SIZE = 2800;
        public const int QRCODE_MAX_INPUT_VALUE_LENGTH = 4296;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_LOW_MAX_INPUT_VALUE_LENGTH = 4296;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE_MAX_INPUT_VALUE_LENGTH = 3391;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_QUALITY_MAX_INPUT_VALUE_LENGTH = 2420;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_HIGH_MAX_INPUT_VALUE_LENGTH = 1852;
        /// <summary>
        /// These are the values accepted as errorCorrectionLevel; they select L, M, Q and H in
        /// turn.
        /// </summary>
        public const int QRCODE_ERROR_CORRECTION_LEVEL_LOW = 1;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE = 2;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_QUALITY = 3;
        public const int QRCODE_ERROR_CORRECTION_LEVEL_HIGH = 4;
    }
}
