namespace BunnyIntermediateRuntime.Storage
{
    public class YoutubeVideoMetadata
    {
        public string VideoID { get; set; }
        public string Title { get; set; }
        public string PublishingDate { get; set; }
        public string Description { get; set; }
        public string ThumbnailURL { get; set; }
        public string VideoURL { get; set; }
        public string Duration { get; set; }

        /// <summary>
        /// A null VideoID hashes to 0, matching Equals, where two null IDs also compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return this.VideoID == null ? 0 : this.VideoID.GetHashCode();
        }

		public override bool Equals(object obj) 
		{
			// Only VideoID decides equality, so NewSaveState dictionaries treat differing titles
			// or URLs with one ID as the same video.
			return (obj as YoutubeVideoMetadata) != null && (obj as YoutubeVideoMetadata).VideoID == VideoID;
		}
    }
}
