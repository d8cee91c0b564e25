using UnityEngine;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Pause panel of the game scene; GameUI shows it while the game is paused.
    /// </summary>
    public class UIPause : UIPanel
    {
        public void ButtonResume()
        {
            var game = GameManagerBase.Instance;
            if (game != null)
            {
                game.GamePaused.Value = false;
            }
        }
    }
}
