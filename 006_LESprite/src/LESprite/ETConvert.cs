/*
 * Loads image files into GDI+ bitmaps, either whole or as a rectangular region, and builds white
 * fallback bitmaps. For a whole file, a path containing neither ".tga" nor ".dds" goes to
 * Bitmap.FromFile. Every other case, including every region request, is decoded through Direct3D:
 * a never-shown Form and a short-lived device are created, the file is loaded as an A8R8G8B8
 * system-memory texture, its top surface is locked, and each 32-bit pixel is copied with SetPixel.
 * The texture, form and device are disposed in finally blocks before returning, so only the bitmap
 * outlives a call. A missing file shows a dialog, limited through the shared lastMsg field, and
 * returns the 1x1 white bitmap. The two region methods serialize on the static key object, and the
 * region FileToBitmap first calls the whole-file FileToBitmap to learn the image size.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace LESprite
{
    public class ETConvert
    {
        /// <summary>
        /// Path of the last missing file reported, shared by all three loaders, so only a repeat of
        /// the same path in a row stays silent. Example: missing paths requested as a, a, b, a show
        /// the dialog three times and skip only the second a, even when the calls go to different
        /// loaders.
        /// </summary>
        private static string lastMsg = "";
        
        /// <summary>
        /// Returns a new 1x1 white 32bpp ARGB bitmap that the caller owns. It is the result for a
        /// missing file no matter what size or region was asked for.
        /// </summary>
        public static Bitmap Blank()
        {
            Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format32bppArgb);            
            bmp.SetPixel(0, 0, Color.White);
            GC.Collect();

            return bmp;
        }
        /// <summary>
        /// Returns a new _width x _height ARGB bitmap with every pixel set to white. A width or
        /// height of zero or less makes the Bitmap constructor throw ArgumentException.
        /// </summary>
        public static Bitmap Blank(int _width, int _height)
        {
            Bitmap bmp = null;
            Microsoft.DirectX.Direct3D.Device device;
            Form form = new Form();
            // Capabilities are queried for the default adapter's hardware device before any device
            // exists, so the creation flags below can match what the adapter supports.
            int adapter = Microsoft.DirectX.Direct3D.Manager.Adapters.Default.Adapter;
            Microsoft.DirectX.Direct3D.Caps caps = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware);

            Microsoft.DirectX.Direct3D.CreateFlags flags;
            // Device creation with HardwareVertexProcessing fails on an adapter without hardware
            // transform and lighting, hence the software fallback.
            if (caps.DeviceCaps.SupportsHardwareTransformAndLight)
            {
                flags = Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                flags = Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing;
            }

            // PureDevice is only valid together with hardware vertex processing, so it is added
            // only when that flag was chosen.
            if (caps.DeviceCaps.SupportsPureDevice && flags == Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing)
            {
                flags |= Microsoft.DirectX.Direct3D.CreateFlags.PureDevice;
            }

            Microsoft.DirectX.Direct3D.PresentParameters pp = new Microsoft.DirectX.Direct3D.PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
            device = new Microsoft.DirectX.Direct3D.Device(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware, form, flags, pp);
            if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyAnisotropic)
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyLinear)
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyPoint)
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
            }
            else
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
            }

            if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyAnisotropic)
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyLinear)
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyPoint)
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
            }
            else
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
            }

            bmp = new Bitmap(_width, _height, PixelFormat.Format32bppArgb);
            // Fills column by column with one SetPixel call per pixel, so the cost grows with
            // width times height.
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    bmp.SetPixel(x, y, Color.White);
                }
            }

            // The form and the device are disposed here, and only the bitmap is handed to the
            // caller.
            form.Dispose();
            device.Dispose();
            return bmp;
        }

        /// <summary>
        /// Loads a whole image file. A missing file produces the dialog (subject to lastMsg) and
        /// the 1x1 white bitmap instead of an exception. The extension test lower-cases the whole
        /// path and uses Contains, so ".tga" or ".dds" anywhere counts. Example: "C:\img.dds\a.png"
        /// goes through Direct3D, while "a.TGA" is caught case-insensitively.
        /// </summary>
        public static Bitmap FileToBitmap(string filename_with_path)
        {
            if (File.Exists(filename_with_path) == false)
            {
                if (lastMsg != filename_with_path)
                {
                    MessageBox.Show("Texture ["+filename_with_path+ "] is missing. Replace file or update object to a other image file.");
                    lastMsg = filename_with_path;
                }
                return Blank();
            }
            if (filename_with_path.ToLowerInvariant().Contains(".tga") == false && filename_with_path.ToLowerInvariant().Contains(".dds") == false)
            {
                // GDI+ keeps the file open for as long as the returned image lives. A file GDI+
                // cannot decode throws OutOfMemoryException, and a non-bitmap image such as a
                // metafile fails the cast.
                return (Bitmap)Bitmap.FromFile(filename_with_path);
            }

            Bitmap bmp = null;
            Microsoft.DirectX.Direct3D.Device device;
            // The form is never shown. It only supplies the window the device is created for.
            Form form = new Form();
            int adapter = Microsoft.DirectX.Direct3D.Manager.Adapters.Default.Adapter;
            Microsoft.DirectX.Direct3D.Caps caps = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware);

            Microsoft.DirectX.Direct3D.CreateFlags flags;
            if (caps.DeviceCaps.SupportsHardwareTransformAndLight)
            {
                flags = Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                flags = Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing;
            }

            if (caps.DeviceCaps.SupportsPureDevice && flags == Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing)
            {
                flags |= Microsoft.DirectX.Direct3D.CreateFlags.PureDevice;
            }

            // Windowed mode with the Discard swap effect lets the device attach to the hidden
            // form. The device serves only as the context the texture loader needs and never
            // presents anything.
            Microsoft.DirectX.Direct3D.PresentParameters pp = new Microsoft.DirectX.Direct3D.PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
            device = new Microsoft.DirectX.Direct3D.Device(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware, form, flags, pp);
            // Each sampler filter falls back from anisotropic to linear to point to none, taking
            // the best mode the device reports for minification and then for magnification.
            if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyAnisotropic)
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyLinear)
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyPoint)
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
            }
            else
            {
                device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
            }

            if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyAnisotropic)
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyLinear)
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
            }
            else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyPoint)
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
            }
            else
            {
                device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
            }

            Microsoft.DirectX.Direct3D.Texture t = null;
            try
            {
                // The size is read from the file header, since 0 would round it up to a power of
                // two. Format A8R8G8B8 makes each pixel exactly one 32-bit int that Color.FromArgb
                // reads directly. SystemMemory pool allows the surface to be locked for CPU reading.
                Microsoft.DirectX.Direct3D.ImageInformation imageInformation = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromFile(filename_with_path);
                // Point filtering with a size equal to the source copies texels unchanged. The
                // trailing 0 turns color keying off for this whole-file load.
                t = Microsoft.DirectX.Direct3D.TextureLoader.FromFile(device, filename_with_path, imageInformation.Width, imageInformation.Height, 1, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Format.A8R8G8B8, Microsoft.DirectX.Direct3D.Pool.SystemMemory, Microsoft.DirectX.Direct3D.Filter.Point, Microsoft.DirectX.Direct3D.Filter.Point, 0);
                // Level 0 is the only mip level, since one level was requested.
                using (Microsoft.DirectX.Direct3D.Surface s = t.GetSurfaceLevel(0))
                {                
                    int pitch = 0;                
                    // The last argument is the element count of the returned int array. It is
                    // first sized as if rows had no padding.
                    Array data = s.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, out pitch, s.Description.Width * s.Description.Height);
                    // Padded rows hold pitch/4 ints each, so the array is locked again to hold them.
                    if (pitch / 4 > s.Description.Width)
                    {
                        s.UnlockRectangle();
                        data = s.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, out pitch, pitch / 4 * s.Description.Height);
                    }
                    bmp = new Bitmap(s.Description.Width, s.Description.Height, PixelFormat.Format32bppArgb);
                    // Walks columns in the outer loop. Each source int is written to the same (x,
                    // y) in the bitmap, so the bitmap holds its own copy of the pixels once the
                    // surface is unlocked.
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        for (int y = 0; y < bmp.Height; y++)
                        {
                            // Rows are pitch/4 ints apart. Example: width 30 and pitch 128 give 32
                            // ints per row, so pixel (5, 2) is element 2*32+5 = 69, and the two
                            // padding ints at the end of each row are never read.
                            int color = (int)data.GetValue((y * (pitch / 4) + x));
                            bmp.SetPixel(x, y, Color.FromArgb(color));
                        }
                    }
                    // Unlocked before the using block disposes the surface.
                    s.UnlockRectangle();
                }
            }
            finally
            {
                // Released also when the load or the lock throws.
                if (t != null) t.Dispose();
                form.Dispose();
                device.Dispose();
            }

            GC.Collect();
            return bmp;
        }

        /// <summary>
        /// Same as the six-argument overload with color key 0, which the texture loader treats as
        /// no color keying.
        /// </summary>
        public static Image FileToImage(string filename_with_path, int _x, int _y, int _width, int _height)
        {           
            return FileToImage(filename_with_path,_x,_y,_width,_height, 0);
        }
        /// <summary>
        /// Copies the _width x _height region starting at source pixel (_x, _y) into a new bitmap.
        /// Every file type, including ones GDI+ could read, is decoded through Direct3D here.
        /// _colorKey is an A8R8G8B8 value: texels equal to it become transparent black (0) during
        /// the load.
        /// </summary>
        public static Image FileToImage(string filename_with_path, int _x, int _y, int _width, int _height, int _colorKey)
        {
            // Shares the static key with the region FileToBitmap, so only one of these two methods
            // runs its device work at a time. The whole-file FileToBitmap takes no lock.
            lock (key)
            {



                if (File.Exists(filename_with_path) == false)
                {
                    if (lastMsg != filename_with_path)
                    {
                        MessageBox.Show("Texture [" + filename_with_path + "] is missing. Replace file or update object to a other image file.");
                        lastMsg = filename_with_path;
                    }
                    // Leaving the lock block by return releases the lock. The result is 1x1
                    // however large the requested region was.
                    return Blank();
                }


                Bitmap bmp = null;
                Microsoft.DirectX.Direct3D.Device device;
                Form form = new Form();
                int adapter = Microsoft.DirectX.Direct3D.Manager.Adapters.Default.Adapter;
                Microsoft.DirectX.Direct3D.Caps caps = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware);

                Microsoft.DirectX.Direct3D.CreateFlags flags;
                if (caps.DeviceCaps.SupportsHardwareTransformAndLight)
                {
                    flags = Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing;
                }
                else
                {
                    flags = Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing;
                }

                if (caps.DeviceCaps.SupportsPureDevice && flags == Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing)
                {
                    flags |= Microsoft.DirectX.Direct3D.CreateFlags.PureDevice;
                }

                Microsoft.DirectX.Direct3D.PresentParameters pp = new Microsoft.DirectX.Direct3D.PresentParameters();
                pp.Windowed = true;
                pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
                device = new Microsoft.DirectX.Direct3D.Device(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware, form, flags, pp);
                if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyAnisotropic)
                {
                    device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
                }
                else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyLinear)
                {
                    device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
                }
                else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyPoint)
                {
                    device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
                }
                else
                {
                    device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
                }

                if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyAnisotropic)
                {
                    device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
                }
                else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyLinear)
                {
                    device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
                }
                else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyPoint)
                {
                    device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
                }
                else
                {
                    device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
                }
                Microsoft.DirectX.Direct3D.Texture t = null;
                try
                {
                    Microsoft.DirectX.Direct3D.ImageInformation imageInformation = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromFile(filename_with_path);


                    // Loading at the header's width and height keeps texel coordinates equal to
                    // file pixel coordinates, so _x and _y address the image as stored.
                    t = Microsoft.DirectX.Direct3D.TextureLoader.FromFile(device, filename_with_path, imageInformation.Width, imageInformation.Height, 1, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Format.A8R8G8B8, Microsoft.DirectX.Direct3D.Pool.SystemMemory, Microsoft.DirectX.Direct3D.Filter.Point, Microsoft.DirectX.Direct3D.Filter.Point, _colorKey);
                    using (Microsoft.DirectX.Direct3D.Surface s = t.GetSurfaceLevel(0))
                    {
                        int pitch = 0;
                        Array data = s.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, out pitch, s.Description.Width * s.Description.Height);
                        // Padded rows hold pitch/4 ints each, so the array is locked again to hold them.
                        if (pitch / 4 > s.Description.Width)
                        {
                            s.UnlockRectangle();
                            data = s.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, out pitch, pitch / 4 * s.Description.Height);
                        }
                        // Sized by the requested region, not by the image. A zero or negative size
                        // throws from the Bitmap constructor, after the device exists, and the
                        // finally below still disposes it.
                        bmp = new Bitmap(_width, _height, PixelFormat.Format32bppArgb);
                        // x2 and y2 are source coordinates, and subtracting _x and _y gives the
                        // target pixel. Example: _x=16, _y=8 and a 4x4 region copy source (16..19,
                        // 8..11) into (0..3, 0..3).
                        for (int x2 = _x; x2 < bmp.Width + _x; x2++)
                        {
                            for (int y2 = _y; y2 < bmp.Height + _y; y2++)
                            {
                                // A region reaching past the locked array makes GetValue throw
                                // IndexOutOfRangeException. Nothing in this method catches it, so
                                // the exception reaches the caller after the finally runs and the
                                // lock is released.
                                int color = (int)data.GetValue((y2 * (pitch / 4) + x2));
                                bmp.SetPixel(x2 - _x, y2 - _y, Color.FromArgb(color));
                            }
                        }
                        s.UnlockRectangle();
                    }
                }
                finally
                {
                    // Released also when the load or the lock throws.
                    if (t != null) t.Dispose();
                    t = null;
                    form.Dispose();
                    form = null;
                    device.Dispose();
                    device = null;
                }
                GC.Collect();
                return bmp;
            }

        }
        /// <summary>
        /// Copies a region like FileToImage but without a color key. The sign of _width and _height
        /// picks the reading direction, which mirrors the result. A zero width or height returns
        /// null before any work. A missing file returns the 1x1 white bitmap, and any exception
        /// inside the outer try, including a failed load, ends in null.
        /// </summary>
        public static Bitmap FileToBitmap(string filename_with_path, int _x, int _y, int _width, int _height)
        {
            if (_width == 0)
                return null;

            if (_height == 0)
                return null;

            

            try
            {
                // The lock is taken inside the try, so an exception anywhere in the locked block
                // releases the lock and turns into the null at the end.
                lock (key)
                {



                    if (File.Exists(filename_with_path) == false)
                    {
                        if (lastMsg != filename_with_path)
                        {
                            MessageBox.Show("Texture [" + filename_with_path + "] is missing. Replace file or update object to a other image file.");
                            lastMsg = filename_with_path;

                        }

                        return Blank();
                    }


                    Bitmap bmp = null;
                    Microsoft.DirectX.Direct3D.Device device;
                    Form form = new Form();
                    int adapter = Microsoft.DirectX.Direct3D.Manager.Adapters.Default.Adapter;
                    Microsoft.DirectX.Direct3D.Caps caps = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware);

                    Microsoft.DirectX.Direct3D.CreateFlags flags;
                    if (caps.DeviceCaps.SupportsHardwareTransformAndLight)
                    {
                        flags = Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing;
                    }
                    else
                    {
                        flags = Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing;
                    }

                    if (caps.DeviceCaps.SupportsPureDevice && flags == Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing)
                    {
                        flags |= Microsoft.DirectX.Direct3D.CreateFlags.PureDevice;
                    }

                    Microsoft.DirectX.Direct3D.PresentParameters pp = new Microsoft.DirectX.Direct3D.PresentParameters();
                    pp.Windowed = true;
                    pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
                    device = new Microsoft.DirectX.Direct3D.Device(adapter, Microsoft.DirectX.Direct3D.DeviceType.Hardware, form, flags, pp);
                    if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyAnisotropic)
                    {
                        device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
                    }
                    else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyLinear)
                    {
                        device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
                    }
                    else if (device.DeviceCaps.TextureFilterCaps.SupportsMinifyPoint)
                    {
                        device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
                    }
                    else
                    {
                        device.SamplerState[0].MinFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
                    }

                    if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyAnisotropic)
                    {
                        device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Anisotropic;
                    }
                    else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyLinear)
                    {
                        device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Linear;
                    }
                    else if (device.DeviceCaps.TextureFilterCaps.SupportsMagnifyPoint)
                    {
                        device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.Point;
                    }
                    else
                    {
                        device.SamplerState[0].MagFilter = Microsoft.DirectX.Direct3D.TextureFilter.None;
                    }

                    Microsoft.DirectX.Direct3D.Texture t = null;
                    try
                    {
                        // Only the image size is used. The whole file is decoded through
                        // FileToBitmap first, by GDI+ or by a second Direct3D device for .tga/.dds
                        // paths, so the texture below loads at the image's real size.
                        Image image =  FileToBitmap(filename_with_path);
                        t = Microsoft.DirectX.Direct3D.TextureLoader.FromFile(device, filename_with_path, image.Size.Width, image.Size.Height, 1, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Format.A8R8G8B8, Microsoft.DirectX.Direct3D.Pool.SystemMemory, Microsoft.DirectX.Direct3D.Filter.Point, Microsoft.DirectX.Direct3D.Filter.Point, 0);

                        // Disposed once the texture has been loaded, since only its size was
                        // needed.
                        image.Dispose();
                        image = null;

                        using (Microsoft.DirectX.Direct3D.Surface s = t.GetSurfaceLevel(0))
                        {
                            int pitch = 0;
                            Array data = s.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, out pitch, s.Description.Width * s.Description.Height);
                            // Padded rows hold pitch/4 ints each, so the array is locked again to hold them.
                            if (pitch / 4 > s.Description.Width)
                            {
                                s.UnlockRectangle();
                                data = s.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, out pitch, pitch / 4 * s.Description.Height);
                            }
                            // Math.Abs is used because the sign only selects the direction.
                            // Example: _width=-3 and _height=2 give a 3x2 bitmap.
                            bmp = new Bitmap(Math.Abs(_width), Math.Abs(_height), PixelFormat.Format32bppArgb);
                            // Any exception from the copy, such as an index past the locked array,
                            // is swallowed by the empty catch that follows. The pixels copied so
                            // far stay, the rest keep the new bitmap's initial value, and the
                            // surface is still unlocked afterwards.
                            try
                            {
                                // The four branches cover each sign combination. A negative size
                                // walks the source backwards from (_x, _y) and writes the target
                                // forwards from 0, flipping that axis.
                                if (_width >= 0 && _height >= 0)
                                {
                                    for (int x2 = _x; x2 < _x + _width; x2++)
                                    {
                                        for (int y2 = _y; y2 < _y + _height; y2++)
                                        {
                                            int color = (int)data.GetValue((y2 * (pitch / 4) + x2));
                                            bmp.SetPixel(x2 - _x, y2 - _y, Color.FromArgb(color));
                                        }
                                    }
                                }
                                else if (_width < 0 && _height >= 0)
                                {
                                    // Example: _x=10 and _width=-3 make x2 take 10, 9, 8, written
                                    // to columns 0, 1, 2. Source column 10 lands at the left edge,
                                    // so the strip is mirrored horizontally.
                                    for (int x2 = _x; x2 > _x + _width; x2--)
                                    {
                                        for (int y2 = _y; y2 < _y + _height; y2++)
                                        {

                                            int color = (int)data.GetValue((y2 * (pitch / 4) + x2));
                                            bmp.SetPixel(_x - x2, y2 - _y, Color.FromArgb(color));
                                        }
                                    }
                                }
                                else if (_width >= 0 && _height < 0)
                                {

                                    // Rows form the outer loop here. Example: _y=20 and _height=-2
                                    // read rows 20 and 19 into target rows 0 and 1, a vertical
                                    // flip.
                                    for (int y2 = _y; y2 > _y + _height; y2--)
                                    {
                                        for (int x2 = _x; x2 < _x + _width; x2++)
                                        {
                                            int color = (int)data.GetValue((y2 * (pitch / 4) + x2));
                                            bmp.SetPixel(x2 - _x, _y - y2, Color.FromArgb(color));
                                        }
                                    }
                                }
                                else if (_width < 0 && _height < 0)
                                {

                                    // Both axes reversed amount to a 180-degree turn. Example:
                                    // _x=_y=3 with -2 x -2 puts source (3,3) at (0,0) and source
                                    // (2,2) at (1,1).
                                    for (int x2 = _x; x2 > _x + _width; x2--)
                                    {
                                        for (int y2 = _y; y2 > _y + _height; y2--)
                                        {
                                            int color = (int)data.GetValue((y2 * (pitch / 4) + x2));
                                            bmp.SetPixel(_x - x2, _y - y2, Color.FromArgb(color));
                                        }
                                    }
                                }
                            }
                            catch { }
                            s.UnlockRectangle();
                        }
                    }
                    finally
                    {
                        // Released also when the load or the lock throws.
                        if (t != null) t.Dispose();
                        t = null;

                        form.Dispose();
                        form = null;
                        device.Dispose();
                        device = null;
                    }
                    GC.Collect();
                    return bmp;
                }
            }
            catch (System.Exception)
            {
                
            }
            // Reached only through the outer catch. Callers get null here as well as for a zero
            // width or height.
            return null;
        }
        /// <summary>
        /// Unpacks the rectangle. A negative Width or Height keeps its mirroring meaning in the int
        /// overload.
        /// </summary>
        public static Bitmap FileToBitmap(string filename_with_path, Rectangle _rect)
        {
            return FileToBitmap(filename_with_path, _rect.X, _rect.Y, _rect.Width, _rect.Height);
        }

        /// <summary>
        /// The static object the two region methods lock on. Its text has no other use.
        /// </summary>
        static string key = "dfsdsfdaaa";
    }
}
