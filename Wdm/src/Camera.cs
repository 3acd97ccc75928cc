/*
 * Wraps an AForge VideoCaptureDevice and turns its frame, finish and error callbacks into the
 * application's camera events, and adds a timer watchdog that detects a device that has stopped
 * answering. Start applies the requested frame size, subscribes to the device, and then starts
 * both the device and the timer. The first frame of a session reads the actual resolution and
 * raises PlayingStarted. A finish, an error or a failed watchdog check raises PlayingFinished and
 * unsubscribes from the device, unless a format-dialog restart is in progress. syncRoot guards the
 * device reference across Start, Stop, Close, IsRunning and the watchdog. Close nulls the device,
 * so a disposed instance cannot be started again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using AForge.Video;
using AForge.Video.DirectShow;
using Mars.Common;
using Mars.Common.Exceptions;
using Mars.Common.Logging;
using Mars.inPhoto.Core;

namespace Mars.inPhoto.Wdm
{
    public class Camera : ICamera, IDisposable
    {
        /// <summary>
        /// Set once by Dispose; any later Dispose call does nothing.
        /// </summary>
        private volatile bool disposed;

        private readonly object syncRoot = new object();
        /// <summary>
        /// Created in the constructor and nulled by Close; the members that take syncRoot check it
        /// for null, and the others assume it is still set.
        /// </summary>
        private VideoCaptureDevice cameraDevice;

        private readonly Timer timer;
        /// <summary>
        /// True from the first frame of a session until that session finishes.
        /// </summary>
        private bool started;
        private bool paused;
        /// <summary>
        /// True only while DisplayPinPropertyPage runs, so that finish events caused by the
        /// dialog's restart are swallowed.
        /// </summary>
        private bool restarting;

        public string DisplayName { get; private set; }
        public string ID { get; private set; }
        public Size FrameSize { get; set; }

        /// <summary>
        /// The watchdog period in milliseconds; the 2000 set in the constructor applies until a
        /// value is assigned, and a value of zero or less makes the Timer throw.
        /// </summary>
        public double CameraCheckInterval
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public Camera(CameraInfo info)
        {
            // The timer is not running yet; Start enables it.
            timer = new Timer(2000);
            timer.Elapsed += VerifyCameraIsAlive;

            DisplayName = info.Name;
            ID = info.ID;
            cameraDevice = new VideoCaptureDevice(info.ID);
        }

        // http://www.aforgenet.com/forum/viewtopic.php?f=3&t=405
        private void VerifyCameraIsAlive(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the checks take the same lock as Stop and
            // Close.
            lock (syncRoot)
            {
                // A tick that was queued before Stop disabled the timer is ignored here.
                if (!timer.Enabled)
                    return;

                // AForge resets this count on each read, so it counts the frames since the
                // previous tick; any such frame proves the device works, and the filter probe
                // below is skipped.
                if (cameraDevice.FramesReceived > 0)
                    return;

                if (IsCameraAlive)
                    return;

                // The session ends here, so the watchdog must not report it again.
                timer.Stop();
                var disconnectedError = new VideoSourceErrorEventArgs("Camera device is disconnected");
                CameraDeviceVideoSourceError(this, disconnectedError);
            }
        }

        protected bool IsCameraAlive
        {
            get
            {
                // Probes the device by creating its DirectShow filter from the moniker; an
                // IOException from that call counts as a dead device.
                object filter = null;
                try
                {
                    // Guard against race condition in AForge RunThread:
                    // - the device might answer to requests initially
                    // - then drned and start not to respond at all
                    // - causing an exception to be thrown in CreateFilter
                    filter = FilterInfo.CreateFilter(cameraDevice.Source);
                }
                catch (IOException)
                {
                    return false;
                }
                finally
                {
                    // The COM filter is only a probe, so it is released at once.
                    if (filter != null)
                        Marshal.ReleaseComObject(filter);
                }
                return true;
            }
        }

        public bool IsRunning
        {
            get
            {
                lock (syncRoot)
                {
                    return cameraDevice != null && cameraDevice.IsRunning;
                }
            }
        }

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<Core.NewFrameEventArgs> NewFrame = (s, e) => { };

        public event EventHandler<PlayingStartedEventArgs> PlayingStarted = (s, e) => { };

        public event EventHandler<PlayingFinishedEventArgs> PlayingFinished = (s, e) => { };

        public event EventHandler SnapshotFrame = (s, e) => { };


        /// <summary>
        /// Runs on the device's frame thread at the first frame of each session; the actual
        /// resolution replaces the requested FrameSize before listeners read it.
        /// </summary>
        private void OnPlayingStarted()
        {
            started = true;

            var videoResolution = cameraDevice.VideoResolution;
            if (videoResolution != null)
                FrameSize = videoResolution.FrameSize;

            LogStarted();

            PlayingStarted(this, new PlayingStartedEventArgs());
        }

        private void CameraDeviceOnNewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            // OnPlayingFinished resets started, so every restart of the device raises
            // PlayingStarted again on its first frame.
            if (!started)
                OnPlayingStarted();

            // While paused, frames still arrive and count for the watchdog, but they are not
            // forwarded.
            if (paused)
                return;

            var args = new Core.NewFrameEventArgs { Frame = eventArgs.Frame };
            NewFrame(this, args);
        }

        private void CameraDevicePlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // The reason is discarded; a normal finish carries no error, so the controller reports
            // a plain disconnect.
            OnPlayingFinished(new PlayingFinishedEventArgs());
        }

        private void CameraDeviceVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            OnPlayingFinished(new PlayingFinishedEventArgs { Error = new MarsException(eventArgs.Description)});
        }

        private void OnPlayingFinished(PlayingFinishedEventArgs eventArgs)
        {
            started = false;
            // During a format-dialog restart the stop is not reported and the subscriptions are
            // kept, so frames resume to the same listeners.
            if (restarting)
                return;
            // Unsubscribing first stops later finish or error callbacks of the same session from
            // raising PlayingFinished a second time.
            UnsubscribeFromCameraEvents();
            PlayingFinished(this, eventArgs);
        }

        public void Start()
        {
            lock (syncRoot)
            {
                LogStarting();

                // An empty size (0x0, the setting's default) leaves the device's own default
                // resolution in place.
                if (!FrameSize.IsEmpty)
                    cameraDevice.VideoResolution = cameraDevice.VideoCapabilities.FindBy(FrameSize);

                SubscribeToCameraEvents();
                cameraDevice.Start();
                // The watchdog starts together with the device and keeps ticking until Stop or a
                // detected disconnect.
                timer.Start();
            }
        }

        private void SubscribeToCameraEvents()
        {
            cameraDevice.NewFrame += CameraDeviceOnNewFrame;
            cameraDevice.PlayingFinished += CameraDevicePlayingFinished;
            cameraDevice.VideoSourceError += CameraDeviceVideoSourceError;
            cameraDevice.SnapshotFrame += CameraDeviceSnapshotFrame;
        }

        private void CameraDeviceSnapshotFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            SnapshotFrame(this, EventArgs.Empty);
        }



        /// <summary>
        /// Limits the capability list to one log entry per Camera instance, however many times it
        /// restarts.
        /// </summary>
        private bool resolutionListLogged;

        private void LogStarting()
        {
            string text = FrameSize.IsEmpty
                ? string.Format("Starting camera '{0}' with default resolution", DisplayName)
                : string.Format("Starting camera '{0}' with resolution {1}", DisplayName, FrameSize.Format());
            Log.Info(text);
        }
 
        private void LogStarted()
        {
            if (!resolutionListLogged)
            {
                resolutionListLogged = true;
                LogResolutionList();
            }

            if (cameraDevice.VideoResolution != null)
                Log.InfoFormat("Started with resolution: {0}, Real Bpp: {1}", cameraDevice.VideoResolution.Format(), cameraDevice.BitCount);
            else
                Log.InfoFormat("Started with unknown resolution. Real Bpp: {0}", cameraDevice.BitCount);
        }

        private void LogResolutionList()
        {
            // Each entry looks like "{ 640x480@24bpp, FrameRate: Avg=30, Max=30 }", and the
            // entries are joined with commas.
            var resolutionList = string.Join(", ", cameraDevice.VideoCapabilities.Select(x => x.Format()));
            Log.InfoFormat("Available resolutions: [{0}]", resolutionList);
        }

        private void UnsubscribeFromCameraEvents()
        {
            cameraDevice.NewFrame -= CameraDeviceOnNewFrame;
            cameraDevice.PlayingFinished -= CameraDevicePlayingFinished;
            cameraDevice.VideoSourceError -= CameraDeviceVideoSourceError;
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                // The timer is stopped first so that the watchdog does not report this deliberate
                // stop as a disconnect.
                timer.Stop();
                if (cameraDevice == null)
                    return;
                cameraDevice.SignalToStop();
                // WaitForStop blocks until the device thread ends, and syncRoot is held the whole
                // time.
                cameraDevice.WaitForStop();
            }
        }

        public void Pause(bool pause)
        {
            // A plain flag with no lock; the frame callback reads it on the next frame.
            paused = pause;
        }

        public void DisplayPropertyPage(IntPtr parent)
        {
            cameraDevice.DisplayPropertyPage(parent);
        }

        public void DisplayPinPropertyPage(Action<VideoCaptureDevice> action)
        {
            restarting = true;
            action(cameraDevice);
            // The resolution chosen in the dialog becomes FrameSize, which the controller saves on
            // the next PlayingStarted.
            if (cameraDevice.VideoResolution != null)
                FrameSize = cameraDevice.VideoResolution.FrameSize;
            restarting = false;
        }

        private void Close()
        {
            lock (syncRoot)
            {
                if (cameraDevice == null)
                    return;
                // The lock is re-entrant on the same thread, so the nested lock inside Stop does
                // not block.
                Stop();
                cameraDevice.Stop();
                cameraDevice = null;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The finalizer path skips Close, because the device object may already have been
                // finalized.
                if (disposing)
                    Close();
                disposed = true;
            }
        }

        ~Camera()
        {
            Dispose(false);
        }
        #endregion
    }
}
