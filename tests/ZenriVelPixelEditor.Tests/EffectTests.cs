using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using ZenriVel.PixelEditor.Effects;
using static ZenriVelPixelEditor.Tests.EffectRun;

namespace ZenriVelPixelEditor.Tests
{
    public class EffectTests
    {
        /// <summary>
        /// Lime is pure green 0x00FF00; Color.Green is only 0x008000.
        /// </summary>
        static readonly int Red = Rgb(Color.Red), Green = Rgb(Color.Lime), Blue = Rgb(Color.Blue), White = Rgb(Color.White);

        [Fact]
        public void NameThatIsNoEffectGivesNull()
        {
            Assert.Null(EffectFactory.CreateEffect("BaseClass"));
            // The base class's name gives null, as does a name with no effect class.
            Assert.Null(EffectFactory.CreateEffect("Twinkle"));
        }

        [Fact]
        public void NoneStaysBlank()
        {
            Assert.All(Frames("None", null, 3, Color.Red), frame => Assert.All(frame, pixel => Assert.Equal(0, pixel)));
        }

        [Fact]
        public void ColorWashFillsWithThePaletteColour()
        {
            Color orange = Color.FromArgb(255, 128, 0);
            Assert.All(Frames("ColorWash", null, 2, orange), frame => Assert.All(frame, pixel => Assert.Equal(Rgb(orange), pixel)));
            // On a strip one pixel across, that pixel is the centre of a centre fade.
            Assert.All(Frames(Create("ColorWash", 8, 1, "full,center_on", new[] { orange }), 1)[0], pixel => Assert.Equal(Rgb(orange), pixel));
            Assert.All(Frames(Create("ColorWash", 1, 8, "center_on,full", new[] { orange }), 1)[0], pixel => Assert.Equal(Rgb(orange), pixel));
        }

        [Fact]
        public void BarsDrawPaletteBandsThatMove()
        {
            List<int[]> frames = Frames("Bars", "up,2,False,False,50", 4, Color.Red, Color.Blue);
            int[] first = frames[0];
            for (int y = 0; y < 32; y++)
            {
                // Direction up draws whole rows, each of one palette colour.
                Assert.All(first.Skip(y * 48).Take(48), pixel => Assert.Equal(first[y * 48], pixel));
            }
            // There are exactly two colours, sorted so that Red 0xFF0000 comes before Blue
            // 0x0000FF.
            Assert.Equal(new[] { Red, Blue }, first.Distinct().OrderByDescending(c => c));
            Assert.NotEqual(first, frames[3]);

            // Bars moving left on a buffer are the bars moving down on the buffer turned a quarter.
            List<int[]> left = Frames(Create("Bars", 48, 32, "left,2,False,False,50", new[] { Color.Red, Color.Blue }), 4);
            List<int[]> down = Frames(Create("Bars", 32, 48, "down,2,False,False,50", new[] { Color.Red, Color.Blue }), 4);
            // Column x = 0 of the 32-wide "down" frame (index y * 32) must equal row 0 of the
            // 48-wide "left" frame (its first 48 pixels).
            Assert.Equal(down.Select(frame => Enumerable.Range(0, 48).Select(y => frame[y * 32])), left.Select(frame => frame.Take(48)));
        }

        [Fact]
        public void CountdownDrawsItsDigitsEachSecond()
        {
            // 20 ticks make a second: ticks 0 to 19 show 3, tick 20 shows 2.
            List<int[]> frames = Frames("Countdown", "3,Arial,75,0", 21, Color.Red);
            Assert.Contains(Red, frames[0]);
            // Drawn in the palette's red, with smoothed edges.
            Assert.All(frames[0], pixel => Assert.Equal(0, pixel & 0xFFFF));
            // Ticks 0 and 19 fall in the same second, and tick 20 starts the next.
            Assert.Equal(frames[0], frames[19]);
            Assert.NotEqual(frames[0], frames[20]);
        }

        [Fact]
        public void TextDrawsItsText()
        {
            int[] hi = Frames("Text", "Hi,50,none,0,10,0,12", 1, Color.Red)[0];
            int[] ho = Frames("Text", "Ho,50,none,0,10,0,12", 1, Color.Red)[0];
            // The text is drawn in white even though the palette is only red.
            Assert.Contains(White, hi);
            Assert.NotEqual(hi, ho);
            // With an empty first field nothing is drawn.
            Assert.All(Frames("Text", ",50,none,0,10,0,12", 1, Color.Red)[0], pixel => Assert.Equal(0, pixel));
        }

