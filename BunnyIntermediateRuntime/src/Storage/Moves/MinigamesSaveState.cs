/*
 * Tracks which actions of each minigame have been found. Each minigame gets one
 * MinigameActionState, indexed by its integer enum value, and that state holds one bool per action
 * id. CheckNewMinigameAchievement sends a found action to its minigame's state and, when the
 * action is new, starts the background worker. The worker's DoWork raises Modified under a lock on
 * the worker so a listener can persist the state. The aggregate counts sum over all per-minigame
 * states. StatesList must be filled, as InitializeDefault does, before any check or count reads
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using BunnyIntermediateRuntime.Minigames;

namespace BunnyIntermediateRuntime.Storage.Moves
{
    //NOTE: To know which minigame action has been found use = StatesList[(int)minigame].Actions[id]
    public class MinigamesSaveState
    {
        #region EVENTS
        /// <summary>
        /// Raised from the background worker whenever the state changes and should be saved.
        /// </summary>
        public event EventHandler Modified;

        #endregion

        #region PROPERTIES
        /// <summary>
        /// Entry i belongs to minigame value i, so the list needs an entry for every index below
        /// MinigameCount that gets checked.
        /// </summary>
        public List<MinigameActionState> StatesList { get; set; }

        /// <summary>
        /// Provides the number of minigames.
        /// </summary>
        public int MinigameCount
        {
            // This is 19, the position of Count in MinigameEnum, so Count itself and None (20)
            // fall outside the tracked range.
            get
            {
                return (int)MinigameEnum.Count;
            }
        }

        public int TotalActionCount
        {
            get
            {
                int total = 0;
                foreach (MinigameActionState state in StatesList)
                {
                    total += state.TotalActionCount;
                }

                return total;
            }
        }

        public int CompletedActionsCount
        {
            // Each per-state CompletedActionsCount read can also set that state's IsCompleted.
            get
            {
                int total = 0;
                foreach (MinigameActionState state in StatesList)
                {
                    total += state.CompletedActionsCount;
                }

                return total;
            }
        }

        public enum MinigameEnum
        {
            ClownBox,
            Night,
            Swatter,
            Duck,
            Steam,
            Piranha,
            WCBrush,
            Micro,
            Phone,
            PopGun,
            JetPack,
            Guitar,
            Shield,
            EgyptianToiletPaper,
            Bow,
            GhettoBlaster,
            Nunchaku,
            RugbyBall,
            SausagePolice,
            Count,
            None
        }
        #endregion

        #region MinigameActionState
        /// <summary>
        /// Found flags for a single minigame, with one bool per action id and a sticky completion
        /// flag.
        /// </summary>
        public class MinigameActionState
        {
            public List<bool> Actions { get; set; }
            public bool IsCompleted { get; set; }

            public int CompletedActionsCount
            {
                // Counting also sets IsCompleted when every action is found and never clears it.
                // For example, [true, true] gives 2 == 2 and sets the flag, and an empty list
                // gives 0 == 0 and sets it too.
                get
                {
                    int total = 0;
                    foreach (bool state in Actions)
                    {
                        if (state)
                            total++;
                    }

                    if (total == TotalActionCount)
                        IsCompleted = true;

                    return total;
                }
            }
            public int TotalActionCount
            {
                get
                {
                    return Actions.Count;
                }
            }

            #region StaticMethods
            /// <summary>
            /// Handy method to start a new default save
            /// </summary>
            public static MinigameActionState InitializeDefault(int size)
            {
                // A size of 3 yields [false, false, false] with IsCompleted false, and a size of 0
                // yields an empty list.
                MinigameActionState tmpState = new MinigameActionState();
                tmpState.Actions = new List<bool>(size);
                tmpState.IsCompleted = false;
                for (int i = 0; i < size; i++)
                {
                    tmpState.Actions.Add(false);
                }
                return tmpState;
            }
            #endregion

            public MinigameActionState()
            { }

            /// <summary>
            /// Marks the action assume to be made, if all actions are completed report IsCompleted
            /// </summary>
            /// <param name="id">ID of the minigame action</param>
            /// <param name="newMove">Output, indicates whether the move was actually new or not</param>
            /// <returns>True if this call completed all the actions of the minigame.</returns>
            public bool CheckNewAchievement(int id, out bool newMove)
            {
                // The id must lie within 0..Actions.Count-1. An id that is already found returns
                // false with newMove false, so a repeat discovery neither triggers a save nor
                // reports completion again.
                newMove = false;
                if (!Actions[id])
                {
                    Actions[id] = true;
                    newMove = true;
                    // Only the call that sets the last false entry gets here and returns true. For
                    // example, [true, false, true] with id 1 leaves no false entry behind.
                    foreach (bool value in Actions)
                    {
                        if (!value)
                            return false;
                    }

                    IsCompleted = true;
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MinigamesSaveState()
        {
            // The default constructor leaves StatesList null, so it must be assigned before use.
            saveThread = new BackgroundWorker();
            saveThread.DoWork += new DoWorkEventHandler(saveThread_DoWork);
        }

        /// <summary>
        /// Constructor initializing the list elements.
        /// </summary>
        private MinigamesSaveState(List<MinigameActionState> statesList)
        {
            this.StatesList = statesList;
            saveThread = new BackgroundWorker();
            saveThread.DoWork += new DoWorkEventHandler(saveThread_DoWork);
        }
        #endregion

        #region StaticMethods
        /// <summary>
        /// Handy method to start a new default save
        /// </summary>
        public static MinigamesSaveState InitializeDefault(List<int> countList)
        {
            // countList[i] is the action count of minigame i; for example, [3, 5] builds two
            // states with 3 and 5 unfound actions.
            List<MinigameActionState> listOfLists = new List<MinigameActionState>(countList.Count);
            for (int i = 0; i < countList.Count; i++)
            {
                listOfLists.Add(MinigameActionState.InitializeDefault(countList[i]));
            }

            return new MinigamesSaveState(listOfLists);
        }
        #endregion

        #region METHODS
        public bool CheckNewMinigameAchievement(MiniGame minigame, int id, out bool newMove)
        {
            newMove = false;
            int minigameId = (int)minigame.EnumValue;
            // Any value at or above MinigameCount returns false without touching StatesList.
            if (minigameId >= MinigameCount)
                return false;

            bool isMinigameCompleted = StatesList[minigameId].CheckNewAchievement(id, out newMove);
            // A save starts only for a newly found action. The IsBusy guard matters because
            // RunWorkerAsync throws on a busy worker; a change made during a running save does not
            // schedule another one.
            if (newMove && !saveThread.IsBusy)
                this.saveThread.RunWorkerAsync();

            return isMinigameCompleted;
        }

        public bool CheckMinigameAchievement(MiniGame minigame)
        {
            int minigameId = (int)minigame.EnumValue;
            if (minigameId >= MinigameCount)
                return false;

            // Completion counts only when the stored flag is set and the minigame's AchievementKey
            // is not the string "None".
            return StatesList[minigameId].IsCompleted && minigame.AchievementKey != "None";
        }
        #endregion

        #region BACKGROUND SAVE WORKER

        private BackgroundWorker saveThread = null;
        private void saveThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Locking on the worker keeps handler invocations from overlapping.
            lock (saveThread)
            {
                if (this.Modified != null)
                    this.Modified.Invoke(this, null);
            }
        }

        #endregion
    }
}
