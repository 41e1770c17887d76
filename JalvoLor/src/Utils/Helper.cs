/*
 * Provides drawing and geometry utilities for the game. A texture is rescaled by drawing it into a
 * render target. A rectangle is filled by stretching one 1x1 white texture, tinted by color times
 * alpha. Fixed portrait screen dimensions and the unsigned angle between two lines are also
 * computed. The only shared state is the cached white texture, which is created on the first
 * RenderRectangle call with the device passed then and reused by all later calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.Utils {
    /// <summary>
    /// helper class for various operations
    /// </summary>
    public static class Helper {
        /// <summary>
        /// store the "white rectangle" image if it has already been created
        /// </summary>
        private static Texture2D whiteRectangle;

        /// <summary>
        /// resize a texture with the given dimensions
        /// </summary>
        /// <param name="originalTexture">original texture</param>
        /// <param name="desiredWidth">desired width of the resized image</param>
        /// <param name="desiredHeight">desired height of the resized image</param>
        /// <param name="graphics">current graphic device</param>
        /// <returns>a resized texture</returns>
        public static Texture2D ResizeTexture(Texture2D originalTexture, int desiredWidth, int desiredHeight, GraphicsDevice graphics) {
            // The render target is itself a Texture2D, so whatever is drawn into it becomes the
            // returned texture, which the caller then owns.
            var renderTarget = new RenderTarget2D(graphics, desiredWidth, desiredHeight);
            // From here all drawing on this device goes into the target, which is why the target
            // is reset to the back buffer before returning; without that, later frames would keep
            // drawing into the returned texture.
            graphics.SetRenderTarget(renderTarget);
            using (var spriteBatch = new SpriteBatch(graphics)) {
                spriteBatch.Begin();
                // Stretching the whole source over the destination rectangle does the scaling; for
                // example, a 100x50 texture drawn into 200x100 doubles both sides. A White tint
                // leaves the colors unchanged.
                spriteBatch.Draw(originalTexture, new Rectangle(0, 0, desiredWidth, desiredHeight), Color.White);
                spriteBatch.End();
            }
            graphics.SetRenderTarget(null);
            return renderTarget;
        }

        /// <summary>
        /// render a white rectangle with the given dimensions
        /// </summary>
        /// <param name="rectangle">rectangle dimensions</param>
        /// <param name="color">the color of the white rectangle</param>
        /// <param name="spriteBatch">current sprite Batch of the game</param>
        /// <param name="graphics">current graphic device</param>
        public static void RenderRectangle(Rectangle rectangle, Color color, SpriteBatch spriteBatch, GraphicsDevice graphics) {
			// An alpha of 1 leaves the color unchanged, giving a fully opaque fill.
			RenderRectangle(rectangle, color, spriteBatch, 1, graphics);
        }

        /// <summary>
        /// render a white rectangle with the given dimensions
        /// </summary>
        /// <param name="rectangle">rectangle dimensions</param>
        /// <param name="color">the color of the white rectangle</param>
        /// <param name="spriteBatch">current sprite Batch of the game</param>
        /// <param name="alpha">transparency level</param>
        /// <param name="graphics">current graphic device</param>
        public static void RenderRectangle(Rectangle rectangle, Color color, SpriteBatch spriteBatch, float alpha, GraphicsDevice graphics) {
            // The white texture is built only once, so the graphics argument of every later call
            // is not used.
            if (whiteRectangle == null) {
                whiteRectangle = new Texture2D(graphics, 1, 1);
                whiteRectangle.SetData(new[] { Color.White });
            }
			// Color times alpha scales all four channels, so alpha 0.5 turns White into about
			// half-intensity, half-transparent white. The spriteBatch must already be between
			// Begin and End.
			spriteBatch.Draw(whiteRectangle, rectangle, null, color * alpha);
        }

        /// <summary>
        /// Get the screen width
        /// </summary>
        /// <returns>the screen width</returns>
        public static int GetScreenWidth() {
            // A fixed portrait width, not read from the device.
            return 480;
        }

        /// <summary>
        /// Get the screen height
        /// </summary>
        /// <returns>the screen height</returns>
        public static int GetScreenHeight() {
            // A fixed portrait height, not read from the device.
            return 800;
        }
        /// <summary>
        /// Calculates angle between two lines
        /// </summary>
        /// <param name="line1Start">Start point of line 1</param>
        /// <param name="line1End">End point of line 1</param>
        /// <param name="line2Start">Start point of line 2</param>
        /// <param name="line2End">End point of line 2</param>
        /// <returns>Angle between line1 and line2 in degree</returns>
        public static float AngleBetweenLines(Vector3 line1Start,Vector3 line1End,Vector3 line2Start,Vector3 line2End)
        {
            float dx1 = line1End.X - line1Start.X;
            float dy1 = line1End.Y - line1Start.Y;
            float dx2 = line2End.X - line2Start.X;
            float dy2 = line2End.Y - line2Start.Y;
            // Only X and Y are used. The dot product divided by the product of the two lengths is
            // the cosine, and Acos turns it into radians between 0 and pi. Example: (1,0) against
            // (0,1) gives 0/(1*1) = 0, and Acos(0) = pi/2. A zero-length line divides by zero, and
            // the result is NaN.
            float inner_prod = (float)(Math.Acos((dx1 * dx2 + dy1 * dy2) / (Math.Sqrt(dx1 * dx1 + dy1 * dy1) * Math.Sqrt(dx2 * dx2 + dy2 * dy2))));
            // Converts radians to degrees, so pi/2 becomes 90. The result never has a sign and
            // never exceeds 180.
            return (float)(180.0f * inner_prod / Math.PI);
        }
    }
}
