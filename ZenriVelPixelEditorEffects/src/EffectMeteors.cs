/*
 * Draws meteors: colored heads with fading tails that spawn at random, move every frame and are
 * dropped once they leave the buffer. They move down, up, left or right, implode or explode, or
 * drip as icicles. Render caches the buffer size and colors in fields and turns the accumulated
 * speed into a whole-pixel step, mspeed. It then dispatches to one routine per motion. The linear
 * motions keep MeteorClass items in meteors, and implode and explode keep MeteorRadialClass items
 * in meteorsRadial. Both lists persist across frames and are emptied when state is 0 and on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using ZenriVel.DotNetShared;

namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectMeteors : JalneVia
    {
        /// <summary>
        /// Linear meteor with head position x, y and head color. h is used only by
        /// RenderIcicleDrip, as a per-icicle cut-off row.
        /// </summary>
        private class MeteorClass
        {
            public int x;
            public int y;
            public HSVValue hsv;
            public int h;
        }

        /// <summary>
        /// Radial meteor with an angle and a distance from the buffer center. cnt is how many tail
        /// pixels RenderMeteorsExplode may draw, and it grows by one per frame.
        /// </summary>
        private class MeteorRadialClass
        {
            public double angle;
            public double distance;
            public HSVValue hsv;
            public int cnt = 1;
            /// <summary>
            /// Reads the owner's BufferHt, BufferWi and cached colors, so it must be constructed
            /// after Render has set them. A one-row buffer limits the angle to 0 or π, and a
            /// one-column buffer limits it to −π/2 or π/2, so the meteor moves along the buffer's
            /// only axis.
            /// </summary>
            public MeteorRadialClass(EffectMeteors m, double newDistance)
            {
                this.distance = newDistance;
                this.hsv = m.GetHeadColor();
                if (m.BufferHt == 1)
                    this.angle = EffectBaseClass.random.Next(2) * Math.PI;
                else if (m.BufferWi == 1)
                    this.angle = EffectBaseClass.random.Next(2) * Math.PI - Math.PI / 2;
                else
                    this.angle = EffectBaseClass.random.NextDouble() * 2 * Math.PI;
            }
        }

        public MeteorsColorScheme e_Color_Scheme { get; set; }
        /// <summary>
        /// Spawn density: each spawn slot adds a meteor with probability count / MaxCountProb.
        /// </summary>
        private IntRange m_Meteor_Count = new IntRange(1, 100, "Few", "Many");
        public IntRange e_Meteor_Count { get { return m_Meteor_Count; } }
        /// <summary>
        /// Raw tail length; each routine scales it by the buffer size before use.
        /// </summary>
        private IntRange m_Tail_Length = new IntRange(1, 100, "Short", "Long");
        public IntRange e_Tail_Length { get { return m_Tail_Length; } }
        public MeteorsType e_Meteors_Effect { get; set; }
        /// <summary>
        /// The linear routines use this as a sine amplitude factor; the radial routines turn it
        /// into 0.01 radians of turn per frame per unit.
        /// </summary>
        private IntRange m_Swirl_Intensity = new IntRange(0, 20, "None", "Max");
        public IntRange e_Swirl_Intensity { get { return m_Swirl_Intensity; } }
        private IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");
        public IntRange e_Speed { get { return m_Speed; } }

        public override string Parms2String()
        {
            // The field order here must match the indices String2Parms reads.
            return e_Color_Scheme.ToString() + parmsep +
                    e_Meteor_Count.ToString() + parmsep +
                    e_Tail_Length.ToString() + parmsep +
                    e_Meteors_Effect.ToString() + parmsep +
                    e_Swirl_Intensity.ToString() + parmsep +
                    e_Speed.ToString();
        }

        public override void String2Parms(string parmString)
        {
            // Fields missing from a short string keep the ResetParms defaults. Enum.TryParse
            // yields the enum's zero value on failure, and that result is stored anyway, so
            // unparseable enum text gives the zero value rather than the default.
            ResetParms();
            var p = parmString.Split(parmsepch);
            if (p.Length > 0)
            {
                MeteorsColorScheme ef;
                Enum.TryParse(p[0], out ef);
                e_Color_Scheme = ef;
            }
            if (p.Length > 1) e_Meteor_Count.FromString(p[1]);
            if (p.Length > 2) e_Tail_Length.FromString(p[2]);
            if (p.Length > 3)
            {
                MeteorsType ef;
                Enum.TryParse(p[3], out ef);
                e_Meteors_Effect = ef;
            }
            if (p.Length > 4) e_Swirl_Intensity.FromString(p[4]);
            if (p.Length > 5) e_Speed.FromString(p[5]);
        }

        public override void ImportParms(string programNameVersion, Dictionary<string, string> dicParms)
        {
            switch (programNameVersion)
            {
                case ImportXlights3:
                    {
                        // Both CHOICE keys are read with the indexer, so a dictionary missing
                        // either one throws KeyNotFoundException. Unrecognised text leaves the
                        // current value in place.
                        switch (dicParms["CHOICE_Meteors_Type"])
                        {
                            case "Rainbow":
                                e_Color_Scheme = MeteorsColorScheme.rainbow;
                                break;
                            case "Range":
                                e_Color_Scheme = MeteorsColorScheme.range;
                                break;
                            case "Palette":
                                e_Color_Scheme = MeteorsColorScheme.palette;
                                break;
                        }

                        switch (dicParms["CHOICE_Meteors_Effect"])
                        {
                            case "Down":
                                e_Meteors_Effect = MeteorsType.down;
                                break;
                            case "Up":
                                e_Meteors_Effect = MeteorsType.up;
                                break;
                            case "Left":
                                e_Meteors_Effect = MeteorsType.left;
                                break;
                            case "Right":
                                e_Meteors_Effect = MeteorsType.right;
                                break;
                            case "Implode":
                                e_Meteors_Effect = MeteorsType.implode;
                                break;
                            case "Explode":
                                e_Meteors_Effect = MeteorsType.explode;
                                break;
                            case "Icicles":
                                e_Meteors_Effect = MeteorsType.icicles;
                                break;
                        }

                        string sValue;
                        if (dicParms.TryGetValue("SLIDER_Meteors_Count", out sValue)) e_Meteor_Count.SetLockedValue(sValue);
                        if (dicParms.TryGetValue("SLIDER_Meteors_Length", out sValue)) e_Tail_Length.SetLockedValue(sValue);
                        if (dicParms.TryGetValue("SLIDER_Meteors_Swirl_Intensity", out sValue)) e_Swirl_Intensity.SetLockedValue(sValue);
                        // The imported speed is scaled by 5/2 using integer division, so 10
                        // becomes 25 and 3 becomes 7. A non-numeric value makes Convert.ToInt32
                        // throw.
                        if (dicParms.TryGetValue("SLIDER_Speed", out sValue)) e_Speed.SetLockedValue(Convert.ToInt32(sValue) * 5 / 2);

                        break;
                    }
            }
        }

        public override int RecommendedThumbnailFrame { get { return 6; } }

        public override void ResetParms()
        {
            e_Color_Scheme = MeteorsColorScheme.rainbow;
            e_Meteor_Count.SetLockedValue(10);
            e_Tail_Length.SetLockedValue(25);
            e_Meteors_Effect = MeteorsType.down;
            e_Swirl_Intensity.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
        }

        /// <summary>
        /// Running sum of the speed values since the last new effect. Render treats 0 as the signal
        /// to start from empty lists.
        /// </summary>
        int state;
        public override void ResetState(bool newEffect)
        {
            if (newEffect) state = 0;
        }

        public override void Render()
        {
            // Cached in fields because the render routines and the MeteorRadialClass constructor
            // read them.
            BufferHt = buffer.height;
            BufferWi = buffer.width;
            hsv0 = buffer.GetHSV(0);
            hsv1 = buffer.GetHSV(1);
            colorcnt = buffer.ColorCount;

            buffer.Clear();
            // This branch also runs on every frame while the speed stays 0 after a reset, because
            // state then never leaves 0.
            if (state == 0)
            {
                meteors.Clear();
                meteorsRadial.Clear();
                lastState = 0;
                remainder = 0;
            }

            state += e_Speed.GetValue(buffer.TimeRatio);
            // The difference from lastState is this frame's speed value, and remainder adds the
            // tenths carried over from the previous frame.
            int msSinceLastDisplay = (int)(state - lastState) + remainder;
            lastState = state;

            // Speed counts in tenths of a pixel: mspeed is the whole-pixel step and remainder
            // keeps the rest. Example: speed 12 gives steps 1, 1, 1, 1, 2 over five frames, with
            // remainders 2, 4, 6, 8, 0, which is 1.2 pixels per frame on average.
            mspeed = msSinceLastDisplay / 10;
            remainder = msSinceLastDisplay - (mspeed * 10);

            switch (e_Meteors_Effect)
            {
                case MeteorsType.down:
                case MeteorsType.up:
                    RenderMeteorsVertical();
                    break;

                case MeteorsType.left:
                case MeteorsType.right:
                    RenderMeteorsHorizontal();
                    break;

                case MeteorsType.implode:
                    RenderMeteorsImplode();
                    break;

                case MeteorsType.explode:
                    RenderMeteorsExplode();
                    break;

                case MeteorsType.icicles:
                    RenderIcicleDrip();
                    break;
            }
        }

       
        /// <summary>
        /// Example: count 10 spawns in 10/400 = 2.5% of slots, and count 100 spawns in 25%.
        /// </summary>
        private const int MaxCountProb = 400;
        private List<MeteorClass> meteors = new List<MeteorClass>();
        private List<MeteorRadialClass> meteorsRadial = new List<MeteorRadialClass>();
        private long lastState;
        /// <summary>
        /// Tenths carried to the next frame; stays within 0..9 while the speed is non-negative.
        /// </summary>
        private int remainder;
        private int mspeed;
        private int BufferHt, BufferWi, colorcnt;
        private HSVValue hsv0, hsv1;

        /// <summary>
        /// Rainbow gives every tail pixel its own random hue; range and palette tails reuse the
        /// head color.
        /// </summary>
        private HSVValue GetTailColor(HSVValue headcolor)
        {
            switch (e_Color_Scheme)
            {
                case MeteorsColorScheme.rainbow:
                    return buffer.GetRandomHue();
                default:
                    return headcolor;
            }
        }

        /// <summary>
        /// Palette picks a random index below colorcnt from the buffer's colors.
        /// </summary>
        private HSVValue GetHeadColor()
        {
            switch (e_Color_Scheme)
            {
                case MeteorsColorScheme.range:
                    return buffer.GetColorInRange(hsv0, hsv1);
                case MeteorsColorScheme.rainbow:
                    return buffer.GetRandomHue();
                default: // palette
                    return buffer.GetHSV(random.Next(colorcnt));
            }
        }

        private void RenderMeteorsVertical()
        {
            // Integer division shrinks tails on small buffers: 20 rows with length 25 give 20 × 25
            // / 100 + 1 = 6 pixels. The result is at least 1.
            int TailLength = BufferHt * e_Tail_Length.GetValue(buffer.TimeRatio) / (BufferHt + 80) + 1;
            int count = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            // One spawn slot per column, and each new head starts on row BufferHt − 1.
            for (int x = 0; x < BufferWi; x++)
            {
                if (random.Next(MaxCountProb) < count)
                {
                    var m = new MeteorClass();
                    m.x = x;
                    m.y = BufferHt - 1;
                    m.hsv = GetHeadColor();
                    meteors.Add(m);
                }
            }
            int TempX, TempY, offset;
            int cnt = 0;
            // cnt is the meteor's 1-based position in the list, which shifts the swirl phase
            // slightly from meteor to meteor.
            foreach (var m in meteors)
            {
                cnt++;
                for (var j = 0; j < TailLength; j++)
                {
                    var hsv = GetTailColor(m.hsv);
                    // hsv is a local copy, because HSVValue is a value type (the icicle routine's
                    // field-by-field assignment requires this). The fade therefore affects only
                    // this pixel: full brightness at the head down to 1/TailLength at the last
                    // tail pixel.
                    hsv.value *= 1 - (double)j / TailLength;
                    var x = m.y / 5.0 + cnt / 100.0;
                    // Swirl moves the pixel sideways by a sine of the head row, with an amplitude
                    // of swirl × BufferWi / 80 pixels.
                    offset = (int)(swirl * BufferWi / 80.0 * Math.Sin(x));
                    TempX = m.x + offset;
                    TempY = m.y + j;
                    // Up mirrors y to BufferHt − y, so a head on row BufferHt − 1 draws at row 1,
                    // and decreasing y moves it upward.
                    if (e_Meteors_Effect == MeteorsType.up)
                        TempY = BufferHt - TempY;
                    buffer.CheckThenSetHSV(TempX, TempY, hsv);
                }
                // Heads move toward lower y while the tail trails at higher y.
                m.y -= mspeed;
            }
            // A meteor is dropped only once its tail end, y + TailLength, is below row 0.
            meteors.RemoveAll(item => (item.y + TailLength) < 0);
        }

        /// <summary>
        /// Same scheme as RenderMeteorsVertical along x: one spawn slot per row, heads start at
        /// column BufferWi − 1, right mirrors x to BufferWi − x, and swirl moves rows.
        /// </summary>
        private void RenderMeteorsHorizontal()
        {
            int TailLength = BufferWi * e_Tail_Length.GetValue(buffer.TimeRatio) / (BufferWi + 80) + 1;
            int count = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            for (int y = 0; y < BufferHt; y++)
            {
                if (random.Next(MaxCountProb) < count)
                {
                    var m = new MeteorClass();
                    m.x = BufferWi - 1;
                    m.y = y;
                    m.hsv = GetHeadColor();
                    meteors.Add(m);
                }
            }
            int TempX, TempY, offset;
            int cnt = 0;
            foreach (var m in meteors)
            {
                cnt++;
                for (var j = 0; j < TailLength; j++)
                {
                    var hsv = GetTailColor(m.hsv);
                    hsv.value *= 1 - (double)j / TailLength;
                    var x = m.x / 5.0 + cnt / 100.0;
                    offset = (int)(swirl * BufferHt / 80.0 * Math.Sin(x));
                    TempX = m.x + j;
                    TempY = m.y + offset;
                    if (e_Meteors_Effect == MeteorsType.right)
                        TempX = BufferWi - TempX;
                    buffer.CheckThenSetHSV(TempX, TempY, hsv);
                }
                m.x -= mspeed;
            }
            meteors.RemoveAll(item => (item.x + TailLength) < 0);
        }

        private void RenderMeteorsImplode()
        {
            double halfdiag = buffer.DiagLen / 2;
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even, whereas
            // the linear routines truncate.
            int TailLength = Convert.ToInt32(halfdiag * e_Tail_Length.GetValue(buffer.TimeRatio) / (halfdiag + 80) + 1);
            int count = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = 0.01 * e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            int cx = BufferWi / 2;
            int cy = BufferHt / 2;

            // BufferHt + BufferWi spawn slots per frame, each taken with probability count/400.
            for (int j = BufferHt + BufferWi, i = 0; i < j; i++)
            {
                if (random.Next(MaxCountProb) < count)
                {
                    // Starting at halfdiag + TailLength places the whole tail beyond the distance
                    // of the buffer's corners.
                    meteorsRadial.Add(new MeteorRadialClass(this, halfdiag + TailLength));
                }
            }
            foreach (var m in meteorsRadial)
            {
                var cosa = Math.Cos(m.angle);
                var sina = Math.Sin(m.angle);
                for (var j = 0; j < TailLength; j++)
                {
                    var hsv = GetTailColor(m.hsv);
                    var d = (double)j;
                    hsv.value *= 1 - d / TailLength;
                    var dd = d + m.distance;
                    if (dd > 1.0)
                    {
                        // Points go on the side opposite the angle (center minus direction). dd ≤
                        // 1 is skipped, so nothing is drawn on the center pixel.
                        var x = (int)(cx - cosa * dd);
                        var y = (int)(cy - sina * dd);
                        buffer.CheckThenSetHSV(x, y, hsv);
                    }
                }
                // The meteor moves toward the center by mspeed and turns by swirl radians.
                // distance may go negative, which carries the head through to the opposite side.
                m.distance -= mspeed;
                m.angle += swirl;
            }
            // Dropped once even the tail end, distance + TailLength, has passed through the
            // center.
            meteorsRadial.RemoveAll(item => item.distance < -TailLength);
        }

        private void RenderMeteorsExplode()
        {
            double halfdiag = buffer.DiagLen / 2;
            int TailLength = Convert.ToInt32(halfdiag * e_Tail_Length.GetValue(buffer.TimeRatio) / (halfdiag + 80) + 1);
            int count = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = 0.01 * e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            int cx = BufferWi / 2;
            int cy = BufferHt / 2;

            for (int j = BufferHt + BufferWi, i = 0; i < j; i++)
            {
                if (random.Next(MaxCountProb) < count)
                {
                    // Starts at the center; with cnt = 1, only the first tail pixel shows on the
                    // first frame.
                    meteorsRadial.Add(new MeteorRadialClass(this, 0));
                }
            }
            foreach (var m in meteorsRadial)
            {
                var cosa = Math.Cos(m.angle);
                var sina = Math.Sin(m.angle);
                for (var j = 0; j < TailLength; j++)
                {
                    // The visible tail grows by one pixel per frame up to TailLength, so a new
                    // meteor unrolls outward from the center.
                    if (j < m.cnt)
                    {
                        var hsv = GetTailColor(m.hsv);
                        var d = (double)j;
                        // Brightness rises outward: j = 0, nearest the center, gets value 0, and
                        // the outer end gets (TailLength − 1)/TailLength.
                        hsv.value *= d / TailLength;
                        var x = (int)(cx + cosa * (d + m.distance));
                        var y = (int)(cy + sina * (d + m.distance));
                        buffer.CheckThenSetHSV(x, y, hsv);
                    }
                }
                m.distance += mspeed;
                m.angle += swirl;
                m.cnt++;
            }
            // Dropped once the inner tail end lies farther than halfdiag + TailLength from the
            // center.
            meteorsRadial.RemoveAll(item => item.distance > halfdiag + TailLength);
        }

        private void RenderIcicleDrip()
        {
            int TailLength = BufferHt * e_Tail_Length.GetValue(buffer.TimeRatio) / (BufferHt + 80) + 1;
            int count = e_Meteor_Count.GetValue(buffer.TimeRatio);
            double swirl = e_Swirl_Intensity.GetValue(buffer.TimeRatio);

            for (int x = 0; x < BufferWi; x++)
            {
                if (random.Next(MaxCountProb) < count)
                {
                    var m = new MeteorClass();
                    m.x = x;
                    m.y = BufferHt - 1;
                    // Cut-off row in 0..(2 × BufferHt − 1)/3; for example 0..19 on a 30-row
                    // buffer. Rows below it stay dark for this icicle.
                    m.h = random.Next(2 * BufferHt) / 3;
                    m.hsv = GetHeadColor();
                    meteors.Add(m);
                }
            }
            int TempX, TempY, offset;
            int cnt = 0;
            foreach (var m in meteors)
            {
                cnt++;
                for (var j = 0; j < TailLength; j++)
                {
                    HSVValue hsv;
                    // The head pixel keeps the head color, as does any tail pixel whose unmirrored
                    // row m.y + j is at most m.h. The rest of the tail is grey, with value 0.4 and
                    // hue and saturation 0.
                    if (j == 0 || j <= m.h - m.y)
                        hsv = m.hsv;
                    else
                    {
                        hsv.value = 0.4;
                        hsv.hue = hsv.saturation = 0;
                    }
                    var x = m.y / 5.0 + cnt / 100.0;
                    // Swirl and up mirroring work as in RenderMeteorsVertical.
                    offset = (int)(swirl * BufferWi / 80.0 * Math.Sin(x));
                    TempX = m.x + offset;
                    TempY = m.y + j;
                    if (e_Meteors_Effect == MeteorsType.up)
                        TempY = BufferHt - TempY;
                    // The check uses the row after mirroring, so in up mode the cut-off applies to
                    // the mirrored position.
                    if (TempY >= m.h)
                        buffer.CheckThenSetHSV(TempX, TempY, hsv);
                }
                m.y -= mspeed;
            }
            // Dropped once the head is more than m.h rows below row 0; for example, with h = 5,
            // once y < −5.
            meteors.RemoveAll(item => item.y < -item.h);
        }

        protected override void Dispose(bool disposing)
        {
            // Both meteor lists are emptied only for managed disposal, and the base disposal
            // always runs afterwards.
            if (disposing)
            {
                meteors.Clear();
                meteorsRadial.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
