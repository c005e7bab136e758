/*
 * Checks table helpers: interpolation of the army extra factor, dungeon level choice and power,
 * minimum battle gold, and the localized text of attributes.
 */
using Braveland.GameData;
using UnityEngine;
using Xunit;

public class TablesTests : TestBase
{
    [Fact]
    public void ArmyExtraFactorIsLinearBetweenPointsAndClampedAtTheEnds()
    {
        var info = new DifficultyInfo
        {
            leadershipExtra = new[]
            {
                new DifficultyExtraInfo { leadership = 10, extra = 0f },
                new DifficultyExtraInfo { leadership = 20, extra = 1f },
                new DifficultyExtraInfo { leadership = 40, extra = 2f },
            }
        };
        // 15 lies halfway between 10 and 20, giving 0.5; 30 lies halfway between 20 and 40, giving
        // 1 + 0.5 = 1.5.
        Assert.Equal(0.5f, info.GetArmyExtraFactorForLeadership(15));
        Assert.Equal(1.5f, info.GetArmyExtraFactorForLeadership(30));
        // Below the first point the factor stays at 0 and above the last at 2; with no points it
        // is 0.
        Assert.Equal(0f, info.GetArmyExtraFactorForLeadership(5));
        Assert.Equal(2f, info.GetArmyExtraFactorForLeadership(45));
        Assert.Equal(0f, new DifficultyInfo().GetArmyExtraFactorForLeadership(15));
    }

    [Fact]
    public void DungeonLevelIsOffsetAndClampedAndItsPowerAveragesOverGroups()
    {
        // Levels count from BaseLevel 3 into four entries, indices 0 to 3.
        var dungeon = new DungeonInfo { BaseLevel = 3, Levels = new DungeonLevelInfo[4] };
        Assert.Equal(2, dungeon.GetDungeonForLevel(5));
        // Level 1 gives 1 - 3 = -2, clamped to 0.
        Assert.Equal(0, dungeon.GetDungeonForLevel(1));
        // Level 10 gives 7, clamped to the last index, 3.
        Assert.Equal(3, dungeon.GetDungeonForLevel(10));

        // The level resolves its unit names through these "Creatures/" entries.
        Resources.Add("Creatures/wolf", new CreatureMetadata { leadership = 10, coolness = 2f });
        Resources.Add("Creatures/bear", new CreatureMetadata { leadership = 40, coolness = 1f });
        var level = new DungeonLevelInfo
        {
            Units = new[] { new[] { "wolf", "wolf" }, new[] { "bear" } },
            MinLeadership = 100,
            MaxLeadership = 150
        };
        Assert.Equal(300f, level.CalculateAveragePower());
    }

    [Fact]
    public void MinBattleGoldIsElevenPerLevel()
    {
        // Level 4 times 11 gives 44.
        Assert.Equal(44, Tables.GetMinBattleGold(new Book3.GameData.Player(0, 0) { Level = 4 }));
    }

    [Fact]
    public void AttributesHaveLocalizedTitlesAndDescriptions()
    {
        Assert.Equal(new[] { "Leadership", "Attack", "Endurance", "Spirit", "Knowledge", "Wisdom" },
            System.Array.ConvertAll(Tables.Attributes, a => a.GetLocalizedTitle()));
        // No description is left as a raw "Attributes." key.
        foreach (var attribute in Tables.Attributes)
            Assert.DoesNotContain("Attributes.", attribute.GetLocalizedDescription());
        Assert.Equal("Raises the health of the hero's troops.", Tables.Attributes[2].GetLocalizedDescription());
    }
}
