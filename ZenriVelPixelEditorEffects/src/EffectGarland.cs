/*
 * Draws garlands: bands, one per row or one per column, that slide in from one edge and stack on
 * fixed resting lines, with an optional repeating bump along each band. Five parameters round-trip
 * through Parms2String and String2Parms in one fixed order, and three of them can be imported from
 * the ImportXlights3 slider dictionary. Each Render clears the buffer and advances the double
 * state by the speed. It then turns state, or TimeRatio in fit-to-duration mode, into a
 * GarlandsState offset. Each band is drawn at that offset minus its stagger, with
 * AdjustForGarlandType's bump added, and is clamped so it never passes its resting line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectGarland : JalneVia
    {
        /// <summary>
        /// Shape selector 0..4, read per frame. AdjustForGarlandType treats 0, and any value
        /// outside 1..4, as straight bands.
        /// </summary>
        private IntRange m_GarlandType = new IntRange(0, 4, "Flat", "Adorned");
        public IntRange e_GarlandType { get { return m_GarlandType; } }
        public GarlandFill e_Garland_Fill { get; set; }
        /// <summary>
        /// Render adds 2 to this value, so consecutive bands start at least 2 steps apart, and the
        /// travel limit grows linearly with spacing.
        /// </summary>
        private IntRange m_Spacing = new IntRange(0, 100, "Tight", "Apart");
        public IntRange e_Spacing { get { return m_Spacing; } }
        public RepeatMode e_Repeat_Mode { get; set; }
        /// <summary>
        /// Render adds speed × buffer size / 50 to state every frame.
        /// </summary>
        private IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");
        public IntRange e_Speed { get { return m_Speed; } }

        public override string Parms2String()
        {
            // The field order here must match the indices String2Parms reads: type, spacing,
            // repeat mode, speed, fill.
            return e_GarlandType.ToString() + parmsep +
                    e_Spacing.ToString() + parmsep +
                    e_Repeat_Mode.ToString() + parmsep +
                    e_Speed.ToString() + parmsep +
                    e_Garland_Fill.ToString();
        }

        public override void String2Parms(string parmString)
        {
            // Resetting first lets fields missing from a short string keep their defaults. Enum
            // text that fails to parse also keeps its default, because the property is assigned
            // only when parsing succeeds.
            ResetParms();
            var p = parmString.Split(parmsepch);
            if (p.Length > 0) e_GarlandType.FromString(p[0]);
            if (p.Length > 1) e_Spacing.FromString(p[1]);
            RepeatMode rm;
            if (p.Length > 2 && Enum.TryParse(p[2], out rm)) e_Repeat_Mode = rm;
            if (p.Length > 3) e_Speed.FromString(p[3]);
            GarlandFill ef;
            if (p.Length > 4 && Enum.TryParse(p[4], out ef)) e_Garland_Fill = ef;
        }

        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            // Only ImportXlights3 is recognised; any other program string leaves the parameters as
            // they are. Absent keys are skipped, and repeat mode and fill are not imported.
            switch (programNameVersion)
            {
                case ImportXlights3:
                    {
                        string sValue;
                        if (dicParms.TryGetValue("SLIDER_Garlands_Type", out sValue)) e_GarlandType.SetLockedValue(sValue);
                        if (dicParms.TryGetValue("SLIDER_Garlands_Spacing", out sValue)) e_Spacing.SetLockedValue(sValue);
                        if (dicParms.TryGetValue("SLIDER_Speed", out sValue)) e_Speed.SetLockedValue(sValue);

                        break;
                    }
            }
        }

        /// <summary>
        /// These defaults are also the fallback for String2Parms fields that are missing or fail to
        /// parse.
        /// </summary>
        public override void ResetParms()
        {
            e_GarlandType.SetLockedValue(0);
            e_Spacing.SetLockedValue(0);
            e_Repeat_Mode = RepeatMode.once_at_speed;
            e_Speed.SetLockedValue(12);
            e_Garland_Fill = GarlandFill.bottom_to_top;
        }

        /// <summary>
        /// Accumulated travel, kept across frames. Only ResetState(true) zeroes it, so
        /// ResetState(false) continues from the current value.
        /// </summary>
        double state;
        public override void ResetState(bool newEffect)
        {
            if (newEffect) state = 0;
        }

        public override void Render()
        {
            int BufferHt = buffer.height;
            int BufferWi = buffer.width;

            buffer.Clear();
            // Speed, spacing and type are sampled at the current TimeRatio, so each of them can
            // vary over the length of the effect.
            double position = e_Speed.GetValue(buffer.TimeRatio);
            int spacing = e_Spacing.GetValue(buffer.TimeRatio);
            int garlandType = e_GarlandType.GetValue(buffer.TimeRatio);
            int effectiveSpacing = Math.Max(1, spacing + 2);

            int GarlandsState;
            int limit;
            switch (e_Garland_Fill)
            {
                case GarlandFill.top_to_bottom:
                case GarlandFill.bottom_to_top:
                    // Example: speed 12 on a 20-row buffer adds 12 × 20 / 50 = 4.8 to state per
                    // frame.
                    state += position * BufferHt / 50;

                    // The limit is four times the full travel, BufferHt × effectiveSpacing.
                    // Example: 10 rows with spacing 0 give effectiveSpacing 2 and limit 80, so
                    // GarlandsState spans 0..20.
                    limit = Math.Max(1, BufferHt * effectiveSpacing * 4);
                    if (e_Repeat_Mode == RepeatMode.once_fit_to_duration)
                    {
                        // Fit-to-duration ignores state and maps TimeRatio 0..1 onto GarlandsState
                        // from limit/4 - 1 down to BufferHt - 1, the top row, so the fill completes
                        // exactly at the effect end.
                        GarlandsState = (int)(Math.Max(0, limit - BufferHt * 4) * (1 - buffer.TimeRatio) / 4) + BufferHt - 1;
                        System.Diagnostics.Trace.WriteLine("Garland.Render GarlandsState=" + GarlandsState + " limit=" + limit);
                    }
                    else if (e_Repeat_Mode == RepeatMode.repeat_at_speed || state < limit)
                    {
                        // The value counts down from limit/4 as state grows, and with
                        // repeat_at_speed it wraps through the modulo. Example: limit 80 and state
                        // 40 give (80 − 40) / 4 = 10.
                        GarlandsState = (int)((limit - (long)state % limit) / 4);
                    }
                    else
                    {
                        // Reached in once_at_speed after state has passed limit. A value of 0 puts
                        // every band on its resting line and holds it there.
                        GarlandsState = 0;
                    }

                    for (int row = 0; row < BufferHt; row++)
                    {
                        // Band row trails band row − 1 by effectiveSpacing, so higher-indexed
                        // bands arrive later.
                        int movementVar = GarlandsState - row * effectiveSpacing;
                        // This is the resting line for band row; the clamp below stops the band
                        // there. Band 0 rests at BufferHt − 1 and the last band rests at 0.
                        int trueRow = BufferHt - row - 1;
                        // Blend position for this band's color, running from 0 for the first band
                        // to (BufferHt − 1)/BufferHt for the last.
                        var rowRatio = (double)row / BufferHt;
                        for (int col = 0; col < BufferWi; col++)
                        {
                            var newVar = AdjustForGarlandType(movementVar, col, garlandType);
                            if (newVar < trueRow) newVar = trueRow;
                            // Bands whose position is still at BufferHt or beyond are outside the
                            // buffer and are not drawn yet. Example: with 10 rows,
                            // effectiveSpacing 2 and GarlandsState 20, band 6 has movementVar 8
                            // and trueRow 3, so it draws at 8. Bands 0..5 are at 10 or above and
                            // are skipped.
                            if (newVar < BufferHt)
                            {
                                if (e_Garland_Fill == GarlandFill.top_to_bottom)
                                {
                                    // top_to_bottom mirrors the y coordinate; bottom_to_top draws
                                    // it unchanged.
                                    newVar = BufferHt - newVar - 1;
                                }
                                buffer.SetColorBlend(col, newVar, rowRatio, false);
                            }
                        }
                    }

                    break;

                case GarlandFill.right_to_left:
                case GarlandFill.left_to_right:
                    // Same scheme as the row case, with the buffer width driving the increment,
                    // the limit and the resting columns.
                    state += position * BufferWi / 50;
                    limit = Math.Max(1, BufferWi * effectiveSpacing * 4);
                    if (e_Repeat_Mode == RepeatMode.once_fit_to_duration)
                    {
                        GarlandsState = (int)(Math.Max(0, limit - BufferWi * 4) * (1 - buffer.TimeRatio) / 4) + BufferWi - 1;
                        System.Diagnostics.Trace.WriteLine("Garland.Render GarlandsState=" + GarlandsState + " limit=" + limit);
                    }
                    else if (e_Repeat_Mode == RepeatMode.repeat_at_speed || state < limit)
                    {
                        GarlandsState = (int)((limit - (long)state % limit) / 4);
                    }
                    else
                    {
                        GarlandsState = 0;
                    }

                    for (int col = 0; col < BufferWi; col++)
                    {
                        // Band col trails band col − 1 by effectiveSpacing; row serves as the
                        // lateral index for the bump.
                        int movementVar = GarlandsState - col * effectiveSpacing;
                        int trueCol = BufferWi - col - 1;
                        var colRatio = (double)col / BufferWi;
                        for (int row = 0; row < BufferHt; row++)
                        {
                            var newVar = AdjustForGarlandType(movementVar, row, garlandType);
                            if (newVar < trueCol) newVar = trueCol;
                            if (newVar < BufferWi)
                            {
                                if (e_Garland_Fill == GarlandFill.right_to_left)
                                {
                                    // right_to_left mirrors the x coordinate; left_to_right draws
                                    // it unchanged.
                                    newVar = BufferWi - newVar - 1;
                                }
                                buffer.SetColorBlend(newVar, row, colRatio, false);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds a periodic offset, chosen by the lateral pixel index, that pushes those pixels of a
        /// moving band farther from its resting line. lateralVar comes from a loop index here, so
        /// it is never negative.
        /// </summary>
        private int AdjustForGarlandType(int movementVar, int lateralVar, int garlandType)
        {
            var newMovementVar = movementVar;
            switch (garlandType)
            {
                // Offsets over a 5-pixel period: +0, +1, +2, +1, +0.
                case 1: // mild
                    var mod5a = lateralVar % 5;
                    switch (mod5a)
                    {
                        case 2:
                            newMovementVar += 2;
                            break;
                        case 1:
                        case 3:
                            newMovementVar += 1;
                            break;
                    }
                    break;
                // Same 5-pixel period as type 1 with the offsets doubled: +0, +2, +4, +2, +0.
                case 2: // vert
                    var mod5b = lateralVar % 5;
                    switch (mod5b)
                    {
                        case 2:
                            newMovementVar += 4;
                            break;
                        case 1:
                        case 3:
                            newMovementVar += 2;
                            break;
                    }
                    break;
                // Offsets over a 6-pixel period: +0, +2, +4, +6, +4, +2.
                case 3: // v-shaped
                    var mod6 = lateralVar % 6;
                    switch (mod6)
                    {
                        case 3:
                            newMovementVar += 6;
                            break;
                        case 2:
                        case 4:
                            newMovementVar += 4;
                            break;
                        case 1:
                        case 5:
                            newMovementVar += 2;
                            break;
                        default: break;
                    }
                    break;
                // Offsets over a 5-pixel period: +0, +2, +0, +2, +0.
                case 4: // stair-step
                    var mod5c = lateralVar % 5;
                    switch (mod5c)
                    {
                        case 1:
                        case 3:
                            newMovementVar += 2;
                            break;
                    }
                    break;
                // Type 0 and any other unmatched value return the position unchanged.
                default: break;
            }
            return newMovementVar;
        }
    }
}
