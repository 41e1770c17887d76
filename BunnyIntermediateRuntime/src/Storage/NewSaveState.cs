/*
 * Remembers which content items the user has not seen yet, where true means new. Videos are keyed
 * by metadata, which compares equal by VideoID, and photos are keyed by file name. Wallpapers,
 * stripes, costumes, environments, minigames and AR poses are bool lists indexed by item position.
 * The CheckNew methods report whether an item is new and record an unknown item as new, while the
 * MarkAsSeen methods store false. Each write starts the background worker, whose DoWork raises
 * Modified so a listener can persist the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace BunnyIntermediateRuntime.Storage
{
    public class NewSaveState
    {
        #region PROPERTIES
        /// <summary>
        /// Two metadata instances with the same VideoID share one entry, because the key type
        /// compares by VideoID.
        /// </summary>
        public Dictionary<YoutubeVideoMetadata, bool> NewVideos { get; set; }
        public Dictionary<string, bool> NewPhotos { get; set; }
        public List<bool> NewWallpapers { get; set; }
        public List<bool> NewStripes { get; set; }
        public List<bool> NewCostumes { get; set; }
        public List<bool> NewEnvironments { get; set; }
        public List<bool> NewMinigames { get; set; }
        public List<bool> NewARPoses { get; set; }
        #endregion

        #region EVENTS
        /// <summary>
        /// Raised from the background worker whenever the state changes and should be saved.
        /// </summary>
        public event EventHandler Modified;

        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Default Constructor
        /// </summary>
        public NewSaveState()
        {
            this.NewVideos = new Dictionary<YoutubeVideoMetadata, bool>();
            this.NewPhotos = new Dictionary<string, bool>();
            this.NewWallpapers = new List<bool>();
            this.NewStripes = new List<bool>();
            this.NewCostumes = new List<bool>();
            this.NewEnvironments = new List<bool>();
            this.NewMinigames = new List<bool>();
            this.NewARPoses = new List<bool>();

            // The worker only raises Modified; the dictionaries and lists are written on the
            // calling thread before it starts.
            saveThread = new BackgroundWorker();
            saveThread.DoWork += new DoWorkEventHandler(saveThread_DoWork);
        }
        #endregion

        #region METHODS
        /// <summary>
        /// This also works for a video never checked before, adding it directly as seen.
        /// </summary>
        public void MarkVideoAsSeen(YoutubeVideoMetadata videoData)
        {
            AddVideo(videoData, false);
            // RunWorkerAsync throws while the worker is busy, so a change during a running save
            // does not start another save.
            if (!saveThread.IsBusy)
                this.saveThread.RunWorkerAsync();
        }

        public void MarkPhotoAsSeen(string fileName)
        {
            AddPhoto(fileName, false);
            if (!saveThread.IsBusy)
                this.saveThread.RunWorkerAsync();
        }

        public void MarkWallpaperAsSeen(int index)
        {
            // All six list-based MarkAsSeen methods share MarkAsSeenFrom and differ only in the
            // list they pass.
            MarkAsSeenFrom(NewWallpapers, index);
        }

        public void MarkStripeAsSeen(int index)
        {
            MarkAsSeenFrom(NewStripes, index);
        }

        public void MarkCostumeAsSeen(int index)
        {
            MarkAsSeenFrom(NewCostumes, index);
        }

        public void MarkEnvironmentAsSeen(int index)
        {
            MarkAsSeenFrom(NewEnvironments, index);
        }

        public void MarkMinigameAsSeen(int index)
        {
            MarkAsSeenFrom(NewMinigames, index);
        }

        public void MarkARPoseAsSeen(int index)
        {
            MarkAsSeenFrom(NewARPoses, index);
        }

        public bool CheckNewVideo(YoutubeVideoMetadata videoData)
        {
            // A known video returns its stored flag. An unknown one is stored as new and stays new
            // until MarkVideoAsSeen stores false.
            if (NewVideos.ContainsKey(videoData))
            {
                return NewVideos[videoData];
            }
            else
            {
                AddVideo(videoData, true);
                if (!saveThread.IsBusy)
                    this.saveThread.RunWorkerAsync();

                return true;
            }
        }

        public bool CheckNewPhoto(string fileName)
        {
            if (NewPhotos.ContainsKey(fileName))
            {
                return NewPhotos[fileName];
            }
            else
            {
                AddPhoto(fileName, true);
                if (!saveThread.IsBusy)
                    this.saveThread.RunWorkerAsync();

                return true;
            }
        }

        public bool CheckNewWallpaper(int index)
        {
            // All six list-based CheckNew methods share CheckNewFrom and differ only in the list
            // they pass.
            return CheckNewFrom(NewWallpapers, index);
        }

        public bool CheckNewStripe(int index)
        {
            return CheckNewFrom(NewStripes, index);
        }

        public bool CheckNewCostume(int index)
        {
            return CheckNewFrom(NewCostumes, index);
        }

        public bool CheckNewEnvironment(int index)
        {
            return CheckNewFrom(NewEnvironments, index);
        }

        public bool CheckNewMinigame(int index)
        {
            return CheckNewFrom(NewMinigames, index);
        }

        public bool CheckNewARPose(int index)
        {
            return CheckNewFrom(NewARPoses, index);
        }

        /// <summary>
        /// Retrieves the metadata of the first video in the saveState that hasn't been watched yet
        /// </summary>
        /// <returns>The metadata of the first new video in the saveState, or null if there are no new videos</returns>
        public YoutubeVideoMetadata GetFirstNewVideo()
        {
            if (NewVideos.Count > 0)
            {
                // When no video is new, FirstOrDefault yields a default pair whose Key is null, so
                // the result is null then as well. "First" follows the dictionary's enumeration
                // order.
                KeyValuePair<YoutubeVideoMetadata, bool> keyValuePair = NewVideos.FirstOrDefault((pair) => { return pair.Value; });
                return keyValuePair.Key;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Helper function that handles the video at addition time, it takes care of making space
        /// for new videos in the video list 
        /// </summary>
        private void AddVideo(YoutubeVideoMetadata videoData, bool isNew)
        {
            // Removing before adding also swaps in the passed key object, so the dictionary keeps
            // the newest metadata (for example an updated Title) for that VideoID rather than only
            // updating the flag.
            if (NewVideos.ContainsKey(videoData))
            {
                NewVideos.Remove(videoData);
            }
            NewVideos.Add(videoData, isNew);

        }

        private void AddPhoto(string fileName, bool isNew)
        {
            if (NewPhotos.ContainsKey(fileName))
            {
                NewPhotos.Remove(fileName);
            }
            NewPhotos.Add(fileName, isNew);
        }

        /// <summary>
        /// Growing the list fills gaps with true, so skipped items count as new. For example, Count
        /// 2 with AddTo(list, 5, false) appends true at 2, 3 and 4, then false at 5, giving Count
        /// 6.
        /// </summary>
        private void AddTo(List<bool> list, int index, bool isNew)
        {
            if (index >= list.Count)
            {
                for (int i = list.Count; i < index; i++)
                {
                    list.Add(true);
                }

                list.Add(isNew);
            }
            else
            { // It already belongs to the list
                list[index] = isNew;
            }
        }

        /// <summary>
        /// An index inside the list is only read and triggers no save. An index past the end grows
        /// the list, marks the item new and saves.
        /// </summary>
        private bool CheckNewFrom(List<bool> list, int index)
        {
            if (index < list.Count)
            {
                return list[index];
            }
            else
            {
                AddTo(list, index, true);
                if (!saveThread.IsBusy)
                    this.saveThread.RunWorkerAsync();
                return true;
            }
        }

        private void MarkAsSeenFrom(List<bool> list, int index)
        {
            // This saves on every call, even when the item was already marked seen.
            AddTo(list, index, false);
            if (!saveThread.IsBusy)
                this.saveThread.RunWorkerAsync();
        }
        #endregion

        #region BACKGROUND SAVE WORKER

        private BackgroundWorker saveThread = null;
        /// <summary>
        /// This runs on the worker's thread, so Modified handlers execute off the caller's thread.
        /// </summary>
        private void saveThread_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Modified.Invoke(this, null);
        }

        #endregion
    }
}
