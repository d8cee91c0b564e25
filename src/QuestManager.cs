/*
 * Tracks quest progress from the number of levels won. Setup builds cumulative level requirements
 * from the ordered OverworldSettings quests, then reruns CheckQuests whenever levelsWon changes.
 * CheckQuests updates each quest's completion and progress count and picks the next quest. It also
 * records the quest just achieved and a snapshot of the previous next quest for comparison. Setup
 * must run before the lookup methods return data.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Brinonor.OilHunt2 {
	public class QuestManager {
		public class QuestInfo {
			public bool isCompleted;
			public int questNumber;
			public int levelRequirement;
			public int levelCount;
			public int playerCount;
			public string worldId;
			public OverworldSettings.QuestData data;

			public QuestInfo() {

			}

			/// <summary>
			/// This is a shallow copy, so data still refers to the same QuestData.
			/// </summary>
			public QuestInfo (QuestInfo other) {
				questNumber = other.questNumber;
				isCompleted = other.isCompleted;
				levelRequirement = other.levelRequirement;
				levelCount = other.levelCount;
				playerCount = other.playerCount;
				worldId = other.worldId;
				data = other.data;
			}
		}

		public OverworldSettings.QuestData NextQuest { get; protected set; }
		public int NextQuestRequirement { get; protected set; }
		public QuestInfo PrevQuestInfo { get; protected set; }

		public OverworldSettings.QuestData QuestAchieved { get; protected set; }

		public bool AllComplete { get; protected set; }
		public int MaxLevelRequirement { get; protected set; }

		private int lastPlayerLevel;
		private int currentPlayerLevel;
		private readonly List<string> questIds = new List<string> ();
		public List<string> QuestIds {
			get {
				return questIds;
			}
		}

		private readonly Dictionary<string, QuestInfo> questInfo = 
			new Dictionary<string, QuestInfo> ();

		public void Setup (AppManager app) {
			currentPlayerLevel = app.PlayerData.levelsWon.Value;

			BuildQuestInfo ();
			CheckQuests (currentPlayerLevel);
			// A UniRx ReactiveProperty sends its current value on subscribe, so CheckQuests also
			// runs again here with the same level.
			app.PlayerData.levelsWon.TakeUntilDestroy (app.gameObject).Subscribe (CheckQuests);
		}

		private void BuildQuestInfo () {
			questInfo.Clear ();
			questIds.Clear ();

			var ovSettings = OverworldSettings.Instance;
			int requirement = 0;
			int questNumber = 1;
			foreach (var quest in ovSettings.quests) {
				// The world is looked up at the level where this quest starts, before its count is
				// added.
				var world = ovSettings.GetWorldForLevel (requirement, 0);
				// Example: counts 3 and 5 give requirements 3 and 8.
				requirement += quest.completeCount;

				questInfo.Add (quest.id, new QuestInfo () {
					questNumber = questNumber,
					isCompleted = false,
					levelRequirement = requirement,
					levelCount = quest.completeCount,
					worldId = world.id,
					data = quest
				});
				questIds.Add (quest.id);
				questNumber++;
			}

			MaxLevelRequirement = requirement;
		}
		
		private void CheckQuests (int playerLevel) {
			// The previous next quest's info is copied before it changes, so the old progress can
			// be compared with the new.
			if (lastPlayerLevel != playerLevel && NextQuest != null) {
				PrevQuestInfo = new QuestInfo (questInfo [NextQuest.id]);
			}
			lastPlayerLevel = currentPlayerLevel;
			currentPlayerLevel = playerLevel;

			// A quest is reported as achieved only when the new level exactly equals the
			// requirement of the quest that was next before this update.
			if (NextQuestRequirement == playerLevel && NextQuest != null) {
				QuestAchieved = NextQuest;
				Debug.LogFormat ("Quest achieved: {0}", QuestAchieved.id);
			} else {
				QuestAchieved = null;
			}

			bool shouldSetActive = true;
			bool allComplete = true;

			foreach (var id in questIds) {
				var info = questInfo [id];
				info.isCompleted = playerLevel >= info.levelRequirement;
				// Example: requirement 8, count 5 and level 6 give 6 - 3 = 3 levels done, clamped
				// to [0, count + 1].
				info.playerCount = playerLevel - (info.levelRequirement - info.levelCount);
				info.playerCount = Mathf.Clamp (info.playerCount, 0, info.levelCount + 1);

				// NextQuest becomes the first incomplete quest whose predecessors are all
				// complete. When every quest is complete it keeps its previous value.
				if (!info.isCompleted && shouldSetActive) {
					NextQuest = info.data;
					NextQuestRequirement = info.levelRequirement;
				}

				questInfo [id] = info;

				shouldSetActive = info.isCompleted;
				allComplete &= info.isCompleted;
			}

			AllComplete = allComplete;
		}

		public bool IsQuestWon(string id) {
			if(!questInfo.ContainsKey(id)) {
				return false;
			}
			
			return questInfo [id].isCompleted;
		}
		
		public int GetQuestLevel(string id) {
			if(!questInfo.ContainsKey(id)) {
				// -1 marks an unknown id.
				return -1;
			}

			return questInfo [id].levelRequirement;
		}

		public QuestInfo GetQuestInfo(string id) {
			if(!questInfo.ContainsKey(id)) {
				return null;
			}

			return questInfo[id];
		}
	}
}
