/*
 * Static game-balance data: difficulty and dungeon settings, unit placement orders, battle danger
 * tiers and attribute descriptors. DifficultyInfo interpolates an extra army factor from a
 * leadership table, and DungeonInfo maps a level to one of its dungeon levels.
 */
using UnityEngine;

namespace Braveland.GameData
{
	public struct DifficultyInfo
	{
		public float armyFactor;
		public int armyExtraMinLeadership;
		public int armyExtraMaxLeadership;
		public float armyExtraMinFactor;
		public float armyExtraMaxFactor;
		public DifficultyExtraInfo[] leadershipExtra;
		public float goldIncomeFactor;
		public float compensationFactor;
		public float healingCostFactor;
		public float dungeonGoldFactor;
		public float dungeonXPFactor;
		
		/// <summary>
		/// Piecewise-linear lookup over leadershipExtra, which must be sorted by ascending
		/// leadership; values outside the table are clamped to its first or last entry.
		/// </summary>
		public float GetArmyExtraFactorForLeadership(int leadership)
		{
			if (leadershipExtra == null || leadershipExtra.Length == 0)
				return 0.0f;
			
			// With entries (10, 0.1) and (20, 0.5), any leadership of 10 or lower returns 0.1.
			if (leadership <= leadershipExtra[0].leadership)
				return leadershipExtra[0].extra;
			
			if (leadership >= leadershipExtra[leadershipExtra.Length - 1].leadership)
				return leadershipExtra[leadershipExtra.Length - 1].extra;
			
			// Scans downward for the highest entry at or below `leadership`; with the entries
			// above, 15 gives Lerp(0.1, 0.5, 0.5) = 0.3.
			for (int i = leadershipExtra.Length - 2; i >= 0; --i)
			{
				if (leadership >= leadershipExtra[i].leadership)
				{
					return Mathf.Lerp(leadershipExtra[i].extra, leadershipExtra[i + 1].extra,
					                  (leadership - leadershipExtra[i].leadership) / 
					                  (float)(leadershipExtra[i + 1].leadership - leadershipExtra[i].leadership));
				}
			}
			
			return 0.0f;
		}
	}
	
	public struct DungeonInfo
	{
		public int BaseLevel;
		public DungeonLevelInfo[] Levels;
		public bool OncePerBattle;
		public int EnterLimit;
		
		/// <summary>
		/// Offset from BaseLevel, clamped to a valid index: BaseLevel 3 and level 5 give 2, and
		/// level 1 gives 0.
		/// </summary>
		public int GetDungeonForLevel(int level)
		{
			return Mathf.Clamp(level - BaseLevel, 0, Levels.Length - 1);
		}
	}
	
	public struct DungeonLevelInfo
	{
		public string[][] Units;
		public int MinLeadership;
		public int MaxLeadership;
		
		/// <summary>
		/// For each unit, averages the amounts affordable at MinLeadership and MaxLeadership, then
		/// scales by its leadership and coolness; the sum is divided by the number of groups, not
		/// the number of units.
		/// </summary>
		public float CalculateAveragePower()
		{
			var power = 0.0f;
			for (int i = 0; i < Units.Length; ++i)
			{
				for (int j = 0; j < Units[i].Length; ++j)
				{
					var creature = CreatureMetadata.Find(Units[i][j]);
					power += 0.5f * (MinLeadership / creature.leadership + MaxLeadership / creature.leadership) * 
						creature.leadership * creature.coolness;
				}
			}
			return power / Units.Length;
		}
	}
	
	public static class Tables
	{
		public const int StoryPlayerSlotCount = 5;
		public const int StoryMaxStars = 15;
		public const int DifficultiesCount = 3;
		public const int MinBattleGoldPerLevel = 11;
		public const int MinRetreatRounds = 1;
		
		/// <summary>
		/// Indexed by unit count minus one; each row lists the slot indices to use, so three units
		/// take slots 3, 0 and 4.
		/// </summary>
		public static readonly int[][] UnitPlacement = new int[][]
		{
			new int[] { 0 },
			new int[] { 1, 2 },
			new int[] { 3, 0, 4 },
			new int[] { 3, 1, 2, 4 },
			new int[] { 3, 1, 0, 2, 4 },
			new int[] { 5, 3, 1, 2, 4, 6 },
			new int[] { 5, 3, 1, 0, 2, 4, 6 },
		};
		
		/// <summary>
		/// The last tier sets no factor, so it is 0f.
		/// </summary>
		public static readonly BattleDangerInfo[] BattleDanger = new BattleDangerInfo[]
		{
			new BattleDangerInfo { icon = "icon_battle_1", factor = 0.6f },
			new BattleDangerInfo { icon = "icon_battle_2", factor = 0.85f },
			new BattleDangerInfo { icon = "icon_battle_3", factor = 1.05f },
			new BattleDangerInfo { icon = "icon_battle_4", factor = 1.3f },
			new BattleDangerInfo { icon = "icon_battle_5" },
		};
		
		public static readonly AttributeInfo[] Attributes = new AttributeInfo[]
		{
			new AttributeInfo { Id = "Leadership", Icon = "icon_leadership" },
			new AttributeInfo { Id = "Attack", Icon = "icon_attack" },
			new AttributeInfo { Id = "Endurance", Icon = "icon_endurance" },
			new AttributeInfo { Id = "Spirit", Icon = "icon_spirit" },
			new AttributeInfo { Id = "Knowledge", Icon = "icon_knowledge" },
			new AttributeInfo { Id = "Wisdom", Icon = "icon_wisdom" },
		};
		
		/// <summary>
		/// Level 7 gives 7 * 11 = 77 gold.
		/// </summary>
		public static int GetMinBattleGold(Player player)
		{
			return player.Level * MinBattleGoldPerLevel;
		}
		
		public struct AttributeInfo
		{
			public string Id;
			public string Icon;
			
			/// <summary>
			/// Builds the localization key from Id, for example "Attributes.Attack.Title".
			/// </summary>
			public string GetLocalizedTitle()
			{
				return PPTech.Localization.GetMessage("Attributes." + Id + ".Title");
			}
			
			public string GetLocalizedDescription()
			{
				return PPTech.Localization.GetMessage("Attributes." + Id + ".Description");
			}
		}
		
		public struct BattleDangerInfo
		{
			public string icon;
			public float factor;
		}
	}
}
