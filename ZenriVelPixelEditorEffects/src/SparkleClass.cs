namespace ZenriVel.PixelEditor.Effects
{
    using System;

    /// <summary>
    /// Class Sparkle.
    /// </summary>
    public class SparkleClass
    {
        #region Fields
        /// <summary>
        /// The rnd
        /// </summary>
        protected static Random random = new Random();

        /// <summary>
        /// Sparkle array.
        /// </summary>
        private int[,] arSparkle = new int[0, 0];
        #endregion

        /// <summary>
        /// Initializes the buffer.
        /// </summary>
        /// <param name="newWidth">The new width.</param>
        /// <param name="newHeight">The new height.</param>
        public void InitBuffer(int newWidth, int newHeight)
        {
            this.arSparkle = new int[newWidth, newHeight];
            for (int x = 0; x < newWidth; x++)
            {
                for (int y = 0; y < newHeight; y++)
                {
                    // Random per-pixel phases in 0..9999 keep sparkles from flashing in unison.
                    this.arSparkle[x, y] = random.Next(10000);
                }
            }
        }

        /// <summary>
        /// Fetches the and incr.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>System.Int32.</returns>
        public int FetchAndIncr(int x, int y)
        {
            int result = this.arSparkle[x, y];
            // Each fetch advances the pixel's counter, so each pixel's phase moves by one per
            // call.
            this.arSparkle[x, y]++;
            return result;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public int width
        {
            get { return this.arSparkle.GetLength(0); }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public int height
        {
            get { return this.arSparkle.GetLength(1); }
        }
    }
}
