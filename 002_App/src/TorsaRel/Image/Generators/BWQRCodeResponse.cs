using SkiaSharp;
using TorsaRel.Image.Generators;
using System;

namespace TorsaRel.Image.Generators {
    public class BWQRCodeResponse : ImageResponse {

        private bool[][] _BooleanMatrix;
        public bool[][] BooleanMatrix {
            get => _BooleanMatrix;
            set => _BooleanMatrix = value;
        }

        public BWQRCodeResponse(SKBitmap imageBitmap, bool[][] booleanMatrix) : base(imageBitmap) {
            BooleanMatrix = booleanMatrix;
        }

        /// <summary>
        /// Clears every row, then the outer array, before dropping the reference; null rows are
        /// skipped, and nothing is cleared when isDisposed is already set.
        /// </summary>
        override protected void Dispose(bool disposing) {
            if (!this.isDisposed) {
                if (BooleanMatrix != null) {
                    for (int i = 0; i < BooleanMatrix.Length; i++)
                    {
                        if (BooleanMatrix[i] != null)
                        {
                            Array.Clear(BooleanMatrix[i], 0, BooleanMatrix[i].Length); //cleanup boolean rows matrix for memory
                        }
                    }

                    Array.Clear(BooleanMatrix, 0, BooleanMatrix.Length); //cleanup boolean columns matrix for memory
                }

                BooleanMatrix = null;
            }

            // Runs whether or not the matrix was cleared, so the base bitmap handling always
            // happens.
            base.Dispose(disposing);
        }
    }
}
