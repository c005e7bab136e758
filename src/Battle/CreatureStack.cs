using System;
using UnityEngine;

namespace RalteNex {
	public struct DamageInput {
		// Per attacking creature.
		public float minDamage;
		public float maxDamage;
	}

	public struct DamageData {
		public bool hasDamage;
		public float minValue;
		public float maxValue;
	}

	public class Creature {
		public CreatureMetadata metadata;
		public ActionBase defaultAction;
		public ActionBase specialAction;

		public ActionBase GetDefaultAction() {
			return defaultAction;
		}
	}

	public class CreatureIndication {
		public PPButtonBase helpButton;
		public CreatureDamageIndicator damageIndicator = new CreatureDamageIndicator();
	}

	/// <summary>
	/// The damage preview over a stack that the current action targets.
	/// </summary>
	public class CreatureDamageIndicator {
		public bool isRequired;
		public bool isSet;
		public bool isActive;
		public int min;
		public int max;

		public void Activate( bool active ) {
			isActive = active;
		}

		public void MarkAsRequired() {
			isRequired = true;
		}

		public void SetDamage( int min, int max ) {
			this.min = min;
			this.max = max;
			isSet = true;
		}
	}

	/// <summary>
	/// A stack of count creatures of one kind on a tile, on a side.
	/// </summary>
	public class CreatureStack : MonoBehaviour {
		public Creature creature;
		public BattlePlayer player;
		public FieldTile tile;
		public int count;
		public bool isWaiting;
		public bool isDead;
		// Left in this turn: a step costs one.
		public int actionPoints;
		public CreatureIndication indication;

		private void Awake() {
			GameObject help = new GameObject( "Help" );
			help.transform.parent = transform;
			help.transform.localPosition = new Vector3( 0f, 30f, 0f );
			indication = new CreatureIndication { helpButton = help.AddComponent<PPButtonBase>() };
		}

		public int GetActionPoints() {
			return actionPoints;
		}

		public static DamageData CalculateDamageDataWithEffects( CreatureStack target, CreatureStack attacker, int count,
			ActionBase action, DamageInput input ) {
			DamageData data;
			data.hasDamage = input.maxDamage > 0f;
			data.minValue = input.minDamage * count;
			data.maxValue = input.maxDamage * count;
			return data;
		}

		/// <summary>
		/// The target's effects on a damage value: it never takes more than its remaining health.
		/// </summary>
		public static int ProcessDamageValueEffects( int value, CreatureStack target, CreatureStack attacker,
			ActionBase action, bool dealt ) {
			return Math.Min( value, target.count * target.creature.metadata.health );
		}
	}
}
