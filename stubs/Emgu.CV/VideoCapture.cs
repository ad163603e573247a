// Stand-in for Emgu CV's VideoCapture: a camera or a video file, over OpenCvSharp's VideoCapture.
using System;

namespace Emgu.CV
{
    public class VideoCapture : IDisposable
    {
        private readonly OpenCvSharp.VideoCapture _capture;

        public VideoCapture(string fileName)
        {
            _capture = new OpenCvSharp.VideoCapture(fileName);
        }

        public VideoCapture(int camIndex)
        {
            _capture = new OpenCvSharp.VideoCapture(camIndex);
        }

        /// <summary>
        /// The next frame, or null where none can be read (a camera that didn't open, the end of a file).
        /// </summary>
        public Mat QueryFrame()
        {
            var frame = new OpenCvSharp.Mat();
            if (_capture.Read(frame) && !frame.Empty())
                return new Mat(frame);
            frame.Dispose();
            return null;
        }

        public void Dispose()
        {
            _capture.Dispose();
        }
    }
}
