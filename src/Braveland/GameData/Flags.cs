/*
 * Holds string keys for enabling each unit's special ability, plus a fixed subset of them used in
 * story mode. The keys are compile-time constants, so any code comparing against them must use
 * exactly these strings. The first block and the second block are separate groups of units, and
 * only the first group feeds StoryAbilities.
 */
using System;

namespace Braveland.GameData
{
	public static class Flags
	{
		public const string ArcherSpecial = "ArcherSpecialEnabled";
		public const string ScoutSpecial = "ScoutSpecialEnabled";
		/// <summary>
		/// Keys ending in ".Arena" are distinct strings and never equal a key without that suffix.
		/// </summary>
		public const string HealerSpecial_Arena = "HealerSpecialEnabled.Arena";
		public const string FootmanSpecial = "FootmanSpecialEnabled";
		public const string KnightSpecial = "KnightSpecialEnabled";
		public const string ArbalesterSpecial_Arena = "ArbalesterSpecialEnabled.Arena";
		public const string NeophyteSpecial = "NeophyteSpecialEnabled";
		public const string ArcherIceSpecial = "ArcherIceSpecialEnabled";
		public const string SmithSpecial = "SmithSpecialEnabled";
		public const string MonkSpecial = "MonkSpecialEnabled";
		public const string ElementalistSpecial = "ElementalistSpecialEnabled";
		public const string MageSpecial = "MageSpecialEnabled";
		public const string EntSpecial = "EntSpecialEnabled";
		
		public const string ShipboySpecial = "ShipboySpecialEnabled";
		public const string PirateSpecial = "PirateSpecialEnabled";
		public const string PirateGirlSpecial = "PirateGirlSpecialEnabled";
		public const string CookSpecial = "CookSpecialEnabled";
		public const string PossessedSpecial = "PossessedSpecialEnabled";
		public const string CannoneerSpecial = "CannoneerSpecialEnabled";
		public const string ToughGuySpecial = "ToughGuySpecialEnabled";
		
		/// <summary>
		/// Four keys, all from the first group; the array reference is readonly, but its elements
		/// can still be reassigned.
		/// </summary>
		public static readonly string[] StoryAbilities = new string[]
		{
			ArcherSpecial, ScoutSpecial, FootmanSpecial, KnightSpecial
		};
	}
}
