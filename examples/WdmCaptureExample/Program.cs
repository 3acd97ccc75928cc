/*
 * Checks the arguments, optionally stores a frame size in the Wdm settings, and takes the first
 * listed camera. It then connects, waits for the connection, captures once into the folder and
 * stops. It reports the files that appeared by comparing the folder before and after.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Mars.inPhoto.Core;
using Mars.inPhoto.Wdm;

namespace WdmCaptureExample
{
    /// <summary>
    /// Connects to the first camera, captures one photo into a folder and stops:
    /// WdmCaptureExample folder [width height].
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("Usage: WdmCaptureExample <folder> [<width> <height>]");
                return 1;
            }
            if (args.Length == 3)
                Mars.inPhoto.Wdm.Properties.Settings.Default.FrameSize = new Size(int.Parse(args[1]), int.Parse(args[2]));

            var camera = new CameraList().Get().FirstOrDefault();
            if (camera == null)
            {
                Console.Error.WriteLine("No camera found");
                return 1;
            }

            var worker = new Worker();
            var controller = new ApplicationController(worker);
            controller.Initialize();
            // The handler is attached before ConnectCamera, so an event raised during the
            // connection is not missed, and the event stays set once it is signalled.
            var connected = new ManualResetEvent(false);
            controller.CameraConnected += (s, e) => connected.Set();
            controller.ConnectCamera(camera);
            // The wait gives up after 10000 ms, that is 10 seconds.
            if (!connected.WaitOne(10000))
            {
                Console.Error.WriteLine("The camera did not start");
                return 1;
            }

            // A folder that does not exist yet counts as empty, so every file found afterwards is
            // reported.
            var before = Directory.Exists(args[0]) ? Directory.GetFiles(args[0]) : new string[0];
            bool nothingCaptured = controller.CaptureImage(new FolderCaptureDestination(args[0]));
            controller.Stop();
            if (nothingCaptured)
            {
                Console.Error.WriteLine("Nothing was captured");
                return 1;
            }
            // Only names missing from the earlier listing are reported; a file that existed before
            // and was overwritten is not listed.
            foreach (var file in Directory.GetFiles(args[0]).Except(before))
                using (var photo = new Bitmap(file))
                    Console.WriteLine("Captured {0} from {1} at {2}", file, camera.Name, photo.Size.Format());
            return 0;
        }
    }
}
