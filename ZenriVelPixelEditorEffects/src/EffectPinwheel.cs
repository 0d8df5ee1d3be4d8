/*
 * Draws a rotating pinwheel: a number of curved, filled arms spread evenly around a hub that can
 * be moved. The arms are drawn with System.Drawing into a bitmap, which is then copied into the
 * effect buffer. Parms2String and String2Parms store the settings as a separator-joined list in a
 * fixed order, ResetParms sets defaults, and ImportParms converts external slider values. The only
 * state kept between frames is angle, the current rotation. Render advances it after each drawn
 * frame by an amount taken from the speed setting, and ResetState(true) returns it to zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenriVel.PixelEditor.Effects
{
    sealed class EffectPinwheel : JalneVia
    {
        IntRange m_Number_of_Arms = new IntRange(1, 10, "1", "10");
        IntRange m_Arm_Width = new IntRange(1, 10, "Thin", "Fat");
        IntRange m_Arm_Length = new IntRange(1, 200, "Short", "Long");
        IntRange m_Arm_Bend = new IntRange(-10, 10, "CW", "CCW");
        IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");
        IntRange m_Left_Right = new IntRange(-50, 50, "Left", "Right");
        IntRange m_Top_Bottom = new IntRange(-50, 50, "Top", "Bottom");

        #region parms
        public IntRange e_Number_of_Arms { get { return m_Number_of_Arms; } }
        public IntRange e_Arm_Width { get { return m_Arm_Width; } }
        public IntRange e_Arm_Length { get { return m_Arm_Length; } }
        public IntRange e_Arm_Bend { get { return m_Arm_Bend; } }
        public PinwheelColorMode e_Color_Mode { get; set; }
        public bool e_CCW { get; set; }
        public IntRange e_Speed { get { return m_Speed; } }
        public IntRange e_Left_Right { get { return m_Left_Right; } }
        public IntRange e_Top_Bottom { get { return m_Top_Bottom; } }
        #endregion

        public override string Parms2String()
        {
            // Arm length is written after speed, not next to the other arm settings; String2Parms
            // reads the same positions, so the two lists must be kept in step.
            return e_Number_of_Arms.ToString() + parmsep + 
                   e_Arm_Width.ToString() + parmsep + 
                   e_Arm_Bend.ToString() + parmsep + 
                   e_Color_Mode + parmsep + 
                   e_CCW + parmsep + 
                   e_Speed.ToString() + parmsep + 
                   e_Arm_Length.ToString() + parmsep + 
                   e_Left_Right.ToString()  + parmsep + 
                   e_Top_Bottom.ToString();
        }

        public override void String2Parms(String parmString)
        {
            // Resetting first lets a string with fewer fields keep defaults for the settings it
            // omits.
            ResetParms();
            String[] parms = parmString.Split(EffectBaseClass.parmsepch);
            if (parms.Length > 0)
            {
                e_Number_of_Arms.FromString(parms[0]);
            }
            if (parms.Length > 1)
            {
                e_Arm_Width.FromString(parms[1]);
            }
            if (parms.Length > 2)
            {
                e_Arm_Bend.FromString(parms[2]);
            }
            if (parms.Length > 3)
            {
                PinwheelColorMode color;
                // Text naming no PinwheelColorMode member leaves color at the enum's default
                // value, which is then stored.
                Enum.TryParse<PinwheelColorMode>(parms[3], out color);
                e_Color_Mode = color;
            }
            if (parms.Length > 4)
            {
                e_CCW = Convert.ToBoolean(parms[4]);
            }
            if (parms.Length > 5)
            {
                e_Speed.FromString(parms[5]);
            }
            if (parms.Length > 6)
            {
                e_Arm_Length.FromString(parms[6]);
            }
            if (parms.Length > 7)
            {
                e_Left_Right.FromString(parms[7]);
            }
            if (parms.Length > 8)
            {
                e_Top_Bottom.FromString(parms[8]);
            }
        }
        public override void ImportParms(String programNameVersion, Dictionary<String, String> dicParms)
        {
            // Only the ImportXlights3 case converts anything; settings without a matching key keep
            // their current values.
            switch (programNameVersion)
            {
                case ImportXlights3:
                    string str;
                    if (dicParms.TryGetValue("SLIDER_Pinwheel_Arms", out str))
                    {
                        e_Number_of_Arms.SetLockedValue(str);
                    }
                    if (dicParms.TryGetValue("SLIDER_Pinwheel_Thickness", out str))
                    {
                        // Thickness is divided by 11 with integer truncation and raised by one,
                        // e.g. 0 gives 1 and 50 gives 5.
                        e_Arm_Width.SetLockedValue(Convert.ToInt32(str) / 11 + 1);
                    }
                    if (dicParms.TryGetValue("SLIDER_Pinwheel_Twist", out str))
                    {
                        // Twist is divided by 36 with truncation toward zero, e.g. 180 gives 5 and
                        // -100 gives -2.
                        e_Arm_Bend.SetLockedValue(Convert.ToInt32(str) / 36);
                    }
                    if (dicParms.TryGetValue("CHECKBOX_Pinwheel_Rotation", out str))
                    {
                        // Any text other than "0" selects counter-clockwise rotation.
                        e_CCW = (str != "0");
                    }
                    if (dicParms.TryGetValue("SLIDER_Speed", out str))
                    {
                        e_Speed.SetLockedValue(Convert.ToInt32(str) * 5 / 2);
                    }
                    break;
            }
        }

        public override void ResetParms()
        {
            e_Number_of_Arms.SetLockedValue(3);
            e_Arm_Width.SetLockedValue(1);
            e_Arm_Length.SetLockedValue(100);
            e_Arm_Bend.SetLockedValue(0);
            e_CCW = false;
            e_Speed.SetLockedValue(12);
            e_Left_Right.SetLockedValue(0);
            e_Top_Bottom.SetLockedValue(0);
        }

        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                angle = 0;
            }
        }


        /// <summary>
        /// Current rotation in radians; it is added to every arm's angle and advanced at the end of
        /// each Render.
        /// </summary>
        private double angle;

        /// <summary>
        /// Turns a polar offset (radius, angle in radians) from center into a pixel, rounding each
        /// coordinate with Convert.ToInt32, which rounds halves to even.
        /// </summary>
        private Point calcPoint(Point center, double radius, double angle)
        {
            return new Point(Convert.ToInt32(center.X + radius * Math.Cos(angle)), Convert.ToInt32(center.Y + radius * Math.Sin(angle)));
        }

        /// <summary>
        /// The arm is a closed cardinal curve through four points: the hub, a half-radius point
        /// turned by bend, the tip at full radius on the arm's own angle, and a second half-radius
        /// point turned a further armWidth back. The gap between the two side points sets how fat
        /// the arm looks.
        /// </summary>
        private void DrawArm(Graphics g, Point center, double radius, double angle, double armWidth, double bend, int armNumber)
        {
            List<Point> points = new List<Point>();
            points.Add(center);
            points.Add(calcPoint(center, radius / 2, angle + bend));
            points.Add(calcPoint(center, radius, angle));
            points.Add(calcPoint(center, radius / 2, angle + bend - armWidth));
            switch( e_Color_Mode)
            {
                // Arms cycle through the palette, e.g. with 3 colours arm 4 uses colour 1.
                case PinwheelColorMode.color_per_arm:
                    using (SolidBrush brush = new SolidBrush(buffer.GetColor(armNumber % (buffer.ColorCount))))
                    {
                        g.FillClosedCurve(brush, points.ToArray());
                    }
                    break;
                case PinwheelColorMode.inner_and_outer:
                    // A tip that rounds onto the hub leaves no arm to shade, and a gradient needs
                    // two different points.
                    if (points[2] == center) break;
                    // Shades from colour 0 at the hub to colour 1 at the tip.
                    using (LinearGradientBrush brush = new LinearGradientBrush(center, points[2], buffer.GetColor(0), buffer.GetColor(1)))
                    {
                        g.FillClosedCurve(brush, points.ToArray());
                    }
                    break;
            }
        }
        public override void Render()
        {
            int height = buffer.height;
            int width = buffer.width;
            // An empty buffer draws nothing, and because this returns early, angle is not advanced
            // either.
            if (height == 0 || width == 0)
            {
                return;
            }
            int arm_length = e_Arm_Length.GetValue(buffer.TimeRatio);
            int arm_width = e_Arm_Width.GetValue(buffer.TimeRatio);
            int bend = e_Arm_Bend.GetValue(buffer.TimeRatio);
            int NumArms = e_Number_of_Arms.GetValue(buffer.TimeRatio);
            int leftright = e_Left_Right.GetValue(buffer.TimeRatio);
            int topbottom = e_Top_Bottom.GetValue(buffer.TimeRatio);

            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {

                    // Radius scales with the buffer diagonal: length 100 reaches half of DiagLen
                    // and 200 reaches all of it.
                    double radius = (buffer.DiagLen * arm_length / 200.0);
                    // Each unit of width or bend is pi/32 radians, e.g. width 3 spans about 0.29
                    // radians.
                    double angleSpan = (Math.PI / 32.0 * arm_width);
                    double bendAngle = (Math.PI / 32.0 * bend);
                    // For a negative bend the span is negated, so the arm widens toward the same
                    // side the bend turns.
                    if (bendAngle < 0)
                    {
                        angleSpan = -angleSpan;
                    }
                    // For offsets from -50 to 50 this maps onto 0 to 100/101 of each side, so the
                    // hub stays inside the bitmap; e.g. with width 20, an offset of 0 gives column
                    // 9 and 50 gives column 19.
                    Point center = new Point((width * (leftright + 50) / 101), (height * (topbottom + 50) / 101));
                    // Arms are spaced 2*pi/NumArms apart, e.g. three arms sit at 0, 120 and 240
                    // degrees plus the current angle.
                    for (int arm = 0; arm < NumArms; arm++)
                    {
                        DrawArm(g, center, radius, angle + Math.PI * 2.0 * arm / NumArms, angleSpan, bendAngle, arm);
                    }
                    // The hub pixel is painted in colour 0 after the arms, so it shows even where
                    // no curve covers it.
                    bitmap.SetPixel(center.X, center.Y, buffer.GetColor(0));
                }
                buffer.LoadBitmap(bitmap);
            }

            // The integer speed divided by 200 gives radians per frame, e.g. 12 turns 0.06
            // radians; CCW subtracts instead of adding.
            double addedAngle = e_Speed.GetValue(buffer.TimeRatio) / 200.0;
            angle += (e_CCW ? -addedAngle : addedAngle);
        }
    }
}
