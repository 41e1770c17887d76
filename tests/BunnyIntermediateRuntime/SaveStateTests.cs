/*
 * Exercises the saved progress states: interaction moves, minigame achievements, "new item"
 * markers, and environment and wallpaper unlocks. Each state raises Modified after a change. Watch
 * subscribes a handler that signals an event, so a test can block with a timeout until the first
 * notification arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BunnyIntermediateRuntime.Minigames;
using BunnyIntermediateRuntime.Storage;
using BunnyIntermediateRuntime.Storage.Moves;
using BunnyIntermediateRuntime.Storage.Unlocks;
using Xunit;

namespace Bunny.Tests.BunnyIntermediateRuntime
{
    public class SaveStateTests
    {
        /// <summary>Waits for the Modified event the state raises from its background worker.</summary>
        static ManualResetEventSlim Watch(Action<EventHandler> subscribe)
        {
            var raised = new ManualResetEventSlim();
            // A ManualResetEventSlim stays signalled once set, so only the first Modified is
            // observed; later Wait calls return at once.
            subscribe((sender, e) => raised.Set());
            return raised;
        }

        [Fact]
        public void InteractionMovesAreFoundOnceAndSaved()
        {
            var state = InteractionSaveState.InitializeDefault();
            var modified = Watch(h => state.Modified += h);
            // The default interaction state has 15 moves, none completed.
            Assert.Equal(15, state.StatesList.Count);
            Assert.Equal(0, state.CompletedMovesCount);

            Assert.True(state.CheckNewInteractionMove(InteractionMove.Tickle));
            // Wait returns false after 5000 ms, so a missing notification fails the assertion
            // instead of hanging the test.
            Assert.True(modified.Wait(5000));
            Assert.False(state.CheckNewInteractionMove(InteractionMove.Tickle));
            // The Count and None values are never reported as newly found moves.
            Assert.False(state.CheckNewInteractionMove(InteractionMove.Count));
            Assert.False(state.CheckNewInteractionMove(InteractionMove.None));
            Assert.Equal(1, state.CompletedMovesCount);
            Assert.Equal(15, state.TotalMovesCount);
        }

        [Fact]
        public void MinigameAchievementsCompleteOnTheLastAction()
        {
            // The per-minigame action counts 2, 1 and 3 add up to the TotalActionCount of 6.
            var state = MinigamesSaveState.InitializeDefault(new List<int> { 2, 1, 3 });
            var modified = Watch(h => state.Modified += h);
            var clownBox = new MiniGame { EnumValue = MinigamesSaveState.MinigameEnum.ClownBox, AchievementKey = "ClownMaster" };
            var night = new MiniGame { EnumValue = MinigamesSaveState.MinigameEnum.Night, AchievementKey = "None" };
            Assert.Equal(6, state.TotalActionCount);

            // Finishing action 1 of the clownbox is a new move but does not complete it; repeating
            // the same action is no longer new.
            Assert.False(state.CheckNewMinigameAchievement(clownBox, 1, out bool newMove));
            Assert.True(newMove);
            Assert.True(modified.Wait(5000));
            Assert.False(state.CheckNewMinigameAchievement(clownBox, 1, out newMove));
            Assert.False(newMove);
            Assert.False(state.CheckMinigameAchievement(clownBox));
            // Finishing action 0 after action 1 makes the check return true and completes the
            // clownbox achievement.
            Assert.True(state.CheckNewMinigameAchievement(clownBox, 0, out newMove));
            Assert.True(state.CheckMinigameAchievement(clownBox));

            // The night minigame's check returns true, yet with key "None"
            // CheckMinigameAchievement stays false. The completed total is 3: two clownbox actions
            // plus one night action.
            Assert.True(state.CheckNewMinigameAchievement(night, 0, out newMove));
            Assert.False(state.CheckMinigameAchievement(night));
            Assert.Equal(3, state.CompletedActionsCount);

            var outOfRange = new MiniGame { EnumValue = MinigamesSaveState.MinigameEnum.Count };
            // An enum value past the last minigame gives false, reports no new move and does not
            // throw.
            Assert.False(state.CheckNewMinigameAchievement(outOfRange, 0, out newMove));
            Assert.False(newMove);
            Assert.False(state.CheckMinigameAchievement(outOfRange));
        }

        [Fact]
        public void NewVideosPhotosAndListsAreNewUntilSeen()
        {
            var state = new NewSaveState();
            var modified = Watch(h => state.Modified += h);
            var first = new YoutubeVideoMetadata { VideoID = "a1", Title = "one" };
            var second = new YoutubeVideoMetadata { VideoID = "b2", Title = "two" };
            Assert.Null(state.GetFirstNewVideo());

            Assert.True(state.CheckNewVideo(first));
            Assert.True(modified.Wait(5000));
            Assert.True(state.CheckNewVideo(second));
            // Marking as seen matches by VideoID, so a fresh instance carrying only "a1" clears
            // the first video.
            state.MarkVideoAsSeen(new YoutubeVideoMetadata { VideoID = "a1" });
            Assert.False(state.CheckNewVideo(first));
            // GetFirstNewVideo returns the instance that was passed in, not a copy.
            Assert.Same(second, state.GetFirstNewVideo());
            state.MarkVideoAsSeen(second);
            Assert.Null(state.GetFirstNewVideo());

            Assert.True(state.CheckNewPhoto("p.jpg"));
            state.MarkPhotoAsSeen("p.jpg");
            Assert.False(state.CheckNewPhoto("p.jpg"));

            Assert.True(state.CheckNewWallpaper(3));
            // NewWallpapers holds four entries, all still new after the check on index 3.
            Assert.Equal(new[] { true, true, true, true }, state.NewWallpapers);
            state.MarkWallpaperAsSeen(1);
            Assert.False(state.CheckNewWallpaper(1));
            state.MarkCostumeAsSeen(2);
            // The costume list has three entries, and marking index 2 as seen clears only that
            // one.
            Assert.Equal(new[] { true, true, false }, state.NewCostumes);
            Assert.True(state.CheckNewStripe(0));
            Assert.True(state.CheckNewEnvironment(0));
            Assert.True(state.CheckNewMinigame(0));
            Assert.True(state.CheckNewARPose(0));
        }

        [Fact]
        public void EnvironmentsAndWallpapersStartPartlyLockedAndUnlock()
        {
            var environments = new EnvironmentsUnlockState();
            var modified = Watch(h => environments.Modified += h);
            // Eight environments at start, with indices 1 and 2 locked.
            Assert.Equal(new[] { true, false, false, true, true, true, true, true }, environments.UnlockedStates);
            // the constructor's own unlocks may still keep the worker busy: a change then raises nothing
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // SpinUntil keeps calling this until it returns true or 5000 ms pass; each round
                // waits up to 50 ms for a notification.
                environments.UnlockEnvironment(2);
                return modified.Wait(50);
            }, 5000));
            Assert.True(environments.IsElementAtUnlocked(2));
            Assert.False(environments.IsElementAtUnlocked(10));
            // The list now holds 11 entries although it started with 8; index 10 lies inside it
            // and is still locked.
            Assert.Equal(11, environments.UnlockedStates.Count);

            var wallpapers = new WallpapersUnlockState();
            modified = Watch(h => wallpapers.Modified += h);
            // Wallpapers 0 to 18 and 29 to 33 start unlocked, and 19 to 28 start locked: i = 19
            // expects false, i = 29 expects true.
            for (int i = 0; i < 34; i++)
                Assert.Equal(i < 19 || i > 28, wallpapers.IsElementAtUnlocked(i));
            wallpapers.UnlockWallpaper(20);
            Assert.True(modified.Wait(5000));
            Assert.True(wallpapers.IsElementAtUnlocked(20));
            // Unlocking index 40, beyond the initial range, grows the list so that 40 is unlocked,
            // while 39 in between stays locked.
            wallpapers.UnlockWallpaper(40);
            Assert.True(wallpapers.IsElementAtUnlocked(40));
            Assert.False(wallpapers.IsElementAtUnlocked(39));
        }
    }
}
