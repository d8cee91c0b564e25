namespace Brinonor.OilHunt2
{
    public enum ButtonSide
    {
        NoSide,
        Left,
        Right
    }

    /// <summary>
    /// Flat copy of the player's saved state, as the save adapters read and write it.
    /// </summary>
    public struct PlayerValues
    {
        public bool firstBoot;
        public int levels;
        public int quests;
        public int oilFloodCount;
        public int oilFloodIndex;
        public int continueTokens;
        public string buttonSide;
        public bool sounds;
        public bool notifications;
        public bool forceTouch;
    }
}
