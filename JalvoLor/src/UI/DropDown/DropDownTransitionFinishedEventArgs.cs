using System;

namespace JalvoLor.UI.DropDown
{
    /// <summary>
    /// Immutable event data holding two DropDownMenu.TransitionState values, one exposed as the
    /// finished transition and one as the started transition. Both are fixed by the constructor and
    /// can only be read afterwards.
    /// </summary>
    public class DropDownTransitionFinishedEventArgs : EventArgs
    {
        private DropDownMenu.TransitionState transitionFinished;
        private DropDownMenu.TransitionState transitionStarted;

        public DropDownMenu.TransitionState TransitionFinished
        {
            get
            {
                return transitionFinished;
            }
        }
        public DropDownMenu.TransitionState TransitionStarted
        {
            get
            {
                return transitionStarted;
            }
        }

        /// <summary>
        /// Finished comes first and started second. Both have the same type, so swapping them at a
        /// call site compiles and silently swaps the two properties.
        /// </summary>
        public DropDownTransitionFinishedEventArgs(DropDownMenu.TransitionState transitionFinished,DropDownMenu.TransitionState transitionStarted)
        {
            this.transitionFinished = transitionFinished;
            this.transitionStarted = transitionStarted;
        }
    }
}
