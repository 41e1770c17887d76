/*
 * Plays a list of animations in order: the current animation is the first non-null entry whose
 * Finished flag is still false. Initialize rewinds the sequence, and EnumExtensions tests bit-flag
 * gesture sets for both interaction and minigame gestures.
 */
using System.Collections.Generic;
using BunnyIntermediateRuntime.Storage.Moves;
using BunnyIntermediateRuntime.Interactions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using BunnyIntermediateRuntime.Minigames;

namespace BunnyIntermediateRuntime.Interactions {
    /// <summary>
    /// Interaction showing a sequence of animations to the user. The current
    /// animation is the first one that is not null and not finished.
    /// </summary>
    public class AnimatedInteraction : Interaction {
        public List<Animation> Animations { get; set; }

        [ContentSerializerIgnore]
        public override Animation CurrentAnimation {
            get {
                foreach (Animation anim in Animations) {
                    if (anim != null && !anim.Finished) {
                        currentAnimation = anim;
                        return anim;
                    }
                }
                return null;
            }
        }

        public AnimatedInteraction() {
            Animations = new List<Animation>();
        }

        /// <summary>
        /// Clearing every Finished flag makes CurrentAnimation start again from the first non-null
        /// animation.
        /// </summary>
        public override void Initialize() {
            this.IsFinished = false;
            foreach (Animation anim in Animations) {
                if (anim != null) {
                    anim.Finished = false;
                }
            }
        }
    }

    public static class EnumExtensions {
        /// <summary>
        /// True only when every bit of gesture is set; for example, FreeDrag|Tap (0x9) contains Tap
        /// (0x8). None (0) is always contained.
        /// </summary>
        public static bool Contains(this Interaction.ValidGestures accGestures, Interaction.ValidGestures gesture) {
            return (accGestures & gesture) == gesture;
        }

        public static bool Contains(this MiniGameAction.MiniGameGestures accGestures, MiniGameAction.MiniGameGestures gesture) {
            return (accGestures & gesture) == gesture;
        }
    }
}
