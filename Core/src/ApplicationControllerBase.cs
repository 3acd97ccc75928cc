using System;
using System.Drawing;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Processing;

namespace Mars.inPhoto.Core
{
    /// <summary>
    /// What the program that hosts a camera driver module calls on it, and the events by which the
    /// module reports back.
    /// </summary>
    public abstract class ApplicationControllerBase
    {
        protected Worker worker;
        protected readonly RotateProcessor rotateProcessor = new RotateProcessor();
        protected readonly PreviewResizingProcessor previewResizingProcessor = new PreviewResizingProcessor();

        public event EventHandler<EventArgs<string>> CameraConnected;

        public event EventHandler<CameraDisconnectedEventArgs> CameraDisconnected;

        public event EventHandler<EventArgs<ProcessingResult>> CaptureCompleted;

        public event EventHandler ImageCaptureRequested;

        /// <summary>
        /// The size of the frames that the connected camera delivers.
        /// </summary>
        public Size PreviewFrameSize { get; protected set; }

        public abstract string CurrentCameraID { get; }

        public abstract bool IsCameraConnected { get; }

        /// <summary>
        /// Hands the processors to the worker.
        /// </summary>
        public virtual void Initialize()
        {
            worker.SetProcessors(new ImageProcessor[] { rotateProcessor }, previewResizingProcessor);
        }

        public abstract void ConnectCamera(ICameraInfo cameraInfo);

        /// <summary>
        /// Captures a photo to the destination; true when nothing could be captured.
        /// </summary>
        public abstract bool CaptureImage(ICaptureDestination destination);

        public abstract void UpdateAeAf();

        public abstract void Stop();

        public abstract void Pause();

        public abstract void Resume();

        protected void OnCameraConnected(string cameraName)
        {
            CameraConnected.RaiseSafe(this, new EventArgs<string> { Data = cameraName });
        }

        protected void OnCameraDisconnected()
        {
            OnCameraDisconnected(true, null);
        }

        protected void OnCameraDisconnected(bool normal, string message)
        {
            CameraDisconnected.RaiseSafe(this, new CameraDisconnectedEventArgs { Normal = normal, Message = message });
        }

        protected void OnCaptureCompleted(ProcessingResult result)
        {
            CaptureCompleted.RaiseSafe(this, new EventArgs<ProcessingResult> { Data = result });
        }

        protected void OnImageCaptureRequested()
        {
            ImageCaptureRequested.RaiseSafe(this, EventArgs.Empty);
        }
    }
}
