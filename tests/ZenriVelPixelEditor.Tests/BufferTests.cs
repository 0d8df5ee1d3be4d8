using System.Drawing;
using System.Linq;
using Xunit;
using ZenriVel.DotNetShared;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVelPixelEditor.Tests
{
    public class BufferTests
    {
        static Bitmap Square()
        {
            // Top row red and lime, bottom row blue and white.
            Bitmap bitmap = new Bitmap(2, 2);
            bitmap.SetPixel(0, 0, Color.Red);
            bitmap.SetPixel(1, 0, Color.Lime);
            bitmap.SetPixel(0, 1, Color.Blue);
            bitmap.SetPixel(1, 1, Color.White);
            return bitmap;
        }

        static int Rgb(rgbArrayClass buffer, int x, int y)
        {
            return buffer.GetColor(x, y).ToArgb() & 0xFFFFFF;
        }

        [Fact]
        public void PixelsCountFromTheBottomLeft()
        {
            rgbArrayClass buffer = new rgbArrayClass();
            buffer.InitBuffer(3, 2);
            buffer.SetRGB(0, 0, 1, 2, 3);
            // Bytes run row by row from the top, blue first; FlipY starts at the bottom.
            Assert.Equal(new byte[] { 3, 2, 1, 255 }, buffer.GetBytes(false).Skip(12).Take(4));
            Assert.Equal(new byte[] { 3, 2, 1, 255 }, buffer.GetBytes(true).Take(4));
            Assert.False(buffer.IsBlack(0, 0));
            Assert.True(buffer.IsBlack(0, 1));

            buffer.SetHSV(2, 1, new HSVValue { hue = 2 / 3.0, saturation = 1, value = 1 });
            Assert.Equal(0x0000FF, Rgb(buffer, 2, 1));
            buffer.CheckThenSetColor(3, 0, Color.Red);
            buffer.CheckThenSetColor(0, -1, Color.Red);
            buffer.Clear();
            Assert.All(buffer.GetBytes(false), b => Assert.Equal(0, b));
        }

        [Fact]
        public void SetHueRunsRoundTheColourWheel()
        {
            rgbArrayClass buffer = new rgbArrayClass();
            buffer.InitBuffer(4, 1);
            buffer.SetHue(0, 0, 0);
            buffer.SetHue(1, 0, 0.25);
            buffer.SetHue(2, 0, 0.5);
            buffer.SetHue(3, 0, 1);
            Assert.Equal(new[] { 0xFF0000, 0x7FFF00, 0x00FFFF, 0xFF0000 }, Enumerable.Range(0, 4).Select(x => Rgb(buffer, x, 0)));
        }

        [Fact]
        public void BitmapsLoadAndSetTheRightWayUp()
        {
            rgbArrayClass buffer = new rgbArrayClass();
            buffer.InitBuffer(2, 2);
            buffer.LoadBitmap(Square());
            Assert.Equal(new[] { 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFFFF }, new[] { Rgb(buffer, 0, 1), Rgb(buffer, 1, 1), Rgb(buffer, 0, 0), Rgb(buffer, 1, 0) });
            Bitmap copy = new Bitmap(2, 2);
            buffer.SetBitmap(copy);
            Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), copy.GetPixel(1, 1).ToArgb());

            buffer.Clear();
            buffer.LoadBitmap(new Bitmap(3, 3));
            Assert.True(buffer.IsBlack(0, 0));

            // Offsets move the picture right and down; what falls outside is left as it was.
            buffer.InitBuffer(3, 3);
            buffer.LoadBitmapOffset(Square(), 1, 1);
            Assert.Equal(new[] { 0, 0xFF0000, 0x00FF00, 0xFFFFFF }, new[] { Rgb(buffer, 0, 1), Rgb(buffer, 1, 1), Rgb(buffer, 2, 1), Rgb(buffer, 2, 0) });
            Assert.True(buffer.IsBlack(1, 2));
        }

        [Fact]
        public void EffectTimeFollowsTheAbsoluteTick()
        {
            EffectBufferClass buffer = new EffectBufferClass(1, 1);
            buffer.StartEffect(100, 200);
            buffer.AbsoluteTick = 150;
            Assert.Equal(50, buffer.EffectTick);
            Assert.Equal(0.5, buffer.TimeRatio);
            buffer.AbsoluteTick = 300;
            Assert.Equal(1, buffer.TimeRatio);
            // A negative end keeps the length and moves it to the new start.
            buffer.StartEffect(400, -1);
            Assert.Equal(new long[] { 400, 100 }, new[] { buffer.StartTick, buffer.ExpectedTicks });
            buffer.StartEffect(0, 0);
            buffer.AbsoluteTick = 5;
            Assert.Equal(0, buffer.TimeRatio);
        }

        [Fact]
        public void OldBufferKeepsEachPixelsColour()
        {
            rgbArrayClass_OLD buffer = new rgbArrayClass_OLD();
            buffer.InitBuffer(3, 2);
            buffer.SetRGB(0, 0, 1, 2, 3);
            buffer.SetHue(1, 0, 0.5);
            Assert.Equal(Color.FromArgb(1, 2, 3), buffer.GetColor(0, 0));
            Assert.Equal(Color.FromArgb(0, 255, 255), buffer.GetColor(1, 0));
            Assert.True(buffer.IsBlack(2, 0));
            buffer.CheckThenSetColor(3, 0, Color.Red);

            buffer.LoadBitmap(Square());
            Assert.Equal(Color.FromArgb(255, 0, 0), buffer.GetColor(0, 1));
            Assert.Equal(Color.FromArgb(0, 0, 255), buffer.GetColor(0, 0));
            buffer.Clear(Color.Lime);
            Assert.Equal(Color.FromArgb(0, 255, 0), buffer.GetColor(2, 1));
        }

        [Fact]
        public void SparkleCountersStartRandomAndStepByOne()
        {
            SparkleClass sparkle = new SparkleClass();
            sparkle.InitBuffer(4, 3);
            int first = sparkle.FetchAndIncr(1, 2);
            Assert.InRange(first, 0, 9999);
            Assert.Equal(first + 1, sparkle.FetchAndIncr(1, 2));
            Assert.True(Enumerable.Range(0, 4).Select(x => sparkle.FetchAndIncr(x, 0)).Distinct().Count() > 1);
        }
    }
}
