/*
 * A tap-driven drop-down menu that animates its items between stacked and spread-out positions and
 * reports selections through events. A tap inside the square toggle button flips the state between
 * opening and closing. Each Update call then places every item from the shared elapsed-time value
 * and checks for item taps, but only once the menu is fully open. It then advances or rewinds that
 * time and raises TransitionFinished when a transition ends. Draw reads the same state to decide
 * whether items are shown and which button image appears.
 */
using JalvoLor.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.UI.DropDown
{
    public class DropDownMenu
    {
        public enum TransitionState
        {
            Collapsed,
            Expanding,
            Expanded,
            Collapsing
        }
        /// <summary>
        /// The elapsed time runs between 0 and this value, and the ratio of the two sets how far
        /// each item has slid out.
        /// </summary>
        private const float TOTAL_TRANSITION_TIME = 200.0f; //milliseconds
        private List<DropDownElement> menuElements;
        private Vector2 position;
        private float elementsOffset;
        private TransitionState transitionState;
        private float elapsedTransitionTime;
        private int collapseButtonSize;
        public event EventHandler Clicked;
        public event EventHandler TransitionFinished;
        private Texture2D buttonsTexture;
        private Button.ButtonStatus collapseButtonStatus;
        private Rectangle collapseButtonDestinationRectangle;
        private Rectangle collapseButtonNormalSourceRectangle;
        private Rectangle collapseButtonOverlaySourceRectangle;

        /// <summary>
        /// SetState matches the elapsed time to the initial state, so an Expanded menu starts open.
        /// </summary>
        public DropDownMenu(TransitionState initialState,
            Texture2D buttonsTexture,
            Vector2 position, float elementsOffset, Rectangle normalTextureRectangle, Rectangle overlayTextureRectangle)
        {
            this.position = position;
            this.elementsOffset = elementsOffset;
            this.menuElements = new List<DropDownElement>();
            this.SetState(initialState);

            this.buttonsTexture = buttonsTexture;
            // The toggle button is square, with its side taken from the width of the normal
            // texture rectangle.
            this.collapseButtonSize = normalTextureRectangle.Width;
            this.collapseButtonDestinationRectangle = new Rectangle((int)position.X, (int)position.Y, collapseButtonSize, collapseButtonSize);
            this.collapseButtonNormalSourceRectangle = normalTextureRectangle;
            this.collapseButtonOverlaySourceRectangle = overlayTextureRectangle;
        }

        public DropDownMenu(Texture2D buttonsTexture,
            Vector2 position,
            float elementsOffset, Rectangle normalTextureRectangle, Rectangle overlayTextureRectangle)
        {
            this.position = position;
            this.elementsOffset = elementsOffset;
            this.menuElements = new List<DropDownElement>();
            this.elapsedTransitionTime = 0.0f;
            this.transitionState = TransitionState.Collapsed;

            this.buttonsTexture = buttonsTexture;
            this.collapseButtonSize = normalTextureRectangle.Width;
            this.collapseButtonDestinationRectangle = new Rectangle((int)position.X, (int)position.Y, collapseButtonSize, collapseButtonSize);
            this.collapseButtonNormalSourceRectangle = normalTextureRectangle;
            this.collapseButtonOverlaySourceRectangle = overlayTextureRectangle;
        }

        public void SetState(TransitionState newState)
        {
            transitionState = newState;
            if (newState == TransitionState.Expanded)
                elapsedTransitionTime = TOTAL_TRANSITION_TIME;
            else if (newState == TransitionState.Collapsed)
                elapsedTransitionTime = 0.0f;
        }

        public void Add(DropDownElement element)
        {
            // Centres the scaled element under the button, shifted left by half the scaled offset.
            // For example, with X 100, button 64, width 40, scale 1 and offset 10: 100 + 32 - 20 -
            // 5 gives 107.
            element.X = this.position.X + collapseButtonSize / 2.0f - element.ActualWidth / 2.0f - elementsOffset * element.Scale / 2.0f;
            element.Y = this.position.Y;
            menuElements.Add(element);
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of elementType are kept.
        /// </summary>
        public void RemoveElement(Type elementType)
        {
            for (int i = 0; i < menuElements.Count; i++)
            {
                if (menuElements[i].GetType() == elementType)
                {
                    // Removes the first element carrying the same ID. The decrement that follows
                    // keeps the index on the item that moved into this slot.
                    menuElements.Remove(menuElements.First(e => e.ID == menuElements[i].ID));
                    i--;
                }
            }
        }
        /// <summary>
        /// With fraction 0, every item sits at position.Y plus the offset. At full time, item n is
        /// n+1 steps down, each step being the offset plus its scaled height. For example, with
        /// fraction 0.5, index 1, offset 10, height 50, scale 1 and Y 0: 10 + 0.5 * 2 * 60 gives
        /// 70.
        /// </summary>
        private void RecalculateScrollElementPosition(int elementIndex)
        {
            var fraction = elapsedTransitionTime / TOTAL_TRANSITION_TIME;
            menuElements[elementIndex].Y = elementsOffset + this.position.Y +
                fraction * (elementIndex + 1) *
                    (elementsOffset + menuElements[elementIndex].ActualHeight);
        }

        /// <summary>
        /// Reversing mid-animation keeps the current elapsed time, so the items slide back from
        /// where they are rather than jumping.
        /// </summary>
        private void collapseButtonClicked()
        {
            if (this.transitionState == TransitionState.Collapsed ||
                this.transitionState == TransitionState.Collapsing)
            {
                this.transitionState = TransitionState.Expanding;
            }
            else if (this.transitionState == TransitionState.Expanded || this.transitionState == TransitionState.Expanding)
            {
                // Closing the menu also raises Clicked with ID 0 and shows the button as up right
                // away.
                this.transitionState = TransitionState.Collapsing;
                collapseButtonStatus = Button.ButtonStatus.Up;
                if (Clicked != null)
                {
                    Clicked(this, new DropDownElementSelectedEventArgs(0));
                }
            }
        }

        /// <summary>
        /// Button taps are handled first, so a state change takes effect in this same frame's
        /// position and timing steps.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTimerEventArgs gameTime, InputState inputState)
        {
            foreach (var gesture in inputState.Gestures)
            {
                if (gesture.GestureType == Microsoft.Xna.Framework.Input.Touch.GestureType.Tap)
                {
                    if (collapseButtonDestinationRectangle.Contains((int)gesture.Position.X, (int)gesture.Position.Y))
                    {
                        collapseButtonClicked();
                    }
                }
            }
            // Positions are refreshed every frame, even when the menu is idle, so each item always
            // matches the current elapsed time.
            for (int i = 0; i < menuElements.Count; i++)
            {
                this.RecalculateScrollElementPosition(i);
                // Item taps count only while fully expanded. The break reports a single selection
                // per frame and leaves later items unmoved until the next frame.
                if (this.transitionState == TransitionState.Expanded && menuElements[i].IsClicked(inputState))
                {
                    if (Clicked != null)
                    {
                        Clicked(this, new DropDownElementSelectedEventArgs(menuElements[i].ID));
                    }
                    break;
                }
            }
            switch (this.transitionState)
            {
                case TransitionState.Collapsed:
                    collapseButtonStatus = Button.ButtonStatus.Up;
                    break;
                case TransitionState.Expanding:
                    // Counts up toward the full time, then clamps to it, so positions never
                    // overshoot the fully open layout.
                    this.elapsedTransitionTime += (float)gameTime.ElapsedTime.TotalMilliseconds;
                    if (elapsedTransitionTime >= TOTAL_TRANSITION_TIME)
                    {
                        elapsedTransitionTime = TOTAL_TRANSITION_TIME;
                        this.transitionState = TransitionState.Expanded;
                        if (TransitionFinished != null)
                        {
                            TransitionFinished(this, new DropDownTransitionFinishedEventArgs(TransitionState.Expanding, TransitionState.Expanded));
                        }
                    }
                    // The button shows its pressed image throughout opening and while open.
                    collapseButtonStatus = Button.ButtonStatus.Down;
                    break;
                case TransitionState.Expanded:
                    collapseButtonStatus = Button.ButtonStatus.Down;
                    break;
                case TransitionState.Collapsing:
                    // Counts down to zero and clamps, so closing retraces the opening path in
                    // reverse.
                    this.elapsedTransitionTime -= (float)gameTime.ElapsedTime.TotalMilliseconds;
                    if (elapsedTransitionTime <= 0.0f)
                    {
                        elapsedTransitionTime = 0.0f;
                        this.transitionState = TransitionState.Collapsed;
                        if (TransitionFinished != null)
                        {
                            TransitionFinished(this, new DropDownTransitionFinishedEventArgs(TransitionState.Collapsing, TransitionState.Collapsed));
                        }
                    }
                    collapseButtonStatus = Button.ButtonStatus.Up;
                    break;

            }
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D spriteSheet)
        {
            if (transitionState != TransitionState.Collapsed)
            {
                // Items are drawn from last to first, so earlier items, which sit closer to the
                // button, end up on top where they overlap.
                for (int i = menuElements.Count - 1; i >= 0; i--)
                {
                    // A screenshot element draws its own content first, and the shared
                    // sprite-sheet frame is then drawn over it.
                    if (menuElements[i] is ScreenshotElement)
                    {
                        (menuElements[i] as ScreenshotElement).Draw(spriteBatch);
                    }
                    spriteBatch.Draw(spriteSheet, menuElements[i].position, menuElements[i].ElementTextureRectangle, Color.White, 0.0f, Vector2.Zero, menuElements[i].Scale, SpriteEffects.None, 0);
                }
            }
            // The overlay rectangle appears only while the status is Down, which Update sets for
            // the expanding and expanded states.
            if (collapseButtonStatus != Button.ButtonStatus.Down)
            {
                spriteBatch.Draw(buttonsTexture, collapseButtonDestinationRectangle, collapseButtonNormalSourceRectangle, Color.White);
            }
            else
            {
                spriteBatch.Draw(buttonsTexture, collapseButtonDestinationRectangle, collapseButtonOverlaySourceRectangle, Color.White);
            }
        }
    }
}
