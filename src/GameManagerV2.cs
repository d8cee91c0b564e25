using UnityEngine;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Runs the game scene.
    /// </summary>
    public class GameManagerV2 : GameManagerBase
    {
        public float LevelOilGoal { get; protected set; }
    }
}
