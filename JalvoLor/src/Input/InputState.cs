/*
 * Captures one frame of touch input: Update reads the current touch points and moves every pending
 * gesture into Gestures, which is cleared first so it holds only this frame's gestures.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace JalvoLor.Input
{
    public class InputState
    {
        public TouchCollection TouchState;
        public readonly List<GestureSample> Gestures;

        public InputState()
        {
            Gestures = new List<GestureSample>();
        }

        public void Update()
        {
            TouchState = TouchPanel.GetState();

            Gestures.Clear();

            // Reading until none remain empties the queue; only gestures enabled on TouchPanel are
            // queued, so this list follows the top screen's EnabledGestures.
            while (TouchPanel.IsGestureAvailable)
            {
                Gestures.Add(TouchPanel.ReadGesture());
            }
        }
    }
}
