// Stand-in for the frame calls of Managed DirectX 9's Direct3D device (Clear, BeginScene, EndScene,
// Present, GetBackBuffer), its error types and SurfaceLoader.Save. Nothing is drawn: the
// device counts its frames, and its back buffer holds the last clear colour.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }

    public enum BackBufferType { Mono = 0, Left = 1, Right = 2 }

    public enum ImageFileFormat { Bmp = 0, Jpg = 1, Png = 3 }

    /// <summary>An error reported by the device or its helpers.</summary>
    public class Direct3DXException : Exception
    {
        public Direct3DXException(string message) : base(message) { }
    }

    /// <summary>A call made in the wrong state, such as EndScene without BeginScene.</summary>
    public class InvalidCallException : Direct3DXException
    {
        public InvalidCallException(string message) : base(message) { }
    }

    public partial class Device
    {
        Color clearColor = Color.Black;

        /// <summary>True between BeginScene and EndScene.</summary>
        public bool InScene { get; private set; }
        /// <summary>How many times Clear was called.</summary>
        public int ClearCount { get; private set; }
        /// <summary>How many scenes were ended.</summary>
        public int SceneCount { get; private set; }
        /// <summary>How many frames were presented.</summary>
        public int PresentCount { get; private set; }
        public ClearFlags LastClearFlags { get; private set; }
        public Color LastClearColor { get { return clearColor; } }

        void CheckAlive(string call)
        {
            if (Disposed)
                throw new InvalidCallException(call + " was called on a disposed device.");
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            CheckAlive("Clear");
            if ((flags & ClearFlags.Target) != 0)
                clearColor = color;
            LastClearFlags = flags;
            ClearCount++;
        }

        public void BeginScene()
        {
            CheckAlive("BeginScene");
            if (InScene)
                throw new InvalidCallException("BeginScene was called inside a scene.");
            InScene = true;
        }

        public void EndScene()
        {
            CheckAlive("EndScene");
            if (!InScene)
                throw new InvalidCallException("EndScene was called without BeginScene.");
            InScene = false;
            SceneCount++;
        }

        public void Present()
        {
            CheckAlive("Present");
            if (InScene)
                throw new InvalidCallException("Present was called inside a scene.");
            PresentCount++;
        }

        /// <summary>
        /// The back buffer's size: the presentation size, or the render window's client area when
        /// that is 0, as for a windowed device.
        /// </summary>
        Size BackBufferSize()
        {
            int width = PresentationParameters.BackBufferWidth, height = PresentationParameters.BackBufferHeight;
            if (width <= 0) width = RenderWindow != null ? RenderWindow.ClientSize.Width : 0;
            if (height <= 0) height = RenderWindow != null ? RenderWindow.ClientSize.Height : 0;
            return new Size(Math.Max(width, 1), Math.Max(height, 1));
        }

        /// <summary>A copy of the one back buffer: since nothing is drawn, it is filled with the last clear colour.</summary>
        public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType backBufferType)
        {
            CheckAlive("GetBackBuffer");
            if (swapChain != 0 || backBuffer != 0)
                throw new InvalidCallException("There is one swap chain with one back buffer.");
            Size size = BackBufferSize();
            Texture buffer = new Texture(this, size.Width, size.Height);
            int argb = clearColor.ToArgb();
            for (int i = 0; i < buffer.Pixels.Length; i++)
                buffer.Pixels[i] = argb;
            return buffer.GetSurfaceLevel(0);
        }
    }

    public static class SurfaceLoader
    {
        /// <summary>Writes the surface's pixels to an image file.</summary>
        public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface)
        {
            ImageFormat format;
            switch (destFormat)
            {
                case ImageFileFormat.Bmp: format = ImageFormat.Bmp; break;
                case ImageFileFormat.Jpg: format = ImageFormat.Jpeg; break;
                case ImageFileFormat.Png: format = ImageFormat.Png; break;
                default: throw new Direct3DXException("Unknown image file format " + destFormat + ".");
            }

            SurfaceDescription description = srcSurface.Description;
            int pitch;
            int[] pixels = (int[])srcSurface.LockRectangle(typeof(int), LockFlags.ReadOnly, out pitch);
            try
            {
                using (Bitmap image = new Bitmap(description.Width, description.Height, PixelFormat.Format32bppArgb))
                {
                    BitmapData data = image.LockBits(new Rectangle(0, 0, description.Width, description.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        for (int y = 0; y < description.Height; y++)
                            Marshal.Copy(pixels, y * description.Width, data.Scan0 + y * data.Stride, description.Width);
                    }
                    finally
                    {
                        image.UnlockBits(data);
                    }
                    image.Save(destFile, format);
                }
            }
            finally
            {
                srcSurface.UnlockRectangle();
            }
        }
    }
}
