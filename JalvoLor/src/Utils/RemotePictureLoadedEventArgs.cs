/*
 * Event data that carries a picture stream to event handlers; the stream given to the constructor
 * is handed back as the same reference through Data.
 */
using System;
using System.IO;

namespace JalvoLor.Utils
{
    public class RemotePictureLoadedEventArgs : EventArgs
    {
        private Stream pictureStream;
 
        public Stream Data { get { return pictureStream; } }

        public RemotePictureLoadedEventArgs(Stream data)
        {
            pictureStream = data;
        }
    }
}
