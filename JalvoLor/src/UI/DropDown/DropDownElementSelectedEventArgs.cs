using System;

namespace JalvoLor.UI.DropDown
{
    /// <summary>
    /// Immutable event data holding one integer element ID, set once by the constructor and read
    /// through ElementID.
    /// </summary>
    public class DropDownElementSelectedEventArgs : EventArgs
    {
        private int elementID;
        public int ElementID
        {
            get
            {
                return elementID;
            }
        }
        public DropDownElementSelectedEventArgs(int ID)
        {
            this.elementID = ID;
        }
    }
}
