namespace Zenmerex.Image.Exceptions
{
    /// <summary>
    /// All codes are negative and consecutive from -5000. A new code should continue the sequence
    /// so that no two meanings share a value.
    /// </summary>
    public static class ImageGeneratorSDKErrorCodes
    {
        /// <summary>
        /// An unknown error occurs
        /// </summary>
        public const int INTERNAL_ERROR = -5000;

        /// <summary>
        /// An error occurs at the GartezoSign generation
        /// </summary>
        public const int CRONTOSIGN_GENERATION_ERROR = -5001;

        /// <summary>
        /// The provided image size is not between 25 and 2800
        /// </summary>
        public const int QRCODE_IMAGE_SIZE_INVALID_VALUE = -5002;

        /// <summary>
        /// The provided squared size is not between 1 and 80
        /// </summary>
        public const int CRONTOSIGN_SQUARE_SIZE_INVALID_VALUE = -5003;

        /// <summary>
        /// The provided input value is empty
        /// </summary>
        public const int INPUT_VALUE_EMPTY = -5004;

        /// <summary>
        /// The length of the provided input value is too long
        /// </summary>
        public const int INPUT_VALUE_TOO_LONG = -5005;

        /// <summary>
        /// The input value has to be an hexadecimal string
        /// </summary>
        public const int INPUT_VALUE_NOT_HEXA = -5006;

        /// <summary>
        /// The input value length has to be even
        /// </summary>
        public const int INPUT_VALUE_NOT_EVEN = -5007;

        /// <summary>
        /// The provided error correction level is not between 1 and 4
        /// </summary>
        public const int QRCODE_ERROR_CORRECTION_LEVEL_INVALID_VALUE = -5008;
    }
}
