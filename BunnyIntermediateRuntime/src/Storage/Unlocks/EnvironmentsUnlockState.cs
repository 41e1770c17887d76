using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace BunnyIntermediateRuntime.Storage.Unlocks
{
    public class EnvironmentsUnlockState
    {
        #region EVENTS
        /// <summary>
        /// Raised from the background worker whenever the state changes and should be saved.
        /// </summary>
        public event EventHandler Modified;

        #endregion

        #region PROPERTIES
        public List<bool> UnlockedStates { get; set; }
        private const int ENVIRONMENT_COUNT = 8;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public EnvironmentsUnlockState()
        {
            saveThread = new BackgroundWorker();
            saveThread.DoWork += new DoWorkEventHandler(saveThread_DoWork);

            UnlockedStates = new List<bool>(new bool[ENVIRONMENT_COUNT]);
            this.UnlockEnvironment(0);
            for (int i = 3; i < ENVIRONMENT_COUNT; ++i)
                UnlockEnvironment(i);

            //Environments 1 and 2 start locked
            UnlockedStates[1] = UnlockedStates[2] = false;
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Unlocks the environment at the given index, growing the list if needed.
        /// </summary>
        public void UnlockEnvironment(int index)
        {
            if (index >= UnlockedStates.Count)
                UnlockedStates.AddRange(new bool[index + 1 - UnlockedStates.Count]);

            UnlockedStates[index] = true;
            if (!saveThread.IsBusy)
                saveThread.RunWorkerAsync();
        }

        /// <summary>
        /// Retrieves whether the environment is unlocked.
        /// </summary>
        public bool IsElementAtUnlocked(int index)
        {
            if (index >= UnlockedStates.Count)
            {
                UnlockedStates.AddRange(new bool[index + 1 - UnlockedStates.Count]);
                if (!saveThread.IsBusy)
                    saveThread.RunWorkerAsync();
            }
            return UnlockedStates[index];
        }

        #endregion

        #region BACKGROUND SAVE WORKER
        private BackgroundWorker saveThread = null;
        private void saveThread_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.Modified != null)
                this.Modified.Invoke(this, null);
        }

        #endregion
    }
}
