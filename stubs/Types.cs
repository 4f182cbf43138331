// Stand-in for the camera SDK and the camera: the types the viewer uses, with no others.
using System;

namespace Videology
{
    /// <summary>
    /// Receives one frame: the callback's context, the pixels, their byte count and the frame size.
    /// </summary>
    public delegate void BufferDelegate(int context, IntPtr data, int size, int width, int height);

    public enum PixelFormat
    {
        RGB24
    }

    public enum CameraMode
    {
        Continuous
    }

    public struct Range
    {
        public int Lower;
        public int Upper;
    }

    public struct RangeF
    {
        public double Lower;
        public double Upper;
    }
}
