/*
 * Declares the two ways a pinwheel effect can apply its colors.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum PinwheelColorMode { color_per_arm, inner_and_outer }
}
