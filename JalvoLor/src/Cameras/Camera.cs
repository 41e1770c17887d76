/*
 * Holds a perspective camera. The projection matrix is fixed at construction from the viewport's
 * aspect ratio. Callers set Position and LookAt, then call Update to rebuild the view matrix from
 * them.
 */
using Microsoft.Xna.Framework.Input;
using JalvoLor.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.Cameras
{
    public class Camera
    {
        private Vector3 _position; /// the new active camera position
        private Vector3 _lookAt; /// the object to focus on

        private Matrix _viewMatrix;
        public Vector3 Position { get { return _position;} set { _position = value; } }
        public Vector3 LookAt { get { return _lookAt; } set { _lookAt = value; } }
        public Matrix ViewMatrix { get { return _viewMatrix; } set { _viewMatrix = value; } }
        private Matrix _projectionMatrix;
        public Matrix ProjectionMatrix
        {
            get { return _projectionMatrix; } 
        }


        public Camera(Viewport viewport)
        {
            // Uses a 68-degree vertical field of view, a near plane at 1 and a far plane at 10000,
            // so geometry outside that depth range is clipped.
            _projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(68),viewport.AspectRatio, 1f, 10000f);
        }

        public void Update()
        {
         
            // prepare the new view matrix
            _viewMatrix = Matrix.CreateLookAt(_position, _lookAt, Vector3.Up);

        }
    }
}
