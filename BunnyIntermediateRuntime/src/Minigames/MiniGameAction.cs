/*
 * Groups a minigame action's animation sequence with its action type, the gesture flags that
 * enable it and an integer ID. GetCurrentAnimation and ResetAnimations walk the animations through
 * their Finished flags.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BunnyIntermediateRuntime;
using BunnyIntermediateRuntime.Animations;

namespace BunnyIntermediateRuntime.Minigames {
    public class MiniGameAction {
        public List<Animation> Animations { get; set; }

        public ActionType CurrentActionType { get; set; }

        public MiniGameGestures GestureActionEnable { get; set; }
        public string CustomGestureID { get; set; }
        public string GestureEnablerBoneName { get; set; }

        public int ActionID { get; set; }

        public enum ActionType {
            Start,
            Idle,
            MiniGame,
        }

        public enum MiniGameGestures {
            None = 0x0,
            Custom = 0x1,
            Tap = 0x2,
            SlideUp = 0x4,
            SlideDown = 0x8,
            VerticalSlide = 0x10,
            HorizontalSlide = 0x20,
            Gribble = 0x40,
            Circle = 0x80,
            Slide = 0x100,
        }

        /// <summary>
        /// Returns the first animation not yet finished, or null once all are finished or the list
        /// is empty.
        /// </summary>
        public Animation GetCurrentAnimation() {
            foreach (Animation anim in this.Animations) {
                if (!anim.Finished) {
                    return anim;
                }
            }

            return null;
        }

        /// <summary>
        /// Clearing every Finished flag makes GetCurrentAnimation start again from the first
        /// animation.
        /// </summary>
        public void ResetAnimations() {
            foreach (Animation anim in this.Animations) {
                anim.Finished = false;
            }
        }
    }
}
