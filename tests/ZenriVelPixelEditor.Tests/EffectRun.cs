using System.Collections.Generic;
using System.Drawing;
using ZenriVel.PixelEditor.Effects;

namespace ZenriVelPixelEditor.Tests
{
    /// <summary>
    /// Runs an effect as a caller does: created by name, given a buffer, a palette and its settings,
    /// then rendered tick by tick.
    /// </summary>
    static class EffectRun
    {
        public static EffectBaseClass Create(string name, int width, int height, string settings, Color[] palette)
        {
            EffectBaseClass effect = EffectFactory.CreateEffect(name);
            effect.buffer = new EffectBufferClass(width, height);
            foreach (Color color in palette) effect.buffer.AddPaletteEntry(color, color, true);
            if (settings != null) effect.String2Parms(settings);
            return effect;
        }

        /// <summary>
        /// Each frame's pixels as RGB values without alpha, row by row from y = 0 (the bottom).
        /// </summary>
        public static List<int[]> Frames(EffectBaseClass effect, int frames)
        {
            EffectBufferClass buffer = effect.buffer;
            buffer.StartEffect(0, frames);
            effect.ResetState(true);
            List<int[]> result = new List<int[]>();
            for (int tick = 0; tick < frames; tick++)
            {
                buffer.AbsoluteTick = tick;
                effect.Render();
                int[] pixels = new int[buffer.NumPixels];
                for (int y = 0; y < buffer.height; y++)
                {
                    for (int x = 0; x < buffer.width; x++)
                    {
                        pixels[y * buffer.width + x] = buffer.GetColor(x, y).ToArgb() & 0xFFFFFF;
                    }
                }
                result.Add(pixels);
            }
            return result;
        }

        public static List<int[]> Frames(string name, string settings, int frames, params Color[] palette)
        {
            return Frames(Create(name, 48, 32, settings, palette), frames);
        }

        public static int Rgb(Color color)
        {
            return color.ToArgb() & 0xFFFFFF;
        }
    }
}
