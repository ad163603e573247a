// Stand-in for Emgu CV's VideoSurveillance: background subtraction over OpenCvSharp's MOG2.
namespace Emgu.CV.VideoSurveillance
{
    /// <summary>
    /// The base wraps an OpenCvSharp subtractor, which BackgroundSubtractorMOG2 creates from its
    /// arguments, and Apply forwards to it.
    /// </summary>
    public abstract class BackgroundSubtractor
    {
        private readonly OpenCvSharp.BackgroundSubtractor _subtractor;

        internal BackgroundSubtractor(OpenCvSharp.BackgroundSubtractor subtractor)
        {
            _subtractor = subtractor;
        }

        public void Apply(Mat image, Mat fgMask, double learningRate)
        {
            _subtractor.Apply(image.Cv, fgMask.Cv, learningRate);
        }
    }

    public class BackgroundSubtractorMOG2 : BackgroundSubtractor
    {
        public BackgroundSubtractorMOG2(int history, double varThreshold, bool shadowDetection)
            : base(OpenCvSharp.BackgroundSubtractorMOG2.Create(history, varThreshold, shadowDetection))
        {
        }
    }
}
