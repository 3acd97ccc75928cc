using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mars.inPhoto.Core.Processing;

namespace Mars.inPhoto.Core
{
    /// <summary>
    /// Processes the camera's live frames and its captured photos. Its state is guarded by
    /// SyncRoot, which a reader of LastResult must hold too.
    /// </summary>
    public class Worker
    {
        private readonly object syncRoot = new object();
        private readonly List<ImageProcessor> processors = new List<ImageProcessor>();
        private PreviewResizingProcessor previewProcessor = new PreviewResizingProcessor();

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        /// <summary>
        /// The last live frame, processed, and its preview; null until a frame has come.
        /// </summary>
        public ProcessingResult LastResult { get; private set; }

        public void SetProcessors(IEnumerable<ImageProcessor> imageProcessors, PreviewResizingProcessor previewResizingProcessor)
        {
            lock (syncRoot)
            {
                processors.Clear();
                processors.AddRange(imageProcessors);
                previewProcessor = previewResizingProcessor;
            }
        }

        public void CameraPlayingStarted()
        {
            lock (syncRoot)
                SetLastResult(null);
        }

        public void CameraNextFrame(Bitmap frame)
        {
            lock (syncRoot)
            {
                var source = Apply(new Bitmap(frame), ProcessorMode.Live);
                SetLastResult(new ProcessingResult(source, previewProcessor.Process(source)));
            }
        }

        /// <summary>
        /// Loads the captured file, applies the capture processors and hands the photo to the
        /// destination.
        /// </summary>
        public ProcessingResult ProcessCaptured(string filePath, ICaptureDestination destination)
        {
            Bitmap image;
            using (var captured = new Bitmap(filePath))
                image = new Bitmap(captured);

            ProcessingResult result;
            lock (syncRoot)
            {
                image = Apply(image, ProcessorMode.Capture);
                result = new ProcessingResult(image, previewProcessor.Process(image));
            }
            destination.Save(image);
            return result;
        }

        private Bitmap Apply(Bitmap image, ProcessorMode mode)
        {
            foreach (var processor in processors.Where(p => p.Mode == mode))
            {
                var processed = processor.Process(image);
                if (processed != image)
                    image.Dispose();
                image = processed;
            }
            return image;
        }

        private void SetLastResult(ProcessingResult result)
        {
            if (LastResult != null)
                LastResult.Dispose();
            LastResult = result;
        }
    }
}
