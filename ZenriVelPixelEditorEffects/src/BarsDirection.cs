/*
 * Lists the twelve movement options for a bars effect as one enum.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum BarsDirection { up, down, V_expand, V_compress, left, right, H_expand, H_compress, block_up, block_down, block_left, block_right }
}
