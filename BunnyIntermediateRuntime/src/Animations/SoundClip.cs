/*
 * Plain data pairing a sound file name with a float start frame; it has no behavior of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BunnyIntermediateRuntime.Animations {
    public class SoundClip {
        public string SoundFile { get;  set; }

        public float StartFrame { get;  set; }
    }
}
