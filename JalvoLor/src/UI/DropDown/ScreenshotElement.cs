/*
 * Shows a screenshot as a drop-down element. The constructor fits a square, resized copy of the
 * texture inside the element's area. The X and Y setters keep that square centred as the element
 * moves, and Draw renders it untinted.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using JalvoLor.Utils;

namespace JalvoLor.UI.DropDown
{
    public class ScreenshotElement : DropDownElement
    {
        private Texture2D screenshot;
        private Rectangle destinationRectangle;

        public override float X
        {
            get { return position.X; }
            set
            {
                position.X = value;
                // Re-centres the square horizontally from the new left edge; the square's size
                // never changes after construction.
                destinationRectangle.X = (int) ((ActualWidth - destinationRectangle.Width)/2 + value);
            }
        }

        public override float Y
        {
            get { return position.Y; }
            set
            {
                position.Y = value;
                // Re-centres the square vertically from the new top edge.
                destinationRectangle.Y = (int)((ActualHeight - destinationRectangle.Height) / 2 + value);
            }
        }


        public ScreenshotElement(float scale, Rectangle overlayTextureRectangle, Texture2D screenshotTexture, int ID, GraphicsDevice graphics)
            :
            base(scale, overlayTextureRectangle, ID)
        {
            double scaleRectangle = 0.2;
            destinationRectangle = new Rectangle();
            // The side is sin(45°) × shorter side × 0.8. For example, a shorter side of 200 gives
            // about 0.707 × 200 × 0.8 ≈ 113 pixels.
            double newSizeTemp = System.Math.Sin(Microsoft.Xna.Framework.MathHelper.PiOver4)*System.Math.Min(ActualWidth, ActualHeight)*(1d - scaleRectangle);
            destinationRectangle.X = (int) ((ActualWidth - newSizeTemp)/2d + position.X);
            destinationRectangle.Y = (int) ((ActualHeight - newSizeTemp)/2d + position.Y);
            destinationRectangle.Width = destinationRectangle.Height = (int)newSizeTemp;
            // Draw uses this resized copy, sized to the square.
            screenshot = Helper.ResizeTexture(screenshotTexture, destinationRectangle.Width, destinationRectangle.Height, graphics);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(screenshot, destinationRectangle, Color.White);
        }


    }
}
