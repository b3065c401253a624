/*
 * Holds a bitmap produced by a Gartezo generator, adding nothing to the ImageResponse base.
 */
using SkiaSharp;

namespace TorsaRel.Image.Generators {

	public class GartezoImageResponse : ImageResponse {
		public GartezoImageResponse(SKBitmap imageBitmap) : base(imageBitmap) {
		}
	}
}
