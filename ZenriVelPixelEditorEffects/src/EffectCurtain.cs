/*
 * Draws a curtain that opens or closes from one edge, or from both sides at once, with an optional
 * curved swag along its leading edge. Render turns either the effect's time ratio or an internal
 * state counter into a position, picks a direction, then hands position and span to
 * DrawCurtainHorizontal or DrawCurtainVertical. The state counter, last direction and last
 * position persist between frames, and ResetState(true) zeroes only the counter. SwagArray is a
 * cached table of swag depths that Render rebuilds only when its length or divisor changes.
 */
namespace ZenriVel.PixelEditor.Effects
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using DotNetShared;

	internal sealed class EffectCurtain : JalneVia
	{
		private int state;
		private int LastCurtainDir;
		private int LastCurtainLimit;

		public CurtainEdge e_Curtain_Edge { get; set; }
		public CurtainMovement e_Movement { get; set; }
		private IntRange m_Swag_Width = new IntRange(0, 10, "None", "Large");
		public IntRange e_Swag_Width
		{
			get { return this.m_Swag_Width; }
		}
		public RepeatMode e_Repeat_Mode { get; set; }
		private IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");
		public IntRange e_Speed
		{
			get { return this.m_Speed; }
		}

		public override string Parms2String()
		{
			return this.e_Curtain_Edge.ToString()
				+ EffectBaseClass.parmsep + this.e_Movement.ToString()
				+ EffectBaseClass.parmsep + this.e_Swag_Width.ToString()
				+ EffectBaseClass.parmsep + this.e_Repeat_Mode.ToString()
				+ EffectBaseClass.parmsep + this.e_Speed.ToString();
		}

		public override void String2Parms(string parmString)
		{
			// Any value that is missing or fails Enum.TryParse keeps the default set by
			// ResetParms.
			this.ResetParms();
			string[] parms = parmString.Split(EffectBaseClass.parmsepch);

			CurtainEdge edge;
			if (parms.Length > 0 && Enum.TryParse<CurtainEdge>(parms[0], out edge))
			{
				this.e_Curtain_Edge = edge;
			}
			CurtainMovement mv;
			if (parms.Length > 1 && Enum.TryParse<CurtainMovement>(parms[1], out mv))
			{
				this.e_Movement = mv;
			}
			if (parms.Length > 2)
			{
				this.e_Swag_Width.FromString(parms[2]);
			}
			RepeatMode rp;
			if (parms.Length > 3 && Enum.TryParse<RepeatMode>(parms[3], out rp))
			{
				this.e_Repeat_Mode = rp;
			}
			if (parms.Length > 4)
			{
				e_Speed.FromString(parms[4]);
			}
		}

		public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
		{
			string val;

			switch (programNameVersion)
			{
				case ImportXlights3:
					{
						CurtainEdge edge;
						// These two keys are read with the indexer, so a missing key throws; a
						// value that does not parse leaves the enum's zero value rather than the
						// ResetParms default.
						Enum.TryParse<CurtainEdge>(dicParms["CHOICE_Curtain_Edge"], out edge);
						this.e_Curtain_Edge = edge;

						CurtainMovement mv;
						// Spaces become underscores so multi-word names can match enum member
						// names.
						Enum.TryParse<CurtainMovement>(dicParms["CHOICE_Curtain_Effect"].Replace(' ', '_'), out mv);
						this.e_Movement = mv;

						if (dicParms.TryGetValue("SLIDER_Curtain_Swag", out val))
						{
							this.e_Swag_Width.SetLockedValue(val);
						}
						if (dicParms.TryGetValue("SLIDER_Speed", out val))
						{
							e_Speed.SetLockedValue(val);
						}
						// Fit-to-time wins over repeat when both are set; a value of "0" counts as
						// unchecked.
						if (dicParms.TryGetValue("CHECKBOX_FitToTime", out val) && val != "0")
						{
							e_Repeat_Mode = RepeatMode.once_fit_to_duration;
						}
						else if (dicParms.TryGetValue("CHECKBOX_Curtain_Repeat", out val) && val != "0")
						{
							e_Repeat_Mode = RepeatMode.repeat_at_speed;
						}
						else
						{
							e_Repeat_Mode = RepeatMode.once_at_speed;
						}
					}
					break;
			}
		}

		public override void ResetParms()
		{
			e_Curtain_Edge = CurtainEdge.center;
			e_Movement = CurtainMovement.open;
			e_Swag_Width.SetLockedValue(0);
			e_Speed.SetLockedValue(12);
			e_Repeat_Mode = RepeatMode.once_at_speed;
		}

		public override void ResetState(bool newEffect)
		{
			if (newEffect)
				this.state = 0;
		}

		/// <summary>
		/// SwagArray[i] is the depth threshold for the i-th line of the swag fringe, growing with i
		/// squared; SwagDivisor remembers the divisor it was built with.
		/// </summary>
		List<int> SwagArray = new List<int>();
		double SwagDivisor;

		public override void Render()
		{
			int xylim = buffer.height;
			int xcols = buffer.width;
			int curtainSwagSize = e_Swag_Width.GetValue(buffer.TimeRatio);
			// maxState is ten times the ticks per second and one sweep spans maxState state units;
			// if TimerMilliseconds were 50 it would be 200, and at speed 12 a sweep would take 17
			// frames.
			int maxState = 1000 / (int)EffectBaseClass.TimerMilliseconds * 10;

			buffer.Clear();

			// see if we need to re-calculate the swag array.
			double swagDivisor;
			int swagArraySize;
			switch (this.e_Curtain_Edge)
			{
				default:	// left, center, right
					// Swag length scales with swag width and the dimension the curtain travels
					// across, and the divisor keeps every entry below the other dimension: 20
					// rows, 40 columns and swag 4 give 4 entries with divisor 19/16, so depths 0,
					// 1, 4 and 10. A swag of 0 gives an empty array.
					swagArraySize = (xylim > 1) ? (curtainSwagSize * xcols / 40) : 0;
					swagDivisor = ((double)(xylim - 1)) / (swagArraySize * swagArraySize);
					break;
				case CurtainEdge.top:
				case CurtainEdge.middle:
				case CurtainEdge.bottom:
					swagArraySize = (xcols > 1) ? (curtainSwagSize * xylim / 40) : 0;
					swagDivisor = ((double)(xcols - 1)) / (swagArraySize * swagArraySize);
					break;
			}

			// Rebuilt only when the size or the divisor changes; the divisor depends on buffer size
			// too, so a same-count change of dimensions rebuilds as well.
			if (swagArraySize != this.SwagArray.Count || swagDivisor != this.SwagDivisor)
			{
				this.SwagArray.Clear();
				this.SwagDivisor = swagDivisor;

				for (int i = 0; i < swagArraySize; ++i)
				{
					this.SwagArray.Add((int)(swagDivisor * i * i));
				}
			}

			// determine direction and start position.
			int curtainXY, curtainY, curtainDir;
			if (this.e_Movement == CurtainMovement.open || this.e_Movement == CurtainMovement.close)
			{
				// opening and closing is simple, and it matches the state between 0 and maxState.
				// we set to the stopped condition when the state gets to full value.
				if (this.e_Repeat_Mode == RepeatMode.once_fit_to_duration)
				{
					double ratio = this.buffer.TimeRatio;
					curtainXY = (int)(ratio * xcols);
					curtainY = (int)(ratio * xylim);
				}
				else if (this.e_Repeat_Mode == RepeatMode.repeat_at_speed || this.state < maxState)
				{
					// Position grows from 0 to the full span over one cycle: with maxState 200,
					// state 100 and 40 columns it is 100 * 41 / 200 = 20. In repeat mode the
					// modulo wraps it back to 0.
					curtainXY = ((this.state % maxState) * (xcols + 1)) / maxState;
					curtainY = ((this.state % maxState) * (xylim + 1)) / maxState;
				}
				else
				{
					// Past one full cycle without repeat, the curtain stays at its end position.
					curtainXY = xcols;
					curtainY = xylim;
				}

				// The movement's numeric value doubles as the direction; direction 0 mirrors the
				// position below.
				curtainDir = (int)this.e_Movement;
			}
			else
			{
				// open/close doesn't matter for this mode, it just matches the other half of the maximum sequence.
				if (this.e_Repeat_Mode == RepeatMode.once_fit_to_duration)
				{
					double ratio = this.buffer.TimeRatio;
					// Each half of the duration sweeps the full span once, so the position
					// restarts from 0 at the midpoint.
					curtainXY = (ratio <= 0.5) ? (int)(ratio * 2 * xcols) : (int)((ratio - 0.5) * 2 * xcols);
					curtainY = (ratio <= 0.5) ? (int)(ratio * 2 * xylim) : (int)((ratio - 0.5) * 2 * xylim);
				}
				else if (this.e_Repeat_Mode == RepeatMode.repeat_at_speed || this.state < (maxState * 2))
				{
					curtainXY = ((this.state % maxState) * (xcols + 1)) / maxState;
					curtainY = ((this.state % maxState) * (xylim + 1)) / maxState;
				}
				else
				{
					curtainXY = 0;
					curtainY = 0;
				}

				// Direction starts from the movement value's parity and then flips whenever the
				// position has wrapped back below last frame's, e.g. from 38 to 2, so alternate
				// sweeps run in opposite directions.
				if (this.state == 0)
					curtainDir = ((int)this.e_Movement % 2);
				else if (curtainXY < this.LastCurtainLimit)
					curtainDir = 1 - this.LastCurtainDir;
				else
					curtainDir = this.LastCurtainDir;

				this.LastCurtainDir = curtainDir;
				this.LastCurtainLimit = curtainXY;
			}

			// little bit of shenanigans here for the two "reverse" cases.
			if (curtainDir == 0)
			{
				// Mirroring turns a growing position into a shrinking one: 10 of 40 columns
				// becomes 30.
				curtainXY = xcols - curtainXY;
				curtainY = xylim - curtainY;
			}

			switch (this.e_Curtain_Edge)
			{
				case CurtainEdge.left:
					// go one at a time.
					this.DrawCurtainHorizontal(true, curtainXY, xcols);
					break;

				case CurtainEdge.center:
					// do them at the same time but apply it to both ends.
					int halfX = (curtainXY + 1) / 2;
					int halfCols = (xcols + 1) / 2;
					this.DrawCurtainHorizontal(true, halfX, halfCols);
					this.DrawCurtainHorizontal(false, halfX, halfCols);
					break;

				case CurtainEdge.right:
					// go in the other order
					this.DrawCurtainHorizontal(false, curtainXY, xcols);
					break;

				case CurtainEdge.top:
					// this one is the same, but Y order.
					this.DrawCurtainVertical(true, curtainY, xylim);
					break;

				case CurtainEdge.middle:
					int halfY = (curtainY + 1) / 2;
					int halfRows = (xylim + 1) / 2;
					this.DrawCurtainVertical(true, halfY, halfRows);
					this.DrawCurtainVertical(false, halfY, halfRows);
					break;

				case CurtainEdge.bottom:
					this.DrawCurtainVertical(false, curtainY, xylim);
					break;
			}


			// State advances after drawing, so the first frame draws state 0; speed is sampled at
			// the current time ratio and may change during the effect.
			this.state += this.e_Speed.GetValue(buffer.TimeRatio);
		}

		/// <summary>
		/// Fills xmain whole columns, then one column per swag entry beyond them, stopping at xmax.
		/// LeftEdge true maps index i to column width - 1 - i, false to column i. Colors come from
		/// the multi-color blend at ((xmain + swag count - 1) - index) / xmax: with xmain 10, four
		/// swag entries and xmax 40, column 0 gets 13/40 and the last swag column 0.
		/// </summary>
		private void DrawCurtainHorizontal(bool LeftEdge, int xmain, int xmax)
		{
			// the unmoving part are ALWAYS going to be a solid color.
			for (int i = 0; i < xmain; i++)
			{
				Color color = this.buffer.GetMultiColorBlend(((xmain + SwagArray.Count - 1) - i) / (double)xmax, false);
				int j = LeftEdge ? (this.buffer.width - i - 1) : i;
				for (int k = 0; k < this.buffer.height; ++k)
				{
					this.buffer.SetColor(j, k, color);
				}
			}

			// the second section is just the "swag", which drops off.
			for (int i = 0; i < SwagArray.Count; i++)
			{
				int j = xmain + i;
				if (j >= xmax)
				{
					break;
				}

				Color color = this.buffer.GetMultiColorBlend(((xmain + SwagArray.Count - 1) - j) / (double)xmax, false);
				int k = LeftEdge ? (this.buffer.width - j - 1) : j;
				// Each swag column is filled from the bottom row up to but not including row
				// SwagArray[i], so deeper entries leave shorter columns.
				for (int l = this.buffer.height - 1; l > this.SwagArray[i]; --l)
				{
					this.buffer.SetColor(k, l, color);
				}
			}
		}

		/** ------------------------------------------------------------------- **
		 * @brief  draws the curtain vertically.
		 ** ------------------------------------------------------------------- **/
		private void DrawCurtainVertical(bool topEdge, int ymain, int ymax)
		{
			// the unmoving part are ALWAYS going to be a solid color.
			for (int i = 0; i < ymain; i++)
			{
				Color color = this.buffer.GetMultiColorBlend(((ymain + SwagArray.Count - 1) - i) / (double)ymax, false);
				// topEdge true maps index i to row i, false to row height - 1 - i; color blending
				// follows the horizontal case.
				int j = topEdge ? i : (this.buffer.height - i - 1);
				for (int k = 0; k < this.buffer.width; ++k)
				{
					this.buffer.SetColor(k, j, color);
				}
			}

			// the second section is just the "swag", which drops off.
			for (int i = 0; i < this.SwagArray.Count; i++)
			{
				int j = ymain + i;
				if (j >= ymax)
				{
					break;
				}

				Color color = this.buffer.GetMultiColorBlend(((ymain + SwagArray.Count - 1) - j) / (double)ymax, false);
				int k = topEdge ? j : (this.buffer.height - j - 1);
				// A swag row spans from column SwagArray[i] to width - SwagArray[i] - 1, narrowing
				// equally from both sides as the depth grows.
				for (int l = this.SwagArray[i]; l < (this.buffer.width - SwagArray[i]); ++l)
				{
					this.buffer.SetColor(l, k, color);
				}
			}
		}
	}
}
