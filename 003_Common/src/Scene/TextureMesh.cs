using System;
using System.Drawing;
using System.IO;
using LESprite;
using Microsoft.DirectX.Direct3D;

namespace Common.Class._3D
{
    /// <summary>
    /// One material of a 3D object: its colours and the texture drawn on that part of the mesh,
    /// either an image (loaded like the 2D sprites' textures) or a texture a UI dialog is shown in.
    /// </summary>
    public class TextureMesh
    {
        /// <summary>The material colours (Emissive is the glow scripts set).</summary>
        public Material Colors;

        string fileName;
        int colorKey;
        bool isEditor;
        int textureIndex = -1;
        int dialogID = -1;
        Size dialogSize;
        Texture dialogTexture;

        /// <summary>
        /// A material with the image <paramref name="file"/> (a full path in the editor, else looked up
        /// by bare name in the texture pack). With no device yet, it loads on the next Refresh.
        /// </summary>
        public TextureMesh(Device device, string file, int colorKey, bool isEditor)
        {
            fileName = file ?? "";
            this.colorKey = colorKey;
            this.isEditor = isEditor;
            Colors.Diffuse = Colors.Ambient = Color.White;
            Colors.Specular = Colors.Emissive = Color.Black;
            if (device != null)
                Refresh(device);
        }

        /// <summary>The ID of the dialog shown in this material, -1 when it shows its image.</summary>
        public int DialogID
        {
            get { return dialogID; }
        }

        /// <summary>The texture to draw with, or null (a missing image, or no device yet).</summary>
        public Texture Texture
        {
            get
            {
                if (dialogID >= 0)
                    return dialogTexture;
                if (textureIndex >= 0 && textureIndex < TextureManager.Textures.Count)
                    return TextureManager.Textures[textureIndex].Texture;
                return null;
            }
        }

        /// <summary>
        /// Shows the dialog <paramref name="id"/> in this material from now on, on a texture of the
        /// given size (made now, or on the next Refresh when there is no device yet).
        /// </summary>
        internal void ShowDialog(Device device, int id, int width, int height)
        {
            ReleaseDialogTexture();
            dialogID = id;
            dialogSize = new Size(width, height);
            if (device != null)
                Refresh(device);
        }

        /// <summary>(Re)creates the device resources: the dialog's texture or the image.</summary>
        internal void Refresh(Device device)
        {
            if (dialogID >= 0)
            {
                ReleaseDialogTexture();
                dialogTexture = new Texture(device, dialogSize.Width, dialogSize.Height, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
            }
            else if (fileName.Length > 0)
            {
                if (Available())
                    textureIndex = TextureManager.LoadTexture(isEditor, device, fileName, colorKey);
                else
                {
                    textureIndex = -1;
                    LEError.Catch.Error("Texture [" + fileName + "] of a 3D object is missing; the material is drawn without it.",
                        new FileNotFoundException("Texture file not found.", fileName), false);
                }
            }
        }

        /// <summary>
        /// Draws the dialog shown in this material into its texture, in a scene of its own, the way
        /// a dialog is drawn off the main screen (scripts hide it there with SetDialogCanRender).
        /// A dialog that is gone leaves the texture as it was.
        /// </summary>
        internal void RenderDialog(Device device)
        {
            int index = dialogTexture != null ? Engine.Interface.DialogIndexFromID(dialogID) : -1;
            if (index < 0)
                return;
            Surface screen = device.GetRenderTarget(0);
            using (Surface surface = dialogTexture.GetSurfaceLevel(0))
            {
                device.SetRenderTarget(0, surface);
                try
                {
                    device.Clear(ClearFlags.Target, Color.Transparent, 1.0f, 0);
                    device.BeginScene();
                    try
                    {
                        Engine.Interface.Dialogs[index].OnRender(0, false, device);
                    }
                    finally
                    {
                        device.EndScene();
                    }
                }
                finally
                {
                    device.SetRenderTarget(0, screen);
                }
            }
        }

        /// <summary>
        /// Releases what does not outlive the device (the dialog's render target). Images stay in
        /// the shared texture list, which reloads them itself.
        /// </summary>
        internal void OnLostDevice()
        {
            ReleaseDialogTexture();
        }

        void ReleaseDialogTexture()
        {
            if (dialogTexture != null)
            {
                dialogTexture.Dispose();
                dialogTexture = null;
            }
        }

        /// <summary>
        /// Whether the image can be read where TextureManager.LoadTexture will look for it, so a
        /// missing file never reaches its message box.
        /// </summary>
        bool Available()
        {
            if (isEditor)
                return File.Exists(fileName);
            string bare = fileName.Substring(fileName.LastIndexOf('\\') + 1);
            try
            {
                using (TextureResources.GetFileStream(bare))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
