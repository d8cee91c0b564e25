using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;


namespace Brinonor.OilHunt2
{
    public class AchievementSettings : ScriptableObject
    {
        // ID = Quest
        [System.Serializable]
        public struct Data
        {
            public string questId;
            public string achievementIOS;
            public string achievementGoogle;
        }

        private static AchievementSettings _instance;
        public static AchievementSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<AchievementSettings>("AchievementSettings");
                }

                return _instance;
            }
        }


        [Reorderable]
        public Data[] data;


        public Dictionary<string, string> GetQuestAchievementTable()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            QuestManager qm = AppManager.Instance.Quests;
            foreach (string questId in qm.QuestIds)
            {
                int entry = System.Array.FindIndex(data, achievementData => achievementData.questId.Equals(questId));
                if (entry < 0)
                {
                    continue;
                }
                string id;
#if UNITY_IOS
                id = data[entry].achievementIOS;
#else
                id = data[entry].achievementGoogle;
#endif
                result.Add(questId, id);
            }
            return result;
        }
    }
}
