/*
 * Checks how palettes work, both alone and inside an effect buffer. The tests cover which entries
 * count as active colours, how a colour is picked or blended by time or position, and that the
 * text and XML forms read back to the same palette. Palettes are built either on PaletteClass
 * directly or through an EffectBufferClass, whose AddPaletteEntry and String2Palette fill the
 * buffer's own palette.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVelPixelEditor.Tests
{
    public class PaletteTests
    {
        /// <summary>
        /// Builds a 1x1 buffer that holds every given colour as an active entry with the same start
        /// and end, so blends depend only on position and not on time.
        /// </summary>
        static EffectBufferClass Buffer(params Color[] colors)
        {
            EffectBufferClass buffer = new EffectBufferClass(1, 1);
            foreach (Color color in colors) buffer.AddPaletteEntry(color, color, true);
            return buffer;
        }

        [Fact]
        public void OnlyActiveColoursCount()
        {
            PaletteClass palette = new PaletteClass();
            palette.AddEntry(Color.Red, Color.Red, true);
            palette.AddEntry(Color.Lime, Color.Lime, false);
            palette.AddEntry(Color.Blue, Color.Blue, true);
            // Lime was added inactive, so only two of the three entries count.
            Assert.Equal(2, palette.ActiveColorCount);
            // GetColor counts only active colours, so index 1 skips Lime and gives Blue; index 2
            // is past the two active colours and yields White.
            Assert.Equal(new[] { Color.Red, Color.Blue, Color.White }, new[] { palette.GetColor(0, 0), palette.GetColor(1, 0), palette.GetColor(2, 0) });
            Color start, end;
            bool active;
            // GetEntry counts every entry, inactive ones included, and returns false only past the
            // three entries.
            Assert.True(palette.GetEntry(1, out start, out end, out active));
            Assert.Equal(Color.Lime, start);
            Assert.False(active);
            Assert.False(palette.GetEntry(3, out start, out end, out active));

            palette.Clear();
            // A cleared palette is not empty: it reports one colour, white.
            Assert.Equal(1, palette.ActiveColorCount);
            Assert.Equal(Color.White, palette.GetColor(0, 0));
        }

        [Fact]
        public void StartEndColorsFadeFromStartToEndOverTheEffect()
        {
            EffectBufferClass buffer = new EffectBufferClass(1, 1);
            buffer.AddPaletteEntry(Color.Black, Color.FromArgb(200, 100, 50), true);
            // A ten-tick effect from tick 0, so tick 5 is halfway.
            buffer.StartEffect(0, 10);
            buffer.AbsoluteTick = 5;
            // With StartEndColors off, the entry's start colour is returned whatever the tick.
            Assert.Equal(Color.Black.ToArgb(), buffer.GetColor(0).ToArgb());
            buffer.StartEndColors = true;
            // Halfway from black to (200,100,50) gives (100,50,25); at tick 10 the end colour is
            // reached exactly.
            Assert.Equal(Color.FromArgb(100, 50, 25).ToArgb(), buffer.GetColor(0).ToArgb());
            buffer.AbsoluteTick = 10;
            Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), buffer.GetColor(0).ToArgb());
        }

        [Fact]
        public void MultiColorBlendSpreadsTheColoursFromZeroToOne()
        {
            EffectBufferClass buffer = Buffer(Color.Black, Color.FromArgb(0, 0, 200), Color.FromArgb(200, 0, 0));
            // Without circular mode the expected values fit colours at 0, 0.5 and 1, so 0.75 is
            // midway between (0,0,200) and (200,0,0), giving (100,0,100). In circular mode the
            // expected 60 fits red at 2/3 and black again at 1: 0.9 is 70% of that step, which
            // leaves 30% of 200.
            Assert.Equal(Color.Black.ToArgb(), buffer.GetMultiColorBlend(0, false).ToArgb());
            Assert.Equal(Color.FromArgb(100, 0, 100).ToArgb(), buffer.GetMultiColorBlend(0.75, false).ToArgb());
            Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), buffer.GetMultiColorBlend(1, false).ToArgb());
            // Circular blending runs from the last colour back to the first.
            Assert.Equal(Color.FromArgb(60, 0, 0).ToArgb(), buffer.GetMultiColorBlend(0.9, true).ToArgb());
            // A single colour is returned as is, even when blending circularly.
            Assert.Equal(Color.Red, Buffer(Color.Red).GetMultiColorBlend(0.5, true));
        }

        [Fact]
        public void PaletteStringReadsBackTheSamePalette()
        {
            // Entries are separated by ';' and each holds start, end and an active flag, with hex
            // ARGB colours. The last field, 1, turns on StartEndColors, and the inactive second
            // entry leaves ColorCount at 1.
            const string text = "FFFF0000,FF0000FF,1;FF00FF00,FF00FF00,0;1";
            EffectBufferClass buffer = new EffectBufferClass();
            buffer.String2Palette(text);
            Assert.Equal(text, buffer.Palette2String());
            Assert.True(buffer.StartEndColors);
            Assert.Equal(1, buffer.ColorCount);
            Color start, end;
            bool active;
            Assert.True(buffer.GetPaletteEntry(0, out start, out end, out active));
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, new[] { start.ToArgb(), end.ToArgb() });

            buffer.String2Palette("");
            // An empty string leaves no entries and the flag off, which writes back as ";0".
            Assert.Equal(";0", buffer.Palette2String());
        }

        [Fact]
        public void XmlSerializerSavesAndLoadsPalettes()
        {
            PaletteClass warm = new PaletteClass("warm");
            warm.AddEntry(Color.Red, Color.Yellow, true);
            warm.AddEntry(Color.Orange, Color.Orange, false);
            PaletteClass cold = new PaletteClass("cold");
            cold.AddEntry(Color.Blue, Color.Blue, true);
            XmlSerializer serializer = new XmlSerializer(typeof(PaletteClass[]));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, new[] { warm, cold });
            // The name given to the constructor is written as an id attribute.
            Assert.Contains("id=\"warm\"", xml.ToString());

            PaletteClass[] loaded = (PaletteClass[])serializer.Deserialize(new StringReader(xml.ToString()));
            // The loaded palettes are compared through Palette2String, which checks their entries,
            // flags and order together.
            Assert.Equal(new[] { warm.Palette2String(), cold.Palette2String() }, loaded.Select(palette => palette.Palette2String()));
        }
    }
}
