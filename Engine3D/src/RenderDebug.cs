/*
 * Draws a debug marker as three colored line segments that cross at the origin of a given world
 * matrix. init must run once before any renderPoint call, because it creates the shared effect and
 * the six-vertex buffer. The caller must set the static view and proj matrices beforehand, since
 * every draw reads them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Engine3D
{
    public class RenderDebug
    {
        public static Matrix view;
        public static Matrix proj;
        public static float point_size = 1.0f;

        private static BasicEffect effect;
        private static VertexBuffer vb;
        
        public static void init(GraphicsDevice device)
        {
            effect = new BasicEffect(device);
            vb = new VertexBuffer(device, typeof(VertexPositionColor), 6, BufferUsage.WriteOnly);
        }

        public static void renderPoint(GraphicsDevice device, Matrix world, Color color)
        {
            effect.View = view;
            effect.Projection = proj;
            effect.World = world;
            effect.TextureEnabled = false;
            effect.VertexColorEnabled = true;
            
            effect.CurrentTechnique.Passes[0].Apply();
            
            VertexPositionColor[] v = new VertexPositionColor[6];

            // Each pair of vertices spans one axis from -point_size to +point_size, so the default
            // of 1.0 gives segments of length 2 in model space.
            v[0].Position = new Vector3(point_size, 0, 0);
            v[1].Position = new Vector3(-point_size, 0, 0);

            v[2].Position = new Vector3(0, point_size, 0);
            v[3].Position = new Vector3(0, -point_size, 0);

            v[4].Position = new Vector3(0, 0, point_size);
            v[5].Position = new Vector3(0, 0, -point_size);

            for (int i = 0; i < 6; ++i)
            {
                v[i].Color = color;
            }

            vb.SetData(v);

            device.SetVertexBuffer(vb);
            // The six vertices are used in pairs as three separate lines, and the buffer is
            // refilled on each call.
            device.DrawPrimitives(PrimitiveType.LineList, 0, 3);
        }
    }
}
