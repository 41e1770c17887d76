/*
 * Lists the interaction moves; Count equals 15, the number of real moves, and None sits after
 * Count so that total leaves it out.
 */
using Microsoft.Xna.Framework;

namespace BunnyIntermediateRuntime.Storage.Moves
{
    public enum InteractionMove
    {
        Run = 0,
        EyeTouched,
        Circle,
        StomackTouched,
        EarPulled,
        Tickle,
        Rotate,
        HorizontalShake,
        VerticalShake,
        ZShake,
        FaceDown,
        Pinch,
        Yell,
        Blow,
        Dance,
        Count,
        None
    }
}
