/*
 * Holds a texture with either a position or a destination rectangle, plus an optional source
 * rectangle and an opacity, and draws it into a SpriteBatch that the caller has already begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.Utils
{
    public class Sprite
    {
        public Texture2D Texture { get; set;}

        public Vector2 Position { get; set; }

        public Rectangle? SourceRectangle { get; set; }

        public Rectangle? DestinationRectangle { get; set; }

        public float Alpha { get; set; }

        public Sprite(Texture2D texture, Vector2 position)
        {
            this.Texture = texture;
            this.Position = position;
            // A null destination makes Draw place the texture at Position at its natural size.
            this.DestinationRectangle = null;

            this.Alpha = 1;
        }

        public Sprite(Texture2D texture, Rectangle destinationRectangle)
        {
            this.Texture = texture;
            // Position stays at its default (0,0) and is ignored while DestinationRectangle is
            // set.
            this.DestinationRectangle = destinationRectangle;

            this.Alpha = 1;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Multiplying white by Alpha scales all four color channels, which suits
            // premultiplied-alpha blending; e.g. Alpha 0.5 draws at half opacity. A null
            // SourceRectangle draws the whole texture.
            if (DestinationRectangle == null)
            {
                spriteBatch.Draw(Texture,
                                 Position,
                                 SourceRectangle,
                                 Color.White * Alpha
                                 );
            }
            else
            {
                // The source region is stretched to fill the destination rectangle.
                spriteBatch.Draw(Texture,
                                 DestinationRectangle.Value,
                                 SourceRectangle,
                                 Color.White * Alpha
                                );
            }
        }
    }
}
