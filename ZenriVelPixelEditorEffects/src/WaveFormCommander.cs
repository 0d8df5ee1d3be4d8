namespace ZenriVel.PixelEditor.Effects
{
}
