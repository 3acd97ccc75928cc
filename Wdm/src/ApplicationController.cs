/*
 * Connects one DirectShow camera at a time, forwards its frames to the worker, and turns camera
 * lifecycle events into the base controller's connected and disconnected notifications.
 * ConnectCamera disposes any earlier camera, builds a new one from the saved check interval and
 * frame size, attaches handlers, records the camera ID and starts it. When playing starts, the
 * real frame size becomes the preview size and is saved for the next connection. When playing
 * ends, the camera is released and the disconnect is reported with any error text. CaptureImage
 * copies the worker's latest source frame, writes it to a temp file and passes the path to the
 * worker.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reactive.Linq;
using AForge.Video.DirectShow;
using Mars.Common;
using Mars.Common.Wiring;
using Mars.inPhoto.Core;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Protection;

namespace Mars.inPhoto.Wdm
{
    public class ApplicationController : ApplicationControllerBase
    {
        /// <summary>
        /// The only camera this controller drives; it is null before the first ConnectCamera, after
        /// Stop, and after a session has finished.
        /// </summary>
        private Camera camera;

        public ApplicationController(Worker worker)
        {
            this.worker = worker;
        }

        public override void Initialize()
        {
            base.Initialize();

            rotateProcessor.Mode = ProcessorMode.Live;
        }
        
        public override string CurrentCameraID
        {
            get { return camera == null ? null : camera.ID; }
        }

        public override bool IsCameraConnected
        {
            get { return camera != null && camera.IsRunning; }
        }

        private void DisposeCamera()
        {
            if (camera != null)
            {
                camera.Dispose();
                camera = null;
            }
        }

        public override void ConnectCamera(ICameraInfo cameraInfo)
        {
            // Stop disposes any earlier camera first, so at most one device is open at a time.
            Stop();
            // The cast requires an info object built by CameraList; any other ICameraInfo throws
            // InvalidCastException here.
            camera = new Camera((CameraInfo)cameraInfo)
            {
                CameraCheckInterval = Properties.Settings.Default.CameraCheckInterval,
                FrameSize = Properties.Settings.Default.FrameSize
            };

            // Handlers are attached before Start so that the first frame, which raises
            // PlayingStarted, is not missed.
            SubscribeToCameraEvents();
            
            // The stored value is the ID, which CameraInfo fills with the device moniker string,
            // not the display name.
            Core.Properties.Settings.Default.CameraName = cameraInfo.ID;
            camera.Start();
        }

        private void SubscribeToCameraEvents()
        {
            camera.PlayingStarted += (s, e) => CameraOnPlayingStarted();

            camera.PlayingFinished += (s, e) => CameraOnPlayingFinished(e);

            camera.NewFrame += (s, e) => worker.CameraNextFrame(e.Frame);

            camera.SnapshotFrame += (s, e) => OnImageCaptureRequested();
        }

        private void CameraOnPlayingStarted()
        {
            // Runs at the first frame, when FrameSize already holds the resolution the device
            // actually chose; saving it lets the next ConnectCamera request the same one.
            PreviewFrameSize = camera.FrameSize;
            worker.CameraPlayingStarted();       
            OnCameraConnected(camera.DisplayName);
            Properties.Settings.Default.FrameSize = camera.FrameSize;
        }

        private void CameraOnPlayingFinished(PlayingFinishedEventArgs eventArgs)
        {
            // After a finished session the reference is dropped, so IsCameraConnected turns false
            // and a later Stop does not dispose it. The camera is disposed on the thread pool, as
            // this may run on the device thread that Dispose waits for, or under the camera's lock.
            var finished = camera;
            camera = null;
            if (finished != null)
                Observable.Start(finished.Dispose);
            if (eventArgs.Error == null)
                OnCameraDisconnected();
            else
            {
                var message = string.Format("Camera error: {0}", eventArgs.Error.Message);
                OnCameraDisconnected(false, message);
            }
        }

        /// <summary>
        /// Returns true early when there is no camera or no frame yet, and false once a capture has
        /// been processed and reported.
        /// </summary>
        public override bool CaptureImage(ICaptureDestination destination)
        {
            if (camera == null)
                return true;

            Bitmap source;
            lock (worker.SyncRoot)
            {
                if (worker.LastResult == null || worker.LastResult.Source == null)
                    return true;

                // The clone is taken under the worker's lock, so the bitmap saved below is a
                // private copy that later frames cannot change.
                source = (Bitmap) worker.LastResult.Source.Clone();
            }

            if (ProtectionStatus.GuardantKey != null)
                GuardantCheck.HandleStrict();

            if (!Directory.Exists(AppInfo.TempDir))
                Directory.CreateDirectory(AppInfo.TempDir);

            // A random name keeps successive captures from overwriting each other in the temp
            // folder.
            var filePath = Path.Combine(AppInfo.TempDir, Path.GetRandomFileName());
            source.Save(filePath);
            // The copy is disposed before processing, because the worker receives only the file
            // path.
            source.Dispose();

            var result = worker.ProcessCaptured(filePath, destination);
            OnCaptureCompleted(result);
            return false;
        }

        /// <summary>
        /// Does nothing for this camera type.
        /// </summary>
        public override void UpdateAeAf()
        {
        }

        public void SetLiveViewSize(Size size)
        {
            // Uses the same lock that CaptureImage holds while it reads the worker's last result.
            lock (worker.SyncRoot)
            {
                previewResizingProcessor.TargetSize = size;
            }
        }

        public override void Stop()
        {
            DisposeCamera();
        }

        public override void Pause()
        {
            // Pausing only stops frames from being forwarded; the device keeps running and
            // IsCameraConnected stays true.
            if (camera != null) camera.Pause(true);
        }

        public override void Resume()
        {
            if (camera != null) camera.Pause(false);
        }

        #region Format dialog
        public void ShowCameraSettings(IntPtr parent)
        {
            if (camera != null)
            {
                camera.DisplayPropertyPage(parent);
            }
        }

        public void ShowCameraFormat(Action<VideoCaptureDevice> action)
        {
            if (camera != null)
            {
                // While the action runs, Camera ignores playing-finished events, so a restart
                // inside the format dialog does not report a disconnect.
                camera.DisplayPinPropertyPage(action);
            }
        }
        #endregion
    }
}
