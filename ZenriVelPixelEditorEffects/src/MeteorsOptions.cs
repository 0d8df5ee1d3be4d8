/*
 * Declares the meteor motion types and color schemes as two separate enums.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum MeteorsType { down, up, left, right, implode, explode, icicles }
    public enum MeteorsColorScheme { rainbow, range, palette }
}
