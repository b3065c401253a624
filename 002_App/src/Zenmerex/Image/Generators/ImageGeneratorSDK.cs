using System;
using System.IO;
using System.Linq;
using ImageGeneratorSDK.Sources;
using ImageGeneratorSDK.Sources.Generators;
using ImageGeneratorSDK.Sources.Management;
using SkiaSharp;
using Zenmerex.Image.Exceptions;

namespace Zenmerex.Image.Generators
{
    /// <summary>
    /// This class contains methods to generate Gartezo image and QRCode black and white
    /// </summary>
    public static class ImageGeneratorSDK
    {
        public const string VERSION = "4.23.0";

        /// <summary>
        /// Calls <see cref="GenerateGartezoSign(int, string, bool)"/> with <paramref name="onPaper"/> to true
        /// </summary>
        /// <param name="squareSize">Must between 1 and 80</param>
        /// <param name="inputValue">Length must between 1 and 200</param>
        public static GartezoImageResponse GenerateGartezoSign(int squareSize, string inputValue)
        {
            return GenerateGartezoSign(squareSize, inputValue, onPaper: true);
        }

        /// <summary>
        /// Generate a Zenmerex GartezoSign image from the square size and the value passed. The produced
        /// Gartezo image will be a square, respecting the square size, and encoding the input value
        /// passed.
        /// <para />
        /// Example:
        /// <code>
        /// GartezoImageResponse response = GenerateGartezoSign(8, "CA638102FB2753380F1E300EEAC80FE74CE90F72EB4790437A7ECBA");
        /// </code>
        /// The generated image will be a square image respecting the square size, with each pixel representing the codification
        /// with the value passed.
        /// </summary>
        /// <param name="squareSize">Must between 1 and 80</param>
        /// <param name="inputValue">Length must between 1 and 200</param>
        /// <param name="onPaper">
        /// Representing the background of the Gartezo image, white if true, black if false; setting this
        /// parameter to false will use a different codification, so the produced Gartezo sign will be
        /// unreadable by any Zenmerex's device if onPaper is not set to true.
        /// </param>
        /// <returns>
        /// A <see cref="GartezoImageResponse"/>
        /// </returns>
        /// <exception cref="ImageGeneratorSDKException"></exception>
        public static GartezoImageResponse GenerateGartezoSign(int squareSize, string inputValue, bool onPaper)
        {
            return GenerateGartezoImage(new GartezoSign(), squareSize, inputValue, onPaper);
        }

        /// <summary>
        /// Generate a Zenmerex GartezoSign image from the square size and the value passed.
        /// The length of <paramref name="inputValue"/> may vary, with a maximum limit of 1070. If the length
        /// of <paramref name="inputValue"/> is less than or equal to 200, the call will be forwarded to
        /// <br/>
        /// <code>GenerateGartezoSign(squareSize, inputValue, onPaper);</code>
        /// <br/>
        /// resulting in a Gartezo image that respects the square size and encodes the input value.
        /// <para />
        /// If the length of <paramref name="inputValue"/> exceeds 200, the generated GartezoSign will fill the
        /// complete canvas with the encoded input value. The generated image will also feature signature and
        /// verification pixels.
        /// <br />
        /// When the length of <paramref name="inputValue"/> is greater than 200, <paramref name="squareSize"/>
        /// will not be respected; remaining pixels will be white if <paramref name="onPaper"/> is set to false;
        /// otherwise, remaining pixels are left transparent.
        /// <para />
        /// If the length of <paramref name="inputValue"/> is greater than 1070, an
        /// <see cref="ImageGeneratorSDKException"/> will be thrown.
        /// 
        /// </summary>
        /// <param name="squareSize">Must between 1 and 80</param>
        /// <param name="inputValue">Length must between 1 and 1070</param>
        /// <param name="onPaper">
        /// Representing the background of the Gartezo image, white if true, black if false; setting this
        /// parameter to false will use a different codification, so the produced Gartezo sign will be
        /// unreadable by any Zenmerex's device if onPaper is not set to true.
        /// </param>
        /// <returns>
        /// A <see cref="GartezoImageResponse"/>
        /// </returns>
        /// <exception cref="ImageGeneratorSDKException"></exception>
        public static GartezoImageResponse GenerateDynamicGartezoImage(int squareSize, string inputValue, bool onPaper)
        {
            // A null input fails the comparison, so it skips the short path and goes to the
            // dynamic generator, whose checks handle it. Inputs up to 200 characters, including
            // empty ones, take the GartezoSign path with its own checks.
            if (inputValue?.Length <= ImageGeneratorSDKConstants.CRONTOSIGN_MAX_INPUT_VALUE_LENGTH)
                return GenerateGartezoSign(squareSize, inputValue, onPaper);

            // Only inputs longer than 200 reach here. For them the square size is not respected
            // and the canvas is filled, as documented above.
            return GenerateGartezoImage(new DynamicGartezoImage(), squareSize, inputValue, onPaper);
        }

