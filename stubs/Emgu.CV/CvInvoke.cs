// Stand-in for Emgu CV's CvInvoke: the calls SpeedEstim makes, handed on to OpenCvSharp's Cv2.
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// Each call converts System.Drawing and Emgu arguments to OpenCvSharp types and forwards them
    /// to Cv2.
    /// </summary>
    public static class CvInvoke
    {
        public static void GaussianBlur(Mat src, Mat dst, System.Drawing.Size ksize, double sigmaX)
        {
            Cv2.GaussianBlur(src.Cv, dst.Cv, new OpenCvSharp.Size(ksize.Width, ksize.Height), sigmaX);
        }

        public static void Rectangle(Mat img, System.Drawing.Rectangle rect, MCvScalar color, int thickness, LineType lineType)
        {
            Cv2.Rectangle(img.Cv, new Rect(rect.X, rect.Y, rect.Width, rect.Height), color.Scalar, thickness, (LineTypes)lineType);
        }

        public static void PutText(Mat img, string text, System.Drawing.Point org, FontFace fontFace, double fontScale, MCvScalar color)
        {
            Cv2.PutText(img.Cv, text, new OpenCvSharp.Point(org.X, org.Y), (HersheyFonts)fontFace, fontScale, color.Scalar);
        }
    }
}
