using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZenriVel.PixelEditor.Effects
{
    /// <summary>
    /// StartStopSlider - single thumb bar control (usually used in pairs) that allows user to select 2 values
    /// in a range (minimum and maximum).
    /// </summary>
    [DefaultEvent("ValueChanged")]
    public class StartStopSlider : Control
    {
        /// <summary>
        /// Maximum is set here because auto-properties start at 0, which would make ValueSpan zero
        /// and every conversion divide by zero.
        /// </summary>
        public StartStopSlider()
        {
            Maximum = 100;

            // enable double buffering
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            // Needed before the first paint: OnPaint uses _bufGraphics unconditionally, so it must
            // exist even if no resize happens.
            UpdateGraphicsBuffer();

            tip.SetToolTip(this, "Double-click to lock/unlock");
        }

        /// <summary>
        /// Creates the BufferedGraphics object that does all the drawing
        /// </summary>
        private void UpdateGraphicsBuffer()
        {
            // A zero-sized control cannot allocate a buffer, so the old buffer, or none, is kept
            // until a real size arrives. The buffer is rendered onto the paint's own Graphics, so
            // the one it is allocated against is released at once, and the old buffer with it.
            if (Width > 0 && Height > 0)
            {
                BufferedGraphicsContext context = BufferedGraphicsManager.Current;
                context.MaximumBuffer = new Size(Width + 1, Height + 1);
                if (_bufGraphics != null) _bufGraphics.Dispose();
                using (Graphics target = CreateGraphics())
                {
                    _bufGraphics = context.Allocate(target, ClientRectangle);
                }
            }

            // The odd pixel goes to the bar so the two thumb areas stay the same height; e.g.
            // Height 21 gives bar 5 and thumbs (21-5)/2-1 = 7.
            int oddPixel = Height % 2;

            // calculate positions of the 2 bars (start and end) and the draggable thumbs
            m_BarHeight = Height >= 10 ? 4 + oddPixel : oddPixel;
            m_ThumbHeight = (Height - m_BarHeight) / 2 - 1;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateGraphicsBuffer();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // determine which thumb the user is trying to drag and capture the mouse
            if (OverStartThumb(e.Location))
            {
                m_DraggingStart = true;
                if (StartEndLocked)
                {
                    m_DraggingEnd = true;   // drag both start and end thumbs
                }
                Invalidate();
            }
            else if (OverEndThumb(e.Location))
            {
                m_DraggingEnd = true;
                if (StartEndLocked)
                {
                    m_DraggingStart = true; // drag both start and end thumbs
                }
                Invalidate();
            }

            // Recorded even when no thumb was hit; moves use these as the origin, so a drag never
            // accumulates rounding from earlier moves.
            m_MouseDownX = e.X;
            m_MouseDownStartPixel = StartPixel;
            m_MouseDownEndPixel = EndPixel;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (m_DraggingStart || m_DraggingEnd)
            {
                // dragging start and/or end thumbs - move them as the mouse moves

                int moveDelta = e.X - m_MouseDownX;
                // Positions are clamped to 0..BarWidth, the pixels that StartPixel and EndPixel give
                // for Minimum and Maximum; e.g. width 107, thumb 7, bar 101 gives at most 1.0.
                if (m_DraggingStart)
                {
                    m_StartPercent = Math.Max(0, Math.Min(BarWidth, m_MouseDownStartPixel + moveDelta)) /
                                     (double) BarWidth;
                }

                // While locked, end always follows start, so the end percentage stays equal to
                // start even if only the end thumb was grabbed.
                if (StartEndLocked)
                {
                    m_EndPercent = m_StartPercent;
                }
                else if (m_DraggingEnd)
                {
                    m_EndPercent = Math.Max(0, Math.Min(BarWidth, m_MouseDownEndPixel + moveDelta)) /
                                   (double) BarWidth;
                }

                Invalidate();
                // Raised on every mouse move during a drag, not only when the position changes.
                OnValueChanged();
            }

            else
            {
                // change mouse cursor to a hand when it's over a thumb
                if (OverStartThumb(e.Location))
                {
                    if (!Cursor.Equals(Cursors.Hand))
                    {
                        Cursor = Cursors.Hand;
                    }
                }
                else if (OverEndThumb(e.Location))
                {
                    if (!Cursor.Equals(Cursors.Hand))
                    {
                        Cursor = Cursors.Hand;
                    }
                }
                else if (Cursor.Equals(Cursors.Hand))
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Called from both mouse-up and mouse-leave, so leaving the control also drops any drag in
        /// progress.
        /// </summary>
        protected void EndDragging()
        {
            if (Cursor.Equals(Cursors.Hand))
            {
                Cursor = Cursors.Default;
            }
            if (m_DraggingStart || m_DraggingEnd)
            {
                m_DraggingStart = false;
                m_DraggingEnd = false;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            EndDragging();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            EndDragging();
        }

        [Category("Appearance")]
        [DefaultValue(7)]
        [Description("Width of draggable thumbs")]
        public int ThumbWidth
        {
            get { return m_ThumbWidth; }
            set
            {
                m_ThumbWidth = value;
                // Integer halving: odd widths lose a pixel, e.g. 7 gives 3, and BarWidth becomes
                // Width-6.
                m_HalfThumb = m_ThumbWidth / 2;
                Invalidate();
            }
        }


        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Start and end move together")]
        public bool StartEndLocked
        {
            get { return m_StartEndLocked; }
            set
            {
                m_StartEndLocked = value;
                // Setting the lock in either direction collapses end onto start, so unlocking
                // starts with both thumbs together.
                m_EndPercent = m_StartPercent;
                Invalidate();
            }
        }


        protected int StartPixel
        {
            // Truncates toward zero, so a pixel position can sit one pixel left of the exact
            // value.
            get { return (int) (m_StartPercent * BarWidth); }
        }

        protected int EndPixel
        {
            get { return (int) (m_EndPercent * BarWidth); }
        }

        protected int BarWidth
        {
            get { return Width - m_HalfThumb*2; }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // Toggling through the property also resets end to start.
            StartEndLocked = !StartEndLocked;
            Invalidate();
            OnValueChanged();
        }

        protected bool OverStartThumb(Point location)
        {
            int pixel = StartPixel;
            // Start thumbs occupy the top strip only, and end thumbs the strip below the bar, so
            // overlapping thumbs stay separately grabbable.
            return pixel <= location.X && location.X <= pixel + ThumbWidth && location.Y < m_ThumbHeight;
        }

        protected bool OverEndThumb(Point location)
        {
            int pixel = EndPixel;
            return pixel <= location.X && location.X <= pixel + ThumbWidth &&
                   location.Y > m_ThumbHeight + m_BarHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Everything is drawn into the off-screen buffer and copied once at the end to avoid
            // flicker.
            _bufGraphics.Graphics.Clear(BackColor);
            // if the height is too small, don't bother drawing anything
            if (Height >= 10)
            {
                int startX = StartPixel;
                int endX = EndPixel;


                // draw slider bars
                _bufGraphics.Graphics.FillRectangle(Enabled ? Brushes.LightSlateGray : Brushes.LightGray,
                                                    m_HalfThumb, m_ThumbHeight + 1, BarWidth, m_BarHeight);

                // Labels share the end thumbs' strip below the bar; start is left-aligned and end
                // right-aligned in the same rectangle.
                Rectangle rectLabel = new Rectangle(0, m_ThumbHeight + m_BarHeight + 2, Width, m_ThumbHeight);
                StringFormat rightAlign = new StringFormat
                {
                    Alignment = StringAlignment.Far
                };
                if (!string.IsNullOrEmpty(StartLabel))
                {
                    _bufGraphics.Graphics.DrawString(StartLabel, this.Font, SystemBrushes.WindowText, rectLabel);
                }
                if (!string.IsNullOrEmpty(EndLabel))
                {
                    _bufGraphics.Graphics.DrawString(EndLabel, this.Font, SystemBrushes.WindowText, rectLabel, rightAlign);
                }
                rightAlign.Dispose();

                // draw draggable thumbs
                // fill in thumb when it's not being dragged, draw outline when it is
                if (m_DraggingStart)
                {
                    _bufGraphics.Graphics.DrawRectangle(Pens.Green, startX, 0, ThumbWidth - 1, m_ThumbHeight - 2);
                }
                else
                {
                    _bufGraphics.Graphics.FillRectangle(Brushes.Green, startX, 0, ThumbWidth, (m_ThumbHeight - 1));
                }

                if (m_DraggingEnd)
                {
                    _bufGraphics.Graphics.DrawRectangle(Pens.Red, endX, m_ThumbHeight + m_BarHeight + 3,
                                                        ThumbWidth - 1, m_ThumbHeight - 2);
                }
                else
                {
                    _bufGraphics.Graphics.FillRectangle(Brushes.Red, endX, m_ThumbHeight + m_BarHeight + 3, ThumbWidth,
                                                        (m_ThumbHeight - 1));
                }

                // draw vertical slider bar
                if (StartEndLocked)
                {
                    // When locked a single full-height line marks the shared position in place of
                    // a range fill.
                    _bufGraphics.Graphics.DrawLine(Pens.Blue, startX + m_HalfThumb, 1, startX + m_HalfThumb,
                                                   Height - 2);
                }
                else
                {
                    int rectX = Math.Min(startX, endX) + m_HalfThumb;
                    // Plus one so the fill is at least one pixel wide even when start and end
                    // coincide.
                    int rectW = Math.Abs(endX - startX) + 1;
                    _bufGraphics.Graphics.FillRectangle(Brushes.Blue, rectX, m_ThumbHeight + 1, rectW, m_BarHeight);

                    _bufGraphics.Graphics.DrawLine(Pens.Green, startX + m_HalfThumb, (m_ThumbHeight - 1),
                                                   startX + m_HalfThumb, m_ThumbHeight + 1);
                    _bufGraphics.Graphics.DrawLine(Pens.Red, endX + m_HalfThumb, m_ThumbHeight + m_BarHeight,
                                                   endX + m_HalfThumb, (m_ThumbHeight + m_BarHeight + 2));
                }
            }

            _bufGraphics.Render(e.Graphics);
        }

        private double ValueSpan
        {
            get { return Maximum - Minimum; }
        }

        private int Percent2Value(double pct)
        {
            // Rounds to nearest by adding 0.5; e.g. range 0..10 and 0.34 gives 3.9, which
            // truncates to 3.
            return Minimum + (int) (pct*ValueSpan + 0.5);
        }

        private double Value2Percent(int value)
        {
            // Maximum equal to Minimum makes this divide by zero, giving NaN or infinity rather
            // than throwing.
            return (value - Minimum)/ValueSpan;
        }

        /// <summary>
        /// Returns the start and end positions as scaled values between 0.0 and 1.0
        /// </summary>
        public void GetPercentages(out double valueStart, out double valueEnd)
        {
            valueStart = m_StartPercent;
            valueEnd = m_EndPercent;
        }

        /// <summary>
        /// Converts the start and end positions to integers between Minimum and Maximum
        /// </summary>
        public void GetValues(out int valueStart, out int valueEnd)
        {
            valueStart = Percent2Value(m_StartPercent);
            valueEnd = Percent2Value(m_EndPercent);
        }

        /// <summary>
        /// Sets both start and end values with a single redraw
        /// </summary>
        public void SetValues(int valueStart, int valueEnd)
        {
            m_StartPercent = Value2Percent(valueStart);
            // A locked slider ignores valueEnd and copies start.
            m_EndPercent = StartEndLocked ? m_StartPercent : Value2Percent(valueEnd);
            Invalidate();
        }

        /// <summary>
        /// Sets the lock state and the start and end values of this slider from the specified range.
        /// </summary>
        public void Update(IntRange range)
        {
            // Lock must be set before the values, since setting it copies start to end and
            // SetValues relies on the new lock state.
            StartEndLocked = range.StartEndLocked;
            SetValues(range.StartValue, range.EndValue);
        }

        /// <summary>
        /// Initializes the limits, labels and values of this slider from the specified range.
        /// </summary>
        public void Init(IntRange range)
        {
            // Limits must be set before Update so the values convert against the new range.
            Minimum = range.Minimum;
            Maximum = range.Maximum;
            StartLabel = range.StartLabel;
            EndLabel = range.EndLabel;
            Update(range);		// set the graphics bar positions to the range's initial values
        }

        [Category("Behavior")]
        [DefaultValue(100)]
        [Description("The highest possible value")]
        public int Maximum { get; set; }

        [Category("Behavior")]
        [DefaultValue(0)]
        [Description("The lowest possible value")]
        public int Minimum { get; set; }

        public override string ToString()
        {
            int valueStart, valueEnd;
            GetValues(out valueStart, out valueEnd);
            // Locked sliders show one value; otherwise "start to end".
            return StartEndLocked ? valueStart.ToString() : (valueStart + " to " + valueEnd);
        }

        [Category("Action")]
        [Description("Raised when the value of the ValueStart or ValueEnd property is changed")]
        public event EventHandler ValueChanged;
        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        // public variables
        public string StartLabel { get; set; }
        public string EndLabel { get; set; }

        // local variables
        protected int m_BarHeight, m_ThumbHeight;

        BufferedGraphics _bufGraphics;
        ToolTip tip = new ToolTip();
        bool m_DraggingStart, m_DraggingEnd;
        int m_MouseDownX, m_MouseDownStartPixel, m_MouseDownEndPixel;

        int m_ThumbWidth = 7, m_HalfThumb = 3;
        bool m_StartEndLocked = true;
        double m_StartPercent, m_EndPercent;
    }
}
