using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex {
	public enum BattleScenePlayerAction {
		None, Move, Action, Activate, Wait, Defend, Exit, HintMode,
		SelectSpell, SelectSpecialAction, SelectDefaultAction,
	}

	public enum BattleTutorialPhase {
		SelectStart,
		SelectEnd,
	}

	public enum BattleTileType {
		None, Self, Move, MoveLast, MoveActivate, Activate, Action,
	}

	public struct BattleTileInfo {
		public BattleTileType type;
		public bool hint;
	}

	public struct UtilityMapCell {
		public bool marked;
		public int value;
		public uint flags;
	}

	public class UtilityMap {
		public UtilityMapCell[,] map;
		public Queue<IntVector2> queue = new Queue<IntVector2>();
	}

	/// <summary>
	/// The battle and its turn loop. Each alive stack takes a turn in list order, and a stack that
	/// waits goes again at the end of the round. In a turn the player's input state runs until it
	/// gives a final choice: after a move, or a change of action, it runs again.
	/// </summary>
	public class BattleScene : MonoBehaviour {
		public Field field;
		public Camera worldCamera;
		public PPTouchLayer touchLayer;
		public List<CreatureStack> aliveCreatures = new List<CreatureStack>();
		public BattleTutorial tutorial;

		public BattleSpecialButton specialButton;
		public BattleButton eyeButton;
		public BattleButton exitButton;
		public BattleButton helpButton;
		public BattleButton waitButton;
		public BattleButton defenseButton;
		public BattleButton rageButton;

		public BattleTileInfo[,] map;
		public int mapWidth;
		public int mapHeight;

		public CreatureStack currentStack;
		public BattlePlayer currentPlayer;
		public ActionBase currentAction;
		public BattleScenePlayerAction playerAction;
		public FieldTile targetTile;
		public bool skipPhase;
		public bool killAll;
		public CreatureStack kill;
		public bool disableHover;

		// The final choice of the last turn.
		public CreatureStack lastStack;
		public BattleScenePlayerAction lastAction;
		public FieldTile lastTarget;

		public bool barsShown { get; private set; }
		public bool indicationShown { get; private set; }

		private readonly List<UtilityMap> _utilityMaps = new List<UtilityMap>();

		private IEnumerator Start() {
			if( touchLayer == null ) {
				touchLayer = PPTouchManager.current.groundLayer;
			}
			mapWidth = field.width;
			mapHeight = field.height;
			map = new BattleTileInfo[ mapWidth, mapHeight ];
			eyeButton.isSelected = PlayerPrefs.GetInt( "EyeModeActive" ) == 1;
			foreach( CreatureStack stack in aliveCreatures ) {
				stack.tile.creature = stack;
			}

			while( aliveCreatures.Count > 0 ) {
				List<CreatureStack> round = new List<CreatureStack>( aliveCreatures );
				for( int i = 0; i < round.Count; ++i ) {
					yield return StartCoroutine( Turn( round[ i ] ) );
					if( lastAction == BattleScenePlayerAction.Exit ) {
						yield break;
					}
					if( lastAction == BattleScenePlayerAction.Wait ) {
						round[ i ].isWaiting = true;
						round.Add( round[ i ] );
					}
				}
				foreach( CreatureStack stack in aliveCreatures ) {
					stack.isWaiting = false;
				}
			}
		}

		private IEnumerator Turn( CreatureStack stack ) {
			WaitingForPlayerActionState state = WaitingForPlayerActionState.instance;
			state.scene = this;
			currentStack = stack;
			currentPlayer = stack.player;
			stack.actionPoints = stack.creature.metadata.speed;
			currentAction = stack.creature.GetDefaultAction();
			specialButton.action = stack.creature.specialAction;
			specialButton.isSelected = false;
			waitButton.IsEnabled = !stack.isWaiting;
			rageButton.IsEnabled = currentPlayer != null && currentPlayer.spells.Count > 0;
			state.NewCreature();

			while( true ) {
				FillMap();
				playerAction = BattleScenePlayerAction.None;
				targetTile = null;
				yield return StartCoroutine( state.Logic() );

				if( playerAction == BattleScenePlayerAction.Move ) {
					MoveCurrentStack( targetTile );
				} else if( playerAction == BattleScenePlayerAction.SelectSpecialAction ) {
					currentAction = specialButton.action;
					specialButton.isSelected = true;
				} else if( playerAction == BattleScenePlayerAction.SelectDefaultAction ) {
					currentAction = stack.creature.GetDefaultAction();
					specialButton.isSelected = false;
				} else if( playerAction != BattleScenePlayerAction.SelectSpell && playerAction != BattleScenePlayerAction.HintMode ) {
					break;
				}
			}

			lastStack = stack;
			lastAction = playerAction;
			lastTarget = targetTile;
		}

		/// <summary>
		/// Free tiles reached in fewer steps than the stack's action points are Move, in exactly as
		/// many MoveLast, and MoveActivate where something can be activated; a tile that can't be
		/// stood on but can be activated, next to the stack or to a Move tile, is Activate.
		/// </summary>
		private void FillMap() {
			int points = currentStack.GetActionPoints();
			UtilityMap reach = Flood( currentStack.tile.index, false );
			for( int x = 0; x < mapWidth; ++x ) {
				for( int y = 0; y < mapHeight; ++y ) {
					map[ x, y ] = new BattleTileInfo();
					FieldTile tile = field.GetTileAtIndex( x, y );
					UtilityMapCell cell = reach.map[ x, y ];
					IntVector2 step;
					if( tile == currentStack.tile ) {
						map[ x, y ].type = BattleTileType.Self;
					} else if( cell.marked && cell.value <= points ) {
						map[ x, y ].type = tile.canActivate ? BattleTileType.MoveActivate : cell.value < points ? BattleTileType.Move : BattleTileType.MoveLast;
					} else if( tile.canActivate && !tile.isHidden ) {
						int distance = Distance( reach, currentStack.tile.index, tile.index, out step );
						if( distance == 1 || ( distance > 1 && distance <= points ) ) {
							map[ x, y ].type = BattleTileType.Activate;
						}
					}
				}
			}
			ReleaseUtilityMap( reach );
		}

		private void MoveCurrentStack( FieldTile target ) {
			IntVector2 step;
			currentStack.actionPoints -= GetDistance( currentStack.tile.index, target.index, out step, false );
			currentStack.tile.creature = null;
			target.creature = currentStack;
			currentStack.tile = target;
		}

		/// <summary>
		/// Steps from one tile to another over free tiles, or -1 when it can't be reached. The end
		/// tile itself may be taken; moveIndex is the tile before it on the way.
		/// </summary>
		public int GetDistance( IntVector2 from, IntVector2 to, out IntVector2 moveIndex, bool throughCreatures ) {
			UtilityMap reach = Flood( from, throughCreatures );
			int distance = Distance( reach, from, to, out moveIndex );
			ReleaseUtilityMap( reach );
			return distance;
		}

		private int Distance( UtilityMap reach, IntVector2 from, IntVector2 to, out IntVector2 moveIndex ) {
			moveIndex = from;
			if( to == from ) {
				return 0;
			}
			int distance = -1;
			for( int dir = 0; dir < 6; ++dir ) {
				IntVector2 next = to + Utilities.Directions[ dir ];
				if( field.GetTileAtIndex( next ) && reach.map[ next.x, next.y ].marked && ( distance < 0 || reach.map[ next.x, next.y ].value + 1 < distance ) ) {
					distance = reach.map[ next.x, next.y ].value + 1;
					moveIndex = next;
				}
			}
			return distance;
		}

		/// <summary>
		/// Marks the tiles reached from the start over free tiles, with their steps as value.
		/// </summary>
		private UtilityMap Flood( IntVector2 from, bool throughCreatures ) {
			UtilityMap reach = AcquireUtilityMap();
			reach.map[ from.x, from.y ].marked = true;
			reach.queue.Enqueue( from );
			while( reach.queue.Count > 0 ) {
				IntVector2 position = reach.queue.Dequeue();
				for( int dir = 0; dir < 6; ++dir ) {
					IntVector2 next = position + Utilities.Directions[ dir ];
					FieldTile tile = field.GetTileAtIndex( next );
					if( !tile || reach.map[ next.x, next.y ].marked || tile.isHidden || tile.isObstacle || ( tile.creature && !throughCreatures ) ) {
						continue;
					}
					reach.map[ next.x, next.y ].marked = true;
					reach.map[ next.x, next.y ].value = reach.map[ position.x, position.y ].value + 1;
					reach.queue.Enqueue( next );
				}
			}
			return reach;
		}

		/// <summary>
		/// A cleared map of the field's size.
		/// </summary>
		public UtilityMap AcquireUtilityMap() {
			if( _utilityMaps.Count == 0 ) {
				return new UtilityMap { map = new UtilityMapCell[ mapWidth, mapHeight ] };
			}
			UtilityMap result = _utilityMaps[ _utilityMaps.Count - 1 ];
			_utilityMaps.RemoveAt( _utilityMaps.Count - 1 );
			Array.Clear( result.map, 0, result.map.Length );
			result.queue.Clear();
			return result;
		}

		public void ReleaseUtilityMap( UtilityMap map ) {
			_utilityMaps.Add( map );
		}

		public void RealignStacks() {
			foreach( CreatureStack stack in aliveCreatures ) {
				stack.transform.position = stack.tile.transform.position;
			}
		}

		public void ShowBars() {
			barsShown = true;
		}

		public void HideBars() {
			barsShown = false;
		}

		public void ShowIndication() {
			indicationShown = true;
		}

		public void HideIndication() {
			indicationShown = false;
		}

		public void ClearDamageBars() {
			foreach( CreatureStack stack in aliveCreatures ) {
				stack.indication.damageIndicator = new CreatureDamageIndicator();
			}
		}

		public UnitInfoFullPopup ShowUnitInfoFull( CreatureMetadata metadata ) {
			UnitInfoFullPopup popup = UnitInfoFullPopup.Create( 20f, metadata );
			popup.gameObject.SetActive( true );
			return popup;
		}
	}
}
