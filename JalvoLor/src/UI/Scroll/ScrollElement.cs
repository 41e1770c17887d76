/*
 * Base class for items inside a scroll area. Subclasses supply their size and drawing, and the
 * scroll area writes Position. IsPressed tests a gesture against a rectangle rebuilt from Position
 * and size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace JalvoLor.UI.Scroll
{
    public abstract class ScrollElement
    {
        protected float actualWidth;
        protected float actualHeight;
        public int ID { get; set; }
        /// <summary>
        /// A public field, so callers can adjust Position.X in place, as HorizontalScroll does.
        /// </summary>
        public Vector2 Position;

        protected Rectangle touchArea;

        public abstract float ActualWidth { get; }
        public abstract float ActualHeight { get; }

        /// <summary>
        /// Rebuilt on every read, truncating to whole pixels; for example, X 10.7 becomes 10.
        /// </summary>
        protected Rectangle TouchArea
        {
            get
            {
                touchArea.X = (int) Position.X;
                touchArea.Y = (int) Position.Y;
                touchArea.Width = (int) ActualWidth;
                touchArea.Height = (int) ActualHeight;
                return touchArea;
            }
        }

        public ScrollElement(int ID)
        {
            touchArea = new Rectangle();
            this.ID = ID;
        }

        public abstract void Draw(SpriteBatch spriteBatch);

        public bool IsPressed(GestureSample gesture)
        {
            if (TouchArea.Contains((int) gesture.Position.X, (int) gesture.Position.Y))
                return true;
            return false;
        }

    }
}
