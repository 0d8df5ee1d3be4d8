/*
 * Declares the color, direction and style choices for a butterfly effect.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum ButterflyColors { rainbow, palette }
    public enum ButterflyDirection { normal, reverse }
    public enum ButterflyStyle { linear, radial, blocks, corner }
}
