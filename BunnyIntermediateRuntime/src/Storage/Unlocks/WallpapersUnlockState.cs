/*
 * Tracks which wallpapers are unlocked as a list of flags indexed by wallpaper number, seeded in
 * the constructor. Unlocking or reading past the end pads the list with locked entries. Changes
 * are announced through Modified from a background worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BunnyIntermediateRuntime.Storage.Unlocks
{
    public class WallpapersUnlockState
    {
        public static int DEMO_UNLOCKED_WALLPAPERS = 19;

        public static int DEMO_UNLOCKEABLE_WALLPAPERS = 2;

        private const int WALLPAPER_COUNT = 34;

        public const int UNLOCKEABLE_WALLPAPERS = 10;

        private BackgroundWorker saveThread;

        public event EventHandler Modified;

        public List<bool> UnlockedStates { get; set; }

        /// <summary>
        /// Seeds 34 flags: indices 0–18 start unlocked, 19–28 start locked (19 + 10 = 29), and
        /// 29–33 start unlocked.
        /// </summary>
        public WallpapersUnlockState()
        {
            this.UnlockedStates = new List<bool>();
            for (int i = 0; i < WALLPAPER_COUNT; ++i)
            {
                if (i < DEMO_UNLOCKED_WALLPAPERS)
                    this.UnlockedStates.Add(true);
                else if (i < DEMO_UNLOCKED_WALLPAPERS + UNLOCKEABLE_WALLPAPERS)
                    this.UnlockedStates.Add(false);
                else
                    this.UnlockedStates.Add(true);
            }

            this.saveThread = new BackgroundWorker();
            this.saveThread.DoWork += new DoWorkEventHandler(saveThread_DoWork);
        }

        public void UnlockWallpaper(int index)
        {
            // Pads with false entries so the index becomes valid; for example, with Count 34 and
            // index 40, seven entries are added.
            if (index >= this.UnlockedStates.Count)
                this.UnlockedStates.AddRange(new bool[index + 1 - this.UnlockedStates.Count]);

            this.UnlockedStates[index] = true;

            // Modified is raised off the calling thread, and only when no earlier run is still in
            // progress.
            if (!this.saveThread.IsBusy)
                this.saveThread.RunWorkerAsync();
        }

        public bool IsElementAtUnlocked(int index)
        {
            // Reading an unknown index pads the list with locked entries and still raises
            // Modified, since the list has changed.
            if (index >= this.UnlockedStates.Count)
            {
                this.UnlockedStates.AddRange(new bool[index + 1 - this.UnlockedStates.Count]);

                if (!this.saveThread.IsBusy)
                    this.saveThread.RunWorkerAsync();
            }

            return this.UnlockedStates[index];
        }

        private void saveThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Raised on the worker thread with null event args, so handlers must not rely on the
            // arguments.
            if (this.Modified != null)
                this.Modified(this, null);
        }
    }
}
