/*
 * Declares the pattern and rate-change choices for a fireworks effect as enums.
 */
namespace ZenriVel.PixelEditor.Effects
{
    public enum FireworksPattern { normal, cross }
    public enum FireworksRateChange { continuous, all_at_beginning }
}
