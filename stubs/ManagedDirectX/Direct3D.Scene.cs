// Stand-in for the 3D-scene part of Managed DirectX 9's Direct3D (namespace Microsoft.DirectX.Direct3D):
// meshes loaded from a file, materials, lights, render-target textures and the device state a mesh is
// drawn with. Only the members the 3D scene calls. Nothing is drawn: the device keeps its material,
// lights and render target and counts the mesh subsets drawn (inside a scene only, as the device
// requires). A mesh file is a placeholder (see Mesh).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
    [Flags]
    public enum MeshFlags { Managed = 0x220 }

    public enum LightType { Point = 1, Spot = 2, Directional = 3 }

    /// <summary>How a surface reflects light: its colours under each kind of light and its own glow.</summary>
    public struct Material
    {
        public Color Diffuse, Ambient, Specular, Emissive;
    }

    /// <summary>A material of a mesh file together with the texture file named for it.</summary>
    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    /// <summary>Where a ray met a mesh; Dist is measured in lengths of the ray's direction vector.</summary>
    public struct IntersectInformation
    {
        public float Dist;
    }

    public class Light
    {
        public LightType Type = LightType.Point;
        public Color Diffuse = Color.White;
        public Vector3 Direction;
        public bool Enabled;
    }

    /// <summary>The device's eight light slots.</summary>
    public class LightsCollection
    {
        readonly Light[] lights = new Light[8];

        public Light this[int index]
        {
            get { return lights[index] ?? (lights[index] = new Light()); }
        }
    }

    public partial class Device
    {
        readonly LightsCollection lights = new LightsCollection();
        Surface renderTarget;

        public LightsCollection Lights { get { return lights; } }

        /// <summary>The surface draws go to: the back buffer until SetRenderTarget names another.</summary>
        public Surface GetRenderTarget(int renderTargetIndex)
        {
            return renderTarget ?? (renderTarget = GetBackBuffer(0, 0, BackBufferType.Mono));
        }

        public void SetRenderTarget(int renderTargetIndex, Surface newRenderTarget)
        {
            renderTarget = newRenderTarget;
        }

        /// <summary>The material the next draws use.</summary>
        public Material Material { get; set; }
        /// <summary>How many mesh subsets were drawn on this device.</summary>
        public int SubsetsDrawn { get; internal set; }
    }

    public partial class Texture
    {
        /// <summary>An empty texture of the given size (for example a render target).</summary>
        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
            : this(device, width, height)
        {
        }
    }

    /// <summary>
    /// A mesh read from a file, keeping the file's name. The stand-in reads the file as a tiny text
    /// format: each line "v x y z" is a vertex (the box around the vertices is the mesh's extent; with
    /// none it is the unit cube centred on the origin) and each line "material [texture file]" is a
    /// subset with that texture. Any other line is ignored, so any existing file loads (a file with no
    /// material line has one untextured subset); a missing file throws FileNotFoundException.
    /// </summary>
    public class Mesh : IDisposable
    {
        Vector3 min = new Vector3(-0.5f, -0.5f, -0.5f), max = new Vector3(0.5f, 0.5f, 0.5f);

        Mesh(Device device, string fileName)
        {
            Device = device;
            FileName = fileName;
        }

        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Mesh file not found.", filename);

            Mesh mesh = new Mesh(device, filename);
            System.Collections.Generic.List<ExtendedMaterial> found = new System.Collections.Generic.List<ExtendedMaterial>();
            bool anyVertex = false;
            foreach (string raw in Encoding.UTF8.GetString(File.ReadAllBytes(filename)).Split('\n'))
            {
                string line = raw.Trim();
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                float x, y, z;
                if (parts.Length == 4 && parts[0] == "v"
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                    && float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                {
                    if (!anyVertex)
                    {
                        mesh.min = mesh.max = new Vector3(x, y, z);
                        anyVertex = true;
                    }
                    mesh.min = new Vector3(Math.Min(mesh.min.X, x), Math.Min(mesh.min.Y, y), Math.Min(mesh.min.Z, z));
                    mesh.max = new Vector3(Math.Max(mesh.max.X, x), Math.Max(mesh.max.Y, y), Math.Max(mesh.max.Z, z));
                }
                else if (parts.Length > 0 && parts[0] == "material")
                {
                    ExtendedMaterial m = new ExtendedMaterial();
                    m.Material3D.Diffuse = m.Material3D.Ambient = Color.White;
                    string texture = line.Substring("material".Length).Trim();
                    m.TextureFilename = texture.Length > 0 ? texture : null;
                    found.Add(m);
                }
            }
            if (found.Count == 0)
            {
                ExtendedMaterial m = new ExtendedMaterial();
                m.Material3D.Diffuse = m.Material3D.Ambient = Color.White;
                found.Add(m);
            }
            materials = found.ToArray();
            mesh.NumberAttributes = materials.Length;
            return mesh;
        }

        public Device Device { get; private set; }
        public string FileName { get; private set; }
        public int NumberAttributes { get; private set; }
        public bool Disposed { get; private set; }

        /// <summary>Counts the draw of an existing subset on the device; draws nothing. Only inside a scene.</summary>
        public void DrawSubset(int attributeID)
        {
            if (Device != null && !Device.InScene)
                throw new InvalidCallException("DrawSubset was called outside a scene.");
            if (!Disposed && attributeID >= 0 && attributeID < NumberAttributes && Device != null)
                Device.SubsetsDrawn++;
        }

        /// <summary>The ray (in the mesh's own space) against the mesh's box; the nearest entry point.</summary>
        public bool Intersect(Vector3 rayPos, Vector3 rayDir, out IntersectInformation closestHit)
        {
            closestHit = new IntersectInformation();
            float[] o = { rayPos.X, rayPos.Y, rayPos.Z }, d = { rayDir.X, rayDir.Y, rayDir.Z };
            float[] lo = { min.X, min.Y, min.Z }, hi = { max.X, max.Y, max.Z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                        return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far < 0)
                return false;
            closestHit.Dist = Math.Max(near, 0);
            return true;
        }

        public void Dispose() { Disposed = true; }
    }
}
