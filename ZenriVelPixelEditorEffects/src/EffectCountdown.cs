/*
 * Shows a whole-number countdown as text in the pixel buffer: Render works out the seconds left
 * from elapsed ticks, draws the number into a GDI+ bitmap and loads that bitmap into the buffer.
 * Parameters round-trip through Parms2String and String2Parms as one separator-joined string, and
 * ImportParms fills them from a key/value dictionary. Render keeps the last seconds value and the
 * tick at which counting began between calls.
 */
namespace ZenriVel.PixelEditor.Effects
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;

	using DotNetShared;

	internal sealed class EffectCountdown : JalneVia
	{
		public decimal e_Seconds_To_Count { get; set; }
		public string e_Font_Name { get; set; }

		private IntRange m_Font_Size = new IntRange(0, 100, "Small", "Large");
		public IntRange e_Font_Size
		{
			get { return this.m_Font_Size; }
		}

		private IntRange m_Position_Offset = new IntRange(-50, 50, "Top", "Bottom");
		public IntRange e_Position_Offset
		{
			get { return this.m_Position_Offset; }
		}

		public override string Parms2String()
		{
			// The font name is URI-escaped so a separator character inside it cannot split the
			// string; the field order here must match the indexes String2Parms reads.
			return e_Seconds_To_Count.ToString()
				+ EffectBaseClass.parmsep + Uri.EscapeDataString(e_Font_Name)
				+ EffectBaseClass.parmsep + e_Font_Size.ToString()
				+ EffectBaseClass.parmsep + e_Position_Offset.ToString();
		}

		public override void String2Parms(string parmString)
		{
			// Resetting first means a short string leaves the missing trailing fields at their
			// defaults.
			this.ResetParms();
			string[] parms = parmString.Split(EffectBaseClass.parmsepch);

			if (parms.Length > 0)
			{
				e_Seconds_To_Count = Convert.ToDecimal(parms[0]);
			}

			if (parms.Length > 1)
			{
				e_Font_Name = Uri.UnescapeDataString(parms[1]);
			}

			if (parms.Length > 2)
			{
				e_Font_Size.FromString(parms[2]);
			}

			if (parms.Length > 3)
			{
				e_Position_Offset.FromString(parms[3]);
			}
		}

		public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
		{
			switch (programNameVersion)
			{
				case ImportXlights3:
					string val;

					// countdown is set in TEXTCTRL_Text_Line1
					if (dicParms.TryGetValue("TEXTCTRL_Text_Line1", out val))
					{
						e_Seconds_To_Count = Convert.ToDecimal(val);
					}

					// determine text offset
					if (dicParms.TryGetValue("SLIDER_Text_Position1", out val))
					{
						// The slider is shifted by 50, so an imported 50 becomes offset 0 and 70
						// becomes 20, toward the Bottom end of the -50..50 range.
						e_Position_Offset.SetLockedValue(Convert.ToInt32(val) - 50);
					}

					break;
			}
		}

		public override void ResetParms()
		{
			e_Seconds_To_Count = 0;
			e_Font_Name = "Arial";
			e_Font_Size.SetLockedValue(75);
			e_Position_Offset.SetLockedValue(0);
		}

		public override void ResetState(bool newEffect)
		{
			if (newEffect)
			{
				// -1 differs from any positive count, so the next Render treats the value as
				// changed and records a fresh start tick.
				this.last_Seconds_To_Count = -1;
			}
		}

		public override void Render()
		{
			if (e_Seconds_To_Count == 0)
			{
				this.buffer.Clear();
				return;
			}

			// if the seconds to countdown changes then start a new countdown sequence for it.
			if (e_Seconds_To_Count != this.last_Seconds_To_Count)
			{
				this.countdown_start_ticks = this.buffer.EffectTick;
				this.last_Seconds_To_Count = e_Seconds_To_Count;
			}

			// now determine what number to display.
			int numDisplays = 1000 / (int)EffectBaseClass.TimerMilliseconds;
			// Ceiling division of remaining ticks by ticks per second: with 5 seconds and 20 ticks
			// per second, 1 elapsed tick gives (100 - 1 + 19) / 20 = 5, 20 ticks give 4 and 100
			// ticks give 0, and Math.Max holds later frames at 0. The cast drops fractional
			// seconds, so 2.5 counts from 2.
			int count2Disp = Math.Max(0, (((int)e_Seconds_To_Count * numDisplays) - (int)(this.buffer.EffectTick - this.countdown_start_ticks) + numDisplays - 1) / numDisplays);
			string outstr = count2Disp.ToString();

			// Size is a percentage of buffer height with a 7-pixel floor: 75 on a 20-row buffer
			// gives 15 px, and on 8 rows the 6 px result is raised to 7.
			int font_height = e_Font_Size.GetValue(buffer.TimeRatio);
			int font_pos = e_Position_Offset.GetValue(buffer.TimeRatio);

			// create a font that fits the size of our pixel buffer.
			using (Font f = new Font(e_Font_Name, Math.Max(7, font_height * this.buffer.height / 100), GraphicsUnit.Pixel))
			{
				using (Bitmap b = new Bitmap(this.buffer.width, this.buffer.height, PixelFormat.Format32bppRgb))
				{
					using (Graphics g = Graphics.FromImage(b))
					{
						using (SolidBrush brush = new SolidBrush(this.buffer.GetColor(0)))
						{
							// Single-bit rendering leaves each pixel either text color or
							// background, with no anti-aliased partial shades.
							g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
							SizeF textSize = g.MeasureString(outstr, f);
							// The text is centred both ways, then moved by the offset as a
							// percentage of height, e.g. -50 on 20 rows lifts it 10 pixels.
							g.DrawString(outstr, f, brush, (this.buffer.width - textSize.Width) / 2.0f,
								((this.buffer.height - textSize.Height) / 2.0f) + (this.buffer.height * font_pos / 100));
						}

						// plop the message we just drew onto the channels.
						this.buffer.LoadBitmap(b);
					}
				}
			}
		}

		private decimal last_Seconds_To_Count = -1;
		private long countdown_start_ticks;
	}
}
