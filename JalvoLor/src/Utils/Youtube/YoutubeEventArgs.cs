/*
 * Event arguments that carry a list of video metadata entries, handing back through Data the same
 * list object passed to the constructor.
 */
using System;
using BunnyIntermediateRuntime.Storage;
using System.Collections.Generic;

namespace JalvoLor.Utils.Youtube
{
    public class YoutubeEventArgs : EventArgs
    {
        // varijable

        List<YoutubeVideoMetadata> data;
        /// <summary>
        /// There is no setter, so the list reference is fixed at construction, though its contents
        /// can still change.
        /// </summary>
        public List<YoutubeVideoMetadata> Data
        {
            get { return data; }            // getter
        }

        public YoutubeEventArgs(List<YoutubeVideoMetadata> data)
        {
            this.data = data;
        }
    }
}
