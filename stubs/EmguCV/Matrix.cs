// Stand-in for Emgu CV's Matrix: holds a managed array; Ptr is a handle by which
// CvInvoke.cvLUT finds the matrix again while it is not disposed.
using System;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    public class Matrix<TDepth> : IDisposable where TDepth : new()
    {
        private GCHandle handle;

        public Matrix(TDepth[,] data)
        {
            Data = data;
            handle = GCHandle.Alloc(this);
        }

        public TDepth[,] Data { get; private set; }

        public IntPtr Ptr
        {
            get { return GCHandle.ToIntPtr(handle); }
        }

        public void Dispose()
        {
            if (handle.IsAllocated)
                handle.Free();
        }
    }
}
