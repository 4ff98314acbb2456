using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Common.Class._3D
{
    /// <summary>
    /// The 3D scene the engine updates and draws when the game is not a 2D world: its objects, its
    /// light and camera, and which object the mouse points at.
    /// </summary>
    public class Sence
    {
        readonly Objects objects = new Objects();
        readonly Lights lights = new Lights();
        Device device;
        Size viewport;

        public Objects Objects
        {
            get { return objects; }
        }

        public Lights Lights
        {
            get { return lights; }
        }

        /// <summary>The object (or child) the last left press hit, null when it hit none.</summary>
        public Object3D Picked { get; private set; }

        /// <summary>The object (or child) under the mouse at its last move, null when none.</summary>
        public Object3D MouseOver { get; private set; }

        /// <summary>After a device reset: fits the camera to the window and reloads every object's mesh and textures.</summary>
        public void Refresh(Device device)
        {
            Fit(device);
            objects.Refresh(device);
            UpdateEngine(0);
        }

        /// <summary>Takes the device's window size (mouse points are in it) as the view's size.</summary>
        void Fit(Device device)
        {
            this.device = device;
            viewport = device.RenderWindow != null ? device.RenderWindow.ClientSize : Size.Empty;
            if (viewport.Width <= 0 || viewport.Height <= 0)
                viewport = new Size(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            lights.Resize(viewport);
        }

        /// <summary>Before a device reset: releases the objects' device resources.</summary>
        public void OnLostDevice()
        {
            device = null;
            objects.OnLostDevice();
        }

        /// <summary>
        /// Each frame in play: places every object and child where its location, rotation and scale
        /// now say (scripts change them between frames). Objects have no motion of their own, so the
        /// elapsed time changes nothing.
        /// </summary>
        public void UpdateEngine(float elapsedTime)
        {
            List<Object3D> list = objects.Object;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null)
                    list[i].Update(Matrix.Identity);
        }

        /// <summary>
        /// Begins the frame's scene on the map's background colour and draws every object: camera
        /// and light, then per object its world transform and, per material, its texture and subset.
        /// Dialogs shown in materials are drawn into their textures first.
        /// </summary>
        public void Draw(Device device)
        {
            if (this.device != device)
                Fit(device);
            List<Object3D> list = objects.Object;
            for (int i = 0; i < list.Count; i++)
            {
                Object3D obj = list[i];
                if (obj == null)
                    continue;
                if (!obj.IsReadyFor(device))
                {
                    // Loaded after the last device reset (a map or script added it).
                    obj.Refresh(device);
                    obj.Update(Matrix.Identity);
                }
                obj.RenderDialogs(device);
            }
            Engine.BeginScene(Engine.MapProperties.BackgroundColor);
            lights.Apply(device);
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null)
                    list[i].Draw(device);
        }

        /// <summary>
        /// The highlight pass, drawn over the scene: <paramref name="highlight"/> (null: the object
        /// under the mouse) again, glowing white, with <paramref name="overlay"/> as its texture
        /// (null: untextured).
        /// </summary>
        public void Draw(Device device, Object3D highlight, Texture overlay)
        {
            Object3D obj = highlight ?? MouseOver;
            if (obj == null || obj.Mesh == null)
                return;
            Material glow = new Material();
            glow.Diffuse = glow.Ambient = glow.Emissive = Color.White;
            device.Transform.World = obj.World;
            device.Material = glow;
            device.SetTexture(0, overlay);
            for (int i = 0; i < obj.Texture.Count; i++)
                obj.Mesh.DrawSubset(i);
        }

        /// <summary>A left press in a started game: records the object under the mouse as picked.</summary>
        public void OnMouseLeftDown(MouseEventArgs e)
        {
            Picked = Pick(e.X, e.Y);
        }

        /// <summary>A mouse move in a started game: records the object under the mouse.</summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            MouseOver = Pick(e.X, e.Y);
        }

        /// <summary>
        /// The nearest object or child whose mesh the ray through window point (x, y) meets, or null
        /// (also before the first device reset).
        /// </summary>
        Object3D Pick(int x, int y)
        {
            if (device == null || viewport.Width <= 0 || viewport.Height <= 0)
                return null;
            // The ray runs from the near plane to the far plane through the point.
            Matrix toWorld = Matrix.Invert(lights.View * lights.Projection);
            float nx = 2f * x / viewport.Width - 1f, ny = 1f - 2f * y / viewport.Height;
            Vector3 near = Vector3.TransformCoordinate(new Vector3(nx, ny, 0), toWorld);
            Vector3 far = Vector3.TransformCoordinate(new Vector3(nx, ny, 1), toWorld);

            Object3D best = null;
            float bestDist = float.MaxValue;
            List<Object3D> list = objects.Object;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null)
                    Pick(list[i], near, far, ref best, ref bestDist);
            return best;
        }

        static void Pick(Object3D obj, Vector3 near, Vector3 far, ref Object3D best, ref float bestDist)
        {
            if (obj.Mesh != null)
            {
                // In the object's own space the ray keeps its parameter: a hit at Dist is the same
                // point of the near-far segment for every object, so the smallest Dist is nearest.
                Matrix toObject = Matrix.Invert(obj.World);
                Vector3 from = Vector3.TransformCoordinate(near, toObject);
                Vector3 to = Vector3.TransformCoordinate(far, toObject);
                IntersectInformation hit;
                if (obj.Mesh.Intersect(from, to - from, out hit) && hit.Dist <= 1 && hit.Dist < bestDist)
                {
                    best = obj;
                    bestDist = hit.Dist;
                }
            }
            foreach (Object3D child in obj.Children)
                Pick(child, near, far, ref best, ref bestDist);
        }
    }
}
