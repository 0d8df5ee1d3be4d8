/*
 * Checks StartStopSlider together with IntRange. A range hands its limits, labels, values and lock
 * to a slider through Init and Update, and range.Update copies a slider's values and lock back.
 * While locked, the end always follows the start. Mouse input goes to the slider's non-public
 * handlers, called by reflection with left-button events.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVelPixelEditor.Tests
{
    public class SliderTests
    {
        /// <summary>
        /// Packs both values into an array so a single assert can compare them.
        /// </summary>
        static int[] Values(StartStopSlider slider)
        {
            int start, end;
            slider.GetValues(out start, out end);
            return new[] { start, end };
        }

        /// <summary>
        /// The handler is looked up by name, so a misspelt name makes GetMethod return null and the
        /// call fail.
        /// </summary>
        static void Mouse(StartStopSlider slider, string handler, int x, int y)
        {
            typeof(StartStopSlider).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(slider, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void SliderTakesTheRangesLimitsLabelsAndValues()
        {
            IntRange range = new IntRange(-50, 50, "Left", "Right");
            range.FromString("R-10R30");
            StartStopSlider slider = new StartStopSlider();
            slider.Init(range);
            Assert.Equal(new object[] { -50, 50, "Left", "Right", false }, new object[] { slider.Minimum, slider.Maximum, slider.StartLabel, slider.EndLabel, slider.StartEndLocked });
            Assert.Equal(new[] { -10, 30 }, Values(slider));
            // An unlocked slider shows "start to end"; a locked one shows a single value.
            Assert.Equal("-10 to 30", slider.ToString());

            range.SetLockedValue(20);
            slider.Update(range);
            Assert.True(slider.StartEndLocked);
            Assert.Equal(new[] { 20, 20 }, Values(slider));
            Assert.Equal("20", slider.ToString());
        }

        [Fact]
        public void LockedSliderKeepsTheEndWithTheStart()
        {
            StartStopSlider slider = new StartStopSlider();
            // A new slider starts locked, so the end is pulled to the start's 30.
            slider.SetValues(30, 80);
            Assert.Equal(new[] { 30, 30 }, Values(slider));
            slider.StartEndLocked = false;
            slider.SetValues(30, 80);
            Assert.Equal(new[] { 30, 80 }, Values(slider));
            slider.StartEndLocked = true;
            // Locking again snaps the end back to the start at once.
            Assert.Equal(new[] { 30, 30 }, Values(slider));
        }

        [Fact]
        public void DraggingAThumbMovesItsValueAndRaisesValueChanged()
        {
            // 107 wide with 7-pixel thumbs leaves a bar of 101 pixels; thumbs are 14 high, the
            // start thumbs above the 5-pixel bar and the end thumbs below it.
            StartStopSlider slider = new StartStopSlider();
            // With the default 0 to 100 range, each pixel of the 101-pixel bar is one unit, and
            // the drags here come out as x - 2: 52 gives 50 and 71 gives 69.
            slider.SetBounds(0, 0, 107, 35);
            int changes = 0;
            slider.ValueChanged += (sender, e) => changes++;

            // y 5 lies above the bar and hits the start thumb at 0; the end follows it because the
            // slider is still locked.
            Mouse(slider, "OnMouseDown", 2, 5);
            Mouse(slider, "OnMouseMove", 52, 5);
            Mouse(slider, "OnMouseUp", 52, 5);
            Assert.Equal(new[] { 50, 50 }, Values(slider));
            Assert.Equal(1, changes);

            // Double-clicking unlocks the slider and also raises ValueChanged.
            DialogTests.DoubleClick(slider);
            Assert.False(slider.StartEndLocked);
            Assert.Equal(2, changes);

            // y 25 lies below the bar and hits the end thumb at 50, which now moves on its own.
            Mouse(slider, "OnMouseDown", 51, 25);
            Mouse(slider, "OnMouseMove", 71, 25);
            Mouse(slider, "OnMouseUp", 71, 25);
            Assert.Equal(new[] { 50, 69 }, Values(slider));

            Mouse(slider, "OnMouseDown", 71, 25);
            // Dragging past the right edge stops at the maximum, 100.
            Mouse(slider, "OnMouseMove", 200, 25);
            Mouse(slider, "OnMouseUp", 200, 25);
            Assert.Equal(new[] { 50, 100 }, Values(slider));
        }

        [Fact]
        public void RangeRampsOverTheTimeRatio()
        {
            IntRange range = new IntRange(0, 10);
            range.FromString("R0R10");
            // The value ramps linearly with the ratio: 0.25 gives 2.5, which comes out as 3, and a
            // ratio of 2 stays at the end value, 10.
            Assert.Equal(new[] { 0, 3, 10, 10 }, new[] { range.GetValue(0), range.GetValue(0.25), range.GetValue(1), range.GetValue(2) });
            range.SetLockedValue(4);
            // A locked range returns its value whatever the ratio.
            Assert.Equal(4, range.GetValue(0.5));
        }

        [Fact]
        public void RangeStringsAreClampedAndReadBack()
        {
            IntRange range = new IntRange(0, 100);
            range.FromString("R-5R200");
            // Both ends are clamped to the 0 to 100 limits.
            Assert.Equal("R0R100", range.ToString());
            range.FromString("150");
            // A plain number is read as a locked value and is clamped too.
            Assert.Equal("100", range.ToString());
            range.SetLockedValue("7");
            range.FromString("R1R2R3");
            range.FromString("");
            // Neither a three-part string nor an empty one changes the locked 7.
            Assert.Equal("7", range.ToString());
            range.FromString("R10R40");
            range.StartEndLocked = false;
            // R10R40 was read while the range was locked, so unlocking shows the end at the
            // start's 10, not 40.
            Assert.Equal("R10R10", range.ToString());
        }

        [Fact]
        public void RangeTakesTheSlidersValuesAndLock()
        {
            IntRange range = new IntRange(0, 100);
            StartStopSlider slider = new StartStopSlider { StartEndLocked = false };
            slider.SetValues(20, 60);
            range.Update(slider);
            Assert.Equal("R20R60", range.ToString());
            slider.StartEndLocked = true;
            // Locking the slider makes the range report only the start value.
            range.Update(slider);
            Assert.Equal("20", range.ToString());
        }
    }
}
