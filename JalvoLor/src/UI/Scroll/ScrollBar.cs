using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.UI.Scroll
{
    /// <summary>
    /// A scroll bar which belongs to a scroll area.
    /// </summary>
    public abstract class ScrollBar
    {
        protected ScrollArea scrollArea;  // ciljna lista
        protected Rectangle barDestinationRectangle; // relativni pravougaonik u odnosu na startnu poziciju

        /// <summary>
        /// The visibility of the scroll bar. If the cumulative length of the elements of the scroll area is smaller than the max length of the scroll area, the scroll bar is not visible (Visible is set to false).
        /// </summary>
        public bool Visible { get; set; } // vidljivost scroll bar-a

        /// <summary>
        /// The destination rectangle of the scroll bar.
        /// </summary>
        public abstract Rectangle BarDestinationRectangle { get; } // relativna pozicija pravougaonika u odnosu na polaznu poziciju

        // konstruktor
        public ScrollBar(ScrollArea scrollArea)
        {
            this.scrollArea = scrollArea; // “ciljna” pomjerajuća površina u odnosu na koju “mjeri” sebe
        }

        /// <summary>
        /// Draws the scroll bar using a spritebatch that has been prepared for drawing it's place in the scroll area.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch used for drawing.</param>
        public abstract void Draw(SpriteBatch spriteBatch); // crta scrollbar koristeći prosljeđeni spriteBatch
    }
}
