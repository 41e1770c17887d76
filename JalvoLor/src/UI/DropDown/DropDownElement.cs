using System;
using System.Linq;
using Microsoft.Xna.Framework;
using JalvoLor.Input;
using SpriteSheetRuntime;
using BunnyIntermediateRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.UI.DropDown
{
    /// <summary>
    /// A tappable drop-down item made of a region of a texture, a scale, a position and an ID. Its
    /// touch area is rebuilt from the position and the scaled size whenever it is read. IsClicked
    /// tests every current touch against that area and records Down while a finger is over the
    /// item, or Clicked when a finger is lifted there.
    /// </summary>
    public class DropDownElement
    {
        /// <summary>
        /// The unscaled source region of the item's image; the scaled size is derived from it.
        /// </summary>
        protected Rectangle elementTextureRectangle;
        private Rectangle touchArea;
        protected Button.ButtonStatus Status;

        public int ID { get; protected set; }
        public float ActualWidth
        {
            get
            {
                // For example, a 200-pixel-wide region at Scale 0.5 gives 100.
                return elementTextureRectangle.Width*Scale;
            }
        }
        public float ActualHeight
        {
            get
            {
                return elementTextureRectangle.Height * Scale;
            }
        }
        public Rectangle ElementTextureRectangle
        {
            get
            {
                return elementTextureRectangle;
            }
        }
        public virtual float X
        {
            get
            {
                return position.X;
            }
            set
            {
                position.X = value;
            }
        }
        public virtual float Y
        {
            get
            {
                return position.Y;
            }
            set
            {
                position.Y = value;
            }
        }
        /// <summary>
        /// The area is recomputed on every read so that moves and scale changes take effect at
        /// once. The casts truncate, so X 10.7 with width 99.9 gives 10 and 99.
        /// </summary>
        private Rectangle TouchArea
        {
            get 
            {
                touchArea.X = (int)position.X;
                touchArea.Y = (int)position.Y;
                touchArea.Width = (int)ActualWidth;
                touchArea.Height = (int)ActualHeight;
                return touchArea;
            }
        }
        public float Scale { get; set; }

        /// <summary>
        /// X and Y read and write this field directly, so changing it moves the touch area too.
        /// </summary>
        public Vector2 position;

        public DropDownElement(float scale, Rectangle elementTextureRectangle, int ID)
        {
            this.elementTextureRectangle = elementTextureRectangle;
            this.ID = ID;
            Scale = scale;
        }

        /// <summary>
        /// Returns true for the first touch that is released inside the area. Status keeps its last
        /// value when no touch is inside, and a press with no release leaves it at Down.
        /// </summary>
        public virtual bool IsClicked(InputState inputState)
        {
            foreach (var touchLocation in inputState.TouchState)
            {
                if (TouchArea.Contains((int)touchLocation.Position.X, (int)touchLocation.Position.Y))
                {
                    // Only where the finger is lifted is tested, so a press that starts elsewhere
                    // and ends on the item still counts as a click.
                    if (touchLocation.State == Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Released)
                    {
                        Status = Button.ButtonStatus.Clicked;
                        return true;
                    }
                    Status = Button.ButtonStatus.Down;
                }
            }
            return false;
        }
    }
}
