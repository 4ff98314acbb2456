/*
 * Keeps the scene's animated objects in a list indexed by ID and updates, draws and shadow-draws
 * them each frame. Update, Draw and Shadow visit only the IDs in the engine's visible-animated
 * list and skip null slots. Add and Remove keep a spatial grid of memory cells in step by adding
 * or removing the ID in the cell for the object's location. ToString joins the non-null objects
 * with the sym character, and FromString splits on it and rebuilds each object through Add.
 */
using Common.Class._3D;
using Microsoft.DirectX.Direct3D;
using System.Collections.Generic;
using System;
using Common.EditorClasses;

namespace Common.Class
{
    public class Animations : Objects3DBase
    {
        /// <summary>
        /// The index is the ID: Remove leaves a null slot instead of shrinking the list, so later
        /// objects keep their IDs, and every loop here checks for null.
        /// </summary>
        public List<Object3DAnimated> Object;
        char sym = (char)246;

        public Animations()
        {
            Object = new List<Object3DAnimated>();
        }
        public void Refresh(Device _device)
        {
            foreach (Object3DAnimated object3D in Object)
                if (object3D != null)
                    object3D.Refresh(_device);
        }
        public void Update()
        {
            for (int i = 0; i < Engine.Sence.Memory.Visible3D.ObjectsAnimated.Count; i++)
            {
                if (Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]] != null)
                    Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]].Update();
            }
        }
        public void Draw(Device _device)
        {
            for (int i = 0; i < Engine.Sence.Memory.Visible3D.ObjectsAnimated.Count; i++)
            {
                if (Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]] != null)
                    Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]].Draw(_device,
                      Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]].BoundingBox.Transforms);
            }
        }
        public void Shadow(Device _device)
        {
            // The shadow pass draws only visible objects with CastShadows set, using the same
            // transforms as Draw.
            for (int i = 0; i < Engine.Sence.Memory.Visible3D.ObjectsAnimated.Count; i++)
            {
                if (Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]] != null)
                    if (Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]].CastShadows)
                        Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]].Draw(_device, Object[Engine.Sence.Memory.Visible3D.ObjectsAnimated[i]].BoundingBox.Transforms);
                }
        }

        public string Add(Object3DAnimated li)
        {
            li.Name = new Names3D().New(li.Name);
            Object.Add(li);
            // The ID is the index the object lands at: with three entries already in the list, it
            // is added at index 3 and gets ID 3.
            li.ID = Object.Count - 1;
            AddMemory(li, Object.Count - 1);
            return li.Name;
        }
        public void Remove(int id)
        {
            // RemoveMemory reads Object[id].Location, so it must run before the slot is set to
            // null.
            RemoveMemory(id);
            Object[id] = null;
            PlayScreen.UpdateVisible();
        }
        public void AddMemory(Object3DAnimated object3D, int _id)
        {
            // Only objects whose OrgAnsenter is null are put in a grid cell; any others never
            // enter one.
            if (object3D != null)
                if (object3D.OrgAnsenter == null)
                {
                    Microsoft.Xna.Framework.Point p = MemoryCellLocation(object3D.Location);
                    AdjustMemoryRange(ref p,object3D.Location);
                    Engine.Sence.Memory.Quads.Area[p.X, p.Y].ObjectsAnimated.Add(_id);
                }
        }
        public void RemoveMemory(int id)
        {
            Microsoft.Xna.Framework.Point p = MemoryCellLocation(Object[id].Location);
            if (InMemoryRange(p.X, p.Y))
            {
                Engine.Sence.Memory.Quads.Area[p.X, p.Y].ObjectsAnimated.Remove(id);
            }
        }
        public int GetID(string p)
        {
            // Returns the first non-null object whose Name equals p exactly (case-sensitive), or
            // -1 when none matches.
            for (int i = 0; i < Object.Count; i++)
                if (Object[i] != null)
                {
                    if (p == Object[i].Name)
                        return i;
                }
            return -1;
        }

        public override string ToString()
        {
            string s = "";
            int c = 0;
            for (int i = 0; i < Object.Count; i++)
                if (Object[i] != null)
                {
                    // A separator goes only between written entries: [A, null, B] gives A, sym, B,
                    // and an empty list gives an empty string.
                    if (c != 0)
                        s += sym;
                    s += Object[i].ToIOString(0);
                    c++;
                }
            return s;
        }
        internal void FromString(string _o)
        {
            // Input of length 0 or 1 adds nothing. Each piece goes through Add, so IDs are
            // reassigned from the current list count and names pass through Names3D. A piece that
            // fails to parse is logged and skipped while the rest still load.
            if (_o.Length > 1)
            {
                string[] split = _o.Split(sym);
                foreach (string s in split)
                {
                    try
                    {
                        Object3DAnimated o = new Object3DAnimated();
                        o.FromString(s);
                        Add(o);
                    }
                    catch (Exception ex)
                    {
                        LEError.Catch.Error("Scene: the animated object \"" + s + "\" could not be read and is left out.", ex, false);
                    }
                }
            }
        }
    }
}
