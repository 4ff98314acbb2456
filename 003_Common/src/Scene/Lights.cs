using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Common.Class._3D
{
    /// <summary>
    /// The light and the camera of the 3D scene: the view it is seen from and one white light shining
    /// along the view. Given to Lua as "Lights".
    /// </summary>
    public class Lights : ScriptedClass
    {
        Vector3 eye = new Vector3(0, 5, -10);
        Vector3 at = new Vector3(0, 0, 0);
        Vector3 up = new Vector3(0, 1, 0);
        Matrix view = Matrix.LookAtLH(new Vector3(0, 5, -10), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
        Matrix projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, 4f / 3f, 1f, 1000f);

        /// <summary>The camera's view matrix.</summary>
        internal Matrix View
        {
            get { return view; }
        }

        /// <summary>The camera's projection matrix.</summary>
        internal Matrix Projection
        {
            get { return projection; }
        }

        /// <summary>Moves the camera: the eye looks at <paramref name="at"/> with the given projection.</summary>
        internal void UpdateCamera(Vector3 eye, Vector3 at, Vector3 up, Matrix projection)
        {
            this.eye = eye;
            this.at = at;
            this.up = up;
            this.projection = projection;
            view = Matrix.LookAtLH(eye, at, up);
        }

        /// <summary>Keeps the camera where it is and fits its projection to a view of the given size.</summary>
        internal void Resize(Size viewport)
        {
            float aspect = viewport.Width > 0 && viewport.Height > 0 ? (float)viewport.Width / viewport.Height : 4f / 3f;
            UpdateCamera(eye, at, up, Matrix.PerspectiveFovLH((float)Math.PI / 4, aspect, 1f, 1000f));
        }

        /// <summary>Sets the camera and the light on the device.</summary>
        internal void Apply(Device device)
        {
            device.Transform.View = view;
            device.Transform.Projection = projection;
            Light light = device.Lights[0];
            light.Type = LightType.Directional;
            light.Diffuse = Color.White;
            light.Direction = Vector3.Normalize(at - eye);
            light.Enabled = true;
        }
    }
}
