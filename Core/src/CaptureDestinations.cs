using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mars.inPhoto.Core
{
    /// <summary>
    /// Where a captured photo goes.
    /// </summary>
    public interface ICaptureDestination
    {
        void Save(Bitmap image);
    }

    /// <summary>
    /// Saves each captured photo as a PNG file, named by the time of capture, in a folder.
    /// </summary>
    public class FolderCaptureDestination : ICaptureDestination
    {
        private readonly string folder;

        public FolderCaptureDestination(string folder)
        {
            this.folder = folder;
        }

        public void Save(Bitmap image)
        {
            Directory.CreateDirectory(folder);
            image.Save(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".png"), ImageFormat.Png);
        }
    }
}
