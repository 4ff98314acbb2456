using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Matrix = Microsoft.DirectX.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Common.Class._3D
{
    /// <summary>
    /// The objects of the 3D scene. An object's id is its index in Object; a removed object leaves
    /// null behind, so the other ids stay as they were.
    /// </summary>
    public class Objects
    {
        /// <summary>The objects by id; removed ones are null.</summary>
        public List<Object3D> Object = new List<Object3D>();

        /// <summary>Adds an object and returns its id.</summary>
        public int Add(Object3D object3D)
        {
            Object.Add(object3D);
            return Object.Count - 1;
        }

        /// <summary>The id of the first object with the name, -1 when there is none.</summary>
        public int GetID(string name)
        {
            List<Object3D> list = Object;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && list[i].Name == name)
                    return i;
            return -1;
        }

        /// <summary>Removes the object (its id then holds null).</summary>
        public void Remove(int id)
        {
            Object3D removed = Object[id];
            Object[id] = null;
            if (removed != null)
                removed.OnLostDevice();
        }

        /// <summary>Removes the first child of <paramref name="parent"/>, at any depth, with the name.</summary>
        public void RemoveChild(Object3D parent, string childName)
        {
            if (parent != null)
                parent.RemoveChild(childName);
        }

        /// <summary>
        /// Shows the dialog <paramref name="dialogID"/> in material <paramref name="mat"/> of object
        /// <paramref name="id"/>, on a texture of width x height. A material past the last one is
        /// added after it. A missing object or dialog is reported and changes nothing.
        /// </summary>
        public void SetTextureFromDialog(int id, int mat, int dialogID, int w, int h)
        {
            if (id < 0 || id >= Object.Count || Object[id] == null)
            {
                MessageBox.Show("Object id not found. id=" + id);
                return;
            }
            if (Engine.Interface.DialogIndexFromID(dialogID) < 0)
            {
                MessageBox.Show("Dialog id not found. dialogID=" + dialogID);
                return;
            }
            Object3D obj = Object[id];
            Device device = Engine.Framework != null ? Engine.Framework.Device : null;
            if (mat < 0 || mat >= obj.Texture.Count)
            {
                obj.Texture.Add(new TextureMesh(null, "", 0, Common.Setting.App.ISEDITOR));
                mat = obj.Texture.Count - 1;
            }
            obj.Texture[mat].ShowDialog(device, dialogID, w, h);
        }

        internal void Refresh(Device device)
        {
            List<Object3D> list = Object;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null)
                    list[i].Refresh(device);
        }

        internal void OnLostDevice()
        {
            List<Object3D> list = Object;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null)
                    list[i].OnLostDevice();
        }

        /// <summary>
        /// The map file's 3D section: one line per object, each child on the lines right after its
        /// parent, as depth|name|mesh file|x,y,z location|x,y,z rotation|x,y,z scale|collision
        /// (depth 0 for a scene object, one more for each level of child; invariant-culture numbers).
        /// Removed objects are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (Object3D obj in Object)
                if (obj != null)
                    Write(text, obj, 0);
            return text.ToString();
        }

        static void Write(StringBuilder text, Object3D obj, int depth)
        {
            text.Append(depth.ToString(CultureInfo.InvariantCulture)).Append('|')
                .Append(obj.Name).Append('|')
                .Append(obj.MeshFile).Append('|')
                .Append(Format(obj.Location)).Append('|')
                .Append(Format(obj.Rotation)).Append('|')
                .Append(Format(obj.Scale)).Append('|')
                .Append(obj.Collision ? "True" : "False")
                .Append("\r\n");
            foreach (Object3D child in obj.Children)
                Write(text, child, depth + 1);
        }

        static string Format(Vector3 v)
        {
            return v.X.ToString("R", CultureInfo.InvariantCulture) + ","
                + v.Y.ToString("R", CultureInfo.InvariantCulture) + ","
                + v.Z.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces the scene's objects with those of a 3D section written by ToString (ids start
        /// again from 0), loaded on the device if there is one. A line that cannot be read, or a
        /// child without a parent line, is reported and left out.
        /// </summary>
        public void FromString(string section)
        {
            List<Object3D> list = new List<Object3D>();
            List<Object3D> open = new List<Object3D>();
            foreach (string raw in (section ?? "").Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0)
                    continue;
                int depth = -1;
                try
                {
                    string[] f = line.Split('|');
                    if (f.Length != 7)
                        throw new FormatException("A 3D object line has 7 fields separated by '|'.");
                    depth = int.Parse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture);
                    if (depth < 0 || depth > open.Count)
                        throw new FormatException("The depth " + depth + " has no parent line before it.");
                    Object3D obj = new Object3D(f[1], f[2]);
                    obj.Location = Parse(f[3]);
                    obj.Rotation = Parse(f[4]);
                    obj.Scale = Parse(f[5]);
                    obj.Collision = bool.Parse(f[6]);
                    if (depth == 0)
                        list.Add(obj);
                    else
                        open[depth - 1].Children.Add(obj);
                    open.RemoveRange(depth, open.Count - depth);
                    open.Add(obj);
                }
                catch (Exception ex)
                {
                    // The children of a line left out have no parent either.
                    if (depth >= 0 && depth < open.Count)
                        open.RemoveRange(depth, open.Count - depth);
                    LEError.Catch.Error("Map: the 3D object line \"" + line + "\" could not be read and is left out.", ex, false);
                }
            }
            // Like the map's images, the meshes and textures load now when there is a device.
            Device device = Engine.Framework != null ? Engine.Framework.Device : null;
            foreach (Object3D obj in list)
            {
                if (device != null)
                    obj.Refresh(device);
                obj.Update(Matrix.Identity);
            }
            List<Object3D> old = Object;
            Object = list;
            foreach (Object3D obj in old)
                if (obj != null)
                    obj.OnLostDevice();
        }

        static Vector3 Parse(string text)
        {
            string[] v = text.Split(',');
            if (v.Length != 3)
                throw new FormatException("A vector is x,y,z.");
            return new Vector3(float.Parse(v[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(v[1], NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(v[2], NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
