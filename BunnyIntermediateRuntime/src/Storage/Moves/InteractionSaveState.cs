using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace BunnyIntermediateRuntime.Storage.Moves
{
    public class InteractionSaveState
    {
        #region EVENTS
        /// <summary>
        /// Raised from the background worker whenever the state changes and should be saved.
        /// </summary>
        public event EventHandler Modified;

        #endregion
        #region PROPERTIES
        /// <summary>
        /// Found state of each interaction move, indexed by the move's value.
        /// </summary>
        public List<bool> StatesList { get; set; }

        public int CompletedMovesCount
        {
            get
            {
                int total = 0;
                foreach (bool state in StatesList)
                {
                    if (state)
                        total++;
                }

                return total;
            }
        }

        public int TotalMovesCount
        {
            get
            {
                return (int)InteractionMove.Count;
            }
        }

        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public InteractionSaveState()
        {
            saveThread = new BackgroundWorker();
            saveThread.DoWork += new DoWorkEventHandler(saveThread_DoWork);
        }

        /// <summary>
        /// Constructor initializing the list elements.
        /// </summary>
        private InteractionSaveState(List<bool> statesList)
            : this()
        {
            this.StatesList = statesList;
        }
        #endregion

        #region STATIC METHODS
        /// <summary>
        /// Handy method to start a new default save
        /// </summary>
        public static InteractionSaveState InitializeDefault()
        {
            List<bool> movesList = new List<bool>((int)InteractionMove.Count);
            for (int i = 0; i < (int)InteractionMove.Count; i++)
            {
                movesList.Add(false);
            }
            return new InteractionSaveState(movesList);
        }
        #endregion

        #region METHODS
        public bool CheckNewInteractionMove(InteractionMove move)
        {
            int idx = (int)move;
            if (idx >= (int)InteractionMove.Count)
                return false;

            if (!StatesList[idx])
            {
                StatesList[idx] = true;
                //NOTE: Cannot wait until the save is completed
                if (!saveThread.IsBusy)
                    this.saveThread.RunWorkerAsync();
                return true;
            }
            return false;
        }
        #endregion

        #region BACKGROUND SAVE WORKER

        private BackgroundWorker saveThread = null;
        private void saveThread_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (saveThread)
            {
                this.Modified.Invoke(this, null);
            }
        }

        #endregion
    }
}
