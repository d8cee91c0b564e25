/*
 * Holds the player's progress and settings as UniRx reactive properties so other code can observe
 * changes. Values converts them to and from PlayerValues, the flat form the save adapter reads and
 * writes. MarkLevelWin raises levelsWon up to the overworld's level count.
 * DecrementOilFloodCounter counts down to the next oil flood, then steps through GameSettings'
 * oilFloodSequence. GetPlayLevel turns the level count into level data. The constructor and
 * DefaultPlayerValues both read GameSettings.Instance, so it has to exist first.
 */
using UnityEngine;
using UniRx;

namespace Brinonor.OilHunt2
{
    public class PlayerData
    {
        public bool firstBoot;
        public IntReactiveProperty levelsWon;
        public IntReactiveProperty questsWon;
        
        public IntReactiveProperty oilFloodCount;
        /// <summary>
        /// Index into oilFloodSequence; oilFloodCount holds the count taken from that entry as it
        /// is decremented.
        /// </summary>
        public int oilFloodIndex;

        public IntReactiveProperty continueTokenCount;

        public StringReactiveProperty buttonSide;
        
        public BoolReactiveProperty sounds;
        public BoolReactiveProperty notifications;
        public BoolReactiveProperty forceTouch;

        public PlayerData()
        {
            firstBoot = true;
            levelsWon = new IntReactiveProperty(0);
            questsWon = new IntReactiveProperty(0);

            oilFloodIndex = 0;
            oilFloodCount = new IntReactiveProperty(0);
            continueTokenCount = new IntReactiveProperty(0);
            
            buttonSide = new StringReactiveProperty(ButtonSide.NoSide.ToString());

            sounds = new BoolReactiveProperty(true);
            notifications = new BoolReactiveProperty(true);
            forceTouch = new BoolReactiveProperty(true);

            // Overwrites levels, quests, the oil flood count and index, and the button side with
            // the defaults. firstBoot, continue tokens and the three settings keep the values set
            // just above.
            ResetPlayerValues();
        }

        /// <summary>
        /// Builds a new instance on every read, with the oil flood count starting at the first
        /// entry of the sequence.
        /// </summary>
        public static PlayerValues DefaultPlayerValues
        {
            get
            {
                return new PlayerValues
                {
                    firstBoot = true,
                    levels = 0,
                    quests = 0,
                    oilFloodCount = GameSettings.Instance.party.oilFloodSequence[0],
                    oilFloodIndex = 0,
                    continueTokens = 0,
                    buttonSide = ButtonSide.NoSide.ToString(),
                    sounds = true,
                    forceTouch = false,
                    notifications = true
                };
            }
        }

        public void ResetPlayerValues()
        {
            var v = DefaultPlayerValues;
            levelsWon.Value = v.levels;
            questsWon.Value = v.quests;
            oilFloodCount.Value = v.oilFloodCount;
            oilFloodIndex = v.oilFloodIndex;
            buttonSide.Value = v.buttonSide;
        }

        #region Save data
        /// <summary>
        /// The getter copies every field into a new PlayerValues. The setter writes each field
        /// back, and each reactive property whose value differs notifies its observers.
        /// </summary>
        public PlayerValues Values
        {
			get {
				return new PlayerValues {
					firstBoot = firstBoot,
					levels = levelsWon.Value,
					quests = questsWon.Value,
					oilFloodCount = oilFloodCount.Value,
                    oilFloodIndex = oilFloodIndex,
                    continueTokens = continueTokenCount.Value,
                    buttonSide = buttonSide.Value,
					sounds = sounds.Value,
                    notifications = notifications.Value,
                    forceTouch = forceTouch.Value
				};
			}
            set
            {
                firstBoot = value.firstBoot;
                levelsWon.Value = value.levels;
                questsWon.Value = value.quests;
                oilFloodCount.Value = value.oilFloodCount;
                oilFloodIndex = value.oilFloodIndex;
                continueTokenCount.Value = value.continueTokens;
                buttonSide.Value = value.buttonSide;
                sounds.Value = value.sounds;
                notifications.Value = value.notifications;
                forceTouch.Value = value.forceTouch;
            }
        }
        #endregion

        public void MarkLevelWin()
        {
            // Capped at the level count, so with 30 levels a player at 30 stays at 30. The oil
            // flood count is then refilled from the current sequence entry.
            int level = levelsWon.Value + 1;
            int levelCount = OverworldSettings.Instance.LevelCount;
            level = Mathf.Min(level, levelCount);

            levelsWon.Value = level;
            oilFloodCount.Value = GameSettings.Instance.party.oilFloodSequence[oilFloodIndex];
            Debug.LogFormat("New player level: {0}", levelsWon);
        }

        public LevelData GetPlayLevel()
        {
            var settings = OverworldSettings.Instance;

            int level = levelsWon.HasValue ? levelsWon.Value : 0;
            // Past the last level a random end level is played. If none is returned, the normal
            // lookup is used with the same level number.
            if (level >= settings.LevelCount)
            {
                LevelData endLevel = settings.GetRandomEndLevel();
                if (endLevel != null)
                {
                    return endLevel;
                }
            }

            return settings.GetLevelDataForPlayerLevel(level);
        }

        public bool DecrementOilFloodCounter()
        {
            // With sequence [3, 5, 8] at index 0, a count of 3 becomes 2 and the method returns
            // false. A count of 1 reaches 0, so the index moves to 1, the count refills to 5 and
            // it returns true. At the last index the index stays put and the count refills to 8
            // each time.
            int count = Mathf.Max(this.oilFloodCount.Value - 1, 0);
            bool newFlood = false;
            if (count <= 0)
            {
                // Observers see the count reach 0 before the refilled value is set below.
                this.oilFloodCount.Value = 0;
                var party = GameSettings.Instance.party;
                this.oilFloodIndex++;
                this.oilFloodIndex = Mathf.Min(this.oilFloodIndex, party.oilFloodSequence.Length - 1);
                count = party.oilFloodSequence[oilFloodIndex];
                newFlood = true;
            }
            this.oilFloodCount.Value = count;
            return newFlood;
        }
    }
}
