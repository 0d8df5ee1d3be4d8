/*
 * Declares the four directions in which a garland effect can fill.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum GarlandFill { bottom_to_top, top_to_bottom, left_to_right, right_to_left }
}
