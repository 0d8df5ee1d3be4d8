// The effects library's example: renders an effect's frames side by side into one PNG.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZenriVel.PixelEditor.Effects;

namespace RenderEffect
{
    static class Program
    {
        const int Width = 48, Height = 32, Frames = 12;

        static int Main(string[] args)
        {
            EffectBaseClass effect = args.Length >= 2 ? EffectFactory.CreateEffect(args[0]) : null;
            if (effect == null)
            {
                Console.Error.WriteLine("usage: RenderEffect <effect name> <output.png> [settings string] [palette string]");
                return 2;
            }
            effect.buffer = new EffectBufferClass(Width, Height);
            if (args.Length > 3)
            {
                effect.buffer.String2Palette(args[3]);
            }
            else
            {
                foreach (Color color in new[] { Color.Red, Color.Lime, Color.Blue }) effect.buffer.AddPaletteEntry(color, color, true);
            }
            if (args.Length > 2) effect.String2Parms(args[2]);
            effect.buffer.StartEffect(0, Frames);
            effect.ResetState(true);

            using (Bitmap strip = new Bitmap(Width * Frames, Height))
            using (Graphics graphics = Graphics.FromImage(strip))
            using (Bitmap frame = new Bitmap(Width, Height, PixelFormat.Format32bppRgb))
            {
                for (int tick = 0; tick < Frames; tick++)
                {
                    effect.buffer.AbsoluteTick = tick;
                    effect.Render();
                    // SetBitmap writes the rows top first, the buffer's y = 0 at the bottom.
                    effect.buffer.SetBitmap(frame);
                    graphics.DrawImageUnscaled(frame, tick * Width, 0);
                }
                strip.Save(args[1], ImageFormat.Png);
            }
            Console.WriteLine(effect.Parms2String());
            return 0;
        }
    }
}
