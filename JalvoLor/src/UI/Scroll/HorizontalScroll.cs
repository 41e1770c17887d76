/*
 * A horizontal ScrollArea that lays elements out in a row from currentScrollPosition. Horizontal
 * drags add to speed, and each Update moves the row by speed × elapsed time. After release, speed
 * decays until it falls below a twentieth of MaxSpeed. A recovering state then eases the row back
 * within the margins and goes idle. After moving, the position is clamped to limits that differ
 * for rows wider or narrower than the view, and base.Update runs last.
 */
using System;
using Microsoft.Xna.Framework.Input.Touch;
using JalvoLor.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.UI.Scroll
{
    public abstract class HorizontalScroll : ScrollArea
    {
        public override float Top
        {
            get { return position.Y; }
        }

        public override float Bottom
        {
            get { return position.Y + altitude; }
        }

        public override float Left
        {
            get { return position.X; }
        }

        public override float Right
        {
            get { return position.X + maxLength; }
        }

        public override float Width
        {
            get { return maxLength; }
        }

        public override float Height
        {
            // Unlike Bottom, Height includes a vertical margin above and below.
            get { return altitude + 2 * marginOffset.Y; }
        }

        public override float ScrollElementsWidth
        {
            get
            {
                if (scrollElements == null || scrollElements.Length <= 0)
                    return 0;

                // Every width comes from the first element; for example, 4 elements 100 wide with
                // an offset of 10 give 4 × 110 − 10 = 430, with no trailing gap.
                return scrollElements.Length * (scrollElements[0].ActualWidth + elementsOffset) - elementsOffset;
            }
        }

        public override float ScrollElementsHeight
        {
            get
            {
                if (scrollElements == null || scrollElements.Length <= 0)
                    return 0;

                return scrollElements[0].ActualHeight;
            }
        }

        public HorizontalScroll(Vector2 position, float elementsOffset, Vector2 marginOffset, float width, float height,
            ScrollElement[] scrollElements, GraphicsDevice graphics)
            : base(position, elementsOffset, marginOffset, width, height, scrollElements, graphics)
        {
            scrollableArea = new Rectangle((int) position.X, (int) position.Y, (int) width, (int) height);
        }

        protected override bool TryScroll(GestureSample gesture)
        {
            if (gesture.GestureType == GestureType.HorizontalDrag)
            {
                // Each drag sample adds to speed instead of replacing it, so quick drags build
                // momentum.
                speed += SpeedMultiplier*gesture.Delta.X;
                return true;
            }

            return false;
        }

        protected override void RecalculateScrollElementPosition(int elementIndex)
        {
            scrollElements[elementIndex].Position = currentScrollPosition;
            // Element i sits at currentScrollPosition plus i × (width + offset).
            scrollElements[elementIndex].Position.X += elementIndex*(scrollElements[elementIndex].ActualWidth + elementsOffset);
        }

        public override void Update(GameTimerEventArgs gameTime, InputState inputState)
        {
            
            switch (currentState)
            {
                case State.RecoveringPosition:

                    // For a row wider than the view: a left edge past the left margin is pulled
                    // left, a right end short of Right minus the margin is pushed right, and
                    // otherwise the row stops.
                    if (ScrollElementsWidth > Width)
                    {
                        if (currentScrollPosition.X > position.X + marginOffset.X)
                        {
                            float t = (currentScrollPosition.X - position.X)/(maxLength - marginOffset.X);
                            // t grows with the overshoot, and SmoothStep moves the speed from a
                            // fifth of MaxSpeed up to MaxSpeed, so a larger overshoot returns
                            // faster.
                            speed = MathHelper.SmoothStep(-MaxSpeed/5, -MaxSpeed, t);
                        }
                        else if (currentScrollPosition.X + ScrollElementsWidth < Right - marginOffset.X)
                        {
                            float t = (Right - currentScrollPosition.X - ScrollElementsWidth)/(maxLength - marginOffset.X);
                            speed = MathHelper.SmoothStep(MaxSpeed/5, MaxSpeed, t);
                        }
                        else
                        {
                            speed = 0;
                            currentState = State.Idle;
                        }

                        break;
                    }


                    // A row narrower than the view is eased back until it lies between position.X
                    // and position.X plus the margin.
                    if (currentScrollPosition.X > position.X + marginOffset.X)
                    {
                        float t = (currentScrollPosition.X - position.X) / (Width - marginOffset.X);
                        t = MathHelper.Clamp(t, 0, 1);
                        speed = MathHelper.SmoothStep(-MaxSpeed / 5, -MaxSpeed, t);
                    }
                    else if (currentScrollPosition.X < position.X)
                    {
                        float t = (position.X - currentScrollPosition.X) / (marginOffset.X);
                        t = MathHelper.Clamp(t, 0, 1);
                        // Recovering from the left uses a gentler range, from an eighth to a
                        // quarter of MaxSpeed.
                        speed = MathHelper.SmoothStep(MaxSpeed / 8, MaxSpeed / 4, t);
                    }
                    else
                    {
                        speed = 0;
                        currentState = State.Idle;
                    }

                    break;
                case State.Released:

                    // Speed decays by Deacceleration once per Update call, not per second.
                    speed *= Deacceleration;

                    if (Math.Abs(speed) < MaxSpeed / 20)
                    {
                        speed = 0;
                        // Once coasting is slow enough, the recovery logic above takes over on the
                        // next frame.
                        currentState = State.RecoveringPosition;
                    }
                    break;

                default:

                    // Other states also decay and zero small speeds, but they never change state.
                    speed *= Deacceleration;

                    if (Math.Abs(speed) < MaxSpeed / 20)
                    {
                        speed = 0;
                    }
                    break;
            }


            // Multiplying by elapsed seconds keeps the movement independent of frame rate.
            float step = (float) (speed*gameTime.ElapsedTime.TotalSeconds);

            currentScrollPosition.X += step;


            if (ScrollElementsWidth > Width)
            {

                // A wide row may overshoot by up to ten margins. For example, with a margin of 5
                // and Right at 500, the left edge stops at 450.
                if (currentScrollPosition.X >= Right - 10*marginOffset.X)
                {
                    currentScrollPosition.X = Right - 10*marginOffset.X;
                    speed = 0;
                }
                else if (currentScrollPosition.X + ScrollElementsWidth <= position.X + 10*marginOffset.X)
                {
                    currentScrollPosition.X = position.X + 10*marginOffset.X - ScrollElementsWidth;
                    speed = 0;
                }
            }
            else if (currentScrollPosition.X <= Left - marginOffset.X)
            {
                currentScrollPosition.X = Left - marginOffset.X;
                speed = 0;
            }
            else if (currentScrollPosition.X + ScrollElementsWidth >= Right + marginOffset.X)
            {
                currentScrollPosition.X = Right + marginOffset.X - ScrollElementsWidth;
                speed = 0;
            }

            // base.Update runs after the new scroll position is set.
            base.Update(gameTime, inputState);
        }
    }
}
