/*
 * Owns both bitmaps: Dispose releases the source and the preview, so neither may be used
 * afterwards by anyone holding the result.
 */
using System;
using System.Drawing;

namespace Mars.inPhoto.Core
{
    /// <summary>
    /// A processed image and its preview.
    /// </summary>
    public class ProcessingResult : IDisposable
    {
        public ProcessingResult(Bitmap source, Bitmap preview)
        {
            Source = source;
            Preview = preview;
        }

        public Bitmap Source { get; private set; }

        public Bitmap Preview { get; private set; }

        public void Dispose()
        {
            Source.Dispose();
            Preview.Dispose();
        }
    }
}
