using System;

namespace ZenriVel.PixelEditor.Effects
{
    /// <summary>
    /// Class IntRange.
    /// </summary>
    public class IntRange
    {
        #region fields
        /// <summary>
        /// The minimum value
        /// </summary>
        private readonly int minValue;

        /// <summary>
        /// The maximum value
        /// </summary>
        private readonly int maxValue;

        /// <summary>
        /// The label low, left, or bottom end of the bar.
        /// </summary>
        private readonly string m_StartLabel;

        /// <summary>
        /// The label high, right, or top end of the bar
        /// </summary>
        private readonly string m_EndLabel;

        /// <summary>
        /// The starting value
        /// </summary>
        private int m_startValue;

        /// <summary>
        /// The ending value
        /// </summary>
        private int m_endValue;

        /// <summary>
        /// boolean value to lock rendering button for user required for 
        ///  the render-time control (simplier UI, more rendering required)
        /// </summary>
        private bool m_StartEndLocked = true;
        #endregion

        /// <summary>
        /// create a new range
        /// </summary>
        /// <param name="MinValue">The minimum.</param>
        /// <param name="MaxValue">The maximum.</param>
        /// <param name="LabelStart">label for low, left, or bottom end of the bar</param>
        /// <param name="LabelEnd">label for high, right, or top end of the bar</param>
        public IntRange(int MinValue, int MaxValue, string LabelStart = "", string LabelEnd = "")
        {
            // Both start and end begin at the minimum, not at a midpoint; callers reset to their
            // own defaults.
            this.minValue = MinValue;
            this.maxValue = MaxValue;

            this.m_startValue = MinValue;
            this.m_endValue = MinValue;

            this.m_StartLabel = LabelStart;
            this.m_EndLabel = LabelEnd;
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public int Minimum
        {
            get
            {
                return this.minValue;
            }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public int Maximum
        {
            get
            {
                return this.maxValue;
            }
        }

        /// <summary>
        /// Gets the start value.
        /// </summary>
        /// <value>The start value.</value>
        public int StartValue
        {
            get
            {
                return this.m_startValue;
            }
        }

        /// <summary>
        /// Gets the end value.
        /// </summary>
        /// <value>The end value.</value>
        public int EndValue
        {
            get
            {
                return this.m_endValue;
            }
        }

        /// <summary>
        /// Gets the start-end locked.
        /// </summary>
        /// <value><c>true</c> if [start end locked]; otherwise, <c>false</c>.</value>
        public bool StartEndLocked
        {
            get
            {
                return this.m_StartEndLocked;
            }

            set
            {
                this.m_StartEndLocked = value;
                // Any lock change collapses the end onto the start, so unlocking begins as a flat
                // ramp until the end is set.
                this.m_endValue = this.m_startValue;
            }
        }

        /// <summary>
        /// Gets the start label.
        /// </summary>
        /// <value>The start label.</value>
        public string StartLabel
        {
            get
            {
                return this.m_StartLabel;
            }
        }

        /// <summary>
        /// Gets the end label.
        /// </summary>
        /// <value>The end label.</value>
        public string EndLabel
        {
            get
            {
                return this.m_EndLabel;
            }
        }

        /// <summary>
        /// Sets the value of the parameter into locked mode
        /// </summary>
        /// <value>The locked value.</value>
        public void SetLockedValue(string newValue)
        {
            // Convert.ToInt32 throws on text that is not numeric and returns 0 for null.
            SetLockedValue(Convert.ToInt32(newValue));
        }

        public void SetLockedValue(int newValue)
        {
            this.m_startValue = this.ClampedValue(newValue);
            // The lock is set after the start, because the setter copies the start into the end.
            this.StartEndLocked = true;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetValue(double ratio)
        {
            // Only the upper bound is clamped; a negative ratio would extrapolate below the start.
            if (ratio > 1.0)
            {
                ratio = 1.0;
            }

            if (!this.m_StartEndLocked)
            {
                // This interpolates with rounding half up; for example start 0, end 10, ratio 0.25
                // gives 3.
                return this.m_startValue + (int)Math.Floor((ratio * (this.m_endValue - this.m_startValue)) + 0.5);
            }

            return this.m_startValue;
        }

        /// <summary>
        /// Sets the value of the parameter, correcting for any overflow
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <returns>System.Int32.</returns>
        private int ClampedValue(int newValue)
        {
            return Math.Max(this.minValue, Math.Min(maxValue, newValue));
        }

        /// <summary>
        /// Updates the specified slider.
        /// </summary>
        /// <param name="slider">The slider.</param>
        public void Update(StartStopSlider slider)
        {
            this.StartEndLocked = slider.StartEndLocked;
            // Slider values are taken as-is, without clamping to min/max.
            slider.GetValues(out this.m_startValue, out this.m_endValue);
        }

        /// <summary>
        /// Strings to parms.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        public void FromString(string stringValue)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                // The ramp format is "R<start>R<end>", for example "R10R40"; anything else with an
                // R prefix is ignored and leaves the reset value.
                if (stringValue.StartsWith("R"))
                {
                    string[] arLocks = stringValue.Substring(1).Split('R');
                    if (arLocks.Length == 2)
                    {
                        // The lock is cleared before the values are written, because the setter
                        // overwrites the end value.
                        this.StartEndLocked = false;
                        this.m_startValue = this.ClampedValue(Convert.ToInt32(arLocks[0]));
                        this.m_endValue = this.ClampedValue(Convert.ToInt32(arLocks[1]));
                    }
                }
                else
                {
                    this.SetLockedValue(Convert.ToInt32(stringValue));
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (this.m_StartEndLocked)
            {
                return this.m_startValue.ToString();
            }

            // This must round-trip with FromString; the locked form is the bare number.
            return "R" + this.m_startValue.ToString() + "R" + this.m_endValue.ToString();
        }
    }
}
