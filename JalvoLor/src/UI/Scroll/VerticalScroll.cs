namespace JalvoLor.UI.Scroll
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;
    using JalvoLor.Input;

    /// <summary>
    /// Represents a vertical scroll area.
    /// </summary>
    public abstract class VerticalScroll : ScrollArea
    {
        // vislina liste i pozicija na ekranu
        ///<summary>
        ///Location of the top side of the scroll area.
        ///</summary>
        public override float Top
        {
            get { return position.Y; }
        }
        ///<summary>
        ///Location of the bottom side of the scroll area.
        ///</summary>
        public override float Bottom
        {
            get { return position.Y + maxLength; }
        }
        // širina liste
        ///<summary>
        ///Location of the left side of the scroll area.
        ///</summary>
        public override float Left
        {
            get { return position.X; }
        }
        ///<summary>
        ///Location of the right side of the scroll area.
        ///</summary>
        public override float Right
        {
            get { return position.X + altitude; }
        }
        ///<summary>
        ///The width of the scroll area.
        ///</summary>
        public override float Width
        {
            get { return altitude + 2 * marginOffset.X; }
        }
        ///<summary>
        ///The height of the scroll area.
        ///</summary>
        public override float Height
        {
            get { return maxLength; }
        }
        // širina i visina elemenata složenih u istoj jednolinijskoj listi
        ///<summary>
        ///The width of the set of scroll elements.
        ///</summary>
        public override float ScrollElementsWidth
        {
            get
            {
                if (scrollElements == null || scrollElements.Length <= 0) // ako je lista prazna ili ne postoji, ne radi nikakvu matematiku
                    return 0;

                return scrollElements[0].ActualWidth; // vraća širinu prvog elementa
            }
        }
        ///<summary>
        ///The height of the set of scroll elements.
        ///</summary>
        public override float ScrollElementsHeight
        {
            get
            {
                if (scrollElements == null || scrollElements.Length <= 0) // ako je lista prazna ili ne postoji, ne radi nikakvu matematiku
                    return 0;

                return scrollElements.Length * (scrollElements[0].ActualHeight + elementsOffset) - elementsOffset; // visina složenih liste
            }
        }

        public VerticalScroll(Vector2 position, float elementsOffset, Vector2 marginOffset, float width, float height, ScrollElement[] scrollElements, GraphicsDevice graphics)
            : base(position, elementsOffset, marginOffset, height, width, scrollElements, graphics)
        {
            scrollableArea = new Rectangle((int)position.X, (int)position.Y, (int)width, (int)height); // raspoloživa površina za pomjeranje ScrollElements
        }

        /// <summary>
        /// Attempts to interpret the gesture as a dragging gesture, and if the gesture was accepted, moves the area accordingly.
        /// </summary>
        /// <param name="gesture">The gesture to test.</param>
        /// <returns>True if the gesture was accepted, otherwise false.</returns>
        protected override bool TryScroll(GestureSample gesture) // pomjera u zadanom pravcu (scroll) ukoliko je argument gesture.GestureType primio vertical drag
        {
            if (gesture.GestureType != GestureType.VerticalDrag) // sigurnosti radi
                return false;

            speed += SpeedMultiplier * gesture.Delta.Y; // pomjeraj brzinu za atribut brzine u klasi puta atribut

            return true;
        }

        protected override void RecalculateScrollElementPosition(int elementIndex) // recalkulišeš novu poziciju UI elementa u odnosu na trenutnu poziciju
        {
            scrollElements[elementIndex].Position = currentScrollPosition; // ažuriraj trenutnu poziciju UI elementa
            scrollElements[elementIndex].Position.Y += elementIndex * (scrollElements[elementIndex].ActualHeight + elementsOffset); // pomjeri za ovo
        }

        /// <summary>
        /// Updates the currenty displayed set of elements based on previously entered user inputs.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        /// <param name="inputState">The current pressed buttons.</param>
        public override void Update(GameTimerEventArgs gameTime, InputState inputState) // update-uj listu (scroll area) prosljeđenim inputom i vremenom
        {
            switch (currentState)
            {
                #region case State.RecoveringPosition
                case State.RecoveringPosition:
                    if (this.ScrollElementsHeight > this.Height)
                    {
                        if (currentScrollPosition.Y > position.Y + marginOffset.Y) // ako je trenutna pozicija liste pomjerena preko gornje margine
                        {
                            float lerpAmount = (currentScrollPosition.Y - position.Y) / (this.Height - marginOffset.Y);
                            speed = MathHelper.SmoothStep(-MaxSpeed / 5, -MaxSpeed, lerpAmount); // idi ka ovoj poziciji
                        }
                        else if (currentScrollPosition.Y + ScrollElementsHeight < Bottom - marginOffset.Y) // analogno – ako je lista pomjerena preko donje margine
                        {
                            float lerpAmount = (Bottom - currentScrollPosition.Y - ScrollElementsHeight) / (this.Height - marginOffset.Y);
                            speed = MathHelper.SmoothStep(MaxSpeed / 5, MaxSpeed, lerpAmount);
                        }
                        else // ako je lista unutar granica
                        {
                            speed = 0;
                            this.currentState = State.Idle;
                        }
                    }
                    else
                    {
                        if (currentScrollPosition.Y > position.Y + marginOffset.Y)
                        {
                            float lerpAmount = (currentScrollPosition.Y - position.Y) / (this.Height - marginOffset.Y);
                            lerpAmount = MathHelper.Clamp(lerpAmount, 0, 1);
                            speed = MathHelper.SmoothStep(-MaxSpeed / 5, -MaxSpeed, lerpAmount);
                        }
                        else if (currentScrollPosition.Y < position.Y)
                        {
                            float lerpAmount = (position.Y - currentScrollPosition.Y) / (marginOffset.Y);
                            lerpAmount = MathHelper.Clamp(lerpAmount, 0, 1);

                            speed = MathHelper.SmoothStep(MaxSpeed / 8, MaxSpeed / 4, lerpAmount);
                        }
                        else
                        {
                            speed = 0;
                            this.currentState = State.Idle;
                        }
                    }
                    break;
                #endregion

                #region case State.Released
                case State.Released:
                    speed *= Deacceleration; // usporavajući koeficijent

                    if (Math.Abs(speed) < (MaxSpeed / 20)) // ako je brzina dovoljno mala, zaustavi listu i vrati je na mjesto
                    {
                        this.currentState = State.RecoveringPosition;
                        speed = 0;
                    }
                    break;
                #endregion

                #region default case
                default:
                    speed *= Deacceleration; // usporavanje liste
                    if (Math.Abs(speed) < MaxSpeed / 20) // ako je brzina dovoljno mala, zaustavi listu
                    {
                        speed = 0;
                    }
                    break;
                #endregion
            }

            currentScrollPosition.Y += (float)(speed * gameTime.ElapsedTime.TotalSeconds); // pomjeri za pun pomjeraj

            // ako su elementi viši od liste
            if (this.ScrollElementsHeight > this.Height)
            {
                if (currentScrollPosition.Y >= Bottom - 10 * marginOffset.Y) // ako je pomjeraj veći od donje granice
                {
                    currentScrollPosition.Y = Bottom - 10 * marginOffset.Y; // vrati ga na granicu
                    speed = 0;
                }
                else if (currentScrollPosition.Y + ScrollElementsHeight <= position.Y + 10 * marginOffset.Y) // ako je lista pomjerena preko gornje granice
                {
                    currentScrollPosition.Y = position.Y + 10 * marginOffset.Y - ScrollElementsHeight; // vrati listu na granicu
                    speed = 0;
                }                
            }
            else
            {
                if (currentScrollPosition.Y <= Top - marginOffset.Y)
                {
                    currentScrollPosition.Y = Top - marginOffset.Y;
                    speed = 0;
                }
                else if (currentScrollPosition.Y + ScrollElementsHeight >= Bottom + marginOffset.Y)
                {
                    currentScrollPosition.Y = Bottom - ScrollElementsHeight + marginOffset.Y;
                    speed = 0;
                }
            }

            base.Update(gameTime, inputState);
        }
    }
}
