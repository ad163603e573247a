// Stand-in for Emgu CV's Structure: the colour types and the scalar SpeedEstim uses.
namespace Emgu.CV.Structure
{
    public struct Bgr
    {
    }

    public struct Gray
    {
    }

    public struct MCvScalar
    {
        internal readonly OpenCvSharp.Scalar Scalar;

        public MCvScalar(double v0, double v1, double v2)
        {
            Scalar = new OpenCvSharp.Scalar(v0, v1, v2);
        }
    }
}
