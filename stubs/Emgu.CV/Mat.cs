// Stand-in for Emgu CV's Mat, IImage and Image<TColor, TDepth>: the members SpeedEstim calls, over OpenCvSharp's Mat.
using System.Drawing;
using System.IO;
using OpenCvSharp;

namespace Emgu.CV
{
    public interface IImage
    {
        Bitmap Bitmap { get; }
    }

    public class Mat : IImage
    {
        internal readonly OpenCvSharp.Mat Cv;

        public Mat() : this(new OpenCvSharp.Mat())
        {
        }

        internal Mat(OpenCvSharp.Mat cv)
        {
            Cv = cv;
        }

        public int Width
        {
            get { return Cv.Width; }
        }

        public int Height
        {
            get { return Cv.Height; }
        }

        /// <summary>
        /// A new bitmap of the pixels on each call; the caller disposes it.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                using (var stream = new MemoryStream(Cv.ToBytes(".bmp")))
                using (var image = new Bitmap(stream))
                {
                    return new Bitmap(image);
                }
            }
        }

        /// <summary>
        /// A copy of the pixels with TColor's channels: Gray one, Bgr three.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>()
        {
            int channels = typeof(TColor) == typeof(Structure.Gray) ? 1 : 3;
            var image = new OpenCvSharp.Mat();
            if (Cv.Channels() == channels)
                Cv.CopyTo(image);
            else
                Cv2.CvtColor(Cv, image, channels == 1 ? ColorConversionCodes.BGR2GRAY : ColorConversionCodes.GRAY2BGR);
            return new Image<TColor, TDepth>(image);
        }
    }

    public class Image<TColor, TDepth>
    {
        internal readonly OpenCvSharp.Mat Cv;

        internal Image(OpenCvSharp.Mat cv)
        {
            Cv = cv;
        }

        /// <summary>
        /// The pixels, shared with this image.
        /// </summary>
        public Mat Mat
        {
            get { return new Mat(Cv); }
        }

        public Image<TColor, TDepth> Resize(int width, int height, CvEnum.Inter interpolationType)
        {
            var resized = new OpenCvSharp.Mat();
            Cv2.Resize(Cv, resized, new OpenCvSharp.Size(width, height), 0, 0, (InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(resized);
        }
    }
}