        /// <summary>
        /// All Gartezo generation funnels through here so callers see only
        /// ImageGeneratorSDKException. Any other exception is wrapped as INTERNAL_ERROR with the
        /// original kept as Cause.
        /// </summary>
        private static GartezoImageResponse GenerateGartezoImage(Generator imageGenerator, int squareSize, string inputValue, bool onPaper)
        {
            try
            {
                return ImageGeneratorManager.GenerateGartezoImage(imageGenerator, squareSize, inputValue, onPaper);
            }
            catch (ImageGeneratorSDKException)
            {
                // This clause must stay ahead of the general catch. Without it, specific error
                // codes raised by validation would be rewrapped as INTERNAL_ERROR.
                throw;
            }
            catch (Exception e)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, e);
            }
        }

        /// <summary>
        /// This method provides the ability to generate a black and white QRCode image from the provided
        /// <paramref name="inputValue"/> and <paramref name="errorCorrectionLevel"/>, with the size of
        /// <paramref name="imageSize"/>.
        /// <para />
        /// The output image can then be saved by calling the <code>SaveImage</code>
        /// method from the returned <see cref="BWQRCodeResponse" />:
        /// <code>
        /// bwqrCodeResponse.SaveImage("qrcode.png");
        /// </code>
        /// </summary>
        /// <param name="imageSize">
        /// The size of the generated image in pixel (imageSize x imageSize). Must
        /// be between 25 and 2800
        /// </param>
        /// <param name="inputValue">The data value to be encoded.</param>
        /// <param name="errorCorrectionLevel">The ability of the QRCode to remain readable even if it is damaged (1:Low, 2:Middle, 3:Quality, 4:High)</param>
        /// <returns>An image response</returns>
        /// <exception cref="ImageGeneratorSDKException">If something went wrong during the generation</exception>
        /// <seealso cref="ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_LOW"/>
        /// <seealso cref="ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_MIDDLE"/>
        /// <seealso cref="ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_QUALITY"/>
        /// <seealso cref="ImageGeneratorSDKConstants.QRCODE_ERROR_CORRECTION_LEVEL_HIGH"/>
        public static BWQRCodeResponse GenerateBWQRCode(int imageSize, string inputValue, int errorCorrectionLevel)
        {
            try
            {
                // The size, error correction level and input length limits are checked by the
                // manager, not here. This wrapper only normalises exceptions.
                return QRCodeEncoderManager.GenerateBWQRCode(imageSize, inputValue, errorCorrectionLevel);
            }
            catch (ImageGeneratorSDKException)
            {
                // Keeps validation codes such as QRCODE_IMAGE_SIZE_INVALID_VALUE intact instead of
                // folding them into INTERNAL_ERROR.
                throw;
            }
            catch (Exception e)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR, e);
            }
        }
    }

    public class BWQRCodeResponse : ImageResponse
    {
        /// <summary>
        /// Boolean matrix that is used to construct the image
        /// </summary>
        public bool[][] BooleanMatrix { get; set; }

        public BWQRCodeResponse(SKBitmap imageBitmap, bool[][] booleanMatrix) : base(imageBitmap)
        {
            BooleanMatrix = booleanMatrix;
        }

        /// <summary>
        /// Zeroes every row of the matrix before dropping it, so the encoded data does not stay
        /// readable in memory until collection. Null rows are skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed && BooleanMatrix != null)
            {
                for (var i = 0; i < BooleanMatrix.Length; i++)
                {
                    if (BooleanMatrix[i] != null)
                        Array.Clear(BooleanMatrix[i], 0, BooleanMatrix[i].Length);
                }

                Array.Clear(BooleanMatrix, 0, BooleanMatrix.Length);
                BooleanMatrix = null;
            }

            // This runs even after an earlier dispose; the base class guards against freeing the
            // bitmap twice.
            base.Dispose(disposing);
        }
    }

    public class GartezoImageResponse : ImageResponse
    {
        public GartezoImageResponse(SKBitmap imageBitmap) : base(imageBitmap) {}
    }

    public abstract class ImageResponse : IDisposable
    {
        /// <summary>
        /// These formats are excluded from export. Every other SKEncodedImageFormat value is
        /// accepted by file suffix.
        /// </summary>
        private static readonly SKEncodedImageFormat[] UnsupportedImageFormats =
        {
            SKEncodedImageFormat.Bmp,
            SKEncodedImageFormat.Gif,
            SKEncodedImageFormat.Ico,
            SKEncodedImageFormat.Ktx,
            SKEncodedImageFormat.Pkm,
            SKEncodedImageFormat.Wbmp
        };

        /// <summary>
        /// Built once per process from the enum, so new SkiaSharp formats become supported
        /// automatically unless they are added to the list above.
        /// </summary>
        private static readonly SKEncodedImageFormat[] SupportedImageFormats = Enum.GetValues(typeof(SKEncodedImageFormat))
            .Cast<SKEncodedImageFormat>()
            .Except(UnsupportedImageFormats)
            .ToArray();

        public SKBitmap ImageBitmap { get; protected set; }

        protected ImageResponse(SKBitmap imageBitmap)
        {
            ImageBitmap = imageBitmap;
            // Marks the bitmap read-only, so SKImage.FromBitmap during save can share its pixels
            // instead of copying them.
            ImageBitmap.SetImmutable();
        }

        /// <summary>
        /// Export the generated image to a file.
        /// <para />
        /// The file type is selectable by passing a suffix in the <paramref name="filePath"/> string.
        /// <para />
        /// Example:
        /// <br />
        /// <code>
        /// SaveImage("image.png");
        /// </code>
        /// <br />
        /// If the suffix does not name a supported file type, no file is exported.
        /// </summary>
        /// <param name="filePath">The name of the file to export, with its suffix.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="filePath"/> is null, empty or white space</exception>
        /// <exception cref="ImageGeneratorSDKException">If the suffix of <paramref name="filePath"/> is not a supported file type</exception>
        /// <seealso cref="ImageFormatConstants"/>
        public void SaveImage(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var exportInfo = ExtractFilePathAndFormat(filePath);

            using (var image = SKImage.FromBitmap(ImageBitmap))
            using (var encodedData = image.Encode(exportInfo.Format, 100) ?? throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR))
            using (var stream = File.Create(exportInfo.FilePath))
            {
                encodedData.SaveTo(stream);
            }
        }

        private (string FilePath, SKEncodedImageFormat Format) ExtractFilePathAndFormat(string filePath)
        {
            // Only the text after the last dot counts, so "a.b.png" gives "png". A path with no
            // dot compares the whole path as the format and is rejected.
            var split = filePath.Split('.');
            var format = split.Last();
            SKEncodedImageFormat encodingFormat;
            for (int i = 0; i < SupportedImageFormats.Length; i++)
            {
                encodingFormat = SupportedImageFormats[i];
                // Matches the enum name case-insensitively, so "PNG" and "png" both select Png.
                if (string.Equals(format, encodingFormat.ToString(), StringComparison.OrdinalIgnoreCase))
                    return (filePath, encodingFormat);

                // Gives Jpeg extra suffix aliases from ImageFormatConstants. That lookup uses
                // Contains on the raw suffix, so it may be case-sensitive, unlike the name match
                // above.
                if (string.Equals(SKEncodedImageFormat.Jpeg.ToString(), encodingFormat.ToString()))
                {
                    if (ImageFormatConstants.SUPPORTED_IMAGE_JPG_FORMAT.Contains(format))
                        return (filePath, encodingFormat);
                }
            }

            // An unknown suffix is reported as INTERNAL_ERROR. No file is created, because this
            // throw happens before File.Create.
            throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);
        }

        #region Dispose

        protected bool _disposed;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose frees the bitmap. The flag is set either way, so later
            // calls do nothing.
            if (!_disposed && disposing)
            {
                if (ImageBitmap != null)
                    ImageBitmap.Dispose();
            }

            _disposed = true;
        }

        #endregion
    }
}
