/*
 * Checks the player-data, quest, overworld, save and level-block rules directly on the singletons
 * of the booted host, without going through the UI. Each test gets a fresh engine and save folder
 * from HostTest, so values set on App.PlayerData or on the settings assets start over in the next
 * test. Several assertions rely on the settings the host loads: three quests that need 1, 3 and 5
 * levels, and five levels spread over at least two worlds.
 */
using System.Collections.Generic;
using System.Linq;
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Save;
using UnityEngine;
using Xunit;

/// <summary>The rules the boot rests on: player data, quests, the overworld, saving, level blocks.</summary>
public class RulesTests : HostTest
{
    [Fact]
    public void MarkLevelWinCapsAtTheLevelCountAndRestartsTheFloodCount()
    {
        var player = App.PlayerData;
        player.oilFloodIndex = 1;
        player.oilFloodCount.Value = 1;
        // Starting at the level cap checks that a win at the last level leaves levelsWon at
        // LevelCount and does not go past it.
        player.levelsWon.Value = OverworldSettings.Instance.LevelCount;

        player.MarkLevelWin();

        Assert.Equal(OverworldSettings.Instance.LevelCount, player.levelsWon.Value);
        // With oilFloodIndex at 1, the restarted count is expected to be entry 1 of the sequence,
        // not entry 0.
        Assert.Equal(GameSettings.Instance.party.oilFloodSequence[1], player.oilFloodCount.Value);
    }

    [Fact]
    public void OilFloodCounterWalksTheSequenceAndStopsAtItsLastEntry()
    {
        // A two-entry sequence keeps the walk short. Count 2 at index 0 drops to 1 and the call
        // returns false. The next call reaches the end of that entry, moves to index 1 with its
        // count of 1, and returns true.
        GameSettings.Instance.party.oilFloodSequence = new[] { 2, 1 };
        var player = App.PlayerData;
        player.oilFloodIndex = 0;
        player.oilFloodCount.Value = 2;

        Assert.False(player.DecrementOilFloodCounter());
        Assert.Equal(1, player.oilFloodCount.Value);
        Assert.True(player.DecrementOilFloodCounter());
        Assert.Equal((1, 1), (player.oilFloodIndex, player.oilFloodCount.Value));
        // At the last entry the pair stays at (1, 1) and the call keeps returning true.
        Assert.True(player.DecrementOilFloodCounter());
        Assert.Equal((1, 1), (player.oilFloodIndex, player.oilFloodCount.Value));
    }

    [Fact]
    public void QuestsNeedCumulativeLevelsAndAreAchievedOnlyOnTheExactLevel()
    {
        var quests = App.Quests;
        var levels = App.PlayerData.levelsWon;
        // Requirements are cumulative level counts: Q1 at 1, Q2 at 3 and Q3 at 5.
        // MaxLevelRequirement is therefore the last one.
        Assert.Equal(new[] { 1, 3, 5 }, quests.QuestIds.Select(quests.GetQuestLevel));
        Assert.Equal(5, quests.MaxLevelRequirement);

        levels.Value = 1;
        Assert.Equal("Q1", quests.QuestAchieved.id);
        Assert.Equal(("Q1", 0), (quests.PrevQuestInfo.data.id, quests.PrevQuestInfo.playerCount));
        Assert.Equal("Q2", quests.NextQuest.id);

        levels.Value = 2;
        Assert.Null(quests.QuestAchieved);
        // At 2 levels, Q2 counts 1 level toward it: the one won after Q1's requirement of 1.
        Assert.Equal(1, quests.GetQuestInfo("Q2").playerCount);

        levels.Value = 5;
        // At 5, the last requirement, QuestAchieved is still expected to be null while AllComplete
        // is true.
        Assert.Null(quests.QuestAchieved);
        Assert.True(quests.AllComplete);
        Assert.True(quests.IsQuestWon("Q3"));
        Assert.False(quests.IsQuestWon("missing"));
    }

    [Fact]
    public void OverworldLookupsClampTheLevelIndex()
    {
        var world = OverworldSettings.Instance;
        // Out-of-range player levels are clamped: -1 gives the first level and 99 gives Level5,
        // the last one.
        Assert.Equal("Level1", world.GetLevelDataForPlayerLevel(-1).LevelId);
        Assert.Equal("Level5", world.GetLevelDataForPlayerLevel(99).LevelId);
        int start;
        // Level index 3 falls in W2, and start receives 3, the first level index of W2.
        Assert.Equal("W2", world.GetWorldDataForLevel(3, out start).id);
        Assert.Equal(3, start);
        // With 1 as the second argument, both level 2 and level 4 are expected to map to W2.
        Assert.Equal("W2", world.GetWorldForLevel(2, 1).id);
        Assert.Equal("W2", world.GetWorldForLevel(4, 1).id);
        Assert.Same(world.worlds[1], world.GetWorldForLevelData(world.GetLevelDataForPlayerLevel(4)));
        Assert.Equal(5, world.QuestsLevelCount);
    }

    [Fact]
    public void SavedValuesComeBackAndResetKeepsThePersistentFile()
    {
        // Every field gets a non-default value, so the round trip through a new adapter shows that
        // each field is both written and read back.
        var values = new PlayerValues { levels = 4, quests = 2, oilFloodCount = 1, oilFloodIndex = 2, continueTokens = 7, buttonSide = "Left", sounds = false, notifications = false, forceTouch = true };
        new EasySaveAdapter().Values = values;

        Assert.Equal(values, new EasySaveAdapter().Values);

        new EasySaveAdapter().Reset();
        var after = new EasySaveAdapter().Values;
        // After Reset, progress (levels, quests, flood index) is zero, while tokens, button side
        // and the notification setting survive.
        Assert.Equal((0, 0, 0), (after.levels, after.quests, after.oilFloodIndex));
        Assert.Equal((7, "Left", false), (after.continueTokens, after.buttonSide, after.notifications));
    }

    [Fact]
    public void BlockLayersLoopRandomizeOrCopyTheirBlocks()
    {
        var blocks = Enumerable.Range(0, 3).Select(i => new GameObject("B" + i).AddComponent<LevelBlock>()).ToList();
        var layer = new LevelData.BlockLayer { Blocks = blocks, BlockSize = 7 };
        // With neither flag set, GetBlocks returns the list as given, and BlockSize 7 has no
        // effect.
        Assert.Equal(blocks, layer.GetBlocks());

        layer.LoopBlocks = true;
        layer.Randomize = true;
        // LoopBlocks takes precedence over Randomize: the seven slots repeat the three blocks in
        // order, giving 0, 1, 2, 0, 1, 2, 0.
        Assert.Equal(new[] { 0, 1, 2, 0, 1, 2, 0 }, layer.GetBlocks().Select(b => blocks.IndexOf(b)));

        layer.LoopBlocks = false;
        // Seeding Unity's Random makes the picks repeatable. With seed 3, all seven picks must
        // come from the list and must not all be the same block.
        Random.InitState(3);
        var random = layer.GetBlocks();
        Assert.Equal(7, random.Count);
        Assert.All(random, b => Assert.Contains(b, blocks));
        Assert.True(random.Distinct().Count() > 1);
    }
}
