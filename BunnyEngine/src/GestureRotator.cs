/*
 * Remaps touch gestures to match the bunny's current orientation: positions are rotated about a
 * fixed screen center, deltas about the origin, by -90, 90 or 180 degrees. Transform builds a new
 * GestureSample from these rotated values and a possibly swapped gesture type. The orientation is
 * read on every call, so a change applies from the next gesture on.
 */
namespace BunnyEngine
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input.Touch;

    public class GestureRotator
    {
        Bunny bunny;
        Vector2 centerPoint;
        public GestureRotator(Bunny bunny)
        {
            this.bunny = bunny;
            // The center is fixed at (240, 400), half of 480 by 800.
            centerPoint = new Vector2(480 / 2.0f, 800 / 2.0f);
        }
        public GestureSample Transform(GestureSample gesture)
        {
            GestureType type = TransformGestureType(gesture.GestureType);
            TimeSpan timestamp = gesture.Timestamp;
            Vector2 position = RotatePoint(gesture.Position);
            Vector2 position2 = RotatePoint(gesture.Position2);
            Vector2 delta = RotateVector(gesture.Delta);
            Vector2 delta2 = RotateVector(gesture.Delta2);
            return new GestureSample(type, timestamp, position, position2, delta, delta2);
        }

        /// <summary>
        /// Under LEFT or RIGHT, a quarter turn makes horizontal motion vertical and vice versa, so
        /// drag types swap; all other types and orientations pass through unchanged.
        /// </summary>
        GestureType TransformGestureType(GestureType type)
        {
            switch (type)
            {
                case GestureType.HorizontalDrag:
                    switch (bunny.Orientation)
                    {
                        case BunnyIntermediateRuntime.Animation.BunnyOrientation.LEFT:
                        case BunnyIntermediateRuntime.Animation.BunnyOrientation.RIGHT:
                            return GestureType.VerticalDrag;
                    }
                    return GestureType.HorizontalDrag;
                case GestureType.VerticalDrag:
                    switch (bunny.Orientation)
                    {
                        case BunnyIntermediateRuntime.Animation.BunnyOrientation.LEFT:
                        case BunnyIntermediateRuntime.Animation.BunnyOrientation.RIGHT:
                            return GestureType.HorizontalDrag;
                    }
                    return GestureType.VerticalDrag;
            }
            return type;
        }

        public Vector2 RotatePoint(Vector2 point)
        {
            // Example with RIGHT: (340, 400) gives offset (100, 0), which rotates to (0, 100), so
            // the result is (240, 500).
            return RotateVector(point - centerPoint) + centerPoint;
        }

        private Vector2 RotateVector(Vector2 vector)
        {
            float rotation = 0;
            switch (bunny.Orientation)
            {
                case BunnyIntermediateRuntime.Animation.BunnyOrientation.LEFT:
                    rotation += MathHelper.ToRadians(-90);
                    break;
                case BunnyIntermediateRuntime.Animation.BunnyOrientation.RIGHT:
                    rotation += MathHelper.ToRadians(90);
                    break;
                case BunnyIntermediateRuntime.Animation.BunnyOrientation.ROOF:
                    rotation += MathHelper.ToRadians(180);
                    break;
                // Any other orientation leaves the vector as it is and skips the trigonometry.
                default:
                    return vector;
            }
            // Rotates through polar form: keeps the length, adds the turn to the vector's angle,
            // then converts back; a zero vector stays zero.
            float len = vector.Length();
            rotation += (float)Math.Atan2(vector.Y, vector.X);
            return new Vector2((float)(len * Math.Cos(rotation)), (float)(len * Math.Sin(rotation)));
        }
    }
}
