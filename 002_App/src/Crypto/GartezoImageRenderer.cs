/*
 * Renders a square grid of 2-bit module values into a SkiaSharp bitmap. CreateGartezoImage sizes
 * the bitmap, clears it white, then draws a black rounded frame with a white rounded inner zone
 * before painting the modules on top; drawing the frame after the modules would cover them. Each
 * value is mapped to a colour and drawn as a small rounded square, read from the array column by
 * column. The canvas is disposed on return, while the bitmap passes to the response object.
 */
using System;
using SkiaSharp;
using TorsaRel.Image.Generators;

namespace Crypto {
    internal static class GartezoImageRenderer {
        /// <summary>
        /// Main method called to create the Gartezo image
        /// </summary>
        public static GartezoImageResponse CreateGartezoImage(short[] modulatedCode, int pixelsPerSquare, short squaresPerSide) {
            // Calculate the final size of the image
            short size = (short)(pixelsPerSquare * (squaresPerSide + 6 + 4));
            // The bitmap uses 16-bit RGB565 pixels with no alpha. Only the canvas is disposed
            // here, so the returned response holds the live bitmap.
            SKBitmap bitmap = new SKBitmap(size, size, SKColorType.Rgb565, SKAlphaType.Opaque);
            GartezoImageResponse result;
            using (SKCanvas canvas = new SKCanvas(bitmap)) {
                canvas.Clear(SKColors.White);

                // Calculate the offset for the start of the modulated code
                int offset = size - (squaresPerSide + 6 + 4) * pixelsPerSquare;

                // Draw the quiet zone
                DrawQuietZone(canvas, pixelsPerSquare, offset, squaresPerSide);

                // Draw the modulated code
                DrawModulatedCode(modulatedCode, canvas, pixelsPerSquare, offset, squaresPerSide);

                result = new GartezoImageResponse(bitmap);
            }
            return result;
        }

        /// <summary>
        /// Method used to draw the quiet zone
        /// </summary>
        /// <param name="canvas">Canvas used to draw on the image</param>
        /// <param name="pixelsPerSquare">Number of pixels per module</param>
        /// <param name="offset">Offset of the start of the drawing</param>
        /// <param name="squaresPerSide">Number of modules per side</param>
        private static void DrawQuietZone(SKCanvas canvas, int pixelsPerSquare, int offset, short squaresPerSide) {
            int outerRadius = (int)Math.Round(pixelsPerSquare * 14d / 6d);
            int innerRadius = (int)Math.Round(pixelsPerSquare * 6d / 6d);

            (float position, float size) outer = (offset / 2 + pixelsPerSquare * 4 / 2, pixelsPerSquare * (squaresPerSide + 6));
            (float position, float size) inner = (offset / 2 + pixelsPerSquare * 4, pixelsPerSquare * (squaresPerSide + 2));

            // With pixelsPerSquare 6 the corner radii start at 14 and 6, and are reduced here to 7
            // and 3.
            outerRadius -= 7;
            innerRadius -= 3;

            // Black paint for the outer frame
            using SKPaint paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
            // With pixelsPerSquare 6, squaresPerSide 20 and offset 0, the bitmap is 180 wide. The
            // outer frame starts at 12 and is 156 wide, ending at 168. The inner zone starts at 24
            // and is 132 wide, ending at 156. This leaves a black band 2 modules thick.
            canvas.DrawRoundRect(outer.position, outer.position, outer.size, outer.size, outerRadius, outerRadius, paint);

            // White paint for the inner zone
            paint.Color = SKColors.White;
            canvas.DrawRoundRect(inner.position, inner.position, inner.size, inner.size, innerRadius, innerRadius, paint);

            canvas.Save();
        }

        /// <summary>
        /// Method used to draw the modulated code
        /// </summary>
        /// <param name="modulatedCode">Array of modulated code</param>
        /// <param name="canvas">Canvas used to draw on the image</param>
        /// <param name="pixelsPerSquare">Number of pixels per module</param>
        /// <param name="startOffset">Offset of the start of the modulated code</param>
        /// <param name="squaresPerSide">Number of modules per side</param>
        private static void DrawModulatedCode(short[] modulatedCode, SKCanvas canvas, int pixelsPerSquare, int startOffset, short squaresPerSide) {
            // Calculate the corner radius of each square
            int offsetWithinSquare = (int)Math.Round(pixelsPerSquare * 4d / 6d);
            short c = 0;

            // Calculate the size of the square that represent a module
            int squareSize = pixelsPerSquare == 1 ? 1 : pixelsPerSquare - 1;
            // Larger grids drop the one-pixel gap, so modules fill their whole cell, and they get
            // tighter corners. With pixelsPerSquare 6 the radius is 4 normally, 3 above 25 sides
            // and 2 above 35.
            if (squaresPerSide > 35) {
                squareSize++;
                if (offsetWithinSquare > 1) {
                    offsetWithinSquare -= 2;
                }
            }
            else if (squaresPerSide > 25) {
                squareSize++;
                if (offsetWithinSquare > 0) {
                    offsetWithinSquare--;
                }
            }

            // The first columns and rows are reserved for the frame
            int start = 5;
            using SKPaint paint = new SKPaint { IsAntialias = true };
            // Modules start at cell 5, one cell inside the white zone, which begins at cell 4. In
            // the example above the first module sits at 30 and the last at 144. i is the x cell
            // and j the y cell, so c walks the array down each column first. modulatedCode must
            // hold at least squaresPerSide squared values.
            for (int i = start; i < squaresPerSide + start; i++) {
                for (int j = start; j < squaresPerSide + start; j++) {
                    paint.Color = GetColor(modulatedCode[c]);
                    // A squareSize of pixelsPerSquare minus 1 leaves a one-pixel white gap to the
                    // right of and below each module.
                    canvas.DrawRoundRect(startOffset / 2 + i * pixelsPerSquare, startOffset / 2 + j * pixelsPerSquare, squareSize, squareSize, offsetWithinSquare, offsetWithinSquare, paint);
                    c++;
                }
            }
            canvas.Save();
        }

        /// <summary>
        /// Transform the 2 bit value into a color
        /// </summary>
        /// <param name="value">2 bit value</param>
        /// <returns>Color corresponding to the value, black for a wrong value</returns>
        private static SKColor GetColor(short value) {
            switch (value) {
                case 0:
                    return SKColors.White;
                case 1:
                    return SKColors.Red;
                case 2:
                    return SKColors.Lime;
                case 3:
                    return SKColors.Blue;
                // Values outside 0 to 3 are drawn black, the same colour as the frame.
                default:
                    return SKColors.Black;
            }
        }
    }
}
