/*
 * Blank effect: it stores no parameters, draws nothing and reports zero colors used. It clears the
 * buffer only when ResetState starts a new effect and a buffer exists.
 */
namespace ZenriVel.PixelEditor.Effects
{
    internal sealed class EffectNone : JalneVia
    {
        public override string Parms2String()
        {
            return string.Empty;
        }
        public override void String2Parms(string parmString)
        {
        }

        public override void ResetParms() { }

        public override void ResetState(bool newEffect)
        {
            if (newEffect && buffer != null) buffer.Clear();
        }

        public override void Render()
        {
        }

        public override int MaxColorsUsed { get { return 0; } }
    }
}
