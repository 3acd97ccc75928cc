// Stand-in for AForge.Video: the event arguments and reasons that a video source reports.
using System;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }

    public class VideoSourceErrorEventArgs : EventArgs
    {
        public VideoSourceErrorEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public enum ReasonToFinishPlaying
    {
        EndOfStreamReached,
        StoppedByUser,
        DeviceLost,
        VideoSourceError
    }
}
