using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BunnyEngine
{
    /// <summary>
    /// Fog shared by every effect the Bunny renders with: the game turns it on and sets its
    /// colour and range; Bunny.render applies it to its effects and unloadMinigame turns it off.
    /// </summary>
    public static class Fog
    {
        public static bool Enabled = false;
        public static Vector3 Color = Vector3.One;
        public static float Start = 0.0f;
        public static float End = 1000.0f;

        public static void apply(IEffectFog effect)
        {
            effect.FogEnabled = Enabled;
            effect.FogColor = Color;
            effect.FogStart = Start;
            effect.FogEnd = End;
        }
    }
}
