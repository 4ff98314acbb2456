using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.DirectX.Direct3D;

namespace Common.UI
{
    /// <summary>A font the dialogs share: what it is, and its Direct3D font once a device exists.</summary>
    public class FontNode
    {
        public string FaceName;
        /// <summary>Height in pixels.</summary>
        public uint Height;
        public FontWeight Weight;
        public bool Italic;
        /// <summary>Null until the resource manager has a device.</summary>
        public Microsoft.DirectX.Direct3D.Font Font;
    }

    /// <summary>A texture the dialogs share: its file ("" for the built-in white one) and its texture on the device.</summary>
    public class TextureNode
    {
        public string FileName;
        /// <summary>Null until the resource manager has a device.</summary>
        public Texture Texture;
    }

    /// <summary>
    /// The fonts, textures, sprite batch and state block that every dialog draws with. It
    /// follows Engine.Framework: its device objects are made from the framework's device, let go
    /// on DeviceLost and made again on DeviceReset (or when the framework has a new device).
    /// Font node 0 (Arial) and texture node 0 (plain white) always exist.
    /// </summary>
    public sealed class DialogResourceManager
    {
        /// <summary>Side of the built-in white texture, in pixels.</summary>
        public const int BlankSize = 16;

        static readonly object instanceKey = new object();
        static DialogResourceManager instance;

        readonly object key = new object();
        readonly List<FontNode> fonts = new List<FontNode>();
        readonly List<TextureNode> textures = new List<TextureNode>();
        Framework hooked;
        Device device;
        Sprite sprite;
        StateBlock stateBlock;
        bool lost;

        DialogResourceManager()
        {
            AddFont("Arial", 16, FontWeight.Normal, false);
            textures.Add(new TextureNode { FileName = string.Empty });
        }

        public static DialogResourceManager GetGlobalInstance()
        {
            lock (instanceKey)
            {
                if (instance == null)
                    instance = new DialogResourceManager();
                return instance;
            }
        }

        public Device Device
        {
            get { lock (key) { Bind(); return device; } }
        }

        public Sprite Sprite
        {
            get { lock (key) { Bind(); return sprite; } }
        }

        public StateBlock StateBlock
        {
            get { lock (key) { Bind(); return stateBlock; } }
        }

        /// <summary>The node of that font, added if no node has it yet.</summary>
        public int AddFont(string faceName, uint height, FontWeight weight, bool italic)
        {
            lock (key)
            {
                for (int i = 0; i < fonts.Count; i++)
                {
                    FontNode node = fonts[i];
                    if (string.Equals(node.FaceName, faceName, StringComparison.OrdinalIgnoreCase) && node.Height == height
                        && node.Weight == weight && node.Italic == italic)
                        return i;
                }
                FontNode added = new FontNode { FaceName = faceName, Height = height, Weight = weight, Italic = italic };
                if (device != null)
                    CreateFont(added);
                fonts.Add(added);
                return fonts.Count - 1;
            }
        }

        /// <summary>The node of that image file, added if no node has it yet.</summary>
        public int AddTexture(string fileName)
        {
            lock (key)
            {
                for (int i = 0; i < textures.Count; i++)
                    if (string.Equals(textures[i].FileName, fileName, StringComparison.OrdinalIgnoreCase))
                        return i;
                TextureNode added = new TextureNode { FileName = fileName };
                if (device != null)
                    CreateTexture(added);
                textures.Add(added);
                return textures.Count - 1;
            }
        }

        public FontNode GetFontNode(int index)
        {
            lock (key)
            {
                Bind();
                return fonts[index];
            }
        }

        public TextureNode GetTextureNode(int index)
        {
            lock (key)
            {
                Bind();
                return textures[index];
            }
        }

        #region Device objects

        /// <summary>Follows the framework: its events, and its device when that changed.</summary>
        void Bind()
        {
            Framework framework = Engine.Framework;
            if (framework != hooked)
            {
                if (hooked != null)
                {
                    hooked.DeviceLost -= OnDeviceLost;
                    hooked.DeviceReset -= OnDeviceReset;
                    hooked.DeviceCreated -= OnDeviceCreated;
                }
                if (framework != null)
                {
                    framework.DeviceLost += OnDeviceLost;
                    framework.DeviceReset += OnDeviceReset;
                    framework.DeviceCreated += OnDeviceCreated;
                }
                hooked = framework;
            }
            Device current = framework != null ? framework.Device : null;
            if (current != device)
                CreateAll(current);
            else if (device != null && sprite == null && !lost)
                CreateBatch();
        }

        void CreateFont(FontNode node)
        {
            FontDescription description = new FontDescription();
            description.FaceName = node.FaceName;
            description.Height = (int)node.Height;
            description.Weight = node.Weight;
            description.IsItalic = node.Italic;
            node.Font = new Microsoft.DirectX.Direct3D.Font(device, description);
        }

        /// <summary>The node's image, or white when it is the built-in node or its file cannot be read.</summary>
        void CreateTexture(TextureNode node)
        {
            if (!string.IsNullOrEmpty(node.FileName) && File.Exists(node.FileName))
            {
                try
                {
                    node.Texture = TextureLoader.FromFile(device, node.FileName, 0, 0, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, 0);
                    return;
                }
                catch (Exception ex)
                {
                    LEError.Catch.Error("The GUI texture " + node.FileName + " cannot be read; plain white is used.", ex, false);
                }
            }
            using (Bitmap white = new Bitmap(BlankSize, BlankSize))
            {
                using (Graphics g = Graphics.FromImage(white))
                    g.Clear(Color.White);
                node.Texture = new Texture(device, white, Usage.None, Pool.Managed);
            }
        }

        void CreateBatch()
        {
            sprite = new Sprite(device);
            stateBlock = new StateBlock(device, StateBlockType.All);
        }

        void ReleaseBatch()
        {
            if (sprite != null)
                sprite.Dispose();
            if (stateBlock != null)
                stateBlock.Dispose();
            sprite = null;
            stateBlock = null;
        }

        /// <summary>Lets go of everything made on the old device and makes it all on the new one (none for null).</summary>
        void CreateAll(Device newDevice)
        {
            ReleaseBatch();
            foreach (FontNode node in fonts)
            {
                if (node.Font != null)
                    node.Font.Dispose();
                node.Font = null;
            }
            foreach (TextureNode node in textures)
            {
                if (node.Texture != null)
                    node.Texture.Dispose();
                node.Texture = null;
            }

            device = newDevice;
            lost = false;
            if (device == null)
                return;
            foreach (FontNode node in fonts)
                CreateFont(node);
            foreach (TextureNode node in textures)
                CreateTexture(node);
            CreateBatch();
        }

        void OnDeviceLost(object sender, EventArgs e)
        {
            lock (key)
            {
                lost = true;
                ReleaseBatch();
                foreach (FontNode node in fonts)
                    if (node.Font != null)
                        node.Font.OnLostDevice();
            }
        }

        void OnDeviceReset(object sender, DeviceEventArgs e)
        {
            lock (key)
            {
                if (e.Device != device)
                {
                    CreateAll(e.Device);
                    return;
                }
                lost = false;
                foreach (FontNode node in fonts)
                    if (node.Font != null)
                        node.Font.OnResetDevice();
                ReleaseBatch();
                if (device != null)
                    CreateBatch();
            }
        }

        void OnDeviceCreated(object sender, DeviceEventArgs e)
        {
            lock (key)
            {
                if (e.Device != device)
                    CreateAll(e.Device);
            }
        }

        #endregion
    }
}
