/*
 * Renders moving bands of palette color, as horizontal rows or vertical columns. It also converts
 * its settings to and from a separator-joined string and an imported xLights settings dictionary.
 * Render reads the bar count and speed at the buffer's current TimeRatio and picks a scroll
 * offset. It then paints each row or column with the color of the band it falls in, and can whiten
 * each band's first line and darken the band across its width. The smooth directions build up
 * their motion in the state field across Render calls, so ResetState(true) is what restarts them
 * at offset zero.
 */
using System;
using System.Collections.Generic;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
   //
   // Actual effect is called "Bars" from component importing.  This technically is
   // an exact copy of "Bars" copied into its own namespace and named "EffectBars", so
   // we can find it by string search at runtime.
   //

   sealed class EffectBars : JalneVia
   {
      /// <summary>
      /// Number of times the palette is repeated across the frame; Render multiplies it by the
      /// active color count to get the total number of bands.
      /// </summary>
      IntRange m_Palette_Repeat = new IntRange(1, 5, "1", "5");
      IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");
      /// <summary>
      /// Scroll accumulator for the smooth directions. It keeps its value between frames and is
      /// shared by the vertical and horizontal branches, so only ResetState(true) rewinds it.
      /// </summary>
      double state = 0.0;

      public BarsDirection e_Direction { get; set; }
      public IntRange e_Palette_Repeat { get { return m_Palette_Repeat; } }
      public IntRange e_Speed { get { return m_Speed; } }
      
      public bool e_Highlight { get; set; }
      public bool e_Show_3D { get; set; }
      

      // Not currently used - Use xLights editor and copy/paste string
      public override string Parms2String()
      {
         // Field order here is the order String2Parms reads back; the bools concatenate as
         // True/False, which Convert.ToBoolean accepts.
         return e_Direction.ToString() + parmsep
            + e_Palette_Repeat.ToString() + parmsep 
            + e_Highlight + parmsep
            + e_Show_3D + parmsep
            + e_Speed.ToString();
      }

      // Not currently used - Use xLights editor and copy/paste string
      public override void String2Parms(string parmString) // Initializes this effect using the passed Paramter String
      {
         // Defaults are applied first, so a string with fewer fields leaves the missing ones at
         // their reset values.
         ResetParms();

         string[] effectParms = parmString.Split(parmsepch);
         if (effectParms.Length > 0)
         {
            BarsDirection d;
            // On an unrecognised name TryParse leaves d at the enum's zero value, and the
            // direction is still overwritten with it.
            Enum.TryParse<BarsDirection>(effectParms[0], out d);
            e_Direction = d;
         }
         if (effectParms.Length > 1)
            e_Palette_Repeat.FromString(effectParms[1]);
         if (effectParms.Length > 2)
            e_Highlight = Convert.ToBoolean(effectParms[2]);
         if (effectParms.Length > 3)
            e_Show_3D = Convert.ToBoolean(effectParms[3]);
         if (effectParms.Length > 4)
            e_Speed.FromString(effectParms[4]);
      }

      // Used to Convert xml "settings" node from xLightsFseq.xml file into effect parms
      public override void ImportParms(string programNameVersion, Dictionary<string,string> dicParms)
      {
         string tempStr;
         // Only the xLights 3 format is understood; any other program name leaves every setting
         // unchanged, and ResetParms is not called here.
         switch (programNameVersion)
         {
            case ImportXlights3:
               // If the key is missing, tempStr is null and falls to the default case below, which
               // sets the direction to up.
               dicParms.TryGetValue("CHOICE_Bars_Direction", out tempStr);
               // Matching is case-sensitive and mixes lowercase vertical names with capitalised
               // horizontal ones, so values must arrive exactly as listed.
               switch (tempStr)
               {
                  case "up":
                     e_Direction = BarsDirection.up;
                     break;
                  case "down":
                     e_Direction = BarsDirection.down;
                     break;
                  case "expand":
                     e_Direction = BarsDirection.V_expand;
                     break;
                  case "compress":
                     e_Direction = BarsDirection.V_compress;
                     break;
                  case "Left":
                     e_Direction = BarsDirection.left;
                     break;
                  case "Right":
                     e_Direction = BarsDirection.right;
                     break;
                  case "H-expand":
                     e_Direction = BarsDirection.H_expand;
                     break;
                  case "H-compress":
                     e_Direction = BarsDirection.H_compress;
                     break;
                  case "Alternate Up":
                     e_Direction = BarsDirection.block_up;
                     break;
                  case "Alternate Down":
                     e_Direction = BarsDirection.block_down;
                     break;
                  case "Alternate Left":
                     e_Direction = BarsDirection.block_left;
                     break;
                  case "Alternate Right":
                     e_Direction = BarsDirection.block_right;
                     break;
                  default:
                     e_Direction = BarsDirection.up;
                     break;
               }

               if (dicParms.TryGetValue("SLIDER_Bars_BarCount", out tempStr))
               {
                  e_Palette_Repeat.SetLockedValue(tempStr);
               }
               if (dicParms.TryGetValue("CHECKBOX_Bars_Highlight", out tempStr))
               {
                  // Any value other than the text 0, including an empty string, turns the option
                  // on.
                  e_Highlight = (tempStr != "0");
               }
               if (dicParms.TryGetValue("CHECKBOX_Bars_3D", out tempStr))
               {
                  e_Show_3D = (tempStr != "0");
               }
               // Integer arithmetic truncates: slider 10 gives 25, and slider 3 gives 15 / 2 = 7.
               // Convert.ToInt32 throws on non-numeric text.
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
         e_Palette_Repeat.SetLockedValue(1);
         e_Direction = BarsDirection.up;
         e_Highlight = false;
         e_Show_3D = false;
         // 12 is also what an imported slider value of 5 becomes (5 * 5 / 2 = 12).
         e_Speed.SetLockedValue(12);
      }

      public override void ResetState(bool newEffect)
      {
         // Only a new effect rewinds the scroll; a call with false keeps state, so the motion
         // continues from the previous frame.
         if (newEffect)
         {
            state = 0.0;
         }
      }

      public override void Render()
      {
         
         int colorCount = buffer.ColorCount;
         // Total bands = repeats x active colors, forced to at least 1 so the divisions below
         // never divide by zero when no color is active.
         int totalbars = e_Palette_Repeat.GetValue(buffer.TimeRatio) * colorCount;
         if (totalbars < 1) totalbars = 1;

         int frm_height = buffer.height;
         int frm_width = buffer.width;
         int speed = e_Speed.GetValue(buffer.TimeRatio);
   
         int v_bar_height;
         int v_center;
         int v_colors;
         long v_tick;

         int h_bar_height;
         int h_center;
         int h_colors;
         long h_tick;

         if (e_Direction == BarsDirection.block_up ||
            e_Direction == BarsDirection.block_down ||
            e_Direction == BarsDirection.up ||
            e_Direction == BarsDirection.down ||
            e_Direction == BarsDirection.V_compress ||
            e_Direction == BarsDirection.V_expand)
         {

            // Example: height 20, 2 colors and repeat 2 give 4 bands of 5 rows, and v_colors = 10
            // rows is one full pass through the palette. Max(1, ...) keeps bands at least one row
            // tall when there are more bands than rows.
            v_bar_height = Math.Max(1, frm_height / totalbars);
            v_center = frm_height / 2;
            v_colors = Math.Max(1, colorCount * v_bar_height);

            // Block modes step by whole bands. Tick 40 at speed 10 gives 40 * 10 / 100 = 4, times
            // 5 rows = 20, so the pattern jumps only when the integer division advances.
            if (e_Direction == BarsDirection.block_down || e_Direction == BarsDirection.block_up)
            {
               // alternate blocks
               v_tick = buffer.EffectTick * speed / 100 * v_bar_height;
            }
            else
            {
               // Moving Bars smooth move and adjust with frame height and speed
               state += (double)frm_height * speed / 100;
               // Example: height 20 at speed 10 adds 2 to state per frame, so state / 4 moves the
               // offset one row every two frames; the modulo keeps the offset within one palette
               // pass.
               v_tick = (long)(state / 4) % v_colors;
            }

            for (int y = 0; y < frm_height; ++y)
            {
               // The offset shifts which band a row falls in; idx % v_colors / v_bar_height maps
               // rows 0-4 to color 0 and rows 5-9 to color 1 in the example above.
               long idx = y + v_tick;
               int c = (int)(idx % v_colors) / v_bar_height;
               HSVValue v = buffer.GetHSV(c);

               // The first row of each band loses its saturation and keeps its brightness.
               if (e_Highlight && idx % v_bar_height == 0)
               {
                  // lighten up the edges of the bars
                  v.saturation = 0;
               }

               // Brightness falls from (h-1)/h at a band's first row to 0 at its last. With 5-row
               // bands the factors are 0.8, 0.6, 0.4, 0.2 and 0, so a 1-row band renders black.
               if (e_Show_3D)
               {
                  // 3D effect - decreasing brightness across the bars
                  v.value *= (double)(v_bar_height - (idx % v_bar_height) - 1) / v_bar_height;
               }
               // Up and down paint the same sequence, one starting from row 0 and the other from
               // the opposite edge via frm_height - y - 1.
               switch (e_Direction)
               {
                  case BarsDirection.down:
                  case BarsDirection.block_down:
                     // Horizontal bars down
                     for (int x = 0; x < frm_width; ++x)
                     {
                        buffer.SetHSV(x, y, v);
                     }
                     break;

                  case BarsDirection.up:
                  case BarsDirection.block_up:
                     // Horizontal bars up
                     for (int x = 0; x < frm_width; ++x)
                     {
                        buffer.SetHSV(x, frm_height - y - 1, v);
                     }
                     break;

                  // Rows up to the centre are painted and mirrored onto the far half. With height
                  // 10 the centre is 5, so rows 4 and 5 are each written twice and the later write
                  // (y = 5) wins.
                  case BarsDirection.V_expand:
                     // Horizontal bars expanding from center
                     if (y <= v_center)
                     {
                        for (int x = 0; x < frm_width; ++x)
                        {
                           buffer.SetHSV(x, y, v);
                           buffer.SetHSV(x, frm_height - y - 1, v);
                        }
                     }
                     break;

                  // Compress paints rows from the centre to the last row (y = 5..9 for height 10)
                  // and mirrors each onto the first half, so it shows the later part of the offset
                  // sequence.
                  case BarsDirection.V_compress:
                     // Horizontal bars compressing to center
                     if (y >= v_center)
                     {
                        for (int x = 0; x < frm_width; ++x)
                        {
                           buffer.SetHSV(x, y, v);
                           buffer.SetHSV(x, frm_height - y - 1, v);
                        }
                     }
                     break;
               }

            }

         }  
         else
         {
            // Same band math as the vertical branch, measured across the width instead of the
            // height.
            h_bar_height = Math.Max(1, frm_width / totalbars);
            h_center = frm_width / 2;
            h_colors = Math.Max(1, colorCount * h_bar_height);

            if (e_Direction == BarsDirection.block_left || e_Direction == BarsDirection.block_right)
            {
               // alternate blocks
               h_tick = buffer.EffectTick * speed / 100 * h_bar_height;
            }
            else
            {
               // Moving Bars smooth move and adjust with frame width and speed
               state += (double)frm_width * speed / 100;
               // Advances the same shared state, here in width-scaled steps.
               h_tick = (long)(state / 4) % h_colors;
            }

            for (int x = 0; x < frm_width; ++x)
            {
               long idx = x + h_tick;
               int c = (int)(idx % h_colors)  / h_bar_height;
               HSVValue v = buffer.GetHSV(c);

               if (e_Highlight && idx % (h_bar_height) == 0)
               {
                  // lighten up the edges of the bars = low saturation, keep same brightness
                  v.saturation = 0;
               }

               if(e_Show_3D)
               {
                  // 3D effect - decreasing brightness across the bars
                  v.value *= (double)(h_bar_height - (idx % h_bar_height) - 1) / h_bar_height;
               }
               switch (e_Direction)
               {
                  // Right reverses the column order by writing column x at frm_width - x - 1.
                  case BarsDirection.right:
                  case BarsDirection.block_right:
                     // Vertical Bars right - renders right to left
                     for (int y = 0; y < frm_height; ++y)
                     {
                        buffer.SetHSV(frm_width - x - 1, y, v);
                     }
                     break;

                  case BarsDirection.left:
                  case BarsDirection.block_left:
                     // Vertical Bars left - renders left to right
                     for (int y = 0; y < frm_height; ++y)
                     {
                        buffer.SetHSV(x, y, v);
                     }
                     break;

                  // Expand and compress mirror columns about h_center, just as the vertical cases
                  // mirror rows.
                  case BarsDirection.H_expand:
                     // Vertical Bars Expanding from center
                     if (x <= h_center)
                     {
                        for (int y = 0; y < frm_height; ++y)
                        {
                           buffer.SetHSV(x, y, v);
                           buffer.SetHSV(frm_width - x - 1, y, v);
                        }
                     }
                     break;

                  case BarsDirection.H_compress:
                     // Vertical Bars Compressing to center
                     if (x >= h_center)
                     {
                        for (int y = 0; y < frm_height; ++y)
                        {
                           buffer.SetHSV(x, y, v);
                           buffer.SetHSV(frm_width - x - 1, y, v);
                        }
                     }
                     break;
               }
            }
         }
      }
   }
}
