/*
 * Declares the two horizontal directions in which a spiral effect runs.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum SpiralDirection { left_to_right, right_to_left }
}
