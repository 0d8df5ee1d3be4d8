using System;
using System.Drawing;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
   public class EffectBufferClass : rgbArrayClass
   {
      // Random Class is a pseudo random number generator with internal seed.
      // Factory constructor uses current tick as random seed.
      protected static Random random = new Random();

      // Increment time tick relative to start of av file.
      long m_AbsoluteTick = 0;

      // Time tick that effect began.
      long m_StartTick = 0;

      // Time tick that effect must be finished by.
      long m_EndTick = 0;

      // TimeRatio is a convenience property reduced from AbsouteTick and EndTick and Start Tick:
      // TimeRatio = (AbsoluteTick - StartTick) / (EndTick - StartTick)
      double m_TimeRatio = 0;

      // A Color Palette is different from an HSV color wheel.  A color palette is an array of
      // colors that do not follow any strict mathematical relationships in their attributes.
      // This color palette class distributes these user specified colors evenly across a number
      // line that is 0 to 1.  Then we can insert a timeRatio to the length of effect and feed it
      // to this palette class to get the color appropriate for the relative location of this effect.
      // For example if we are rendering the pixel at half way through this effect then our timeration
      // is 1/2 and palette class will give us color somewhere in the middle of our set of colors,
      // If only 1 color is specified in the palette then it will only give us that 1 color.  If we are
      // at the very begining of this the palette class will always give us the 1st color in our pallette
      // at the very end it will give us the last color in our pallette.  Otherwise the palette class
      // will blend between 1 or 2 colors for any point in the effect
      PaletteClass m_palette = new PaletteClass();

      // Constructor to declare and initialize buffer with buffer size.
      public EffectBufferClass()
      {
      }

      public EffectBufferClass(int newWidth, int newHeight)
      {
         InitBuffer(newWidth, newHeight);
      }

      // Tick count of current render time.
      public long EffectTick
      {
         get
         {
            return m_AbsoluteTick - m_StartTick;
         }
      }

      // Original expected length of effect,  useful if effect length is adjusted.
      public long ExpectedTicks
      {
         get
         {
            return m_EndTick - m_StartTick;
         }
         set
         {
            // Setting the length moves the end tick and keeps the start tick fixed.
            m_EndTick = m_StartTick + value;
         }
      }

      public long StartTick
      {
         get
         {
            return m_StartTick;
         }
      }

      // Sets current tick count for rendering engine.
      // Will recalculate TimeRatio for other member functions.
      public long AbsoluteTick
      {
         get
         {
            return m_AbsoluteTick;
         }
         set
         {
            m_AbsoluteTick = value;
            long expTicks = ExpectedTicks;
            // The ratio is clamped to 1.0, and zero length or a tick before the start gives 0. For
            // example, start 100, end 200 and absolute 150 give 0.5.
            m_TimeRatio = (expTicks > 0 && EffectTick >= 0) ?
               Math.Min(1.0, (double)EffectTick / expTicks) : 0.0;
         }
      }

      // Set the length/duration for this effect.
      public void StartEffect(long startTick, long endTick)
      {
         // A negative end keeps the previous duration and moves it to the new start. ExpectedTicks
         // must be read before m_StartTick changes.
         if (endTick < 0)
         {
            long durationTicks = ExpectedTicks;
            m_StartTick = startTick;
            m_EndTick = startTick + durationTicks;
         }
         else
         {
            m_StartTick = startTick;
            m_EndTick = endTick;
         }
      }

      /// <summary>
      /// Calculated the number of colors from "active" color wheels in palette.
      /// </summary>
      public int ColorCount
      {
         get
         {
            return m_palette.ActiveColorCount;
         }
      }

      /// <summary>
      /// Reset palette to blank.
      /// </summary>
      public void ClearPalette()
      {
         m_palette.Clear();
      }

      /// <summary>
      /// Sets or Gets Start and End Color and Add Color is to correspond with xLights color operation.
      /// </summary>
      public bool StartEndColors
      {
         get
         {
            return m_palette.StartEndColors;
         }
         set
         {
            m_palette.StartEndColors = value;
         }
      }

      /// <summary>
      /// Adds a new entry to color palette (color wheel values of start and end color and boolean "active" entry)
      /// </summary>
      /// <param name="newStartColor">Starting Color of this entry.</param>
      /// <param name="newEndColor">Ending "Fade To" color.  Usually same as starting color for xLights.</param>
      /// <param name="active">True if color wheel pair is available for use.</param>
      public void AddPaletteEntry(Color newStartColor, Color newEndColor, bool active)
      {
         m_palette.AddEntry(newStartColor, newEndColor, active);
      }

      /// <summary>
      /// TimeRatio changes smoothly from 0.0 to 1.0 over duration of effect.  It's used to
      /// easily distribute color changes across effect time line.  See when it's used in
      /// code and palette setup before using direct with rendering engine.
      /// </summary>
      public double TimeRatio
      {
         get
         {
            return m_TimeRatio;
         }
      }

      /// <summary>
      /// Using color palette setup, get color based on index from 0 to ColorCount.
      /// </summary>
      /// <param name="idx">Palette index, based on <c>ColorCount</c></param>
      /// <returns>Color blended from 1 or 2 colors in pallete based on <c>ColorCount</c>.</returns>
      public Color GetColor(int idx)
      {
         return m_palette.GetColor(idx, m_TimeRatio);
      }

      /// <summary>
      /// Using color palette setup, get color HSV based on index from 0 to ColorCount.
      /// </summary>
      /// <param name="idx">Palette index, based on <c>ColorCount</c></param>
      /// <returns>Color blended from 1 or 2 colors in pallete based on <c>ColorCount</c>.</returns>
      public HSVValue GetHSV(int idx)
      {
         return ColorUtils.Color2HSV(GetColor(idx));
      }

      /// <summary>
      /// Works like GetColor(idx) except is designed specifically for use with xLights Palette.
      /// General (nothing to do with Palette) blending algorithm that can work with more
      /// than two colors.  Sort of finds where along color wheel index would end up if colors were
      /// evenly distributed in fractional range from 0.0(0%) to 1.0(100%)inclusive.   Get specific
      /// shade blend from two 2 closest colors adjacent to input index.  This looks like its all moot
      /// if only 1 or 2 colors are used because of how it's done here.
      ///
      /// There is discusion if end of line should loop back to color 0 since input control
      /// has no slider to set number of colors.   If we allow a circular color wheel, then
      /// it can make all colors evenly spaced no matter what.
      /// </summary>
      /// <param name="n">Decimal fraction from 0.0 to 1.0 inclusive..</param>
      /// <param name="circular">True if distribution is circular, false if linear.</param>
      /// <returns>Color as distributed across color wheel by n * (ColorCount - 1) index</returns>
      public Color GetMultiColorBlend(double n, bool circular)
      {
         // With 0 or 1 colours, index 0 is returned without blending.
         int cnt = ColorCount;
         if (cnt <= 1) return GetColor(0);
         // Capping n just below 1 keeps i below cnt in circular mode.
         if (n >= 1.0) n = 0.99999; // Override anything insane from calling function
         if (n < 0) n = 0.0;  // Override anything insane from calling function
         // Color wrap around dist off by one if linear (return same color) but as a group is the best enmu we have
         double idx = circular ? n * cnt : n * (cnt - 1);
         int i = (int)idx;
         Color c1 = GetColor(i);
         // The modulo wraps the last colour back to colour 0.
         Color c2 = GetColor((i + 1) % cnt);
         // Use rest of color attributes to do simple 2 color blend.
         double n2 = idx - i;
         return ColorUtils.Get2ColorBlend(c1, c2, n2);
      }

      /// <summary>
      /// Same as GetMultiColorBlend except instead of RGB, a simple 2 color blending could
      /// use, this sets buffer pixel location with more trig like HSV color.
      /// </summary>
      /// <param name="x">Pixel horizontal coordinate.</param>
      /// <param name="y">Pixel vertical coordinate.</param>
      /// <param name="n">Decimal fraction from 0.0 to 1.0 inclusive..</param>
      /// <param name="circular">True if distribution is circular, false if linear.</param>
      public void SetColorBlend(int x, int y, double n, bool circular)
      {
         SetColor(x, y, GetMultiColorBlend(n, circular));
      }

      /// <summary>
      /// Returns a double random number in a range of rather than stock Random(min,max)
      /// for an integer range.
      /// </summary>
      /// <param name="num1">One end of random number range.</param>
      /// <param name="num2">Other end of random number range.</param>
      /// <returns></returns>
      public double RandomRange(double num1, double num2)
      {
         double low;
         double high;
         // The ends may be given in either order. The result lies between the smaller and the
         // larger.
         if (num1 < num2)
         {
            low = num1;
            high = num2;
         }
         else
         {
            low = num2;
            high = num1;
         }

         return (random.NextDouble() * (high - low)) + low;
      }

      /// <summary>
      /// Return a random HSV hue value at 100% saturation and 100% brightness.
      /// </summary>
      /// <returns>Standard LOR HSV color class.</returns>
      public HSVValue GetRandomHue()
      {
         HSVValue newHue;
         newHue.hue = random.NextDouble();
         newHue.saturation = 1.0;
         newHue.value = 1.0;
         return newHue;
      }

      /// <summary>
      /// Returns a random HSV color value between to two other colors.
      /// This could be used for function that gives user 2 shades of color to make a random mix of,
      /// perhaps to simulate a hot fire effect.
      /// </summary>
      /// <param name="hsv1">Color 1.</param>
      /// <param name="hsv2">Color 2.</param>
      /// <returns>Standard LOR HSV color class.</returns>
      public HSVValue GetColorInRange(HSVValue hsv1, HSVValue hsv2)
      {
         HSVValue newHue;
         newHue.hue = RandomRange(hsv1.hue, hsv2.hue);
         newHue.saturation = RandomRange(hsv1.saturation, hsv2.saturation);
         // Brightness is fixed at full rather than taken from the inputs.
         newHue.value = 1.0;
         return newHue;
      }

      // functions help dump and restore color palette string for debugging.
      public string Palette2String()
      {
         return m_palette.Palette2String();
      }
      public void String2Palette(String paletteString)
      {
         m_palette.String2Palette(paletteString);
      }

      /// <summary>
      /// Gets the components of a Color Palette entry - This is used for saving in effect files.
      /// </summary>
      /// <param name="idx">Palette index, based on <c>ColorCount</c></param>
      /// <param name="startColor">Color at start of this current color transition.</param>
      /// <param name="endColor">Color at start of this current color "fade to" color.</param>
      /// <param name="active">True if this color and "Fade to" pair is considered active.</param>
      /// <returns>True if successful.</returns>
      public bool GetPaletteEntry(int idx, out Color startColor, out Color endColor, out bool active)
      {
         return m_palette.GetEntry(idx, out startColor, out endColor, out active);
      }
   }
}
