namespace JalvoLor.UI.Scroll
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A scroll bar which belongs to an horizontal scroll area.
    /// </summary>
    public abstract class HScrollBar : ScrollBar
    {
        /// <summary>
        /// The destination rectangle of the scroll bar.
        /// </summary>
        public override Rectangle BarDestinationRectangle
        {
            get
            {
                if (Visible)
                {
                    float lerpAmount = (scrollArea.Left - scrollArea.ScrollElementsX) / (scrollArea.ScrollElementsWidth - scrollArea.Width); // linearna interpolacija između -max daljine pomjeranja i 0
                    lerpAmount = MathHelper.Clamp(lerpAmount, 0, 1); // 0-1 pomjeraj

                    barDestinationRectangle.X = (int)MathHelper.Lerp(scrollArea.Left, scrollArea.Right - barDestinationRectangle.Width, lerpAmount); // novi polazni x atributa u zavisnosti od množitelja scroll-a na slideru
                }
                return barDestinationRectangle; // vrati rezultat računanja
            }
        }

        // konstruktor
        public HScrollBar(HorizontalScroll scrollArea, int barHeight) : base(scrollArea)
        {
            this.barDestinationRectangle = new Rectangle();

            if (scrollArea.ScrollElementsWidth - scrollArea.Width > 0) // ispravno inicijalizuj parametre (pomjer i velicina)
            {
                Visible = true; // sadržaj je širi od prostora, pa scrollbar prati poziciju
                barDestinationRectangle.Height = barHeight; // scrollbar-ov atribut visine jednak je prosleđenoj visini
                barDestinationRectangle.Y = (int)(scrollArea.Bottom - barDestinationRectangle.Height); // y poziciju redefiniši kao okvirnu y poziciju
                barDestinationRectangle.Width = (int)MathHelper.Lerp(0, scrollArea.Width, scrollArea.Width / scrollArea.ScrollElementsWidth); // scrollbar-ov atribut širine jednak je proporcijalnoj širini prostora u kojem je smješten
            }
            else
            {
                Visible = false; // ako sadržaj liste nije veći od prostora u kojem “živi”, pomjeraj nema smisla
            }
        }
    }
}
