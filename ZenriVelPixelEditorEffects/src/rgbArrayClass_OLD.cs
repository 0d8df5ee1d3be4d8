namespace ZenriVel.PixelEditor.Effects
{
    /// <summary>
    /// little 2 dimentional array to store 24 bit RGB for all pixels in an image
    /// </summary>
    /// <remarks>While the effects are programming a image pixel by pixel we store the RGB values here. When complete, we transfer to a BitmapClass format for display</remarks>
    public class rgbArrayClass_OLD : System.IDisposable
    {
        /// <summary>
        /// one RGB value
        /// </summary>
        private ZenriVel.DotNetShared.RGBValue[,] arRGB = new ZenriVel.DotNetShared.RGBValue[0, 0];

        /// <summary>
        /// Initializes the buffer.
        /// </summary>
        /// <param name="newWidth">The new width.</param>
        /// <param name="newHeight">The new height.</param>
        public void InitBuffer(int newWidth, int newHeight)
        {
            this.arRGB = new ZenriVel.DotNetShared.RGBValue[newWidth, newHeight];
        }

        /// <summary>
        /// Sets the RGB.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="newR">The new red.</param>
        /// <param name="newG">The new green.</param>
        /// <param name="newB">The new blue.</param>
        public void SetRGB(int x, int y, byte newR, byte newG, byte newB)
        {
            // This writes through the array element directly, so the change lands in the stored
            // element.
            this.arRGB[x, y].SetRGB(newR, newG, newB);
        }

        /// <summary>
        /// Sets the hue.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="newHue">The new hue.</param>
        public void SetHue(int x, int y, double newHue)
        {
            this.arRGB[x, y].SetHue(newHue);
        }

        /// <summary>
        /// Sets the hsv.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="hsv">The HSV.</param>
        public void SetHSV(int x, int y, ZenriVel.DotNetShared.HSVValue hsv)
        {
            this.arRGB[x, y].SetHSV(hsv);
        }

        /// <summary>
        /// Checks the then set hsv.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="hsv">The HSV.</param>
        /// <remarks>Check array bounds first, then set</remarks>
        public void CheckThenSetHSV(int x, int y, ZenriVel.DotNetShared.HSVValue hsv)
        {
            if (x >= 0 && x < this.width)
            {
                if (y >= 0 && y < this.height)
                {
                    this.SetHSV(x, y, hsv);
                }
            }
        }

        /// <summary>
        /// Checks the then set color.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="color">The color.</param>
        public void CheckThenSetColor(int x, int y, System.Drawing.Color color)
        {
            if (x >= 0 && x < this.width)
            {
                if (y >= 0 && y < this.height)
                {
                    this.SetColor(x, y, color);
                }
            }
        }

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>System.Drawing.Color.</returns>
        public System.Drawing.Color GetColor(int x, int y)
        {
            return this.arRGB[x, y].GetColor();
        }

        /// <summary>
        /// Sets the color.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="color">The color.</param>
        public void SetColor(int x, int y, System.Drawing.Color color)
        {
            this.arRGB[x, y].SetColor(color);
        }

        /// <summary>
        /// Determines whether the specified x is black.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns><c>true</c> if the specified x is black; otherwise, <c>false</c>.</returns>
        public bool IsBlack(int x, int y)
        {
            return this.arRGB[x, y].IsBlack();
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public int width
        {
            get { return this.arRGB.GetLength(0); }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public int height
        {
            get { return this.arRGB.GetLength(1); }
        }

        /// <summary>
        /// How many pixels are in this array
        /// </summary>
        /// <value>The number pixels.</value>
        public int NumPixels
        {
            get { return this.width * this.height; }
        }

        /// <summary>
        /// how long the diaginal is
        /// </summary>
        /// <value>The diag length.</value>
        public double DiagLen
        {
            get { return System.Math.Sqrt(((double)this.height * this.height) + (this.width * this.width)); }
        }

        /// <summary>
        /// Reset the entire BitmapRGB to a solid color
        /// </summary>
        /// <param name="color">color to clear to</param>
        public void Clear(System.Drawing.Color color)
        {
            int bufferWidth = this.width;
            int bufferHeight = this.height;

            for (int x = 0; x < bufferWidth; x++)
            {
                for (int y = 0; y < bufferHeight; y++)
                {
                    this.SetColor(x, y, color);
                }
            }
        }

        /// <summary>
        /// Loads the bitmap.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <remarks>Load this buffer from a bitmap</remarks>
        public void LoadBitmap(System.Drawing.Bitmap bmp)
        {
            int minWidth = System.Math.Min(bmp.Width, this.width);
            int minHeight = System.Math.Min(bmp.Height, this.height);

            for (int x = 0; x < minWidth; x++)
            {
                for (int y = 0; y < minHeight; y++)
                {
                    // Rows are flipped, because bitmap y grows downward while this buffer's y
                    // grows upward.
                    this.SetColor(x, minHeight - y - 1, bmp.GetPixel(x, y));
                }
            }
        }

        /// <summary>
        /// Loads the bitmap offset.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="dx">The dx.</param>
        /// <param name="dy">The dy.</param>
        /// <remarks>Load This buffer from a BMP, but offset it by dx, dy</remarks>
        public void LoadBitmapOffset(System.Drawing.Bitmap bmp, int dx, int dy)
        {
            for (int x = 0; x < this.width; x++)
            {
                for (int y = 0; y < this.height; y++)
                {
                    int srcX = x - dx;
                    int srcY = y - dy;
                    if (srcX >= 0 && srcX < bmp.Width && srcY >= 0 && srcY < bmp.Height)
                    {
                        // The offset is applied in bitmap coordinates before the flip; pixels
                        // falling outside the bitmap keep their previous colour.
                        this.SetColor(x, this.height - y - 1, bmp.GetPixel(srcX, srcY));
                    }
                }
            }
        }

        /// <summary>
        /// Dispose all memory, and empty collections.
        /// </summary>
        public void Dispose()
        {
            // Width and height read from arRGB, so after Dispose they throw until InitBuffer is
            // called.
            this.arRGB = null;
        }
    }
}
