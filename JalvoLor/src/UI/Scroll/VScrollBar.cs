/*
 * Vertical scroll bar thumb for a VerticalScroll. The constructor shows it only when the content
 * is taller than the area and sizes it by the visible fraction. Each read of
 * BarDestinationRectangle places it from the current scroll offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.UI.Scroll
{
    public abstract class VScrollBar : ScrollBar
    {
        public override Rectangle BarDestinationRectangle
        {
            get
            {
                // A zero height means the bar was never sized, so its position is left alone.
                if (barDestinationRectangle.Height != 0)
                {
                    // The fraction scrolled: for example, Top 0, elements at −150, content 500 and
                    // area height 200 give 0.5, placing the thumb halfway down.
                    float value = (scrollArea.Top - scrollArea.ScrollElementsY)/
                                  (scrollArea.ScrollElementsHeight - scrollArea.Height);
                    value = MathHelper.Clamp(value, 0, 1);

                    barDestinationRectangle.Y = (int) MathHelper.Lerp(scrollArea.Top,
                        scrollArea.Bottom - barDestinationRectangle.Height, value);
                }

                return barDestinationRectangle;
            }
        }

        public VScrollBar(VerticalScroll scrollArea) : base(scrollArea)
        {
            barDestinationRectangle = new Rectangle();
            // The thumb is 7 pixels wide against the area's right edge.
            int margin = 7;

            Visible = scrollArea.ScrollElementsHeight - scrollArea.Height > 0;
            if (Visible)
            {
                barDestinationRectangle.Width = margin;
                barDestinationRectangle.X = (int) (scrollArea.Right - barDestinationRectangle.Width);
                // The thumb height is the visible fraction of the area; for example, 200 out of
                // 500 gives 80 pixels.
                barDestinationRectangle.Height =
                    (int) MathHelper.Lerp(0, scrollArea.Height, scrollArea.Height/scrollArea.ScrollElementsHeight);
            }
        }
    }
}
