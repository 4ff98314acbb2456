/*
 * Exposes the scene's 3D objects to scripts. Each method marked Public takes an object ID that
 * indexes the object list, and many also take a child name found by a depth-first search through
 * the object's descendants. Boolean setters return true when the target was found and false
 * otherwise; getters return -1 for numbers or null for strings when it is missing. Whole-vector
 * setters use the Location, Rotation and Scale properties, while single-axis setters change one
 * component of the lower-case location, rotation or scale field. Methods that index the list
 * directly raise its range error for an ID outside it; only SetChildTextureColorEmissive checks
 * the range first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Class._3D;
using Microsoft.DirectX.Direct3D;
using Common.Class;
using Microsoft.Xna.Framework;
using System.Windows.Forms;

namespace Common.Scripted._3D
{
    public class Objects3D : ScriptedClass
    {
        /// <summary>
        /// Captured once when this wrapper is created; later calls all use that same collection.
        /// </summary>
        Class._3D.Objects sys = Engine.Sence.Objects;

        /// <summary>
        /// Has no null check, so GetName and SetName on a null entry raise NullReferenceException
        /// instead of returning null.
        /// </summary>
        Object3D obj(int id)
        {
            return sys.Object[id];
        }
        /// <summary>
        /// Looks up the parent by ID here and leaves finding and removing the named child to the
        /// object collection.
        /// </summary>
        [Public("int id, string childName")]
        public void RemoveChild(int id, string childName)
        {
            sys.RemoveChild(sys.Object[id],childName);
        }

        /// <summary>
        /// Removal is delegated, so the object collection decides whether IDs shift or slots are
        /// kept.
        /// </summary>
        [Public("int id")]
        public void Remove(int id)
        {
            sys.Remove(id);
        }

        /// <summary>
        /// Name lookup is delegated, and its result, including the value for no match, comes from
        /// the object collection.
        /// </summary>
        [Public("string name")]
        public int GetID(string name)
        {
            return sys.GetID(name);
        }

        [Public("int id")]
        public string GetName(int id)
        {
            return obj(id).Name;
        }

        /// <summary>
        /// Returns the value of the assignment, which is the name passed in, not a fresh read of
        /// the Name property.
        /// </summary>
        [Public("int id, string name")]
        public string SetName(int id,string name)
        {
            return obj(id).Name=name;
        }

        /// <summary>
        /// All arguments are passed on unchanged, and no result is reported back to the script.
        /// </summary>
        [Public("int id, int mat, int dialogID, int width, int height")]
        public void SetTextureFromDialog(int id,int mat, int dialogID, int width, int height)
        {
            sys.SetTextureFromDialog(id, mat, dialogID, width, height);
        }
        /// <summary>
        /// Needs a device; without one, nothing changes and false is returned.
        /// </summary>
        [Public("int id, int mat, string texture")]
        public bool SetTexture(int id, int mat, string texture)
        {
            if (Engine.Framework.Device != null)
            {
                Object3D obj = sys.Object[id];
                if (obj != null)
                {
                    // A mat at or past the end appends instead of placing the texture at mat: mat
                    // 5 on an object with 2 textures adds the texture at index 2.
                    if (mat + 1 > obj.Texture.Count)
                    {
                        obj.AddTexture(texture);
                    }
                    else
                    {
                        // An existing slot is replaced with a newly loaded texture, and the editor
                        // flag from the settings is passed to its constructor.
                        obj.Texture[mat]=new TextureMesh(Engine.Framework.Device, texture, 0, Common.Setting.App.ISEDITOR);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The color is a packed 32-bit ARGB int read by Color.FromArgb, so opaque red is
        /// 0xFFFF0000, which is -65536 as an int. A mat past the end leaves the textures unchanged
        /// and returns false.
        /// </summary>
        [Public("int id, int mat, int color")]
        public bool SetTextureColorEmissive(int id, int mat, int color)
        {
            if (Engine.Framework.Device != null)
            {
                Object3D obj = sys.Object[id];
                if (obj != null)
                    if (mat < obj.Texture.Count)
                    {
                        obj.Texture[mat].Colors.Emissive = System.Drawing.Color.FromArgb(color);
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Assigns through the Location property, while the single-axis setters below write one
        /// component of the location field instead.
        /// </summary>
        [Public("int id, float x, float y, float z")]
        public bool SetLocation(int id,  float x, float y, float z)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.Location = new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        [Public("int id")]
        public string GetLocation(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                // Components are joined with commas, so (1, 2.5, 0) gives "1,2.5,0" under a
                // culture that uses a dot as the decimal point.
                return obj.Location.X + "," + obj.Location.Y + "," + obj.Location.Z;
            }
            // Unlike the setters, a missing object here yields null rather than false.
            return null;
        }
        [Public("int id, float val")]
        public bool SetLocationX(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                // Changes one component of the field in place and leaves the other two as they
                // were.
                obj.location.X = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetLocationX(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.location.X;
            }
            // A missing object gives -1, the same as a real coordinate of -1, so callers cannot
            // tell the two apart by value.
            return -1;
        }
        [Public("int id, float val")]
        public bool SetLocationY(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.location.Y = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetLocationY(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.location.Y;
            }
            return -1;
        }
        [Public("int id, float val")]
        public bool SetLocationZ(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.location.Z = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetLocationZ(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.location.Z;
            }
            return -1;
        }

        /// <summary>
        /// Rotation follows the same pattern as location: the whole vector goes through Rotation,
        /// and one axis goes through the rotation field.
        /// </summary>
        [Public("int id, float x, float y, float z")]
        public bool SetRotation(int id, float x, float y, float z)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.Rotation = new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        [Public("int id")]
        public string GetRotation(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                // Uses the same comma-joined form as GetLocation and returns null when the object
                // is missing.
                return obj.Rotation.X + "," + obj.Rotation.Y + "," + obj.Rotation.Z;
            }
            return null;
        }
        [Public("int id, float val")]
        public bool SetRotationX(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                // The rotation X, Y and Z setters each change only their own component of the
                // rotation field.
                obj.rotation.X = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetRotationX(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.rotation.X;
            }
            return -1;
        }
        [Public("int id, float val")]
        public bool SetRotationY(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.rotation.Y = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetRotationY(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.rotation.Y;
            }
            return -1;
        }
        [Public("int id, float val")]
        public bool SetRotationZ(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.rotation.Z = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetRotationZ(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.rotation.Z;
            }
            return -1;
        }


        /// <summary>
        /// Scale follows the same pattern, and GetScaleX, Y and Z return -1 for a missing object,
        /// which is also a possible scale value.
        /// </summary>
        [Public("int id, float x, float y, float z")]
        public bool SetScale(int id, float x, float y, float z)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.Scale = new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        [Public("int id")]
        public string GetScale(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                // Uses the same comma-joined text as the location and rotation getters.
                return obj.Scale.X + "," + obj.Scale.Y + "," + obj.Scale.Z;
            }
            return null;
        }
        [Public("int id, float val")]
        public bool SetScaleX(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                // Per-axis scale setters change one component of the scale field, so setting X to
                // 2 on (1,1,1) gives (2,1,1).
                obj.scale.X = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetScaleX(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.scale.X;
            }
            return -1;
        }
        [Public("int id, float val")]
        public bool SetScaleY(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.scale.Y = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetScaleY(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.scale.Y;
            }
            return -1;
        }
        [Public("int id, float val")]
        public bool SetScaleZ(int id, float val)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                obj.scale.Z = val;
                return true;
            }
            return false;
        }
        [Public("int id")]
        public float GetScaleZ(int id)
        {
            Object3D obj = sys.Object[id];
            if (obj != null)
            {
                return obj.scale.Z;
            }
            return -1;
        }

        /// <summary>
        /// Indexes the direct children only, with no search below them.
        /// </summary>
        Object3D GetChild(Object3D parent, int childID)
        {
            return parent.Children[childID];
        }
        /// <summary>
        /// Searches depth-first: each child is compared, then its own subtree is searched before
        /// the next sibling, so with children [A containing B, B], the B under A is found first.
        /// The parent itself is never compared, and null means no match at any depth.
        /// </summary>
        Object3D GetChild(Object3D parent,string childName)
        {
            foreach (Object3D child in parent.Children)
            {
                // Compares the lower-case name field with ==, an exact case-sensitive match.
                if (child.name == childName)
                    return child;
                // The recursive call searches the child's subtree, and only a non-null result
                // stops the loop, so a miss moves on to the next sibling.
                Object3D c=GetChild(child, childName);
                if (c != null) return c;
            }
            return null;
        }
        [Public("int id, string childName, float x, float y, float z")]
        public bool MoveChild(int id, string childName, float x, float y, float z)
        {
            // A null parent from an empty slot fails inside GetChild, because that method reads
            // parent.Children.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                // Offsets the current position: a child at (1,2,3) moved by (0,1,0) ends at
                // (1,3,3).
                obj.Location = obj.Location + new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float x, float y, float z")]
        public bool SetChildLocation(int id,string childName, float x, float y, float z)
        {
            // Sets an absolute value, unlike MoveChild, which adds to the current one.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.Location = new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        [Public("int id, string childName, int mat, int color")]
        public bool SetChildTextureColorEmissive(int id, string childName, int mat, int color)
        {
            if (Engine.Framework.Device != null)
            {
                // This is the only range check in the class: an out-of-range ID shows a message
                // box and returns false instead of throwing.
                if (id < 0 || id >= sys.Object.Count)
                {
                    MessageBox.Show("Object org id out of range. org=" + id);
                    return false;
                }
                // After the range check, the child search and the material index check work as in
                // SetTextureColorEmissive.
                Object3D obj = GetChild(sys.Object[id], childName);
                if (obj != null)
                    if (mat < obj.Texture.Count)
                    {
                        obj.Texture[mat].Colors.Emissive = System.Drawing.Color.FromArgb(color);
                        return true;
                    }
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildLocationX(int id, string childName, float val)
        {
            // Per-axis child setters change one component of the child's location field.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.location.X = val;
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildLocationY(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.location.Y = val;
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildLocationZ(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.location.Z = val;
                return true;
            }
            return false;
        }

        [Public("int id, string childName")]
        public string GetChildLocation(int id, string childName)
        {
            // Child getters read the Location property, while the root-object getters read the
            // location field.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                // Comma-joined like GetLocation, and null when no child of that name exists.
                return obj.Location.X + "," + obj.Location.Y + "," + obj.Location.Z;
            }
            return null;
        }
        [Public("int id, string childName")]
        public float GetChildLocationX(int id, string childName)
        {
            // Returns -1 both for a missing child and for a real coordinate of -1.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Location.X;
            }
            return -1;
        }
        [Public("int id, string childName")]
        public float GetChildLocationY(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Location.Y;
            }
            return -1;
        }
        [Public("int id, string childName")]
        public float GetChildLocationZ(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Location.Z;
            }
            return -1;
        }


        /// <summary>
        /// Child scale and rotation setters mirror the root ones, after finding the target through
        /// the child search.
        /// </summary>
        [Public("int id, string childName, float x, float y, float z")]
        public bool SetChildScale(int id, string childName, float x, float y, float z)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                // Replaces the child's whole scale vector through the Scale property.
                obj.Scale = new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Per-axis child scale setters change one component of the child's scale field in place.
        /// </summary>
        [Public("int id, string childName, float val")]
        public bool SetChildScaleX(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.scale.X = val;
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildScaleY(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.scale.Y = val;
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildScaleZ(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.scale.Z = val;
                return true;
            }
            return false;
        }

        [Public("int id, string childName")]
        public string GetChildScale(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Scale.X + "," + obj.Scale.Y + "," + obj.Scale.Z;
            }
            return null;
        }
        [Public("int id, string childName")]
        public float GetChildScaleX(int id, string childName)
        {
            // Child scale getters read the Scale property and return -1 when no child matches.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Scale.X;
            }
            return -1;
        }
        [Public("int id, string childName")]
        public float GetChildScaleY(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Scale.Y;
            }
            return -1;
        }
        [Public("int id, string childName")]
        public float GetChildScaleZ(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Scale.Z;
            }
            return -1;
        }

        [Public("int id, string childName, float x, float y, float z")]
        public bool SetChildRotation(int id, string childName, float x, float y, float z)
        {
            // Sets the child's whole rotation vector through the Rotation property.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.Rotation = new Vector3(x, y, z);
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildRotationX(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                // Only the named axis changes; the other two rotation components stay as they
                // were.
                obj.rotation.X = val;
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildRotationY(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.rotation.Y = val;
                return true;
            }
            return false;
        }
        [Public("int id, string childName, float val")]
        public bool SetChildRotationZ(int id, string childName, float val)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.rotation.Z = val;
                return true;
            }
            return false;
        }

        [Public("int id, string childName")]
        public string GetChildRotation(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                // Comma-joined rotation, so (0, 1.5, 0) gives "0,1.5,0"; null when no child
                // matches.
                return obj.Rotation.X + "," + obj.Rotation.Y + "," + obj.Rotation.Z;
            }
            return null;
        }
        [Public("int id, string childName")]
        public float GetChildRotationX(int id, string childName)
        {
            // Returns -1 when the child is missing.
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Rotation.X;
            }
            return -1;
        }
        [Public("int id, string childName")]
        public float GetChildRotationY(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Rotation.Y;
            }
            return -1;
        }
        [Public("int id, string childName")]
        public float GetChildRotationZ(int id, string childName)
        {
            Object3D obj = GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Rotation.Z;
            }
            return -1;
        }

        [Public("int id, string childName, bool val")]
        public bool SetCollision(int id, string childName,bool val)
        {
            // An empty or null childName targets the object itself; otherwise the named descendant
            // is searched for, unlike the other child methods, which search descendants only.
            Object3D obj = string.IsNullOrEmpty(childName) ? sys.Object[id] : GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                obj.Collision = val;
                return true;
            }
            return false;
        }

        [Public("int id, string childName")]
        public bool GetCollision(int id, string childName)
        {
            Object3D obj = string.IsNullOrEmpty(childName) ? sys.Object[id] : GetChild(sys.Object[id], childName);
            if (obj != null)
            {
                return obj.Collision;
            }
            // False means either that collision is off or that the target was not found.
            return false;
        }
    }
}
