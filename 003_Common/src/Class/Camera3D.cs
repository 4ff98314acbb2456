/*
 * Builds the Direct3D view and projection from a position and yaw/pitch angles, passes them to the
 * scene lights, and keeps an oriented bounding box at the camera position. The view comes from
 * Engine.Sence.Camera3D's Location and YawPitchRoll, while the lights and bounding box use this
 * instance's Location. ViewDistance and TryAdjustCollision both rerun Update so the device picks
 * up changes at once.
 */
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using Common.Interfaces;
using G = Microsoft.Xna.Framework;
using System.Windows.Forms;


namespace Common.Class
{
    public class Camera3D
    {
        public Vector3 Location = new Vector3(0, 0, -5);
        public Vector3 YawPitchRoll = new Vector3(0.0001f, 0, 0);
        public float Distance;
        public float Height = 4;
        private float viewDistance = 100;
        public Matrix View2;
        public Collision.OrientedBoundingBox BoundingBox = new Collision.OrientedBoundingBox(Engine.Framework.Device, new Vector3(-.5f, -1, -.5f), new Vector3(+.5f, 1, +.5f), new Vector3(1, 1, 1), true, null);
        public Vector3 cameraFinalTarget;
        private bool terrainCollision;

        public void Update(Device _device)
        {
            // X rotates about the X axis (pitch) and Y about the Y axis (yaw); in the editor the
            // pitch is fixed at 0.1 radians.
            Matrix CameraRotation = Matrix.RotationX(Common.Setting.App.ISEDITOR ? 0.1f : Engine.Sence.Camera3D.YawPitchRoll.X) * Matrix.RotationY(Engine.Sence.Camera3D.YawPitchRoll.Y);
            // Build the view matrix
            Vector3 DefaultForward = new Vector3(0.0f, 0.0f, 1.0f);
            Vector3 DefaultUp = new Vector3(0.0f, 1.0f, 0.0f);
            Vector3 CameraForward = Vector3.TransformCoordinate(DefaultForward, CameraRotation);
            cameraFinalTarget = Engine.Sence.Camera3D.Location + CameraForward;
            Vector3 upVector = Vector3.TransformCoordinate(DefaultUp, CameraRotation);
            View2 = Matrix.LookAtLH(Engine.Sence.Camera3D.Location, cameraFinalTarget, upVector);

            _device.Transform.View = Matrix.LookAtLH(Engine.Sence.Camera3D.Location, cameraFinalTarget, upVector);
            // Field of view is 1 radian, aspect ratio 1, near plane 0.1 and far plane
            // viewDistance.
            _device.Transform.Projection = Matrix.PerspectiveFovLH(1, 1, 0.1f, viewDistance);
            if (Engine.Sence.Lights != null)
                Engine.Sence.Lights.UpdateCamera(Location, cameraFinalTarget, new Vector3(0, 1, 0), _device.Transform.Projection);
            UpdateMatrixOBB();
        }

        public bool TerrainCollision{get
            {
                return terrainCollision;
            }
            set
            {
                terrainCollision=value;
            }}
        public float HeightY
        {
            get
            {
                // Height is the offset from the ground point to the camera: Location.Y 10 with
                // Height 4 gives HeightY 6, and setting HeightY to 2 moves Location.Y to 6.
                return Location.Y - Height;
            }
            set
            {
                Location.Y = (value + Height);
            }
        }
        public float ViewDistance
        {
            get
            {
                return viewDistance;
            }
            set
            {
                viewDistance = value;
                Update(Engine.Framework.Device);
            }
        }

        public void UpdateMatrixOBB()
        {
            BoundingBox.BoxTransform = Matrix.Translation(Location);
        }
        public void TryAdjustCollision(Device _device,Vector3 vector3)
        {
            Location = vector3;
            Update(_device);
            float h;
            // With terrain collision on, a reported terrain height h puts the ground point at h,
            // and the view is rebuilt for the new position.
            if (TerrainCollision)
                if (Engine.Sence.Terrains.Collision(Location.X, HeightY, Location.Z, out h))
                {
                    Engine.Sence.Camera3D.HeightY = h;
                    Update(_device);
                }
        }
    }
}
