namespace JalvoLor.UI.Scroll
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input.Touch;
    using JalvoLor.Input;
    using System;

    /// <summary>
    /// A class representing an area of elements representing user input elements.
    /// </summary>
    public abstract class ScrollArea
    {
        protected enum State // stanja scroll ekrana
        {
            Idle,
            Dragging,
            Released,
            RecoveringPosition,
        }

        public class PressedElementIDArgs : EventArgs // argument koji vraća ID elementa koji je pritisnut. Koristi se za proizvedeni događaj "PressedElement"
        {
            // varijable
            public int ID;  // ID elementa

            // konstruktor
            public PressedElementIDArgs(int ID)
            {
                this.ID = ID;
            }
        }

        ///<summary>
        ///Location of the top side of the scroll area.
        ///</summary>
        public abstract float Top { get; }      // getter
        ///<summary>
        ///Location of the bottom side of the scroll area.
        ///</summary>
        public abstract float Bottom { get; }   // getter
        ///<summary>
        ///Location of the left side of the scroll area.
        ///</summary>
        public abstract float Left { get; }     // getter
        ///<summary>
        ///Location of the right side of the scroll area.
        ///</summary>
        public abstract float Right { get; }    // getter
        ///<summary>
        ///The width of the scroll area.
        ///</summary>
        public abstract float Width { get; }    // getter
        ///<summary>
        ///The height of the scroll area.
        ///</summary>
        public abstract float Height { get; }   // getter
        ///<summary>
        ///The width of the set of scroll elements.
        ///</summary>
        public abstract float ScrollElementsWidth { get; }  // getter
        ///<summary>
        ///The height of the set of scroll elements.
        ///</summary>
        public abstract float ScrollElementsHeight { get; } // getter

        protected ScrollElement[] scrollElements;    // objekti kojima se u ovoj klasi barata (UI elementi za unos)
        protected Vector2 currentScrollPosition;     // lista – trenutna pozicija liste unutar koje se nalazi UI
        protected Vector2 position;                  // lista – pozicija
        protected Vector2 marginOffset;              // marginOffset
        protected float elementsOffset;              // razmak između scroll elemenata
        protected float speed;                       // lista – brzina pomjeranja
        protected State currentState;                // lista – trenutno stanje
        protected float maxLength;                   // lista – maksimalna dužina
        protected float altitude;                    // lista – visina
        protected Rectangle scrollableArea;          // lista – pomjerajuća površina

        protected ScrollBar scrollBar;                  // lista – scrollbar
        protected SpriteBatch localSpriteBatch;         // SpriteBatch za crtanje UI
        public GraphicsDevice graphics;                 // Uređaj za renderiranje

        /// <summary>
        /// Sets the max speed of the scroll area.
        /// </summary>
        public float MaxSpeed { get; set; } // lista – maksimalna brzina
        /// <summary>
        /// Sets the speed multiplier of the scroll area. Determines how much the speed changes with the distance of a drag gesture.
        /// </summary>
        public float SpeedMultiplier { get; set; } // lista – množitelj brzine
        /// <summary>
        /// Sets the deacceleration coefficient of the scroll area.
        /// </summary>
        public float Deacceleration { get; set; } // lista – deaccljeracija

        /// <summary>
        /// The event handler for the ElementPressed event, containing the ID of the pressed element as an argument.
        /// </summary>
        public event EventHandler ElementPressed;

        #region Accessors
        ///<summary>
        ///The X coordinate of the currently displayed set of elements.
        ///</summary>
        public float ScrollElementsX
        {
            get { return currentScrollPosition.X; } // getter
            set { currentScrollPosition.X = value; } // setter
        }
        ///<summary>
        ///The Y coordinate of the currently displayed set of elements.
        ///</summary>
        public float ScrollElementsY
        {
            get { return currentScrollPosition.Y; } // getter
            set { currentScrollPosition.Y = value; } // setter
        }
        #endregion

        // konstruktor
        public ScrollArea(Vector2 position, float elementsOffset, Vector2 marginOffset, float maxLength, float altitude, ScrollElement[] scrollElements, GraphicsDevice graphics)
        {
            GestureType requiredGestures = GestureType.Tap | GestureType.HorizontalDrag | GestureType.VerticalDrag | GestureType.DragComplete; // gestovi na koje lista reaguje
            if ((TouchPanel.EnabledGestures & requiredGestures) != requiredGestures)
            {
                throw new Exception("Required gestures not active");
            }

            // namještanje vrijednosti prosljeđenih kao argumenti
            this.position = position;
            this.currentScrollPosition = position + marginOffset;
            this.elementsOffset = elementsOffset;
            this.marginOffset = marginOffset;
            this.scrollElements = scrollElements;
            this.maxLength = maxLength;
            this.altitude = altitude;
            this.graphics = graphics;

            this.currentState = State.Idle; // trenutno stanje liste je idle (miruje)

            localSpriteBatch = new SpriteBatch(graphics); // njen spritebatch


            for (int i = 0; i < scrollElements.Length; i++)
            {
                this.RecalculateScrollElementPosition(i); // pomjeranje UI elemenata u odnosu na statičnu tačku (poziciju)
            }
        }

        /// <summary>
        /// Recalculates the position of the scroll element at a given index.
        /// </summary>
        /// <param name="elementIndex">The index of the scroll element to recalculate.</param>
        protected abstract void RecalculateScrollElementPosition(int elementIndex); // apstraktna metoda

        /// <summary>
        /// Attempts to interpret the gesture as a dragging gesture, and if the gesture was accepted, moves the area accordingly.
        /// </summary>
        /// <param name="gesture">The gesture to test.</param>
        /// <returns>True if the gesture was accepted, otherwise false.</returns>
        protected abstract bool TryScroll(GestureSample gesture); // apstraktna metoda

        /// <summary>
        /// Handles the gestures of the current input state.
        /// </summary>
        /// <param name="inputState">The current input state.</param>
        protected void HandleGestures(InputState inputState) // barata gestovima
        {
            Point point = new Point(); // novi "element" koji nas zanima, odnosno pomoću točke (x,y)


            // iteracija kroz sve detektovene gestove
            for (int i = 0; i < inputState.Gestures.Count; i++)
            {
                // temp objekat za trenutni detektovani gest
                GestureSample gesture = inputState.Gestures[i];

                if (gesture.GestureType == GestureType.DragComplete) // ako si otpustio
                {
                    currentState = State.Released; // lista je otpuštena
                    continue;
                }

                point.X = (int)gesture.Position.X; // X
                point.Y = (int)gesture.Position.Y; // Y

                if (!scrollableArea.Contains(point)) // sigurnosti radi
                {
                    continue;
                }

                if (TryScroll(gesture)) // pokušaj pomjeriti listu i ukloni gest
                {
                    currentState = State.Dragging; // lista je pomjerena
                    inputState.Gestures.RemoveAt(i); // izbaci obrađeni gest
                    i--; // vrati indeks jer je gest izbačen
                }
                else if (gesture.GestureType == GestureType.Tap && currentState == State.Idle) // reakcija na tap dok lista miruje
                {
                    // iteriraj kroz svaki UI element liste
                    for (int j = 0; j < scrollElements.Length; j++)
                    {
                        ScrollElement scrollElement = scrollElements[j]; // j-ti element

                        if (scrollElement.IsPressed(gesture)) // ako tap pogađa baš ovaj element
                        {
                            this.HandleElementPress(scrollElement, j); // obrada pritiska elementa
                            if (this.ElementPressed != null) // ako se neko prijavio na događaj
                            {
                                this.ElementPressed(scrollElement, new PressedElementIDArgs(scrollElement.ID));
                            }

                            inputState.Gestures.RemoveAt(i); // izbaci ga iz tap gestova

                            --i; // vrati indeks jer je gest izbačen
                            break;
                        }
                    }
                }

                // ovo radi limitirajući maksimalnu brzinu pomjeranja
                speed = MathHelper.Clamp(speed, -MaxSpeed, MaxSpeed);
            }
        }

        /// <summary>
        /// Handles the press of a scroll element.
        /// </summary>
        /// <param name="element">The pressed UI element.</param>
        /// <param name="elementIndex">The index of the pressed element.</param>
        protected virtual void HandleElementPress(ScrollElement element, int elementIndex) // obrada pritisnutog elementa
        {
        }

        /// <summary>
        /// Updates the current state of the scroll area.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        /// <param name="inputState">The current pressed buttons.</param>
        public virtual void Update(GameTimerEventArgs gameTime, InputState inputState) // update-uje trenuto stanje koristeći prosljeđeni elementi (vrijeme i input)
        {
            this.HandleGestures(inputState); // pokrećemo handleGestures metodu za ovu klasu

            for (int i = 0; i < scrollElements.Length; i++)
            {
                this.RecalculateScrollElementPosition(i); // pomjerimo UI elemente u odnosu na statičku tačku
            }
        }

        /// <summary>
        /// Draws the scroll area.
        /// </summary>
        public virtual void Draw() // iscrtaj listu
        {
            // konfiguriše rasterizaciju prije crtanja
            graphics.RasterizerState = new RasterizerState { ScissorTestEnable = true }; // konfigurišeš stanje rasterizacije

            graphics.ScissorRectangle = scrollableArea; // pravougaonik škara koji predstavlja pomjerajuću površinu

            localSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, graphics.RasterizerState); // započni crtanje

            #region Crtanje
            // crtaj scroll elemente (UI) od zadnjeg prema prvom
            for (int i = scrollElements.Length - 1; i >= 0; i--)
            {
                scrollElements[i].Draw(localSpriteBatch); // scroll element se svrstava u batch za crtanje ove localSpriteBatch metode
            }

            if (scrollBar != null) // ako scrollbar postoji
                scrollBar.Draw(localSpriteBatch);
            #endregion

            localSpriteBatch.End(); // završi se crtanje

            //Deaktivira test škara
            graphics.RasterizerState = new RasterizerState { ScissorTestEnable = false };
        }
    }
}