        [Fact]
        public void PictureShowsThePictureFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "EffectTests-picture.png");
            using (Bitmap picture = new Bitmap(8, 4))
            {
                for (int x = 0; x < 8; x++)
                {
                    // Picture rows y = 0 and 1 (its top) are red.
                    for (int y = 0; y < 4; y++) picture.SetPixel(x, y, y < 2 ? Color.Red : Color.Blue);
                }
                picture.Save(file, ImageFormat.Png);
            }
            EffectBaseClass effect = Create("Picture", 8, 4, Uri.EscapeDataString(file) + ",False", new[] { Color.Lime });
            int[] frame = Frames(effect, 1)[0];
            // The picture's top rows are the buffer's highest rows.
            Assert.Equal(Enumerable.Repeat(Blue, 16).Concat(Enumerable.Repeat(Red, 16)), frame);
        }

        [Fact]
        public void MovieShowsTheFramesOfTheFile()
        {
            // frames.avi: three 4x2 frames, rows top then bottom: red/green, blue/white, green/red.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures", "frames.avi");
            // MovieParms builds the settings string, so the path needs no hand escaping.
            EffectBaseClass effect = Create("Movie", 4, 2, EffectFactory.MovieParms(file, false, false), new[] { Color.Lime });
            int[][] expected =
            {
                Rows(Green, Red), Rows(White, Blue), Rows(Red, Green), Rows(0, 0)
            };
            Assert.Equal(expected, Frames(effect, 4).ToArray());
        }

        static int[] Rows(int bottom, int top)
        {
            // Four pixels for buffer row 0, then four for row 1, matching the order Frames uses.
            return Enumerable.Repeat(bottom, 4).Concat(Enumerable.Repeat(top, 4)).ToArray();
        }

        [Fact]
        public void FireDrawsItsOwnColoursThatFlicker()
        {
            EffectBaseClass fire = Create("Fire", 48, 32, null, new[] { Color.Blue });
            // Fire uses no palette colours, so the blue palette never shows.
            Assert.Equal(0, fire.MaxColorsUsed);
            List<int[]> frames = Frames(fire, 3);
            Assert.Contains(frames[2], pixel => pixel != 0);
            // Fire runs from black through red to yellow.
            Assert.All(frames[2], pixel => Assert.True(Color.FromArgb(pixel).GetHue() <= 61, pixel.ToString("X")));
            Assert.NotEqual(frames[1], frames[2]);
        }

        [Theory]
        [InlineData("bottom_to_top")]
        [InlineData("left_to_right")]
        public void GarlandFittedToTheDurationIsFullAtTheEnd(string fill)
        {
            EffectBaseClass garland = Create("Garland", 8, 6, "0,0,once_fit_to_duration,12," + fill, new[] { Color.Blue });
            // Only the last tick of the 0 to 10 span is rendered.
            garland.buffer.StartEffect(0, 10);
            garland.buffer.AbsoluteTick = 10;
            garland.Render();
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 6; y++) Assert.False(garland.buffer.IsBlack(x, y), x + "," + y);
            }
        }

        [Fact]
        public void PinwheelWithArmsShorterThanAPixelShowsItsHub()
        {
            int[] frame = Frames("Pinwheel", "3,1,0,inner_and_outer,False,12,1,0,0", 1, Color.Blue, Color.Red)[0];
            // Only black and blue appear: the hub takes the first palette colour and no arm is
            // drawn.
            Assert.Equal(new[] { 0, Blue }, frame.Distinct().OrderBy(c => c));
        }

        /// <summary>
        /// With a palette of two blues every pixel that an effect draws from it is blue, of some
        /// brightness.
        /// </summary>
        [Theory]
        [InlineData("Butterfly", "linear,1,2,normal,0,25,palette")]
        [InlineData("Curtain", null)]
        [InlineData("Fireworks", "10,50,2,30,normal,all_at_beginning")]
        [InlineData("Garland", null)]
        [InlineData("Meteors", "palette,50,25,down,0,12")]
        [InlineData("Pinwheel", null)]
        [InlineData("Snowflakes", null)]
        [InlineData("Spirals", null)]
        public void DrawsInThePaletteColoursAndChangesOverTime(string name, string settings)
        {
            // The two palette colours are blue and navy (0, 0, 128).
            List<int[]> frames = Frames(name, settings, 6, Color.Blue, Color.FromArgb(0, 0, 128));
            Assert.Contains(frames[5], pixel => pixel != 0);
            // Masking with 0xFFFF00 keeps red and green, which must be zero, so only the blue
            // channel is ever lit.
            Assert.All(frames, frame => Assert.All(frame, pixel => Assert.Equal(0, pixel & 0xFFFF00)));
            Assert.NotEqual(frames[1], frames[5]);
        }
    }
}
