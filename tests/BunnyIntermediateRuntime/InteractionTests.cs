/*
 * Checks the interaction and minigame-action models without rendering: the order in which their
 * animations are handed out, gesture matching, and equality of video metadata.
 */
using System.Collections.Generic;
using BunnyIntermediateRuntime.Interactions;
using BunnyIntermediateRuntime.Minigames;
using BunnyIntermediateRuntime.Storage;
using Xunit;
using Animation = BunnyIntermediateRuntime.Animation;

namespace Bunny.Tests.BunnyIntermediateRuntime
{
    public class InteractionTests
    {
        [Fact]
        public void AnimatedInteractionPlaysItsAnimationsInTurn()
        {
            var first = new Animation { AnimationFile = "Poke1" };
            var second = new Animation { AnimationFile = "Poke2" };
            // The null entry is skipped: once the first animation finishes, the second is
            // returned.
            var interaction = new AnimatedInteraction { Animations = new List<Animation> { first, null, second } };

            Assert.Same(first, interaction.CurrentAnimation);
            first.Finished = true;
            Assert.Same(second, interaction.CurrentAnimation);
            second.Finished = true;
            // Both the interaction flag and every animation's Finished are set before a null
            // current animation is expected.
            interaction.IsFinished = true;
            Assert.Null(interaction.CurrentAnimation);

            // Initialize clears IsFinished, and the first animation is returned again even though
            // its Finished was set.
            interaction.Initialize();
            Assert.False(interaction.IsFinished);
            Assert.Same(first, interaction.CurrentAnimation);
        }

        [Fact]
        public void GesturesAreMatchedAsFlags()
        {
            // An entry matches when the queried value holds all of its flags. Extra flags such as
            // Yell do not stop a match, but Tap alone does not satisfy the Tap | Pinch entry.
            var interaction = new AnimatedInteraction
            {
                EnablerGesture = new List<Interaction.ValidGestures> { Interaction.ValidGestures.Tickle, Interaction.ValidGestures.Tap | Interaction.ValidGestures.Pinch },
            };

            Assert.True(interaction.ContainsGesture(Interaction.ValidGestures.Tickle | Interaction.ValidGestures.Yell));
            Assert.True(interaction.ContainsGesture(Interaction.ValidGestures.Tap | Interaction.ValidGestures.Pinch));
            Assert.False(interaction.ContainsGesture(Interaction.ValidGestures.Tap));
            // The Contains extension is true when every bit of the argument is set in the
            // receiver, for both gesture enums.
            Assert.True((Interaction.ValidGestures.Tap | Interaction.ValidGestures.Yell).Contains(Interaction.ValidGestures.Yell));
            Assert.False(Interaction.ValidGestures.Tap.Contains(Interaction.ValidGestures.Yell));
            Assert.True((MiniGameAction.MiniGameGestures.Tap | MiniGameAction.MiniGameGestures.Circle).Contains(MiniGameAction.MiniGameGestures.Circle));
            Assert.False(MiniGameAction.MiniGameGestures.Tap.Contains(MiniGameAction.MiniGameGestures.Slide));
        }

        [Fact]
        public void MiniGameActionGivesItsFirstUnfinishedAnimation()
        {
            var start = new Animation();
            var loop = new Animation();
            var action = new MiniGameAction { Animations = new List<Animation> { start, loop } };

            // GetCurrentAnimation returns the first animation not yet Finished, and null once all
            // are finished; ResetAnimations starts the list over.
            Assert.Same(start, action.GetCurrentAnimation());
            start.Finished = true;
            Assert.Same(loop, action.GetCurrentAnimation());
            loop.Finished = true;
            Assert.Null(action.GetCurrentAnimation());
            action.ResetAnimations();
            Assert.Same(start, action.GetCurrentAnimation());
        }

        [Fact]
        public void VideoMetadataIsEqualByVideoId()
        {
            // Used as a dictionary key, the metadata compares by VideoID alone: the differing
            // Title still finds the entry.
            var seen = new Dictionary<YoutubeVideoMetadata, bool> { [new YoutubeVideoMetadata { VideoID = "x9", Title = "old" }] = true };

            Assert.True(seen.ContainsKey(new YoutubeVideoMetadata { VideoID = "x9", Title = "new" }));
            Assert.False(seen.ContainsKey(new YoutubeVideoMetadata { VideoID = "y9" }));
            // Equals with a bare string is false even when the string equals the VideoID.
            Assert.False(new YoutubeVideoMetadata { VideoID = "x9" }.Equals("x9"));
        }
    }
}
