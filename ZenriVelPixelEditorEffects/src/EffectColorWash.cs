using System;
using System.Collections.Generic;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
   // Actual effect is called "ColorWash" from component importing.  This technically is
   // an exact copy of "ColorWash" copied into its own namespace and named "EffectColorWash", so
   // we can find it by string search at runtime.

   sealed class EffectColorWash : JalneVia
   {
      public enum ColorWashHorizontal { full, left_to_right, center_on, center_off, right_to_left };
      public enum ColorWashVertical { full, top_to_bottom, center_on, center_off, bottom_to_top };
      
      public ColorWashHorizontal e_Horizontal_Fade { get; set; }
      public ColorWashVertical e_Vertical_Fade { get; set; }

      // Not currently used - Use xLights editor and copy/paste string
      public override string Parms2String()
      {
         return e_Horizontal_Fade.ToString() + parmsep 
            + e_Vertical_Fade.ToString();
      }

      // Not currently used - Use xLights editor and copy/paste string
      public override void String2Parms(string parmString) // Initializes this effect using the passed Paramter String
      {
         ResetParms();

         string[] effectParms = parmString.Split(parmsepch);
         if (effectParms.Length > 0)
         {
            ColorWashHorizontal fade;
            Enum.TryParse<ColorWashHorizontal>(effectParms[0], out fade);
            e_Horizontal_Fade = fade;
         }
         if (effectParms.Length > 1)
         {
            ColorWashVertical fade;
            Enum.TryParse<ColorWashVertical>(effectParms[1], out fade);
            e_Vertical_Fade = fade;
         }
      }

      // Used to Convert xml "settings" node from xLightsFseq.xml file into effect parms
      public override void ImportParms(string programNameVersion, Dictionary<string,string> dicParms)
      {
         string tempStr;
         switch (programNameVersion)
         {
            case ImportXlights3:
               if (dicParms.TryGetValue("CHECKBOX_ColorWash_HFade", out tempStr) 
                  && tempStr != "0")
               {
                  e_Horizontal_Fade = ColorWashHorizontal.center_on;
               }
               if (dicParms.TryGetValue("CHECKBOX_ColorWash_VFade", out tempStr)
                  && tempStr != "0")
               {
                  e_Vertical_Fade = ColorWashVertical.center_on;
               }
               break;
         }
      }

      // This doesn't really reset all parms used in effects, only articulated during _ImportParms default case
      public override void ResetParms() // Initializes this effect to New Default Values
      {
         e_Horizontal_Fade = ColorWashHorizontal.full;
         e_Vertical_Fade = ColorWashVertical.full;
      }

      public override void ResetState(bool newEffect)
      {
      }

      /// <summary>
      /// Only the first palette colour is used.
      /// </summary>
      public override int MaxColorsUsed
      {
         get
         {
            return 1;
         }
      }

      public override void Render()
      {
         
         // Initiatization only done once before render loop.
         int frm_height = buffer.height;
         int frm_width = buffer.width;
         HSVValue hsv = buffer.GetHSV(0);
         // Half extents are measured between the end pixel centres. A single-pixel dimension gives
         // 0, its one pixel at the centre, so the centre fades divide by at least half a pixel.
         double halfHeight = (frm_height - 1) / 2.0;
         double halfWidth = (frm_width - 1) / 2.0;

         for (int x = 0; x < frm_width; ++x)
         {
            for (int y = 0; y < frm_height; ++y)
            {
               HSVValue v = hsv;
               switch(e_Horizontal_Fade)
               {
                  case ColorWashHorizontal.left_to_right:
                     // The left column gets full brightness, fading towards 1/width at the right.
                     // Black is never reached because the divisor is width, not width - 1.
                     v.value *= 1.0 - (double)x / frm_width;
                     break;

                  case ColorWashHorizontal.center_on:
                     // Full brightness at the centre, falling to 0 at both edges.
                     v.value *= 1.0 - Math.Abs(halfWidth - x) / Math.Max(0.5, halfWidth);
                     break;

                  case ColorWashHorizontal.center_off:
                     v.value *= Math.Abs(halfWidth - x) / Math.Max(0.5, halfWidth);
                     break;

                  case ColorWashHorizontal.right_to_left:
                     v.value *= (double)x / frm_width;
                     break;
                 
               }

               switch (e_Vertical_Fade)
               {
                  case ColorWashVertical.top_to_bottom:
                     // Because y = 0 is the bottom row, this branch dims the bottom and brightens
                     // towards the top.
                     v.value *= (double)y / frm_height;
                     break;

                  case ColorWashVertical.center_on:
                     v.value *= 1.0 - Math.Abs(halfHeight - y) / Math.Max(0.5, halfHeight);
                     break;

                  case ColorWashVertical.center_off:
                     v.value *= Math.Abs(halfHeight - y) / Math.Max(0.5, halfHeight);
                     break;

                  case ColorWashVertical.bottom_to_top:
                     v.value *= 1.0 - (double)y / frm_height;
                     break;
               }

               buffer.SetHSV(x, y, v);
            }
         }
      }
   }
}
