// Stand-in for the game's engine (PixelBurst_Core), headless: the 3-D camera. View, projection and frustum are computed for real.
using Microsoft.Xna.Framework;

namespace PixelBurst_Core
{
    /// <summary>
    /// A perspective camera at CurrentTransform (position; rotation as pitch X, yaw Y, roll Z in radians, looking
    /// down -Z when unrotated). Update moves it toward DesiredTransform through CameraUpdater, or at once without one.
    /// </summary>
    public class Camera3D
    {
        public struct TransformProperties
        {
            public Vector3 position;
            public Vector3 rotation;
        }

        TransformProperties current, desired;
        Matrix view;

        public Camera3D(float fieldOfView, float nearPlane, int farPlane)
        {
            FarPlane = farPlane;
            ProjMatrix = Matrix.CreatePerspectiveFieldOfView(fieldOfView, WorldProperties.ScreenResolution.X / WorldProperties.ScreenResolution.Y, nearPlane, farPlane);
            CameraFrustum = new BoundingFrustum(ProjMatrix);
            Refresh();
        }

        public TransformProperties CurrentTransform { get { return current; } }
        public TransformProperties DesiredTransform { get { return desired; } set { desired = value; } }
        public SpringCameraHandler CameraUpdater { get; set; }
        public Matrix ProjMatrix { get; private set; }
        public float FarPlane { get; private set; }
        public BoundingFrustum CameraFrustum { get; private set; }
        public Vector3 UpVector { get; private set; }

        public Matrix GetView() { return view; }
        public Matrix GetViewProj() { return view * ProjMatrix; }
        public void GetViewProj(ref Matrix viewProj) { viewProj = view * ProjMatrix; }

        public void SetCamPosImmediate(ref Vector3 position)
        {
            current.position = desired.position = position;
            Refresh();
        }

        public void SetRotationImmediate(Vector3 rotation)
        {
            current.rotation = desired.rotation = rotation;
            Refresh();
        }

        /// <summary>Moves the desired position along the camera's own Z axis (negative is forward).</summary>
        public void TranslateZ(float amount)
        {
            desired.position += Vector3.Transform(new Vector3(0, 0, amount), Rotation(desired.rotation));
        }

        public void RotateY(float radians) { desired.rotation.Y += radians; }

        public void Update(GameTime gameTime)
        {
            if (CameraUpdater != null)
                CameraUpdater.Step(ref current, desired, (float)gameTime.ElapsedGameTime.TotalMilliseconds);
            else
                current = desired;
            Refresh();
        }

        static Matrix Rotation(Vector3 rotation)
        {
            return Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y);
        }

        void Refresh()
        {
            Matrix rotation = Rotation(current.rotation);
            UpVector = Vector3.Transform(new Vector3(0, 1, 0), rotation);
            Vector3 forward = Vector3.Transform(new Vector3(0, 0, -1), rotation);
            view = Matrix.CreateLookAt(current.position, current.position + forward, UpVector);
            CameraFrustum.Matrix = view * ProjMatrix;
        }
    }

    /// <summary>Pulls the camera toward its desired transform: each 60 Hz frame closes SpringStiffness of the gap (1 = at once).</summary>
    public class SpringCameraHandler
    {
        public HarmonicSpring PositionSpring { get; } = new HarmonicSpring();

        internal void Step(ref Camera3D.TransformProperties current, Camera3D.TransformProperties desired, float ms)
        {
            float pull = 1f - (float)System.Math.Pow(1f - MathHelper.Clamp(PositionSpring.SpringStiffness, 0f, 1f), ms * 60f / 1000f);
            current.position = Vector3.Lerp(current.position, desired.position, pull);
            current.rotation = Vector3.Lerp(current.rotation, desired.rotation, pull);
        }
    }
}
