/*
 * Declares rectangle movement: none, eight directions, or four peekaboo variants by edge.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum RectangleMovement
    {
        none, left, right, up, down, up_left, down_left, up_right, down_right,
        peekaboo_bottom, peekaboo_left, peekaboo_top, peekaboo_right
    }
}
