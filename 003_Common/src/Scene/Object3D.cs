using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Matrix = Microsoft.DirectX.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Common.Class._3D
{
    /// <summary>
    /// One object of the 3D scene: a mesh placed by location, rotation (radians about X, Y and Z)
    /// and scale, one TextureMesh per material of the mesh, and child objects placed relative to it.
    /// </summary>
    public class Object3D
    {
        public string name = "";
        public Vector3 location;
        public Vector3 rotation;
        public Vector3 scale = new Vector3(1, 1, 1);

        readonly List<TextureMesh> texture = new List<TextureMesh>();
        readonly List<Object3D> children = new List<Object3D>();
        string meshFile = "";
        Mesh mesh;
        Device device;
        Matrix world = Matrix.Identity;

        public Object3D()
        {
        }

        public Object3D(string name, string meshFile)
        {
            this.name = name ?? "";
            MeshFile = meshFile;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Vector3 Location
        {
            get { return location; }
            set { location = value; }
        }

        public Vector3 Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>Whether the object blocks movement.</summary>
        public bool Collision { get; set; }

        /// <summary>The mesh file: a file of the game's model pack (Meshes), looked up by bare name; in the editor, relative to the media folder.</summary>
        public string MeshFile
        {
            get { return meshFile; }
            set
            {
                meshFile = value ?? "";
                device = null;
                ReleaseMesh();
            }
        }

        /// <summary>The materials, in the mesh's subset order.</summary>
        public List<TextureMesh> Texture
        {
            get { return texture; }
        }

        public IList<Object3D> Children
        {
            get { return children; }
        }

        /// <summary>Where the object stands in the world: scale, then rotation, then its location, then its parent's.</summary>
        public Matrix World
        {
            get { return world; }
        }

        /// <summary>The loaded mesh, null before a device or when its file is missing.</summary>
        public Mesh Mesh
        {
            get { return mesh; }
        }

        /// <summary>Adds a material with the image <paramref name="file"/> after the last one.</summary>
        public void AddTexture(string file)
        {
            Device current = Engine.Framework != null ? Engine.Framework.Device : null;
            texture.Add(new TextureMesh(current, file, 0, Common.Setting.App.ISEDITOR));
        }

        /// <summary>
        /// Removes the first child (at any depth, depth first, as Objects3D finds a child) with the
        /// given name, with its own children; false when there is none.
        /// </summary>
        public bool RemoveChild(string childName)
        {
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].name == childName)
                {
                    children[i].OnLostDevice();
                    children.RemoveAt(i);
                    return true;
                }
                if (children[i].RemoveChild(childName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the mesh and the materials' textures on <paramref name="device"/>, for this object and
        /// its children. A mesh file's materials become the object's materials when it has none yet.
        /// </summary>
        internal void Refresh(Device device)
        {
            this.device = device;
            ReleaseMesh();
            if (meshFile.Length > 0)
            {
                // The game's models come from its model pack, as its images come from the texture pack.
                string path = Common.Setting.App.ISEDITOR ? Engine.ProjectPathMediaSafe + meshFile : MeshResources.Pack.PathOf(meshFile);
                try
                {
                    ExtendedMaterial[] materials;
                    mesh = Mesh.FromFile(path, MeshFlags.Managed, device, out materials);
                    if (texture.Count == 0)
                        foreach (ExtendedMaterial material in materials)
                        {
                            TextureMesh t = new TextureMesh(null, material.TextureFilename, 0, Common.Setting.App.ISEDITOR);
                            t.Colors = material.Material3D;
                            texture.Add(t);
                        }
                }
                catch (Exception ex)
                {
                    LEError.Catch.Error("The mesh [" + path + "] of the 3D object \"" + name + "\" could not be loaded; the object is not drawn.", ex, false);
                }
            }
            foreach (TextureMesh t in texture)
                t.Refresh(device);
            foreach (Object3D child in children)
                child.Refresh(device);
        }

        /// <summary>Whether Refresh has run on <paramref name="device"/> since the last lost device.</summary>
        internal bool IsReadyFor(Device device)
        {
            return this.device == device;
        }

        /// <summary>Releases the device resources of this object and its children.</summary>
        internal void OnLostDevice()
        {
            device = null;
            ReleaseMesh();
            foreach (TextureMesh t in texture)
                t.OnLostDevice();
            foreach (Object3D child in children)
                child.OnLostDevice();
        }

        /// <summary>Recomputes the world matrices of this object and its children.</summary>
        internal void Update(Matrix parentWorld)
        {
            world = Matrix.Scaling(scale.X, scale.Y, scale.Z)
                * Matrix.RotationX(rotation.X) * Matrix.RotationY(rotation.Y) * Matrix.RotationZ(rotation.Z)
                * Matrix.Translation(location.X, location.Y, location.Z)
                * parentWorld;
            foreach (Object3D child in children)
                child.Update(world);
        }

        /// <summary>Draws the dialogs shown in the materials of this object and its children into their textures.</summary>
        internal void RenderDialogs(Device device)
        {
            foreach (TextureMesh t in texture)
                t.RenderDialog(device);
            foreach (Object3D child in children)
                child.RenderDialogs(device);
        }

        /// <summary>Draws the mesh, one subset per material, then the children.</summary>
        internal void Draw(Device device)
        {
            // A map loading on its own thread may release the mesh meanwhile.
            Mesh drawn = mesh;
            if (drawn != null)
            {
                device.Transform.World = world;
                for (int i = 0; i < texture.Count; i++)
                {
                    device.Material = texture[i].Colors;
                    device.SetTexture(0, texture[i].Texture);
                    drawn.DrawSubset(i);
                }
            }
            foreach (Object3D child in children)
                child.Draw(device);
        }

        void ReleaseMesh()
        {
            if (mesh != null)
            {
                mesh.Dispose();
                mesh = null;
            }
        }
    }
}
