/*
 * Carries the settings of one Bunny clip as content-serializable properties: which animation file
 * and sounds it uses, whether it flips, casts a shadow or loops, and which orientation it takes;
 * Finished is runtime state kept out of serialization.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BunnyIntermediateRuntime.Animations;

namespace BunnyIntermediateRuntime {
    public class Animation {
        public List<SoundClip> SoundFiles { get; set; }
        
        public string AnimationFile { get; set; }
        public bool FlipAnimation { get; set; }
        public bool RenderShadow { get; set; }

        public bool IsLoop { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset is distinct from setting NONE.
        /// </summary>
        public BunnyOrientation? InmediateOrientation { get; set; }
        public BunnyOrientation NextOrientation { get; set; }

        [ContentSerializerIgnore]
        public bool Finished { get; set; }

        public enum BunnyOrientation {
            NONE,
            FLOOR,
            LEFT,
            RIGHT,
            ROOF,
        }
        
        public enum AnimationContext {
            All = 0x0,
            QuietIdle = 0x1,
            CrazyIdle = 0x2,
            Interaction = 0x3,
            MiniGame = 0x4,
		}
	}
}
