// Stand-in for TouchEffect's Android TouchEffectPreserver.Preserve: it only keeps the linker from dropping the effect; no linker runs here.
namespace TouchEffect.Android
{
    public static class TouchEffectPreserver
    {
        public static void Preserve()
        {
        }
    }
}
