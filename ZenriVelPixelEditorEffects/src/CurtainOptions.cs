/*
 * Declares the edge and movement choices for a curtain effect as enums.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum CurtainEdge { left, center, right, bottom, middle, top }
    public enum CurtainMovement { open, close, open_then_close, close_then_open }
}
