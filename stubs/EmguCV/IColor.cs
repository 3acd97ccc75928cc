// Stand-in for Emgu CV's IColor, the colour type parameter of Image.
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>
    /// A colour of Dimension channels, kept in the first channels of an MCvScalar.
    /// </summary>
    public interface IColor
    {
        int Dimension { get; }

        MCvScalar MCvScalar { get; set; }
    }
}
