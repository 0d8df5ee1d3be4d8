/*
 * Draws diagonal colored bands that scroll sideways across the buffer, one band per palette color,
 * repeated a chosen number of times. The settings live in IntRange objects and plain properties;
 * ResetParms, String2Parms and ImportParms fill them, and Parms2String writes them back in a fixed
 * eight-field order. Render reads each range at the buffer's time ratio on every frame, so a range
 * can vary over the effect's duration. The only state carried between frames is the accumulated
 * scroll position, which ResetState zeroes for a new effect and Render advances on each call.
 */
namespace ZenriVel.PixelEditor.Effects
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using ZenriVel.DotNetShared;

    #endregion

    /// <summary>
    /// Effect EffectSpirals
    /// </summary>
    internal sealed class EffectSpirals : JalneVia
    {
        #region fields

        /// <summary>
        /// InitRange(1, 5, "1", "5")
        /// </summary>
        private IntRange m_Palette_Repeat = new IntRange(1, 5, "1", "5");

        /// <summary>
        /// InitRange(-100, 100, "Left", "Right")
        /// </summary>
        private IntRange m_Rotation = new IntRange(-100, 100, "Left", "Right");

        /// <summary>
        /// InitRange(0, 100, "Thin", "Fat")
        /// </summary>
        private IntRange m_Thickness = new IntRange(0, 100, "Thin", "Fat");

        /// <summary>
        /// InitRange(0,15,"None","Max")
        /// </summary>
        private IntRange m_Thickness_Change = new IntRange(0, 15, "None", "Max");

        /// <summary>
        /// InitRange(0, speedMax, "Slow", "Fast")
        /// </summary>
        private IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");

        /// <summary>
        /// The state
        /// </summary>
        private double state;
        #endregion

        /// <summary>
        /// Gets E_RANGE_PaletteRepeat.
        /// </summary>
        /// <value>The E_RANGE_ palette repeat.</value>
        public IntRange e_Palette_Repeat
        {
            get
            {
                // Returns the stored instance itself, so a caller that changes the range changes
                // this effect's setting directly.
                return this.m_Palette_Repeat;
            }
        }

        /// <summary>
        /// Gets or sets the spiral direction.
        /// </summary>
        /// <value>The e_direction.</value>
        public SpiralDirection e_Direction { get; set; }

        /// <summary>
        /// Gets e_RANGE_Rotation.
        /// </summary>
        /// <value>The E_RANGE_ rotation.</value>
        public IntRange e_Rotation
        {
            get
            {
                return this.m_Rotation;
            }
        }

        /// <summary>
        /// Gets e_RANGE_Thickness.
        /// </summary>
        /// <value>The E_RANGE_ thickness.</value>
        public IntRange e_Thickness
        {
            get
            {
                return this.m_Thickness;
            }
        }

        /// <summary>
        /// Gets e_RANGE_ThicknessChange.
        /// </summary>
        /// <value>The E_RANGE_ thickness change.</value>
        public IntRange e_Thickness_Change
        {
            get
            {
                return this.m_Thickness_Change;
            }
        }

        /// <summary>
        /// Gets e_RANGE_Speed.
        /// </summary>
        /// <value>The E_RANGE_ speed.</value>
        public IntRange e_Speed
        {
            get
            {
                return this.m_Speed;
            }
        }

        /// <summary>
        /// Gets or sets whether the palette colors are blended.
        /// </summary>
        /// <value>The BOO_ Blend.</value>
        public bool e_Blend { get; set; }

        /// <summary>
        /// Gets or sets whether the spirals are shown in 3D.
        /// </summary>
        /// <value>The BOO_ show_ THR ee_ D.</value>
        public bool e_Show_3D { get; set; }

        #region "Abstract Methods"

        /// <summary>
        /// Parmses to string.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <remarks>break every private field into a string
        ///         palette_Repeat(SLIDER)
        ///             direction (CHOICE)
        ///             rotation (SLIDER)
        ///             thickness (SLIDER)
        ///             thickness_Change (SLIDER)
        ///             blend (CHECKBOX)
        ///             show3D (CHECKBOX)
        ///             speed (SLIDER)</remarks>
        public override string Parms2String()
        {
            // The field order must match the indexes String2Parms reads. Each range prints as a
            // plain number when locked or as "R<start>R<end>" when it varies over time, and the
            // booleans print as True or False, which Convert.ToBoolean reads back.
            return this.e_Palette_Repeat + parmsep + this.e_Direction + parmsep + this.e_Rotation + parmsep + this.e_Thickness + parmsep + this.e_Thickness_Change + parmsep + this.e_Blend + parmsep + this.e_Show_3D + parmsep + this.e_Speed;
        }

        /// <summary>
        /// Strings to parms.
        /// </summary>
        /// <param name="parmString">The parm string.</param>
        /// <remarks>
        ///  convert a String Into all of the parms
        ///         palette_Repeat(SLIDER)
        ///             direction (CHOICE)
        ///             rotation (SLIDER)
        ///             thickness (SLIDER)
        ///             thickness_Change (SLIDER)
        ///             blend (CHECKBOX)
        ///             show3D (CHECKBOX)
        ///             speed (SLIDER)</remarks>
        public override void String2Parms(string parmString)
        {
            // Defaults are restored first, so any field missing from a short string keeps its
            // default rather than a value left from an earlier load.
            this.ResetParms();

            string[] arParms = parmString.Split(parmsepch);
            if (arParms.Length > 0)
            {
                this.e_Palette_Repeat.FromString(arParms[0]);
            }

            if (arParms.Length > 1)
            {
                // The TryParse result is not checked: unreadable text leaves newDirection at the
                // enum's default value, and that value is still assigned.
                Enum.TryParse(arParms[1], out SpiralDirection newDirection);
                this.e_Direction = newDirection;
            }

            if (arParms.Length > 2)
            {
                this.e_Rotation.FromString(arParms[2]);
            }

            if (arParms.Length > 3)
            {
                this.e_Thickness.FromString(arParms[3]);
            }

            if (arParms.Length > 4)
            {
                this.e_Thickness_Change.FromString(arParms[4]);
            }

            if (arParms.Length > 5)
            {
                // Convert.ToBoolean accepts True or False in any letter case and throws
                // FormatException on other text, which stops the rest of the fields from loading.
                this.e_Blend = Convert.ToBoolean(arParms[5]);
            }

            if (arParms.Length > 6)
            {
                this.e_Show_3D = Convert.ToBoolean(arParms[6]);
            }

            if (arParms.Length > 7)
            {
                this.e_Speed.FromString(arParms[7]);
            }
        }

        /// <summary>
        /// Imports the parms.
        /// </summary>
        /// <param name="programNameVersion">The program name version.</param>
        /// <param name="dicParms">The dic parms.</param>
        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            string scratch;

            // Only the one import format has a case; any other name leaves the current settings
            // unchanged.
            switch (programNameVersion)
            {
                case ImportXlights3:
                    if (dicParms.TryGetValue("SLIDER_Spirals_Count", out scratch))
                    {
                        this.e_Palette_Repeat.SetLockedValue(scratch);
                    }

                    if (dicParms.TryGetValue("SLIDER_Speed", out scratch))
                    {
                        // The imported speed is scaled by five halves with integer division, so 10
                        // becomes 25 and 7 becomes 17, and SetLockedValue then clamps the result
                        // into the speed range.
                        this.e_Speed.SetLockedValue((Convert.ToInt32(scratch) * 5) / 2);
                    }

                    if (dicParms.TryGetValue("SLIDER_Spirals_Direction", out scratch))
                    {
                        switch (scratch)
                        {
                            case "-1":
                                this.e_Direction = SpiralDirection.right_to_left;
                                break;
                            // A zero direction means no motion: speed is forced to 0 and the
                            // direction keeps its current value. This works only because it runs
                            // after the speed import above, so it overrides that speed.
                            case "0":
                                this.e_Speed.SetLockedValue(0);
                                break;
                            case "1":
                                this.e_Direction = SpiralDirection.left_to_right;
                                break;
                        }
                    }

                    if (dicParms.TryGetValue("SLIDER_Spirals_Rotation", out scratch))
                    {
                        this.e_Rotation.SetLockedValue(scratch);
                    }

                    if (dicParms.TryGetValue("SLIDER_Spirals_Thickness", out scratch))
                    {
                        this.e_Thickness.SetLockedValue(scratch);
                    }

                    if (dicParms.TryGetValue("CHECKBOX_Spirals_Blend", out scratch))
                    {
                        // Any value other than "0", including an empty string, turns the option
                        // on.
                        this.e_Blend = scratch != "0";
                    }

                    if (dicParms.TryGetValue("CHECKBOX_Spirals_3D", out scratch))
                    {
                        this.e_Show_3D = scratch != "0";
                    }

                    bool grow = false;
                    bool shrink = false;

                    if (dicParms.TryGetValue("CHECKBOX_Spirals_Grow", out scratch))
                    {
                        grow = scratch != "0";
                    }

                    if (dicParms.TryGetValue("CHECKBOX_Spirals_Shrink", out scratch))
                    {
                        shrink = scratch != "0";
                    }

                    // Only when both grow and shrink are set does the thickness change go to its
                    // maximum of 15; either flag alone leaves the value unchanged.
                    if (grow && shrink)
                    {
                        this.e_Thickness_Change.SetLockedValue(15);
                    }

                    break;
            }
        }

        /// <summary>
        /// Resets the parameters.
        /// </summary>
        public override void ResetParms()
        {
            this.e_Palette_Repeat.SetLockedValue(1);
            this.e_Direction = SpiralDirection.left_to_right;
            this.e_Rotation.SetLockedValue(20);
            this.e_Thickness.SetLockedValue(50);
            this.e_Thickness_Change.SetLockedValue(0);
            this.e_Blend = false;
            this.e_Show_3D = false;
            this.e_Speed.SetLockedValue(12);
        }

        /// <summary>
        /// Resets the state.
        /// </summary>
        /// <param name="newEffect">if set to <c>true</c> [new effect].</param>
        public override void ResetState(bool newEffect)
        {
            // When newEffect is false the scroll position is kept, so the motion carries on from
            // where it was.
            if (newEffect)
            {
                this.state = 0;
            }
        }

        /// <summary>
        /// Renders this instance.
        /// </summary>
        public override void Render()
        {
            int height = buffer.height;
            int width = buffer.width;
            // The scroll position grows by width times speed over 50 on each frame; for example,
            // width 100 and speed 12 add 24.
            this.state += width * this.e_Speed.GetValue(this.buffer.TimeRatio) / 50.0;
            buffer.Clear();

            int count = this.buffer.ColorCount;
            // One band is drawn per color per repeat; for example, 3 colors repeated twice give 6
            // bands.
            int paletteRepeatCount = count * this.e_Palette_Repeat.GetValue(this.buffer.TimeRatio);
            // Integer division spaces the bands evenly: width 100 with 6 bands gives 16 columns
            // each. If there are more bands than columns this is 0, and the bands then share one
            // start column.
            int baseSpiralWidth = width / paletteRepeatCount;
            // Thickness is a percentage of the band spacing, and the +1 keeps each band at least
            // one column wide; for example, spacing 16 at thickness 50 gives 8 + 1 = 9.
            int spiralWidth = (baseSpiralWidth * this.e_Thickness.GetValue(this.buffer.TimeRatio) / 100) + 1;
            // Dividing by ten slows the visible shift, and the sign picks the scroll direction;
            // for example, state 240 gives a start of 24 or -24.
            long xStart = (long)this.state * (this.e_Direction == SpiralDirection.left_to_right ? 1 : -1) / 10;
            int XCoord;
            Color clr;
            int angle = this.e_Rotation.GetValue(this.buffer.TimeRatio);
            int thickChangeRatio = this.e_Thickness_Change.GetValue(this.buffer.TimeRatio);

            // Rotation becomes columns of shift per row. At 20 the slope is tan(0.25), about 0.26,
            // and at 100 it is tan(1.25), about 3.0. The ±100 limit keeps the angle below a right
            // angle, so the tangent stays finite.
            double slope = Math.Tan((double)angle / 80);
            // Extra thickness is added toward the side the band leans, so widening follows the
            // slope's sign.
            int direction = angle < 0 ? -1 : 1;

            if (thickChangeRatio > 0)
            {
                // The width swings between the set thickness and the full band spacing.
                // changeRatio runs from 0 to 1 along a sine of the tick count, and the divisor 17
                // - ratio goes from 16 down to 2, so a higher setting swings faster.
                double midLine = baseSpiralWidth - spiralWidth;
                double changeRatio = ((Math.Sin((double)this.buffer.EffectTick / (17 - thickChangeRatio)) / 2) + 0.5);
                spiralWidth += (int)(midLine * changeRatio);
            }

            for (int spiral = 0; spiral < paletteRepeatCount; spiral++)
            {
                // Each band starts one spacing further along from the shared scroll offset.
                long startPoint = xStart + (spiral * baseSpiralWidth);
                // Band colors cycle through the active palette; with 3 colors, band 4 reuses color
                // 1.
                int nColor = spiral % count;
                clr = buffer.GetColor(nColor);

                for (int thick = 0; thick < spiralWidth; thick++)
                {
                    // Successive columns of a band step left or right to match the lean direction.
                    long firstXCoord = startPoint + (direction * thick);
                    for (int YCoord = 0; YCoord < height; YCoord++)
                    {
                        // add the slope times the height instead of looping over each pixel, greatly improves performance on long pixellines
                        XCoord = (int)((firstXCoord + (long)(YCoord * slope)) % width);

                        // In C#, % keeps the sign of the dividend, so a negative offset gives a
                        // negative remainder; adding width wraps it around, for example -3 becomes
                        // 97 when width is 100.
                        if (XCoord < 0)
                        {
                            XCoord += width;
                        }

                        if (this.e_Blend)
                        {
                            // Blend ignores the band color and picks a palette blend by row: row 0
                            // uses (height - 1) / height, and the highest row uses 0.
                            clr = buffer.GetMultiColorBlend((double)(height - YCoord - 1) / height, false);
                        }

                        // 3D scales brightness linearly across the band: the first column keeps
                        // full value and the last keeps 1 / spiralWidth of it.
                        if (this.e_Show_3D)
                        {
                            HSVValue hsv = ColorUtils.Color2HSV(clr);
                            hsv.value *= (double)(spiralWidth - thick) / spiralWidth; // linear fade on value
                            buffer.SetHSV(XCoord, YCoord, hsv);
                        }
                        else
                        {
                            // Bands are drawn in order, so where they overlap, a later band
                            // overwrites an earlier one.
                            buffer.SetColor(XCoord, YCoord, clr);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
