/*
 * Plain data for one minigame: its display name, its saved-state enum value, the actions it uses
 * and an achievement key.
 */
using System.Collections.Generic;
using BunnyIntermediateRuntime.Storage.Moves;

namespace BunnyIntermediateRuntime.Minigames
{
    public class MiniGame
    {
        public string Name {get; set;}
        public MinigamesSaveState.MinigameEnum EnumValue { get; set; }
        public List<MiniGameAction> MiniGameActions { get; set; }
        public string AchievementKey { get; set; }
    }
}
