// Stand-in for AForge.Video.DirectShow. DirectShow is a device layer that is not here, so one
// stand-in camera is listed: it draws colour bars with a band that moves from frame to frame, at
// the chosen resolution, on a thread of its own. Tests unplug it through StandInCamera.Plugged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AForge.Video.DirectShow
{
    internal static class StandInCamera
    {
        public const string Name = "Stand-in Camera";
        public const string Moniker = @"@device:pnp:\\?\stand-in-camera#0";

        public static volatile bool Plugged = true;

        public static bool Answers(string moniker)
        {
            return Plugged && moniker == Moniker;
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            Name = monikerString == StandInCamera.Moniker ? StandInCamera.Name : monikerString;
        }

        public string Name { get; private set; }

        public string MonikerString { get; private set; }

        /// <summary>
        /// Throws IOException for a device that does not answer; no COM filter stands behind the
        /// stand-in camera, so one that answers gives null, with nothing to release.
        /// </summary>
        public static object CreateFilter(string filterMoniker)
        {
            if (!StandInCamera.Answers(filterMoniker))
                throw new IOException("No device answers to " + filterMoniker);
            return null;
        }
    }

    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
            : base(Enumerate(category))
        {
        }

        private static IList<FilterInfo> Enumerate(Guid category)
        {
            // In this stub any category other than video input throws, while AForge enumerates the
            // devices of whatever category it is given.
            if (category != FilterCategory.VideoInputDevice || !StandInCamera.Plugged)
                throw new ApplicationException("No devices of the category");
            return new[] { new FilterInfo(StandInCamera.Moniker) };
        }
    }

    public class VideoCapabilities
    {
        internal VideoCapabilities(Size frameSize, int bitCount, int frameRate)
        {
            FrameSize = frameSize;
            BitCount = bitCount;
            AverageFrameRate = frameRate;
            MaximumFrameRate = frameRate;
        }

        public Size FrameSize { get; private set; }

        public int BitCount { get; private set; }

        public int AverageFrameRate { get; private set; }

        public int MaximumFrameRate { get; private set; }
    }

    public class VideoCaptureDevice
    {
        private static readonly Color[] bars = { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue, Color.Black };
        private Thread thread;
        private ManualResetEvent stopEvent;
        private int framesReceived;

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
            // Every moniker gets the same three capabilities here, while AForge reads them from
            // the device.
            VideoCapabilities = new[]
            {
                new VideoCapabilities(new Size(640, 480), 24, 30),
                new VideoCapabilities(new Size(1280, 720), 24, 15),
                new VideoCapabilities(new Size(320, 240), 24, 30)
            };
        }

        public event EventHandler<NewFrameEventArgs> NewFrame;

        /// <summary>
        /// This stub never raises SnapshotFrame or VideoSourceError, while AForge raises them for
        /// snapshots and device errors.
        /// </summary>
        public event EventHandler<NewFrameEventArgs> SnapshotFrame;

        public event EventHandler<ReasonToFinishPlaying> PlayingFinished;

        public event EventHandler<VideoSourceErrorEventArgs> VideoSourceError;

        public string Source { get; private set; }

        public VideoCapabilities[] VideoCapabilities { get; private set; }

        /// <summary>
        /// The resolution to start with; null keeps the device's default, its first capability.
        /// </summary>
        public VideoCapabilities VideoResolution { get; set; }

        public int BitCount
        {
            get { return (VideoResolution ?? VideoCapabilities[0]).BitCount; }
        }

        /// <summary>
        /// Reading the count here leaves it unchanged, while AForge sets it back to zero on each
        /// read.
        /// </summary>
        public int FramesReceived
        {
            get { return framesReceived; }
        }

        public bool IsRunning
        {
            get { return thread != null && thread.IsAlive; }
        }

        public void Start()
        {
            if (IsRunning)
                return;
            framesReceived = 0;
            stopEvent = new ManualResetEvent(false);
            thread = new Thread(Run) { IsBackground = true, Name = Source };
            thread.Start();
        }

        public void SignalToStop()
        {
            if (thread != null)
                stopEvent.Set();
        }

        public void WaitForStop()
        {
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }

        public void DisplayPropertyPage(IntPtr parentWindow)
        {
            if (!StandInCamera.Answers(Source))
                throw new ArgumentException("The video source is not found");
            var size = (VideoResolution ?? VideoCapabilities[0]).FrameSize;
            using (var page = new Form { Text = StandInCamera.Name + " Properties", Width = 320, Height = 120 })
            {
                var text = string.Format("{0}x{1}, {2} frames received", size.Width, size.Height, framesReceived);
                page.Controls.Add(new Label { Dock = DockStyle.Fill, Text = text });
                page.ShowDialog(Control.FromHandle(parentWindow));
            }
        }

        /// <summary>
        /// Delivers a frame at each frame interval while the device answers, until it is told to
        /// stop.
        /// </summary>
        private void Run()
        {
            var capabilities = VideoResolution ?? VideoCapabilities[0];
            int number = 0;
            do
            {
                // An unplugged device only makes this loop skip frames until it is stopped, and
                // PlayingFinished still reports StoppedByUser, while AForge finishes with
                // DeviceLost.
                if (!StandInCamera.Answers(Source))
                    continue;
                using (var frame = DrawFrame(capabilities.FrameSize, number++))
                {
                    Interlocked.Increment(ref framesReceived);
                    var handler = NewFrame;
                    if (handler != null)
                        handler(this, new NewFrameEventArgs(frame));
                }
            }
            while (!stopEvent.WaitOne(1000 / capabilities.AverageFrameRate));

            var finished = PlayingFinished;
            if (finished != null)
                finished(this, ReasonToFinishPlaying.StoppedByUser);
        }

        private static Bitmap DrawFrame(Size size, int number)
        {
            var frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(frame))
            {
                int width = (size.Width + bars.Length - 1) / bars.Length;
                for (int i = 0; i < bars.Length; i++)
                    using (var brush = new SolidBrush(bars[i]))
                        g.FillRectangle(brush, i * width, 0, width, size.Height);
                g.FillRectangle(Brushes.Gray, 0, number * 4 % size.Height, size.Width, size.Height / 10);
            }
            return frame;
        }
    }
}
