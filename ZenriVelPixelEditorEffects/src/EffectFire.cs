/*
 * Simulates flames in an integer heat grid and paints it through a fixed palette. Each Render
 * reseeds row 0 with random heat, builds every later row from the row before it by averaging
 * neighbours and adding random cooling, then maps each heat value to a FirePalette color,
 * optionally hue-shifted. Every cell is rewritten each frame, so FireBuffer carries no heat
 * between frames and is kept only to avoid reallocation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
	internal sealed class EffectFire : JalneVia
	{
		private int[,] FireBuffer;
		private static List<Color> FirePalette;
		
		private IntRange m_Height = new IntRange(10, 100, "Low", "High");
		public IntRange e_Height {
			get { return m_Height; }
		}
		private IntRange m_Hue_Shift = new IntRange(0, 360, "0°", "360°");
		public IntRange e_Hue_Shift {
			get { return m_Hue_Shift; }
		}
		
		public override string Parms2String()
		{
			return e_Height.ToString() + EffectBaseClass.parmsep + e_Hue_Shift.ToString();
		}
		
		public override void String2Parms(string parmString)
		{
			ResetParms();
			string[] parms = parmString.Split(EffectBaseClass.parmsepch);
			
			if (parms.Length > 0) {
				e_Height.FromString(parms[0]);
			}
			if (parms.Length > 1) {
				e_Hue_Shift.FromString(parms[1]);
			}
		}
		
		public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
		{
			switch (programNameVersion) {
				case ImportXlights3:
					string val;
					if (dicParms.TryGetValue("SLIDER_Fire_Height", out val)) {
						e_Height.SetLockedValue(val);
					}
					if (dicParms.TryGetValue("SLIDER_Fire_HueShift", out val)) {
						// The imported percentage is scaled to degrees, so 50 becomes 180.
						e_Hue_Shift.SetLockedValue(Convert.ToInt32(val) * 360 / 100);
					}
					break;
			}
		}
		
		public override void ResetParms()
		{
			e_Height.SetLockedValue(50);
			e_Hue_Shift.SetLockedValue(0);
		}
		
		public override void ResetState(bool newEffect)
		{
		}
		
		/// <summary>
		/// Render takes its colors only from FirePalette, never from the buffer's color set.
		/// </summary>
		public override int MaxColorsUsed { get { return 0; } }
		
		/// <summary>
		/// Entries 0 to 99 are pure red at brightness rising from 0 to 0.99; entries 100 to 199 are
		/// full brightness with hue stepping by about 0.00167, ending near 0.165 of the circle.
		/// </summary>
		static EffectFire()
		{
			FirePalette = new List<Color>();
			HSVValue hsv;
			hsv.hue = 0;
			hsv.saturation = 1;
			for (int i = 0; i < 100; i++) {
				hsv.value = i / 100.0;
				FirePalette.Add(ColorUtils.HSV2Color(hsv));
			}
			hsv.value = 1;
			for (int i = 0; i < 100; i++) {
				FirePalette.Add(ColorUtils.HSV2Color(hsv));
				hsv.hue += .00166666;
			}
		}
		
		public override void Render()
		{
			int xylim = buffer.height;
			int xcols = buffer.width;
			if (xylim <= 0)
				return;
			
			// GetUpperBound returns the last index, so the grid is reallocated whenever either
			// dimension changes.
			if (FireBuffer == null || FireBuffer.GetUpperBound(0) != xcols - 1 || FireBuffer.GetUpperBound(1) != xylim - 1) {
				FireBuffer = new int[xcols, xylim];
				Trace.WriteLine("Allocating new fire buffer of size " + xcols + " x " + xylim);
			}
			
			// seed the top line
			for (int i = 0; i < xcols; i++) {
				// Even columns get heat 190 to 199, odd columns 100 to 149; 199 is the top palette
				// index.
				FireBuffer[i, 0] = i % 2 == 0 ? (190 + EffectBaseClass.random.Next(10)) : (100 + EffectBaseClass.random.Next(50));
			}
			
			// Transform screen pixels.
			int j;
			int height = e_Height.GetValue(buffer.TimeRatio);
			int hue_shift = e_Hue_Shift.GetValue(buffer.TimeRatio);
			double adjust_hue = (hue_shift) / (360.0);
			
			// Cooling falls as rows or height grow: 20 rows at height 50 give 25500 / 20 / 50 = 25
			// per cell, so higher settings make taller flames.
			int cooling = 25500 / xylim / (height);
			for (j = 1; j < xylim; j++) {
				for (int i = 0; i < xcols; i++) {
					
					// calculate new spot.
					int left = i > 0 ? FireBuffer[i - 1, j - 1] : -1;
					int right = (i + 1) < xcols ? FireBuffer[i + 1, j - 1] : -1;
					// midbl and midbr both read the cell directly above, so it counts twice: 2 of
					// 4 parts inside, 2 of 3 at an edge where the -1 sentinel drops the missing
					// neighbour.
					int midbl = FireBuffer[i, j - 1];
					int midbr = FireBuffer[i, j - 1];
					int sum = 0, val = 0;
					
					if (left >= 0) {
						val += left;
						sum += 1;
					}
					if (right >= 0) {
						val += right;
						sum += 1;
					}
					if (midbl >= 0) {
						val += midbl;
						sum += 1;
					}
					if (midbr >= 0) {
						val += midbr;
						sum += 1;
					}
					int newval = sum > 0 ? val / sum : 0;
					
					if (newval > 0) {
						// One cell in five heats by the cooling amount and the rest cool by it;
						// the clamp keeps the value a valid palette index, and a cell already at 0
						// stays at 0.
						newval += (EffectBaseClass.random.Next(100) < 20) ? (cooling) : (-cooling);  // fire cooling rate.
						if (newval < 0)
							newval = 0;
						if (newval >= FirePalette.Count)
							newval = FirePalette.Count - 1;
					}
					
					FireBuffer[i, j] = newval;
				}
			}
			
			// render to pixels.
			for (j = 0; j < xylim; j++) {
				for (int i = 0; i < xcols; i++) {
					Color color = FirePalette[FireBuffer[i, j]];
					// The shift is added on the 0 to 1 hue scale and wrapped past 1.
					if (hue_shift > 0) {
						HSVValue hsv = ColorUtils.Color2HSV(color);
						hsv.hue += adjust_hue;
						if (hsv.hue >= 1.0)
							hsv.hue -= 1.0;
						color = ColorUtils.HSV2Color(hsv);
					}
					buffer.SetColor(i, j, color);
				}
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				FireBuffer = null;
			base.Dispose(disposing);
		}
	}
}
