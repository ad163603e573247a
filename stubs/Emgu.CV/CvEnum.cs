// Stand-in for Emgu CV's CvEnum: the values SpeedEstim uses, with OpenCV's numbers.
namespace Emgu.CV.CvEnum
{
    public enum Inter
    {
        Cubic = 2
    }

    public enum LineType
    {
        EightConnected = 8
    }

    public enum FontFace
    {
        HersheyPlain = 1
    }
}
