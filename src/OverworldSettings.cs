/*
 * Stores the overworld's worlds, quests and animation timings on one ScriptableObject and maps a
 * player's overall level number to worlds and levels. Levels are numbered across worlds in array
 * order, world 0's first and then world 1's, and the index lookups clamp their input before
 * walking the worlds with a running tally. Adding or reordering worlds therefore renumbers every
 * later level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;
using TextSource = UnityToolbag.TextSource;

namespace Brinonor.OilHunt2
{
    public class OverworldSettings : ScriptableObject
    {
        private static OverworldSettings _instance;
        /// <summary>
        /// Lazily loads the OverworldSettings asset from a Resources folder and caches it; if none
        /// exists, null is returned and the load is retried next time.
        /// </summary>
        public static OverworldSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<OverworldSettings>("OverworldSettings");
                }

                return _instance;
            }
        }

        [Reorderable]
        public WorldData[] worlds;

        [Reorderable]
        public QuestData[] quests;

        [Reorderable]
        public List<int> rateBreakpoints;

        [Header("Animation Settings")]
        public AnimData animation;

        /// <summary>
        /// Pools the last five levels of each world, or all of them when a world has fewer, and
        /// picks one uniformly. With worlds of 3 and 8 levels the pool holds all 3 of the first and
        /// indices 3 to 7 of the second, 8 in all. Returns null only when the pool is empty.
        /// </summary>
        public LevelData GetRandomEndLevel()
        {
            List<LevelData> list = new List<LevelData>();
            foreach (WorldData world in worlds)
            {
                int firstCount = Mathf.Min(5, world.levels.Count);
                int firstStart = world.levels.Count - firstCount; // Get last five levels in the world
                list.AddRange(world.levels.GetRange(firstStart, firstCount));
            }
            if (list.Count == 0)
            {
                return null;
            }

            int randIndex = Random.Range(0, list.Count);
            return list[randIndex];
        }

        /// <summary>
        /// Also reports in startLevel the overall number of that world's first level. With worlds
        /// of 3 and 4 levels, index 5 misses [0,3) and falls in [3,7), so startLevel is 3 and
        /// worlds[1] is returned; index 10 is clamped to 6 with the same result.
        /// </summary>
        public WorldData GetWorldDataForLevel(int levelIndex, out int startLevel)
        {
            levelIndex = Mathf.Clamp(levelIndex, 0, LevelCount - 1);

            int levelTally = 0;
            for (int i = 0; i < worlds.Length; i++)
            {
                WorldData world = worlds[i];
                int nextCount = levelTally + world.levels.Count;
                if (levelIndex >= levelTally && levelIndex < nextCount)
                {
                    // Get the world where the level resides
                    int worldIndex = Mathf.Clamp(i, 0, worlds.Length);
                    startLevel = levelTally;
                    return worlds[worldIndex];
                }
                levelTally = nextCount;
            }
            startLevel = 0;
            return worlds[0];
        }

        /// <summary>
        /// Searches worlds in order and returns the first whose list contains level by
        /// List.Contains equality, or null when none does.
        /// </summary>
        public WorldData GetWorldForLevelData(LevelData level)
        {
            foreach (WorldData world in worlds)
            {
                if (world.levels.Contains(level))
                {
                    return world;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the world holding levelIndex by the same tally, then moves offset worlds from it
        /// and clamps to the array. With worlds of 3 and 4 levels, (2, 1) gives worlds[1], and (5,
        /// 1) gives index 2, clamped back to worlds[1].
        /// </summary>
        public WorldData GetWorldForLevel(int levelIndex, int offset = 0)
        {
            levelIndex = Mathf.Clamp(levelIndex, 0, LevelCount - 1);

            int levelTally = 0;
            for (int i = 0; i < worlds.Length; i++)
            {
                WorldData world = worlds[i];
                int nextCount = levelTally + world.levels.Count;
                if (levelIndex >= levelTally && levelIndex < nextCount)
                {
                    // Get the world where the level resides
                    int worldIndex = i + offset; // Get the next world if offset is one
                    worldIndex = Mathf.Clamp(worldIndex, 0, worlds.Length - 1);
                    return worlds[worldIndex];
                }
                levelTally = nextCount;
            }
            return worlds[0]; // No level found
        }

        /// <summary>
        /// Counts through every level in overall order until the count equals the clamped index;
        /// with worlds of 3 and 4 levels, index 4 is the second level of worlds[1].
        /// </summary>
        public LevelData GetLevelDataForPlayerLevel(int levelIndex)
        {
            levelIndex = Mathf.Clamp(levelIndex, 0, LevelCount - 1);

            int levelTally = 0;
            foreach (WorldData world in worlds)
            {
                foreach (LevelData level in world.levels)
                {
                    if (levelIndex == levelTally)
                    {
                        return level;
                    }
                    levelTally++;
                }
            }
            return null;
        }

        /// <summary>
        /// Recomputed by summing every world's level list on each read.
        /// </summary>
        public int LevelCount
        {
            get
            {
                int levelCount = 0;
                foreach (WorldData world in worlds)
                {
                    levelCount += world.levels.Count;
                }
                return levelCount;
            }
        }

        /// <summary>
        /// Sums completeCount over all quests, so counts of 2, 5 and 1 give 8; it does not depend
        /// on worlds.
        /// </summary>
        public int QuestsLevelCount
        {
            get
            {
                int levelCount = 0;
                foreach (QuestData quest in quests)
                {
                    levelCount += quest.completeCount;
                }
                return levelCount;
            }
        }

        [System.Serializable]
        public class WorldData
        {
            public string id;
            public Sprite preview;
            [TextSource.TextSourceId]
            public string previewText;

            public Sprite pipeHole;
            public string worldSounds;
            public List<LevelData> levels;
        }

        [System.Serializable]
        public class QuestData
        {
            public string id;

            [TextSource.TextSourceId]
            public string description;

            public int completeCount;

            [ScenePath]
            public string sceneId;

            public bool advanceMusic;
        }

        /// <summary>
        /// AnimData is a struct, so reading animation yields a copy, and changing a field on that
        /// copy leaves the asset unchanged.
        /// </summary>
        [System.Serializable]
        public struct AnimData
        {
            public float walkTime;

            public float shipLaunchTime;
            public float shipLaunchTimeStart;
            public AnimationCurve shipLaunchCurve;

            public float shipLandTime;
            public float shipStartLandTime;
            public AnimationCurve shipLandCurve;

            public float shipXMovement;
            public AnimationCurve shipLaunchXCurve;
            public AnimationCurve shipLandXCurve;

            [Space]
            public float dropOffHeight;
            public float dropTime;
            public float startDropOffRatio;

            [Header("Game end settings")]
            public float shipTakeOffPadding;
            public float shipStartOffset;
            public float detachSnapTime;
            public float landPause;
            public float attachDelay;
            public float detachDelay;

            public float shipPickupDistance;
            public float shipPadding;
            public float walkShipTime;
            public float fillTime;
            public float suctionTime;

            [Header("Loading Screen")]
            public float loadScreenMinimumTime;
        }

    }
}
