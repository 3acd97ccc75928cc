// Stand-in for Emgu CV's colour structures (Emgu.CV.Structure), with only the members that the
// background correction module calls.
using System.Drawing;

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0, double v1, double v2, double v3)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public double[] ToArray()
        {
            return new[] { V0, V1, V2, V3 };
        }
    }

    public struct Bgr : IColor
    {
        public Bgr(Color color)
            : this()
        {
            Blue = color.B;
            Green = color.G;
            Red = color.R;
        }

        public double Blue { get; set; }

        public double Green { get; set; }

        public double Red { get; set; }

        public int Dimension { get { return 3; } }

        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(Blue, Green, Red, 0); }
            set
            {
                Blue = value.V0;
                Green = value.V1;
                Red = value.V2;
            }
        }
    }

    /// <summary>
    /// Hue (0-179, half of the degrees), lightness and saturation (0-255) of an 8-bit image.
    /// </summary>
    public struct Hls : IColor
    {
        public int Dimension { get { return 3; } }

        /// <summary>
        /// Hls here offers only MCvScalar, while Emgu CV's Hls also has a named property for each
        /// channel.
        /// </summary>
        public MCvScalar MCvScalar { get; set; }
    }

    public struct Gray : IColor
    {
        public double Intensity { get; set; }

        public int Dimension { get { return 1; } }

        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(Intensity, 0, 0, 0); }
            set { Intensity = value.V0; }
        }
    }
}
