/*
 * Animates falling snow: a list of flakes with fractional positions is moved each frame by a
 * direction angle, a per-flake spread and the speed. Flakes wrap sideways and are placed again
 * past the far edge once y drops below zero. Each is drawn as one of five small pixel patterns in
 * colours 0 and 1. The flake list is rebuilt whenever it is empty or the count or type differs
 * from the values it was built with; ResetState(true) forces that by forgetting the last type.
 * Settings round-trip through Parms2String and String2Parms in a fixed order, with defaults from
 * ResetParms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZenriVel.PixelEditor.Effects
{
    #region settings
    sealed class EffectSnowflakes : JalneVia
    {
        IntRange m_SnowflakeCount = new IntRange(1, 20, "Few", "Many");
        /// <summary>
        /// Values 0 to 4 give every flake that one pattern; 5 gives each flake a random pattern
        /// when the list is built.
        /// </summary>
        IntRange m_SnowflakeType = new IntRange(0, 5, "Small", "Big | Random");
        IntRange m_Direction = new IntRange(-8, 8, "Left", "Right");
        IntRange m_Speed = new IntRange(0, speedMax, "Slow", "Fast");

        #region parms
        public IntRange e_SnowflakeCount { get { return m_SnowflakeCount; } }
        public IntRange e_SnowflakeType { get { return m_SnowflakeType; } }
        public IntRange e_Direction { get { return m_Direction; } }
        public IntRange e_Speed { get { return m_Speed; } }
        #endregion

        /// <summary>
        /// The field order here is the index order String2Parms reads back.
        /// </summary>
        public override string Parms2String()
        {
            return e_SnowflakeCount.ToString() + parmsep + 
                   e_SnowflakeType.ToString() + parmsep + 
                   e_Direction.ToString() + parmsep + 
                   e_Speed.ToString();
        }

        public override void String2Parms(String parmString)
        {
            // Resetting first lets a string with fewer fields keep defaults for the settings it
            // omits.
            ResetParms();
            String[] parms = parmString.Split(EffectBaseClass.parmsepch);
            if (parms.Length > 0)
            {
                e_SnowflakeCount.FromString(parms[0]);
            }
            if (parms.Length > 1)
            {
                e_SnowflakeType.FromString( parms[1]);
            }
            if (parms.Length > 2)
            {
                e_Direction.FromString( parms[2]);
            }
            if (parms.Length > 3)
            {
                e_Speed.FromString( parms[3]);
            }
        }

        public override void ImportParms(String programNameVersion, Dictionary<String, String> dicParms)
        {
            switch( programNameVersion )
            {
                case ImportXlights3:
                    string str;
                    if( dicParms.TryGetValue("SLIDER_Snowflakes_Count", out str))
                    {
                        e_SnowflakeCount.SetLockedValue(str);
                    }
                    if( dicParms.TryGetValue("SLIDER_Snowflakes_Type", out str))
                    {
                        int type = Convert.ToInt32(str);
                        // Imported type 0 becomes 5, the random mix; other values shift down by
                        // one, so 1 maps to pattern 0.
                        e_SnowflakeType.SetLockedValue( (type == 0) ? 5 : (type-1));
                    }
                    if (dicParms.TryGetValue("SLIDER_Speed", out str))
                    {
                        e_Speed.SetLockedValue(Convert.ToInt32(str) * 5 / 2);
                    }
                    // Only the presence of this key matters: its value is ignored and direction is
                    // set to the far end, -8.
                    if (dicParms.TryGetValue("SLIDER_Snowstorm_Count", out str))
                    {
                        e_Direction.SetLockedValue(-8);
                    }
                    break;
            }
        }

        public override void ResetParms()
        {
            e_SnowflakeCount.SetLockedValue(5);
            e_SnowflakeType.SetLockedValue(0);
            e_Direction.SetLockedValue(0);
            e_Speed.SetLockedValue(12);
        }

        public override void ResetState(bool newEffect)
        {
            if (newEffect)
            {
                // Only the type is cleared; -1 never equals a sampled type, so the next Render
                // rebuilds the flakes.
                LastSnowflakeType = -1;
            }
        }

        /// <summary>
        /// Count and type the current list was built for; Render compares against them to decide
        /// whether to rebuild.
        /// </summary>
        int LastSnowflakeCount = -1;
        int LastSnowflakeType = -1;
        List<SnowflakeClass> FlakeList = new List<SnowflakeClass>();

        private void RegenSnowflakes(int snowflakeCount, int snowflakeType)
        {
            LastSnowflakeCount = snowflakeCount;
            LastSnowflakeType = snowflakeType;

            int height = buffer.height;
            int width = buffer.width;

            int sign = 1;
            FlakeList.Clear();
            // The flake total grows with buffer area and is at least 2, e.g. count 5 on a 20 by 50
            // buffer gives 5*1000/600 = 8.
            int num = Math.Max(snowflakeCount * width * height / 600, 2);
            for (int i = 0; i < num; i++)
            {
                int type;
                if (snowflakeType >= 5)
                {
                    // random.Next(5) yields 0 to 4, always one of the drawable patterns.
                    type = random.Next(5);
                }
                else
                {
                    type = snowflakeType;
                }
                // Start positions are random whole pixels; sign alternates, so neighbouring flakes
                // spread in opposite directions.
                FlakeList.Add(new SnowflakeClass(random.Next(width), random.Next(height), type, sign));
                sign *= -1;
            }
        }

        public override void Render()
        {
            int snowflakeCount = e_SnowflakeCount.GetValue(buffer.TimeRatio);
            int snowflakeType = e_SnowflakeType.GetValue(buffer.TimeRatio);
            int direction = e_Direction.GetValue(buffer.TimeRatio);
            int speed = e_Speed.GetValue(buffer.TimeRatio);

            // A rebuild discards every flake's position, so changing count or type during an
            // effect restarts the whole field.
            if ((FlakeList.Count == 0) || (snowflakeCount != LastSnowflakeCount) ||
                (snowflakeType != LastSnowflakeType))
            {
                RegenSnowflakes(snowflakeCount, snowflakeType);
            }

            buffer.Clear();
            int height = buffer.height;
            int width = buffer.width;

            // Direction -8 to 8 becomes an angle of pi*direction/20, e.g. 8 gives 0.4*pi, or 72
            // degrees; 0 centres the drift on the y axis.
            double a = Math.PI * direction / 20;
            // Row for placing flakes again, raised after each use so flakes recycled in the same
            // frame start on different rows (height, height+1 and so on).
            double yinc = height;
            for (int i = 0; i < FlakeList.Count; i++)
            {
                // Each flake's ±0.6 spread shrinks as speed nears 50, e.g. speed 12 gives
                // ±0.6*38/50 = ±0.456 radians.
                double angle = a + FlakeList[i].delta_angle * (50 - speed) / 50;
                // Steps scale with speed/20; since cos+1 is never negative, the step never
                // increases dy, and speed 0 freezes every flake.
                FlakeList[i].dx = FlakeList[i].dx + (speed / 20.0) * 2 * Math.Sin(angle);
                FlakeList[i].dy = FlakeList[i].dy - (speed / 20.0) * (Math.Cos(angle) + 1);
                // A flake that has gone below row 0 gets a random column and the next spawn row.
                if (FlakeList[i].dy < 0)
                {
                    FlakeList[i].dx = random.Next(width);
                    FlakeList[i].dy = yinc++;
                }
                // Horizontal positions wrap around by one buffer width in either direction.
                if (FlakeList[i].dx < 0)
                {
                    FlakeList[i].dx += width;
                }
                if (FlakeList[i].dx > width)
                {
                    FlakeList[i].dx -= width;
                }
                DrawFlake(FlakeList[i]);
            }
        }

        /// <summary>
        /// Draws by flaketype, centre in colour 0 and arms in colour 1: 0 is one pixel, 1 a plus
        /// sign, 2 a three-pixel bar whose horizontal or vertical orientation is picked at random
        /// each frame, 3 a plus with arms of two, and 4 a plus with eight outer points; other
        /// values draw nothing.
        /// </summary>
        void DrawFlake(SnowflakeClass flake)
        {
            Color color0 = buffer.GetColor(0);
            Color color1 = buffer.GetColor(1);
            switch( flake.flaketype)
            {
                case 0:
                    buffer.CheckThenSetColor(flake.x, flake.y, color0);
                    break;
                case 1:
                    buffer.CheckThenSetColor(flake.x, flake.y, color0);
                    buffer.CheckThenSetColor(flake.x-1, flake.y, color1);
                    buffer.CheckThenSetColor(flake.x+1, flake.y, color1);
                    buffer.CheckThenSetColor(flake.x, flake.y-1, color1);
                    buffer.CheckThenSetColor(flake.x, flake.y+1, color1);
                    break;
                case 2:
                    buffer.CheckThenSetColor(flake.x, flake.y, color0);
                    if (random.Next(2) == 0)
                    {
                        buffer.CheckThenSetColor(flake.x - 1, flake.y, color1);
                        buffer.CheckThenSetColor(flake.x + 1, flake.y, color1);
                    }
                    else
                    {
                        buffer.CheckThenSetColor(flake.x, flake.y - 1, color1);
                        buffer.CheckThenSetColor(flake.x, flake.y + 1, color1);
                    }
                    break;
                case 3:
                    buffer.CheckThenSetColor(flake.x, flake.y, color0);
                    for( int i = 1; i <= 2; i++)
                    {
                        buffer.CheckThenSetColor(flake.x - i, flake.y, color1);
                        buffer.CheckThenSetColor(flake.x + i, flake.y, color1);
                        buffer.CheckThenSetColor(flake.x, flake.y - i, color1);
                        buffer.CheckThenSetColor(flake.x, flake.y + i, color1);
                    }
                    break;
                case 4:
                    buffer.CheckThenSetColor(flake.x, flake.y, color0);
                    buffer.CheckThenSetColor(flake.x - 1, flake.y, color1);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y, color1);
                    buffer.CheckThenSetColor(flake.x, flake.y - 1, color1);
                    buffer.CheckThenSetColor(flake.x, flake.y + 1, color1);
                    buffer.CheckThenSetColor(flake.x - 1, flake.y + 2, color1);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y + 2, color1);
                    buffer.CheckThenSetColor(flake.x - 1, flake.y - 2, color1);
                    buffer.CheckThenSetColor(flake.x + 1, flake.y - 2, color1);
                    buffer.CheckThenSetColor(flake.x + 2, flake.y - 1, color1);
                    buffer.CheckThenSetColor(flake.x + 2, flake.y + 1, color1);
                    buffer.CheckThenSetColor(flake.x - 2, flake.y - 1, color1);
                    buffer.CheckThenSetColor(flake.x - 2, flake.y + 1, color1);
                    break;
            }
        }

        /// <summary>
        /// Position is kept as doubles so small steps build up from frame to frame; x and y round
        /// it with Convert.ToInt32 for drawing, halves to even.
        /// </summary>
        class SnowflakeClass
        {
            public double dx;
            public double dy;
            public int x { get { return Convert.ToInt32(dx); } }
            public int y { get { return Convert.ToInt32(dy); } }
            public double delta_angle;
            public int flaketype;

            public SnowflakeClass(int newX, int newY, int newType, int sign)
            {
                this.dx = newX;
                this.dy = newY;
                this.flaketype = newType;
                // The ±0.6 radian spread is scaled by speed in Render.
                this.delta_angle = sign * 0.6;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears the flake list before the base class runs its own dispose.
                FlakeList.Clear();
            }
            base.Dispose(disposing);
        }
    }
    #endregion
}
