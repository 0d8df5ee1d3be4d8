/*
 * Declares three repeat modes: at speed, once at speed, or fitted once.
 */
using System.Windows.Forms;

namespace ZenriVel.PixelEditor.Effects
{
    public enum RepeatMode { repeat_at_speed, once_at_speed, once_fit_to_duration }
}
