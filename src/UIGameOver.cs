namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Panel shown when a game is lost, before the return to the start menu.
    /// </summary>
    public class UIGameOver : UIPanel
    {
    }
}
