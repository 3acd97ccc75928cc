using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Mars.inPhoto.Core
{
    public interface ICameraInfo
    {
        string Name { get; }

        string ID { get; }
    }

    public abstract class CameraInfoBase : ICameraInfo
    {
        public string Name { get; protected set; }

        public string ID { get; protected set; }
    }

    /// <summary>
    /// Lists the cameras that a driver module can reach.
    /// </summary>
    public abstract class CameraListBase
    {
        public abstract ReadOnlyCollection<ICameraInfo> Get();
    }

    /// <summary>
    /// A camera that a driver module runs; the module drives it through its own class.
    /// </summary>
    public interface ICamera
    {
    }

    public class NewFrameEventArgs : EventArgs
    {
        public Bitmap Frame { get; set; }
    }

    public class PlayingStartedEventArgs : EventArgs
    {
    }

    public class PlayingFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Why the camera stopped; null when it was stopped normally.
        /// </summary>
        public Exception Error { get; set; }
    }

    public class CameraDisconnectedEventArgs : EventArgs
    {
        public bool Normal { get; set; }

        public string Message { get; set; }
    }
}
