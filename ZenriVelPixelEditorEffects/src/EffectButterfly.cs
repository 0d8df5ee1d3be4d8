/*
 * Fills the frame with a per-pixel value, fraction, computed by one of four formulas. Each pixel
 * is colored from that value as a rainbow hue or a palette blend, and pixels can be left blank in
 * alternating bands. Parameters arrive through String2Parms or ImportParms and are read at the
 * buffer's TimeRatio each frame. The integer state grows by the speed on each Render call. It
 * drives both a continuous scroll phase (linear, corner) and a whole-pixel radius position
 * (radial, blocks), and ResetState(true) restarts it at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
   // Actual effect is called "Butterfly" from component importing.  This technically is
   // an exact copy of "Butterfly" copied into its own namespace and named "EffectButterfly", so
   // we can find it by string search at runtime.

   sealed class EffectButterfly : JalneVia
   {
      /// <summary>
      /// Number of bands the fraction is cut into; a value of 1 turns banding off in Render.
      /// </summary>
      private IntRange m_Chunks = new IntRange(1, 10, "1", "10");
      /// <summary>
      /// Band divisor: when chunks is above 1, a band whose index is a multiple of this is left
      /// blank.
      /// </summary>
      private IntRange m_Skip = new IntRange(2, 10, "2", "10");
      /// <summary>
      /// Degrees added to the hue or blend position; Render divides this by 360.
      /// </summary>
      private IntRange m_Hue_Shift = new IntRange(0, 360, "0°", "360°");
      private IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");

      /// <summary>
      /// Frame accumulator, advanced by the speed on every non-empty Render; scroll divides it by
      /// 500.
      /// </summary>
      int state = 0;

      public ButterflyStyle e_Style { get; set; }
      public ButterflyColors e_Colors { get; set; }

      public IntRange e_Chunks { get { return m_Chunks; } }
      public IntRange e_Skip { get { return m_Skip; } }

      public ButterflyDirection e_Direction { get; set; }

      public IntRange e_Hue_Shift { get { return m_Hue_Shift; } }
      public IntRange e_Speed { get { return m_Speed; } }

      // Not currently used - Use xLights editor and copy/paste string
      public override string Parms2String()
      {
         // Seven fields, in the order String2Parms reads them.
         return e_Style.ToString() + parmsep
            + e_Chunks.ToString() + parmsep
            + e_Skip.ToString() + parmsep
            + e_Direction.ToString() + parmsep
            + e_Hue_Shift.ToString() + parmsep
            + e_Speed.ToString() + parmsep
            + e_Colors.ToString();
      }

      // Not currently used - Use xLights editor and copy/paste string
      public override void String2Parms(string parmString) // Initializes this effect using the passed Paramter String
      {
         // Reset first so that short strings keep the defaults for their missing fields.
         ResetParms();

         string[] effectParms = parmString.Split(parmsepch);
         if (effectParms.Length > 0)
         {
            ButterflyStyle s;
            // A failed parse leaves the enum's zero value.
            Enum.TryParse<ButterflyStyle>(effectParms[0], out s);
            e_Style = s;
         }
         if (effectParms.Length > 1)
            e_Chunks.FromString(effectParms[1]);
         if (effectParms.Length > 2)
            e_Skip.FromString(effectParms[2]);
         if (effectParms.Length > 3)
         {
            ButterflyDirection d;
            Enum.TryParse<ButterflyDirection>(effectParms[3], out d);
            e_Direction = d;
         }
         if (effectParms.Length > 4)
            e_Hue_Shift.FromString(effectParms[4]);
         if (effectParms.Length > 5)
            e_Speed.FromString(effectParms[5]);
         if (effectParms.Length > 6)
         {
            ButterflyColors c;
            Enum.TryParse<ButterflyColors>(effectParms[6], out c);
            e_Colors = c;
         }

      }

      // Used to Convert xml "settings" node from xLightsFseq.xml file into effect parms
      public override void ImportParms(string programNameVersion, Dictionary<string,string> dicParms)
      {
         string tempStr;
         // Only xLights 3 settings are read, and only keys present in the dictionary change a
         // setting; absent keys keep the current values.
         switch (programNameVersion)
         {
            case ImportXlights3:
               if (dicParms.TryGetValue("CHOICE_Butterfly_Colors", out tempStr))
               {
                  switch (tempStr)
                  {
                     // Exactly Palette selects palette coloring; any other text selects rainbow.
                     case "Palette":
                        e_Colors = ButterflyColors.palette;
                        break;
                     default:
                        e_Colors = ButterflyColors.rainbow;
                        break;
                  }
               }
               if (dicParms.TryGetValue("CHOICE_Butterfly_Direction", out tempStr))
               {
                  switch (tempStr)
                  {
                     case "Reverse":
                        e_Direction = ButterflyDirection.reverse;
                        break;
                     default:
                        e_Direction = ButterflyDirection.normal;
                        break;
                  }
               }

               if (dicParms.TryGetValue("SLIDER_Butterfly_Style", out tempStr))
               {
                  // The style slider is mapped by its text: 2, 3 and 5 pick radial, blocks and
                  // corner, and every other value, including 1 and 4, gives linear.
                  switch (tempStr)
                  {
                     case "2":
                        e_Style = ButterflyStyle.radial;
                        break;
                     case "3":
                        e_Style = ButterflyStyle.blocks;
                        break;
                     case "5":
                        e_Style = ButterflyStyle.corner;
                        break;
                     default:
                        e_Style = ButterflyStyle.linear;
                        break;
                  }
               }
               if (dicParms.TryGetValue("SLIDER_Butterfly_Chunks", out tempStr))
               {
                  e_Chunks.SetLockedValue(tempStr);
               }
               if (dicParms.TryGetValue("SLIDER_Butterfly_Skip", out tempStr))
               {
                  e_Skip.SetLockedValue(tempStr);
               }
               // Same truncating 5/2 scaling as the other effects: slider 4 gives 10, and slider 5
               // gives 12.
               if (dicParms.TryGetValue("SLIDER_Speed", out tempStr))
               {
                  // Xlights is 1 to 10 so multiply by 5/2 factor
                  e_Speed.SetLockedValue(Convert.ToInt32(tempStr) * 5 / 2);
               }

               break;
         }
      }

      // This doesn't really reset all parms used in effects, only articulated during _ImportParms default case
      public override void ResetParms() // Initializes this effect to New Default Values
      {
         e_Style = ButterflyStyle.linear;
         e_Colors = ButterflyColors.rainbow;
         e_Chunks.SetLockedValue(1);
         e_Skip.SetLockedValue(2);
         e_Direction = ButterflyDirection.normal;
         e_Speed.SetLockedValue(25); // xlights default 0-10 multiple by 2.5 to interpolate 0-50 
         e_Hue_Shift.SetLockedValue(0);
      }

      public override void ResetState(bool newEffect)
      {
         // Only a new effect rewinds state; otherwise the animation continues from the previous
         // frame.
         if (newEffect)
         {
            state = 0;
         }
      }

      public override void Render()
      {
         // Evaluated at every pixel
         double dist;
         double fraction = 0;
         double TWOPI = 2 * Math.PI;

         // Initiatization only done once before render loop.
         int offset = e_Hue_Shift.GetValue(buffer.TimeRatio);
         int chunks = e_Chunks.GetValue(buffer.TimeRatio);
         int skip = e_Skip.GetValue(buffer.TimeRatio);
         // Example: a 90-degree shift gives 0.25, which is added to every fraction below.
         double hueOffset = offset / 360.0;

         int frm_height = buffer.height;
         int frm_width = buffer.width;

         // An empty buffer returns before state advances, so no motion builds up on it.
         if (frm_height == 0 || frm_width == 0) { return; }

         int speed = e_Speed.GetValue(buffer.TimeRatio);
         // State changes by the speed once per call, so the animation rate depends on how often
         // Render runs.
         state += speed;
         // max is twice the height, and pos below cycles through 0..max-1. Example: height 20 and
         // state 250 give 20 * 250 / 50 / 10 = 10, and 10 % 40 = 10.
         int max = frm_height * 2;

         // Whole pixel position used by radial and blocks styles
         int pos = frm_height * state / 50 / 10 % max;
         // Continuous phase for linear and corner: state 250 gives a shift of 0.5 radians.
         double scroll = state / 50.0 / 10.0;
         double x1, y1;
         // Reverse negates only scroll; pos, which drives radial and blocks, is left unchanged.
         if (e_Direction == ButterflyDirection.reverse)
         {
            // for REVERSE we just inverse speed.
            scroll = -scroll;
         }

         // Cleared first because banded pixels are skipped with continue and would otherwise keep
         // the previous frame's color.
         buffer.Clear();
         switch (e_Style)
         {
            case ButterflyStyle.linear:
               // LINEAR style
               {
                  // One full sine period spans x + y from 0 to width + height.
                  double scale = TWOPI / (frm_height + frm_width);
                  for (int x = 0; x < frm_width; ++x)
                  {
                     for (int y = 0; y < frm_height; ++y)
                     {
                        int xx = x * x;
                        int yy = y * y;
                        // Since |x² - y²| never exceeds x² + y², fraction stays between 0 and 1.
                        // The denominator is 0 only at (0,0), which gets 0.
                        double numerator = Math.Abs((xx - yy) * Math.Sin(scroll + (x + y) * scale));
                        int den = xx + yy;
                        fraction = den > 0 ? numerator / den : 0;

                        // Banding example: with chunks 4 and skip 2, fraction 0.6 gives band 2 and
                        // is skipped, while 0.3 gives band 1 and is drawn. Band 0 (fraction below
                        // 1/chunks) is always skipped, since 0 % skip is 0.
                        if ((chunks > 1) && ((int)(fraction * chunks)) % skip == 0)
                        { continue; }
                        if (e_Colors == ButterflyColors.rainbow)
                        {
                           // SetHue takes the integer part modulo 6, so a fraction + hueOffset
                           // above 1 wraps around the hue circle.
                           buffer.SetHue(x, y, fraction + hueOffset);
                        }
                        else
                        {
                           // With no shift, fraction spans the palette linearly; with a shift the
                           // circular blend is used. When more than one color is active,
                           // GetMultiColorBlend clamps values at or above 1 to 0.99999.
                           if (offset == 0)
                           {
                              buffer.SetColorBlend(x, y, fraction, false);
                           }
                           else
                           {
                              buffer.SetColorBlend(x, y, fraction + hueOffset, true);
                           }
                        }
                     }
                  }
                  break;
               }

            case ButterflyStyle.radial:
               // RADIAL style
               {
                  for (int x = 0; x < frm_width; ++x)
                  {
                     for (int y = 0; y < frm_height; ++y)
                     {
                        // maxRad is a triangle wave from 1 up to the height and back. For height
                        // 20, pos 0 gives 1, pos 19 and 20 give 20, and pos 39 gives 1.
                        double maxRad = pos < (max / 2) ? pos + 1 : max - pos;
                        x1 = (x - (frm_width / 2.0)) / maxRad;
                        y1 = (y - (frm_height / 2.0)) / maxRad;
                        // Distance from the centre in maxRad units. It can exceed 1, so rainbow
                        // hues repeat outward and palette blends clamp.
                        dist = Math.Sqrt(x1 * x1 + y1 * y1);
                        fraction = dist;
                        if ((chunks > 1) && ((int)(fraction * chunks)) % skip == 0) { continue; }
                        if (e_Colors == ButterflyColors.rainbow)
                        {
                           buffer.SetHue(x, y, fraction + hueOffset);
                        }
                        else
                        {
                           if (offset == 0)
                           {
                              buffer.SetColorBlend(x, y, fraction, false);
                           }
                           else
                           {
                              buffer.SetColorBlend(x, y, fraction + hueOffset, true);
                           }
                        }

                     }
                  }
                  break;
               }

            case ButterflyStyle.blocks:
               // BLOCKS style
               {
                  for (int x = 0; x < frm_width; ++x)
                  {
                     for (int y = 0; y < frm_height; ++y)
                     {
                        double maxRad = pos < (max / 2) ? pos + 1 : max - pos;
                        // Shrinks the radius to a tenth of itself plus height/60, which makes the
                        // sine grid cells much smaller than the radial rings.
                        maxRad = (maxRad * 0.1) + (frm_height / 60.0);

                        x1 = (x - (frm_width / 2.0)) / maxRad;
                        y1 = (y - (frm_height / 2.0)) / maxRad;
                        // The product ranges from -1 to 1. Negative values clamp to 0 in the
                        // palette blend, and (int) truncates toward zero in the band test.
                        fraction = Math.Sin(x1) * Math.Cos(y1);
                        if ((chunks > 1) && ((int)(fraction * chunks)) % skip == 0) { continue; }
                        if (e_Colors == ButterflyColors.rainbow)
                        {
                           buffer.SetHue(x, y, fraction + hueOffset);
                        }
                        else
                        {
                           if (offset == 0)
                           {
                              buffer.SetColorBlend(x, y, fraction, false);
                           }
                           else
                           {
                              buffer.SetColorBlend(x, y, fraction + hueOffset, true);
                           }
                        }

                     }
                  }
                  break;
               }

            case ButterflyStyle.corner:
               // CORNER style
               {
                  // Uses the product of the sides, so for frames at least 3 pixels on each side
                  // the sine varies more slowly than in the linear style.
                  double scale = TWOPI / (frm_height * frm_width);
                  for (int x = 0; x < frm_width; ++x)
                  {
                     for (int y = 0; y < frm_height; ++y)
                     {
                        double numerator = Math.Abs((x * x - y * y) * Math.Sin(scroll + (x + y) * scale));
                        int den = x * x + y * y;
                        fraction = den > 0 ? numerator / den : 0;

                        if ((chunks > 1) && ((int)(fraction * chunks)) % skip == 0) { continue; }
                        if (e_Colors == ButterflyColors.rainbow)
                        {
                           buffer.SetHue(x, y, fraction + hueOffset);
                        }
                        else
                        {
                           if (offset == 0)
                           {
                              buffer.SetColorBlend(x, y, fraction, false);
                           }
                           else
                           {
                              buffer.SetColorBlend(x, y, fraction + hueOffset, true);
                           }
                        }
                     }
                  }
                  break;
               }
         }

      }
   }
}
