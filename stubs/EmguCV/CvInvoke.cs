// Stand-in for Emgu CV's CvInvoke: only the lookup-table call, in the two forms that the
// background correction module uses.
using System;
using System.Runtime.InteropServices;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>
        /// Maps every pixel of src through the 256-entry table lut[value, 0] into dst.
        /// </summary>
        public static void cvLUT(Image<Gray, byte> src, Image<Gray, byte> dst, Matrix<byte> lut)
        {
            dst.SetFromLut(src, lut.Data);
        }

        public static void cvLUT(Image<Gray, byte> src, Image<Gray, byte> dst, IntPtr lut)
        {
            cvLUT(src, dst, (Matrix<byte>)GCHandle.FromIntPtr(lut).Target);
        }
    }
}
