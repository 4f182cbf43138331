// Stand-in for the camera SDK and the camera: a simulated camera with the members the viewer
// calls. It keeps what it is told and delivers computed frames from a thread of its own.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace Videology
{
    public class Camera
    {
        /// <summary>
        /// Message number of filter graph events, in the WM_APP range.
        /// </summary>
        public const int WM_FGEVENTS = 0x8000 + 1;

        public Range GainRange { get { return new Range { Lower = 0, Upper = 255 }; } }
        public Range BrightnessRange { get { return new Range { Lower = 0, Upper = 255 }; } }
        public Range ContrastRange { get { return new Range { Lower = 0, Upper = 255 }; } }
        public RangeF GammaRange { get { return new RangeF { Lower = 0.5, Upper = 2.0 }; } }

        public int Gain { get { return gain; } set { RequireOpen(); gain = value; } }
        public int Brightness { get { return brightness; } set { RequireOpen(); brightness = value; } }
        public int Contrast { get { return contrast; } set { RequireOpen(); contrast = value; } }
        public double Gamma { get { return gamma; } set { RequireOpen(); gamma = value; } }
        public int Exposure = 60;
        public int FrameRate = 30;
        public IntPtr WindowParent;

        public bool IsVideology { get { return true; } }

        public int Count { get; private set; }

        private int gain = 100;
        private int brightness = 128;
        private int contrast = 128;
        private double gamma = 1.0;
        private readonly object sync = new object();
        private int opened = -1;
        private Size frameSize = new Size(640, 480);
        private Rectangle roi = new Rectangle(0, 0, 640, 480);
        private bool mirror;
        private bool flip;
        private BufferDelegate frameCallback;
        private int frameContext;
        private BufferDelegate snapCallback;
        private int snapContext;
        private volatile bool snapPending;
        private volatile bool running;
        private Thread thread;

        /// <summary>
        /// Counts the simulated cameras: SIMULATED_CAMERAS of them, 1 when it is unset.
        /// </summary>
        public void Enumerate()
        {
            Count = Simulated();
        }

        public string GetName(int i)
        {
            return string.Format("Simulated camera {0}", i + 1);
        }

        /// <summary>
        /// Throws when no simulated camera stands at the index now, as for an unplugged camera.
        /// </summary>
        public void Open(int i)
        {
            if (i < 0 || i >= Simulated())
            {
                throw new ArgumentOutOfRangeException("i", "No camera at this index.");
            }
            opened = i;
        }

        /// <summary>
        /// A closed camera takes no picture settings and does not start.
        /// </summary>
        private void RequireOpen()
        {
            if (opened < 0)
            {
                throw new InvalidOperationException("No camera is open.");
            }
        }

        private static int Simulated()
        {
            string s = Environment.GetEnvironmentVariable("SIMULATED_CAMERAS");
            return string.IsNullOrEmpty(s) ? 1 : int.Parse(s);
        }

        public void Close()
        {
            opened = -1;
        }

        public void SetCallback(PixelFormat format, BufferDelegate callback, IntPtr context)
        {
            frameCallback = callback;
            frameContext = context.ToInt32();
        }

        public void SetSnapCallback(BufferDelegate callback, IntPtr context)
        {
            snapCallback = callback;
            snapContext = context.ToInt32();
        }

        /// <summary>
        /// The next frame also goes to the snapshot callback.
        /// </summary>
        public void Trigger(IntPtr context)
        {
            snapPending = true;
        }

        public void SetFrameSize(Size size)
        {
            lock (sync)
            {
                frameSize = size;
                roi = new Rectangle(Point.Empty, size);
            }
        }

        /// <summary>
        /// The region is clipped to the frame.
        /// </summary>
        public void SetROI(Rectangle rc)
        {
            lock (sync)
            {
                rc.Intersect(new Rectangle(Point.Empty, frameSize));
                if (rc.Width <= 0 || rc.Height <= 0)
                {
                    throw new ArgumentException("The region lies outside the frame.");
                }
                roi = rc;
            }
        }

        public void SetMirror(bool on)
        {
            lock (sync) { mirror = on; }
        }

        public void SetFlip(bool on)
        {
            lock (sync) { flip = on; }
        }

        public void Start(CameraMode mode)
        {
            RequireOpen();
            running = true;
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Returns when no callback is running.
        /// </summary>
        public void Stop()
        {
            running = false;
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        private void Run()
        {
            while (running)
            {
                Thread.Sleep(1000 / Math.Max(1, FrameRate));
                if (running)
                {
                    Deliver();
                }
            }
        }

        /// <summary>
        /// One RGB24 frame of the region, bottom-up, rows of width*3 bytes in B, G, R order: red
        /// rises left to right and green top to bottom across the whole frame, reversed by
        /// mirror and flip.
        /// </summary>
        private void Deliver()
        {
            Rectangle rc;
            Size frame;
            bool mirrored, flipped;
            lock (sync)
            {
                rc = roi;
                frame = frameSize;
                mirrored = mirror;
                flipped = flip;
            }

            byte[] pixels = new byte[rc.Width * rc.Height * 3];
            for (int y = 0; y < rc.Height; y++)
            {
                int fy = flipped ? frame.Height - 1 - (rc.Y + y) : rc.Y + y;
                byte green = (byte)(fy * 255 / Math.Max(1, frame.Height - 1));
                int row = (rc.Height - 1 - y) * rc.Width * 3;
                for (int x = 0; x < rc.Width; x++)
                {
                    int fx = mirrored ? frame.Width - 1 - (rc.X + x) : rc.X + x;
                    int i = row + x * 3;
                    pixels[i + 1] = green;
                    pixels[i + 2] = (byte)(fx * 255 / Math.Max(1, frame.Width - 1));
                }
            }

            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                IntPtr data = pin.AddrOfPinnedObject();
                if (frameCallback != null)
                {
                    frameCallback(frameContext, data, pixels.Length, rc.Width, rc.Height);
                }
                if (snapPending && snapCallback != null)
                {
                    snapPending = false;
                    snapCallback(snapContext, data, pixels.Length, rc.Width, rc.Height);
                }
            }
            finally
            {
                pin.Free();
            }
        }
    }
}
