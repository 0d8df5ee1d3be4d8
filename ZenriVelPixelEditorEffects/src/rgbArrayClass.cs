using System;
using System.Drawing;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
   // Low level interface to the image buffer.
   public class rgbArrayClass:IDisposable
   {
      
      // Raw rgb array of actual pixel matrix, 1 array element per pixel.
      int[] rgbValues = new int[0]; 

      /// <summary>
      /// The buffer is stored row-major with y flipped: row 0 in the array is the top, while y = 0
      /// is the bottom.
      /// </summary>
      int m_width; // Total width of buffer.
      int m_height; // Total height of buffer.

      /// <summary>
      /// Fully setup buffer to a specific width and height.
      /// </summary>
      /// <param name="newWidth">Horizontal width of buffer.</param>
      /// <param name="newHeight">Vertical width of Buffer.</param>
      public void InitBuffer(int newWidth, int newHeight)
      {
         m_width = newWidth;
         m_height = newHeight;
         // Reallocating discards any previous contents. NumPixels is read after the width and
         // height are assigned.
         rgbValues = new int[NumPixels];
      }

      /// <summary>
      /// Lowest level of access to a buffer pixel.  
      /// Uses direct RGB color components.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="newR">Red component.</param>
      /// <param name="newG">Green Component.</param>
      /// <param name="newB">Blue Component.</param>
      public void SetRGB(int x, int y, byte newR, byte newG, byte newB)
      {
         // Alpha is forced to opaque. IsBlack masks alpha out, so only the RGB bits count as
         // colour.
         SetArgb(x, y, unchecked((int)0xFF000000 | (newR << 16) | (newG << 8) | newB));
      }

      /// <summary>
      /// Use 1 HSV color component to set RGB color in buffer.  Saturation and V remain constant.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="newHue">Hue as a fraction from 0 to 1.</param>
      public void SetHue(int x, int y, double newHue)
      {
         // for efficeincy we can cheat, because 360/60 always = 6 
         double hh = newHue * 6;
         int i = (int)hh;
         double ff = hh - i;
         // A fraction near 1 gives ff * 256 just under 256, which still fits in a byte.
         byte p = (byte)(ff * 256);
         byte q = (byte)(255 - p);

         byte tempR, tempG, tempB;

         // The modulo wraps hues of 1.0 or more back to sector 0. A negative hue yields a negative
         // remainder and falls to the default case.
         switch (i % 6)
         {
            case 0:
               tempR = 255; tempG = p; tempB = 0;
               break;
            case 1:
               tempR = q; tempG = 255; tempB = 0;
               break;
            case 2:
               tempR = 0; tempG = 255; tempB = p;
               break;
            case 3:
               tempR = 0; tempG = q; tempB = 255;
               break;
            case 4:
               tempR = p; tempG = 0; tempB = 255;
               break;
            default:
               tempR = 255; tempG = 0; tempB = q;
               break;
         }

         SetRGB(x, y, tempR, tempG, tempB);
      }

      /// <summary>
      /// Use HSV color specification to set RGB color at buffer pixel.
      /// For wide usage, extend HSV class to detect type and convert to
      /// RGB if not already done so.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="hsv">Hue, Saturation, and Brightness Color Specification</param>
      public void SetHSV(int x, int y, HSVValue hsv)
      {
         SetColor(x, y, ColorUtils.HSV2Color(hsv));
      }

      /// <summary>
      /// Versions of SetHSV that bounds checks loack location (ignores out of bounds coords).
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="hsv">Hue, Saturation, and Brightness Color Specification</param>
      public void CheckThenSetHSV(int x, int y, HSVValue hsv)
      {
         // Coordinates outside the buffer are silently ignored. The unchecked setters would index
         // out of range or wrap into another row.
         if (x >= 0 && x < width && y >= 0 && y < height)
         {
            SetHSV(x, y, hsv);
         }
      }

      /// <summary>
      /// Versions of SetColor that bounds checks loack location (ignores out of bounds coords).
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="color">Color Specification</param>
      public void CheckThenSetColor(int x, int y, Color color)
      {
         if (x >= 0 && x < width && y >= 0 && y < height)
         {
            SetColor(x, y, color);
         }
      }

      /// <summary>
      /// Gets the RBG color at a buffer pixel.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <returns>Standard .NET Color struct</returns>
      public Color GetColor(int x, int y)
      {
         // Converts bottom-origin y to the stored top-down row. For example, with height 10, y = 0
         // reads row 9.
         return Color.FromArgb(rgbValues[(m_height - y - 1) * m_width + x]);
      }

      /// <summary>
      /// Lowest level of setting ColorArgb.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="argb">.NET Standard Argb color component.</param>
      public void SetArgb(int x, int y, int argb)
      {
         rgbValues[(m_height - y - 1) * m_width + x] = argb;
      }

      /// <summary>
      /// Sets the RBG color at a buffer pixel.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <param name="color">.NET Standard Color struct.</param>
      public void SetColor(int x, int y, Color color)
      {
         SetArgb(x, y, color.ToArgb());
      }

      /// <summary>
      /// Test buffer pixel for zero/blank color.
      /// </summary>
      /// <param name="x">Pixel horizontal location, 0 on left.</param>
      /// <param name="y">Pixel vertical location, 0 on bottom.</param>
      /// <returns>True = Black Color, False = Not Black Color</returns>
      public bool IsBlack(int x, int y)
      {
         // Alpha is ignored, so a zero-alpha pixel with zero RGB also counts as black.
         return (rgbValues[(m_height - y - 1) * m_width + x] & 0x00FFFFFF) == 0;
      }

      // Width of buffer in pixels.
      public int width
      {
         get
         {
            return m_width;
         }
      }

      // Height of buffer in pixels.
      public int height
      {
         get
         {
            return m_height;
         }
      }

      /// <summary>
      /// Total number of pixels in buffer
      /// </summary>
      public int NumPixels
      {
         get
         {
            return width * height;
         }
      }

      /// <summary>
      /// Get length of diagonal across pixel buffer.
      /// </summary>
      public double DiagLen
      {
         get
         {
            return Math.Sqrt((double)height * height + width * width);
         }
      }

      // Blank entire buffer of rgb pixels
      public void Clear()
      {
         Array.Clear(rgbValues, 0, rgbValues.Length);
      }

      // Raw internal image format may not be same as standard .NET image formats, so extensive functions were required
      // for import, export, conversion etc.  These functions perform import/export

      // bitmap to rgb buffer
      public void LoadBitmap(Bitmap b)
      {
         // A size mismatch returns with nothing copied. Callers must size the buffer to match the
         // bitmap.
         if (m_width != b.Width || m_height != b.Height)
         {
            return;
         }

         System.Drawing.Imaging.BitmapData data = b.LockBits(new Rectangle(0, 0, m_width, m_height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
         // The raw copy assumes the stride equals width times 4, which holds for 32-bit-per-pixel
         // formats.
         System.Runtime.InteropServices.Marshal.Copy(data.Scan0, rgbValues, 0, NumPixels);
         b.UnlockBits(data);
      }

      /// <summary>
      /// Opposite of LoadBitmap.
      /// </summary>
      /// <param name="b"></param>
      public void SetBitmap(Bitmap b)
      {
         if ((m_width != b.Width || m_height != b.Height))
         {
            return;
         }
         System.Drawing.Imaging.BitmapData bitmapData = b.LockBits(new Rectangle(0, 0, m_width, m_height), System.Drawing.Imaging.ImageLockMode.ReadWrite,
   System.Drawing.Imaging.PixelFormat.Format32bppRgb);
         System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, bitmapData.Scan0, NumPixels);
         b.UnlockBits(bitmapData);
      }

      /// <summary>
      /// Copy Rgb buffer into a byte array, 4 bytes per pixel.
      /// </summary>
      /// <param name="FlipY">True to reverse the order of the rows.</param>
      public byte[] GetBytes(bool FlipY)
      {
         byte[] bytes = new byte[rgbValues.Length * 4];
         if (FlipY)
         {
            // BlockCopy offsets are in bytes, so each row is width times 4 bytes.
            int rgbLineBytes = m_width * 4;
            for (int dy = 0; dy < m_height; dy++)
            {
               Buffer.BlockCopy(rgbValues, dy * rgbLineBytes, bytes, (m_height - dy - 1) * rgbLineBytes, rgbLineBytes);
            }
         }
         else
         {
            Buffer.BlockCopy(rgbValues, 0, bytes, 0, bytes.Length);
         }
         return bytes;
      }
      
      /// <summary>
      /// Load Bitmap into Rgb Buffer with a scroll effect (with dx and dy offsets).
      /// </summary>
      /// <param name="b">Bitmap image as source.</param>
      /// <param name="dx">Horiziontal scrool offset.</param>
      /// <param name="dy">Vertical scrool offset.</param>

      public void LoadBitmapOffset(Bitmap b, int dx, int dy)
      {
         // The fast path applies only when there is no offset and the sizes match. Otherwise
         // pixels are copied one at a time through GetPixel.
         if (dx == 0 && dy == 0 && m_width == b.Width && m_height == b.Height)
         {
            LoadBitmap(b);
            return;
         }
         int bx;
         int by;
         for (int x = 0; x < width; x++)
         {
            for (int y = 0; y < height; y++)
            {
               bx = x - dx;
               by = y - dy;
               if (bx >= 0 && bx < b.Width && by >= 0 && by < b.Height)
               {
                  // Bitmap rows run top-down, so y is flipped into the buffer's bottom-origin
                  // coordinates.
                  SetColor(x, height - y - 1, b.GetPixel(bx, by));
               }
            }
         }
      }

      #region IDisposable Members

      public void Dispose()
      {
         // After Dispose, any pixel access throws until InitBuffer allocates again.
         rgbValues = null;
      }

      #endregion
   }
}
