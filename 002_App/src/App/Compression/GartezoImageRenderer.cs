/*
 * Draws a Gartezo codeword as a bitmap: a white canvas, a black rounded frame with a white rounded
 * interior, then one rounded coloured square per code value. The image is squaresPerSide + 10
 * squares wide. That width allows two squares of margin, a two-square black ring, and one square
 * of white gap around a code area that starts five squares in. Values are read in order from
 * modulatedCode, so the array needs at least squaresPerSide squared entries. Example: 10 pixels
 * per square and 25 squares give a 350-pixel image with the frame at 20–330, the white area at
 * 40–310 and the code at 50–300.
 */
using System;
using System.Linq;
using TorsaRel.Image.Generators;
using SkiaSharp;

namespace App.Compression
{
    internal static class GartezoImageRenderer
    {
        public static GartezoImageResponse CreateGartezoImage(short[] modulatedCode, int pixelsPerSquare, short squaresPerSide)
        {
            // With squareSize capped at 80 and at most 55 squares, the side is at most 5200
            // pixels, which fits in a short.
            short length = (short)(pixelsPerSquare * (squaresPerSide + 6 + 4));
            var bmp = new SKBitmap(length, length, SKColorType.Rgb565, SKAlphaType.Opaque);
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear(SKColors.White);
                // Because length was computed from the same product, this offset is zero for the
                // validated sizes, so every position below is measured from the top-left corner.
                int totalOffsetY = length - ((squaresPerSide + 6 + 4) * pixelsPerSquare);
                WriteCornerMarker(canvas, pixelsPerSquare, totalOffsetY, squaresPerSide);
                WriteInnerBitsFromBytes(modulatedCode, canvas, pixelsPerSquare, totalOffsetY, squaresPerSide);

                return new GartezoImageResponse(bmp);
            }
        }

        /// <summary>
        /// Draws the frame, which consists of a black rounded square with a smaller white rounded square inside it
        /// </summary>
        /// <param name="canvas">the bitmap we are drawing onto</param>
        /// <param name="pixelsPerSquare">the number of pixels onto a square</param>
        /// <param name="totalOffsetY">the offset we are adding to the image to center it</param>
        /// <param name="squaresPerSide">the squares that composes one side of the gartezo image</param>
        private static void WriteCornerMarker(SKCanvas canvas, int pixelsPerSquare, int totalOffsetY, short squaresPerSide)
        {
            // Corner radii scale with square size before the fixed reductions below; at 10 pixels
            // per square the black radius is 23 - 7 = 16 and the white radius is 10 - 3 = 7.
            int blackCornerRadius = (int)Math.Round(pixelsPerSquare * 14d / 6d);
            int whiteCornerRadius = (int)Math.Round(pixelsPerSquare * 6d / 6d);

            // The black square starts two squares in and spans the code plus six squares
            float blackSquarePos = totalOffsetY / 2 + pixelsPerSquare * 4 / 2;
            float blackSquareSize = pixelsPerSquare * (squaresPerSide + 6);

            // The white square starts four squares in and spans the code plus two squares
            float whiteSquarePos = totalOffsetY / 2 + pixelsPerSquare * 4;
            float whiteSquareSize = pixelsPerSquare * (squaresPerSide + 2);

            blackCornerRadius -= 7;
            whiteCornerRadius -= 3;

            using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
            {
                canvas.DrawRoundRect(blackSquarePos, blackSquarePos, blackSquareSize, blackSquareSize, blackCornerRadius, blackCornerRadius, paint);

                paint.Color = SKColors.White;
                canvas.DrawRoundRect(whiteSquarePos, whiteSquarePos, whiteSquareSize, whiteSquareSize, whiteCornerRadius, whiteCornerRadius, paint);
            }
            canvas.Save();
        }

        /// <summary>
        /// Draws the byte values into the canvas
        /// </summary>
        /// <param name="modulatedCode">The collection of two bits, one for each square</param>
        /// <param name="canvas">the bitmap we are drawing onto</param>
        /// <param name="pixelsPerSquare">the number of pixels onto a square</param>
        /// <param name="totalOffset">the number of pixels to add to center the image</param>
        /// <param name="squaresPerSide">the squares that composes one side of the gartezo image</param>
        private static void WriteInnerBitsFromBytes(short[] modulatedCode, SKCanvas canvas, int pixelsPerSquare,
                                                int totalOffset, short squaresPerSide)
        {
            // The corner radius is 2/3 of the square size
            int rightSquareSize = (int)Math.Round((double)pixelsPerSquare * 4 / 6);
            int codeSquaresJumpedOverInitial = 5;
            short i = 0;
            // Each square normally leaves a one-pixel gap to its neighbour, except at one pixel
            // per square, where no gap is possible.
            int squareActualSize = pixelsPerSquare == 1 ? 1 : pixelsPerSquare - 1;

            // Grids above 25 squares drop the gap so that squares touch, and they shrink the
            // corner radius by 2 above 35 squares and by 1 above 25. For example, 10 pixels on a
            // 45-square grid give 10-pixel squares with radius 7 - 2 = 5.
            if (squaresPerSide > 35)
            {
                squareActualSize++;
                if (rightSquareSize > 1)
                {
                    rightSquareSize -= 2;
                }
            }
            else if (squaresPerSide > 25)
            {
                squareActualSize++;
                if (rightSquareSize > 0)
                {
                    rightSquareSize--;
                }
            }

            // Iterate through each square
            for (int i_height = codeSquaresJumpedOverInitial; i_height < squaresPerSide + codeSquaresJumpedOverInitial; i_height++)
            {
                // The outer index sets the x coordinate and the inner one sets y, so code values
                // fill the grid column by column.
                for (int j_width = codeSquaresJumpedOverInitial; j_width < squaresPerSide + codeSquaresJumpedOverInitial; j_width++)
                {
                    // Set up the paint for drawing
                    using (var paint = new SKPaint { IsAntialias = true })
                    {
                        // Set the color based on the modulated code
                        paint.Color = GetColorFromCode(modulatedCode[i]);

                        // Draw the square
                        canvas.DrawRoundRect(
                            totalOffset / 2 + i_height * pixelsPerSquare,
                            totalOffset / 2 + j_width * pixelsPerSquare,
                            squareActualSize,
                            squareActualSize,
                            rightSquareSize,
                            rightSquareSize,
                            paint
                        );
                    }

                    // The code index runs over all squaresPerSide squared squares, at most 3025
                    // for a 55-square grid, so it stays within a short.
                    i++;

                }
            }
            canvas.Save();
        }

        /// <summary>
        /// Returns the SKColor according to the code
        /// </summary>
        /// <param name="code">must be a number from 0 to 3</param>
        private static SKColor GetColorFromCode(short code)
        {
            switch (code)
            {
                case 0:
                    return SKColors.White;
                case 1:
                    return SKColors.Red;
                case 2:
                    return SKColors.Lime;
                case 3:
                    return SKColors.Blue;
                default:
                    // Any value outside 0–3 is drawn black.
                    return SKColors.Black;
            }
        }
    }
}
