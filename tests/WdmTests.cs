using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AForge.Video.DirectShow;
using Mars.Common.Exceptions;
using Mars.Common.Wiring;
using Mars.inPhoto.Core;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Wdm;
using Xunit;
using CoreSettings = Mars.inPhoto.Core.Properties.Settings;
using WdmSettings = Mars.inPhoto.Wdm.Properties.Settings;

namespace Tests
{
    public class WdmTests : IsolatedTest, IDisposable
    {
        readonly Worker worker = new Worker();
        readonly ApplicationController controller;
        readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// A field initializer runs before the constructor, so the camera is listed while Plugged
        /// still holds the value restored by Dispose.
        /// </summary>
        readonly ICameraInfo camera = new CameraList().Get().Single();

        public WdmTests()
        {
            // Set before the controller is built and initialised, so these are in place when a
            // camera connects.
            WdmSettings.Default.CameraCheckInterval = 200;
            WdmSettings.Default.FrameSize = new Size(320, 240);
            CoreSettings.Default.RotationAngle = 0;
            controller = new ApplicationController(worker);
            controller.Initialize();
            controller.CameraConnected += (s, e) => events.Add("connected " + e.Data);
            // A normal disconnect is recorded as "disconnected" and any other as its message,
            // which is what the error test matches.
            controller.CameraDisconnected += (s, e) => events.Add(e.Normal ? "disconnected" : e.Message);
        }

        public void Dispose()
        {
            controller.Stop();
            StandInCamera.Plugged = true;
            ProtectionStatus.GuardantKey = null;
        }

        string NextEvent(int timeout = 5000)
        {
            string next;
            // Null after the timeout means no event came.
            return events.TryTake(out next, timeout) ? next : null;
        }

        ProcessingResult WaitForFrame(ProcessingResult after = null)
        {
            // Waits up to 5 seconds for a result that is not the given one, that is, a newer
            // frame.
            Assert.True(SpinWait.SpinUntil(() => worker.LastResult != null && worker.LastResult != after, 5000));
            return worker.LastResult;
        }

        [Fact]
        public void TheStandInCameraIsListedAndAFailedEnumerationGivesNone()
        {
            Assert.Equal("Stand-in Camera", camera.Name);
            Assert.False(string.IsNullOrEmpty(camera.ID));
            StandInCamera.Plugged = false;
            Assert.Empty(new CameraList().Get());
        }

        [Fact]
        public void AConnectedCameraRunsLiveFramesThroughTheWorkerUntilStopped()
        {
            // A 90-degree rotation turns the 320x240 frame into a 240x320 source, while the
            // preview takes the 60x80 live-view size.
            CoreSettings.Default.RotationAngle = 90;
            controller.SetLiveViewSize(new Size(60, 80));
            controller.ConnectCamera(camera);

            Assert.Equal("connected Stand-in Camera", NextEvent());
            Assert.Equal(new Size(320, 240), controller.PreviewFrameSize);
            Assert.True(controller.IsCameraConnected);
            Assert.Equal(camera.ID, controller.CurrentCameraID);
            Assert.Equal(camera.ID, CoreSettings.Default.CameraName);
            WaitForFrame();
            // The lock keeps the worker from replacing LastResult between the two reads.
            lock (worker.SyncRoot)
            {
                Assert.Equal(new Size(240, 320), worker.LastResult.Source.Size);
                Assert.Equal(new Size(60, 80), worker.LastResult.Preview.Size);
            }

            controller.Pause();
            // The first 200 ms lets a frame already in flight land. After that no new result may
            // appear for 300 ms.
            Thread.Sleep(200);
            var paused = worker.LastResult;
            Thread.Sleep(300);
            Assert.Same(paused, worker.LastResult);
            controller.Resume();
            WaitForFrame(paused);

            controller.Stop();
            Assert.Equal("disconnected", NextEvent());
            Assert.False(controller.IsCameraConnected);
            Assert.Null(controller.CurrentCameraID);
        }

        // The stand-in device runs on a thread named after its moniker.
        static bool DeviceThreadRuns()
        {
            // On Linux each thread has a directory under /proc/self/task, and its comm file holds
            // the thread name. Reading it throws IOException if the thread ends between listing
            // and reading.
            return Directory.GetDirectories("/proc/self/task").Any(task =>
            {
                try { return File.ReadAllText(Path.Combine(task, "comm")).StartsWith("@device"); }
                catch (IOException) { return false; }
            });
        }

        [Fact]
        public void ADeviceThatNeverAnswersEndsOnceWithACameraErrorAndIsReleased()
        {
            // With the device unplugged, a connect and a capture lead to exactly one camera error,
            // no second event within 700 ms, and the device thread gone within 3 seconds.
            StandInCamera.Plugged = false;
            controller.ConnectCamera(camera);
            Assert.True(controller.CaptureImage(new FolderCaptureDestination(Path.GetTempPath())));

            Assert.Equal("Camera error: Camera device is disconnected", NextEvent());
            Assert.False(controller.IsCameraConnected);
            Assert.Null(NextEvent(700));
            Assert.True(SpinWait.SpinUntil(() => !DeviceThreadRuns(), 3000));
        }

        [Fact]
        public void CaptureSavesTheLastFrameThroughTheWorkerUnlessTheDongleRefuses()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var destination = new FolderCaptureDestination(folder);
            Assert.True(controller.CaptureImage(destination));
            ProcessingResult completed = null;
            controller.CaptureCompleted += (s, e) => completed = e.Data;
            controller.ConnectCamera(camera);
            WaitForFrame();

            // Once a frame has arrived, this capture returns false, and the folder then holds one
            // 320x240 photo.
            Assert.False(controller.CaptureImage(destination));

            using (var photo = new Bitmap(Directory.GetFiles(folder).Single()))
                Assert.Equal(new Size(320, 240), photo.Size);
            Assert.Equal(new Size(320, 240), completed.Source.Size);
            Assert.NotEmpty(Directory.GetFiles(AppInfo.TempDir));

            // With a dongle key set, capture throws MarsException and no second file appears.
            ProtectionStatus.GuardantKey = "installation key";
            Assert.Throws<MarsException>(() => controller.CaptureImage(destination));
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void TheCameraDialogsReachTheDeviceWithoutEndingTheSession()
        {
            controller.ConnectCamera(camera);
            Assert.Equal("connected Stand-in Camera", NextEvent());

            string page = null;
            // ShowCameraSettings is called on the test thread, so a second thread waits for the
            // first open form, notes its title and closes it on the form's own thread through
            // Invoke.
            var closer = new Thread(() =>
            {
                SpinWait.SpinUntil(() => Application.OpenForms.Count > 0, 10000);
                var form = Application.OpenForms[0];
                page = form.Text;
                form.Invoke(new Action(form.Close));
            });
            closer.Start();
            controller.ShowCameraSettings(IntPtr.Zero);
            closer.Join();
            Assert.Equal("Stand-in Camera Properties", page);

            // Stopping the device, choosing its second capability and starting it again must raise
            // a fresh connected event and store the new 1280x720 size in the settings.
            controller.ShowCameraFormat(device =>
            {
                device.Stop();
                device.VideoResolution = device.VideoCapabilities[1];
                device.Start();
            });

            Assert.Equal("connected Stand-in Camera", NextEvent());
            Assert.Equal(new Size(1280, 720), controller.PreviewFrameSize);
            Assert.Equal(new Size(1280, 720), WdmSettings.Default.FrameSize);
            Assert.True(controller.IsCameraConnected);
        }
    }
}
