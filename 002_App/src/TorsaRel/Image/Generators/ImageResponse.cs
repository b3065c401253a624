/*
 * Wraps a bitmap supplied by a subclass, makes it immutable, and writes it to disk on request.
 * SaveImage first picks the encoder format from the path's extension with GetValidFilePath, which
 * searches the format list built once by the static constructor. It then encodes the bitmap and
 * writes the bytes. Dispose releases the bitmap.
 */
using System;
using System.IO;
using System.Linq;
using TorsaRel.Image.Exceptions;
using SkiaSharp;
using ImageGeneratorSDKErrorCodes = Zenmerex.Image.Exceptions.ImageGeneratorSDKErrorCodes;

namespace TorsaRel.Image.Generators
{
    public abstract class ImageResponse : IDisposable	
    {
        private SKBitmap _imageBitmap;
        private static readonly string[] _jpegExtensions = {"JPG", "JPEG"}; 
        private static readonly SKEncodedImageFormat[] _unsupportedFormats;
        private static readonly SKEncodedImageFormat[] _supportedFormats;
        protected bool isDisposed = false;
        
        public SKBitmap ImageBitmap
        {
            get => _imageBitmap;
            protected set => _imageBitmap = value;
        }

        /// <summary>
        /// imageBitmap must not be null, because SetImmutable is called on it straight away.
        /// </summary>
        protected ImageResponse(SKBitmap imageBitmap)
        {
            ImageBitmap = imageBitmap;
            ImageBitmap.SetImmutable();
        }

        public void SaveImage(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));
            
            // The format is resolved before File.Create, so a rejected extension throws without
            // creating or truncating any file.
            var (newFilePath, imageFormat) = GetValidFilePath(filePath);
            
            using (var imageData = SKImage.FromBitmap(ImageBitmap))
            {
                // Quality 100 is the highest encoder setting, and File.Create overwrites any
                // existing file.
                // Encode gives null for a format that SkiaSharp can only decode, such as Heif.
                using (var format = imageData.Encode(imageFormat, 100) ?? throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR))
                {
                    using (var outputImage = File.Create(newFilePath))
                    {     
                        format.SaveTo(outputImage);
                    }
                }
            }
        }

        /// <summary>
        /// The extension is the text after the last dot, and a path with no dot is tested whole.
        /// For example, "out/photo.png" gives "png", which matches Png ignoring case, so the path
        /// comes back unchanged with Png.
        /// </summary>
        private static (string newFilePath, SKEncodedImageFormat imageFormat) GetValidFilePath(string filePath)
        {
            var splittedFilePath = filePath.Split(new[]{ '.' });
            var fileExtension = splittedFilePath.Last();
            var skImageFormats = _supportedFormats;
            var counter = 0;
            var formatToReturn = SKEncodedImageFormat.Ico; //Filler
            
            while (counter < skImageFormats.Length)
            {
                formatToReturn = skImageFormats[counter];

                if (fileExtension.Equals(formatToReturn.ToString(), StringComparison.OrdinalIgnoreCase))
                    break;
                
                // When the scan reaches Jpeg, an extension found in _jpegExtensions, ignoring
                // case, also ends the search with Jpeg.
                if (formatToReturn.ToString() == SKEncodedImageFormat.Jpeg.ToString())
                    if (_jpegExtensions.Contains(fileExtension, StringComparer.OrdinalIgnoreCase))
                        break;
                    
                counter++;
            }

            // The counter only reaches the end when nothing matched, which includes an empty
            // format list.
            if (counter >= skImageFormats.Length)
            {
                throw new ImageGeneratorSDKException(ImageGeneratorSDKErrorCodes.INTERNAL_ERROR);               
            }
            
            return (filePath, formatToReturn);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
                if (disposing)
                    if (ImageBitmap != null)
                       ImageBitmap.Dispose();
            
            // This is set even when disposing is false, so later calls never dispose the bitmap.
            isDisposed = true;
        }

        static ImageResponse()
        {
            _unsupportedFormats = new SKEncodedImageFormat[]
            {
                SKEncodedImageFormat.Bmp,
                SKEncodedImageFormat.Gif,
                SKEncodedImageFormat.Ico,
                SKEncodedImageFormat.Ktx,
                SKEncodedImageFormat.Pkm,
                SKEncodedImageFormat.Wbmp
            };
            // This holds every enum format except the six listed, so _unsupportedFormats must be
            // assigned first.
            _supportedFormats = ((SKEncodedImageFormat[]) Enum.GetValues(typeof(SKEncodedImageFormat))).Except(_unsupportedFormats).ToArray();
        }
    }
}
