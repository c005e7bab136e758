using System;
using UnityEngine;

namespace RalteNex {
	public enum ActionTargetType {
		Ally, Enemy, AnyCreature, FreeTile, AnyTile,
	}

	public enum ActionTargetCheckInfo {
		None, Action, ActionHalf, MoveAndAction, Hint,
	}

	public interface ITargetedAction {
		ActionTargetingBase GetTargeting();
	}

	/// <summary>
	/// What a stack, or a side with no stack as owner, can do in its turn.
	/// </summary>
	public abstract class ActionBase : MonoBehaviour {
		public CreatureStack owner;
		public ActionTargetType targetType = ActionTargetType.Enemy;
		public bool available = true;
		// Why the action is not available, where it says.
		public string availabilityDescription;

		private BattleScene _scene;

		protected BattleScene scene {
			get { return _scene ? _scene : ( _scene = (BattleScene)FindObjectOfType( typeof( BattleScene ) ) ); }
		}

		// The side the action belongs to.
		protected virtual BattlePlayer side {
			get { return owner.player; }
		}

		private void Awake() {
			if( owner == null ) {
				owner = GetComponent<CreatureStack>();
			}
		}

		public bool IsAvailable() {
			return available;
		}

		public bool HasAvailabilityDescription() {
			return !string.IsNullOrEmpty( availabilityDescription );
		}

		public string GetAvailabilityDescription() {
			return availabilityDescription;
		}

		public ActionTargetType GetTargetType() {
			return targetType;
		}

		public bool CanTarget( FieldTile tile ) {
			ActionTargetCheckInfo info = CheckTarget( tile );
			return info == ActionTargetCheckInfo.Action || info == ActionTargetCheckInfo.ActionHalf;
		}

		public virtual ActionTargetCheckInfo CheckTarget( FieldTile tile ) {
			return IsTargetOfType( tile ) ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
		}

		protected bool IsTargetOfType( FieldTile tile ) {
			CreatureStack creature = tile.creature;
			bool alive = creature && !creature.isDead;
			switch( targetType ) {
				case ActionTargetType.Ally:
					return alive && creature.player == side;
				case ActionTargetType.Enemy:
					return alive && creature.player != side;
				case ActionTargetType.AnyCreature:
					return alive;
				case ActionTargetType.FreeTile:
					return !creature && !tile.isObstacle && !tile.isHidden;
				default:
					return !tile.isHidden;
			}
		}

		/// <summary>
		/// Steps to the tile the action can be done from: 0 where it stands, int.MaxValue when
		/// there is none.
		/// </summary>
		public virtual int GetDistanceToAct( FieldTile tile, out FieldTile moveTile ) {
			moveTile = owner ? owner.tile : null;
			return CanTarget( tile ) ? 0 : int.MaxValue;
		}

		// Actions whose availability changes within a turn refresh it here.
		public virtual void UpdateState() {
		}

		/// <summary>
		/// Damage per attacking creature, from the owner's data; none without an owner.
		/// </summary>
		public virtual DamageInput GetDamageInput( FieldTile tile ) {
			DamageInput input = new DamageInput();
			if( owner ) {
				input.minDamage = owner.creature.metadata.minDamage;
				input.maxDamage = owner.creature.metadata.maxDamage;
			}
			return input;
		}

		public virtual void StartWaitingState( WaitingForPlayerActionState state ) {
		}

		public virtual void FinishWaitingState( WaitingForPlayerActionState state ) {
		}
	}

	/// <summary>
	/// Strikes an enemy next to the owner; one farther off is reached by moving first, when the
	/// move leaves an action point.
	/// </summary>
	public class ActionMelee : ActionBase {
		public override ActionTargetCheckInfo CheckTarget( FieldTile tile ) {
			if( !IsTargetOfType( tile ) ) {
				return ActionTargetCheckInfo.None;
			}
			FieldTile moveTile;
			int distance = GetDistanceToAct( tile, out moveTile );
			if( distance == 0 ) {
				return ActionTargetCheckInfo.Action;
			}
			return distance < owner.GetActionPoints() ? ActionTargetCheckInfo.MoveAndAction : ActionTargetCheckInfo.None;
		}

		/// <summary>
		/// Steps to the nearest free tile next to the target: the step tile of the way to it.
		/// </summary>
		public override int GetDistanceToAct( FieldTile tile, out FieldTile moveTile ) {
			IntVector2 moveIndex;
			int distance = scene.GetDistance( owner.tile.index, tile.index, out moveIndex, false );
			moveTile = distance < 0 ? null : scene.field.GetTileAtIndex( moveIndex );
			return distance < 0 ? int.MaxValue : distance - 1;
		}
	}

	/// <summary>
	/// Shoots any enemy: full damage within range, half beyond it.
	/// </summary>
	public class ActionRanged : ActionBase {
		public int range = 3;

		public override ActionTargetCheckInfo CheckTarget( FieldTile tile ) {
			if( !IsTargetOfType( tile ) ) {
				return ActionTargetCheckInfo.None;
			}
			IntVector2 from = owner.tile.index;
			IntVector2 to = tile.index;
			int distance = ( Math.Abs( to.x - from.x ) + Math.Abs( to.y - from.y ) + Math.Abs( to.x - from.x + to.y - from.y ) ) / 2;
			return distance <= range ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.ActionHalf;
		}

		public override DamageInput GetDamageInput( FieldTile tile ) {
			DamageInput input = base.GetDamageInput( tile );
			if( CheckTarget( tile ) == ActionTargetCheckInfo.ActionHalf ) {
				input.minDamage *= 0.5f;
				input.maxDamage *= 0.5f;
			}
			return input;
		}

		// The range is drawn while the player chooses.
		public override void StartWaitingState( WaitingForPlayerActionState state ) {
			state.BuildPerimeter( owner.tile.index, range );
		}
	}

	/// <summary>
	/// A side's rage spell; it has no owner stack.
	/// </summary>
	public class Spell : ActionBase, ITargetedAction {
		public BattlePlayer player;
		public bool requiresTargeting = true;
		public ActionTargetingBase targeting = new ActionTargetingBase();

		protected override BattlePlayer side {
			get { return player; }
		}

		public bool RequiresTargeting() {
			return requiresTargeting;
		}

		public ActionTargetingBase GetTargeting() {
			return targeting;
		}
	}

	/// <summary>
	/// Gives the targets of a targeted action its accent.
	/// </summary>
	public class ActionTargetingBase {
		public FieldTileAccent targetAccent = FieldTileAccent.TargetTile;

		public void ModifyTileAccent( FieldTile tile, ActionTargetCheckInfo info, ref FieldTileAccent accent ) {
			if( info == ActionTargetCheckInfo.Action || info == ActionTargetCheckInfo.ActionHalf ) {
				accent = targetAccent;
			}
		}
	}
}
