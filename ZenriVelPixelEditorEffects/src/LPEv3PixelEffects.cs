using System.Drawing.Drawing2D;

namespace ZenriVel.PixelEditor.Effects
{
}
