using System.Collections.Generic;
using BunnyIntermediateRuntime.Storage.Moves;
using Microsoft.Xna.Framework.Content;

namespace BunnyIntermediateRuntime.Interactions {
    /// <summary>
    /// Base class for all interactions. Interactions are responsible of providing
    /// methods to determine whether they should activate or not based on the
    /// gestures they receive and also provide methods to update the interaction
    /// state. 
    /// </summary>
    public abstract class Interaction {
        public enum ValidGestures {
            None = 0x0,
            FreeDrag = 0x1,
            HorizontalDrag = 0x2,
            VerticalDrag = 0x4,
            Tap = 0x8,
            CircleDrag = 0x10,
            EarRightPulled1 = 0x20,
            EarLeftPulled1 = 0x40,
            StomackTouched = 0x80,
            EyeRightTouched = 0x100,
            EyeLeftTouched = 0x200,
            ReleaseTouch = 0x400,
            BlowWhilePullingEar = 0x800,
            Yell = 0x1000,
            RunRight = 0x2000,
            RunLeft = 0x4000,
            Pinch = 0x8000,
            EarRightPulled2 = 0x10000,
            EarLeftPulled2 = 0x20000,
            Tickle = 0x40000,
            FaceDownBounce = 0x80000,
            FaceUpBounce = 0x100000,
            FallBack = 0x200000,
            ShakeLeft = 0x400000,
            ShakeRight = 0x800000,
        }

        protected Animation currentAnimation;

        /// <summary>
        /// Retrieves the animation if the animated interaction has one
        /// available. The current animation is always the first that is
        /// not finished.
        /// </summary>
        /// <value>
        /// The current animation of the interaction, if it's not available
        /// for some reason, return null.
        /// </value>
        [ContentSerializerIgnore]
        public abstract Animation CurrentAnimation { get; }

        /// <summary>
        /// Initializes the Interaction somehow, it can be anything.
        /// </summary>
        /// <remarks>
        /// Initialization resets any state variables that the derived
        /// clases might be holding.
        /// </remarks>
        public abstract void Initialize();

        /// <summary>
        /// The name of the Interaction handled by this object.
        /// </summary>
        /// <value>The name of the interaction.</value>
        public string Name { get; set; }
        
        
        /// <summary>
        /// Gets the gestures enabling this interaction.
        /// </summary>
        public List<ValidGestures> EnablerGesture { get; set; }

        /// <summary>
        /// Retrieves the animation context supported by this specific instance,
        /// enabling further filtering of the available animations in case
        /// the interaction doesn't support some of the contexts.
        /// </summary>
        public Animation.AnimationContext SupportedAnimationContext { get; set; }

        public InteractionMove InteractionMove { get; set; }

		/// <summary>
		/// Used to filter whether this interaction could be started
        /// or not.
		/// </summary>
		/// <param name="activeGestures">
		/// The gestures currently active.
		/// </param>
		/// <returns>
		/// True if any of the enabler gestures is contained in the active gestures.
		/// </returns>
		public bool ContainsGesture(ValidGestures activeGestures) {
            bool containsEnabler = false;
            foreach (ValidGestures targetGesture in EnablerGesture) {
                if ((activeGestures & targetGesture) == targetGesture) {
                    containsEnabler = true;
                    break;
                }
            }

            return containsEnabler;
        }

		/// <summary>
		/// Determines whether this interaction is finished.
		/// </summary>
		/// <value>
		/// A value indicating whether this instance is finished.
		/// </value>
        [ContentSerializerIgnore]
		public bool IsFinished { get; set; }

        public override int GetHashCode() {
            return this.Name.GetHashCode();
        }
	}
}
