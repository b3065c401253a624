/*
 * Pairs the QR bitmap from GenerateBWQRCode with a boolean grid of the same modules, true where
 * the pixel is black. The setters simply replace the fields, and the array is held by reference,
 * not copied.
 */
namespace Com.Zenmerex.Image.Generator
{
    using System.Drawing;

    public class BWQRCodeResponse
    {
        private Bitmap image;
        private bool[][] booleanMatrix;

        public BWQRCodeResponse(Bitmap image, bool[][] booleanMatrix)
        {
            this.image = image;
            this.booleanMatrix = booleanMatrix;
        }

        public Bitmap getImage()
        {
            return image;
        }

        public void setImage(Bitmap image)
        {
            this.image = image;
        }

        public bool[][] getBooleanMatrix()
        {
            return booleanMatrix;
        }

        public void setBooleanMatrix(bool[][] booleanMatrix)
        {
            this.booleanMatrix = booleanMatrix;
        }
    }
}
