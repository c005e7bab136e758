/*
 * Runs the player's turn in battle as a coroutine, waiting until the current creature is given a
 * command. Logic first replays the second half of a stored move-then-act command. Otherwise it
 * paints tile accents and action targets, then polls buttons, keys, touches, hover and
 * right-clicks each frame until a handler sets scene.playerAction and _finish. Tutorial phases can
 * hold the loop before and after each pass. FinishLogic undoes the visuals, and BuildPerimeter
 * draws a dotted outline around all tiles within a hex distance of a centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;


public class WaitingForPlayerActionState : BattleStateBase {
	/// <summary>
	/// One shared instance, so every field survives between turns; Logic resets the per-turn ones
	/// at its start.
	/// </summary>
	public static readonly WaitingForPlayerActionState instance = new WaitingForPlayerActionState();

	/// <summary>
	/// Drops any pending follow-up so a stored move-then-act from the previous creature is not
	/// replayed for the new one.
	/// </summary>
	override public void NewCreature() {
		_storedTarget = null;
	}

	override public IEnumerator Logic() {
		_firedWaitState = false;
		_currentAction = scene.currentAction;

		// A stored target means the last command was the move half of a move-then-act. Re-entering
		// after the move issues the second half with no input. Action is reissued only if the
		// action can still target the tile; otherwise the normal wait runs with the target
		// cleared.
		if( _storedTarget != null ) {
			if( _storedAction == BattleScenePlayerAction.Action ) {
				if( scene.currentAction != null && scene.currentAction.IsAvailable() && scene.currentAction.CanTarget( _storedTarget ) ) {
					scene.targetTile = _storedTarget;
					scene.playerAction = BattleScenePlayerAction.Action;

					_storedTarget = null;
					yield break;
				}
			} else if( _storedAction == BattleScenePlayerAction.Activate ) {
				scene.targetTile = _storedTarget;
				scene.playerAction = BattleScenePlayerAction.Activate;

				_storedTarget = null;
				yield break;
			}

			_storedTarget = null;
		}

		// The early exits above return without FinishLogic, so nothing set up below needs undoing
		// on that path.
		scene.RealignStacks();

		hoverTile = null;
		// Tiles accept movement only when the default action is current and the special button is
		// off; after picking a spell, clicks on move tiles do nothing.
		_allowMovement = scene.currentAction == scene.currentStack.creature.GetDefaultAction() && !scene.specialButton.isSelected;
		// Melee enables the move-then-strike path in TouchTile and the move accents in SetAccents.
		_meleeAction = scene.currentAction != null && scene.currentAction is ActionMelee;

		// SetAccents must run first: SetActionTargets starts from each tile's existing accent and
		// overwrites only target tiles.
		SetAccents();
		SetActionTargets();
		_currentAction.StartWaitingState( this );
		// Records that StartWaitingState ran, so FinishLogic calls FinishWaitingState only in that
		// case.
		_firedWaitState = true;
		scene.ShowIndication();

		_waitForRage = false;
		_finish = false;
		scene.killAll = false;
		scene.kill = null;

		_prevRightButton = false;
		_selectedStack = null;
		// Bars show while Alt is held, the eye button is on or an empty area is being touched;
		// these are the first two snapshots.
		_showBarsKey = Input.GetKey( KeyCode.LeftAlt ) || Input.GetKey( KeyCode.RightAlt );
		_showBarsEye = scene.eyeButton.isSelected;
		RefreshBars();

		// Each pass runs the tutorial start phase, the input loop and the tutorial end phase. If
		// no player action was chosen, it repeats.
		while( true ) {
			scene.skipPhase = false;
			if( scene.tutorial != null ) {
				while( scene.tutorial.ProcessPhase( scene, BattleTutorialPhase.SelectStart ) ) {
					yield return null;
				}
			}
			// If skipPhase was raised during the tutorial phase, the input loop is skipped
			// entirely.
			if( scene.skipPhase ) {
				_finish = true;
			}

			while( !_finish ) {
				yield return null;

				// Input is ignored while a special-button wait is active or the info alert still
				// exists; Unity objects test false once destroyed.
				if( _waitForRage || _info ) {
				} else if( _escape ) {
					// Only a "yes" answer exits; while the prompt exists, other events leave the
					// loop idle.
					if( _escape.currentEvent == "yes" ) {
						scene.playerAction = BattleScenePlayerAction.Exit;
						_finish = true;
						break;
					}
				} else {
					// Reset every frame; OnRageTap sets it during ProcessUI when the rage button
					// should open the player's special.
					_openPlayerSpecial = false;
					if( ProcessUI() ) {
						_finish = true;
						break;
					}

					if( _openPlayerSpecial ) {
						// The special coroutine is stepped inline, pausing this loop. It gets this
						// state and may call Wait, OnPlayerSpellSelect or OnPlayerSpecialClose.
						IEnumerator process = scene.currentPlayer.ProcessSpecialButton( this );
						if( process != null ) {
							while( process.MoveNext() ) {
								yield return process.Current;
							}
						}
					}

					if( ProcessTouch() ) {
						_finish = true;
						break;
					}

					ProcessHover();

					CreatureMetadata boostPopup = null;
					CreatureMetadata unitPopup = ProcessUnitInfoClick();

					// The full info popup blocks the input loop until its object is destroyed.
					if( boostPopup || unitPopup ) {
						UnitInfoFullPopup popup = scene.ShowUnitInfoFull( boostPopup ? boostPopup : unitPopup );
						while( popup ) {
							yield return null;
						}
					}
				}
			}

			// With a move-then-act pending, the tutorial end phase briefly sees the stored second
			// step instead of the move. If the tutorial leaves those values untouched, the move is
			// restored; if it changed them, the pending step is dropped.
			if( scene.tutorial != null ) {
				BattleScenePlayerAction tempAction = BattleScenePlayerAction.None;
				FieldTile tempTarget = null;
				if( _storedTarget != null ) {
					tempAction = scene.playerAction;
					tempTarget = scene.targetTile;
					scene.playerAction = _storedAction;
					scene.targetTile = _storedTarget;
				}
				while( scene.tutorial.ProcessPhase( scene, BattleTutorialPhase.SelectEnd ) ) {
					yield return null;
				}
				if( _storedTarget != null ) {
					if( scene.playerAction == _storedAction && scene.targetTile == _storedTarget ) {
						scene.playerAction = tempAction;
						scene.targetTile = tempTarget;
					} else {
						_storedAction = BattleScenePlayerAction.None;
						_storedTarget = null;
					}
				}
			}

			// A None action means nothing was chosen, so _finish is cleared and another pass runs;
			// otherwise the loop ends only when _finish is set.
			if( scene.playerAction == BattleScenePlayerAction.None ) {
				_finish = false;
			} else if( _finish ) {
				break;
			}
		}

		FinishLogic();
	}

	/// <summary>
	/// Freezes input handling until OnPlayerSpellSelect or OnPlayerSpecialClose clears the flag.
	/// </summary>
	public void Wait() {
		_waitForRage = true;
	}

	/// <summary>
	/// An untargeted spell becomes an immediate Action with no tile. A targeted or null spell
	/// becomes SelectSpell. Either way the input loop ends.
	/// </summary>
	public void OnPlayerSpellSelect( Spell spell ) {
		scene.currentAction = spell;
		if( spell && !spell.RequiresTargeting() ) {
			scene.playerAction = BattleScenePlayerAction.Action;
			scene.targetTile = null;
		} else {
			scene.playerAction = BattleScenePlayerAction.SelectSpell;
		}
		_finish = true;
		_waitForRage = false;
	}

	public void OnPlayerSpecialClose() {
		_waitForRage = false;
	}

	/// <summary>
	/// Acts only when the right-button state changes. A press records the stack whose help button
	/// is under the cursor. A release returns that stack's metadata only if the cursor is still
	/// over the same button; otherwise it returns null.
	/// </summary>
	private CreatureMetadata ProcessUnitInfoClick() {
		bool rightButton = Input.GetMouseButton( 1 );
		if( rightButton == _prevRightButton ) {
			return null;
		}

		_prevRightButton = rightButton;

		if( !rightButton ) {
			CreatureMetadata result = null;
			if( _selectedStack ) {
				Vector2 position = scene.worldCamera.ScreenToWorldPoint( Input.mousePosition );
				PPButtonBase button = _selectedStack.indication.helpButton;
				if( button.CheckPosition( position ) ) {
					result = _selectedStack.creature.metadata;
				}
			}
			_selectedStack = null;
			return result;
		}
		else {
			Vector2 position = scene.worldCamera.ScreenToWorldPoint( Input.mousePosition );

			List<CreatureStack> allCreatures = scene.aliveCreatures;
			// Later entries are checked first, so the last matching stack in aliveCreatures wins.
			for( int i = allCreatures.Count - 1; i >= 0; --i ) {
				CreatureStack stack = allCreatures[ i ];
				if( stack.indication.helpButton.CheckPosition( position ) ) {
					_selectedStack = stack;
					break;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// If the special action is available, chooses SelectSpecialAction and ends the loop. Otherwise
	/// any availability text is shown as an alert, and that alert also suspends input until it is
	/// gone.
	/// </summary>
	private bool OnSpecialSelectTap() {
		if( scene.specialButton.action.IsAvailable() ) {
			scene.playerAction = BattleScenePlayerAction.SelectSpecialAction;
			return true;
		} else if( scene.specialButton.action.HasAvailabilityDescription() ) {
			_info = AlertPopup.Create( 20f, scene.specialButton.action.GetAvailabilityDescription() );
			_info.gameObject.SetActive( true );
		}
		return false;
	}

	private bool OnSpecialSelectUntap() {
		scene.playerAction = BattleScenePlayerAction.SelectDefaultAction;
		return true;
	}

	private void OnEscapeTap() {
		_escape = PromptPopup.Create( 20f, PPTech.Localization.GetMessage( "Popups.EscapeBattlePrompt" ) );
		_escape.gameObject.SetActive( true );
	}

	/// <summary>
	/// Rage is treated as selected when the current action has no owning stack.
	/// </summary>
	private bool IsRageSelected() {
		return scene.currentAction != null && scene.currentAction.owner == null;
	}

	/// <summary>
	/// A tap while rage is selected returns to the default action; otherwise it only flags the
	/// special to open later in the same frame.
	/// </summary>
	private bool OnRageTap() {
		if( IsRageSelected() ) {
			scene.playerAction = BattleScenePlayerAction.SelectDefaultAction;
			return true;
		} else {
			_openPlayerSpecial = true;
		}
		return false;
	}

	/// <summary>
	/// The old tile loses its border and hides its damage number. The new tile gets the hover
	/// border unless hover is disabled. Damage is computed lazily, only when the indicator has no
	/// value yet.
	/// </summary>
	private void SetHover( FieldTile newTile ) {
		if( hoverTile == newTile ) {
			return;
		}

		if( hoverTile != null ) {
			hoverTile.border = FieldTileBorder.None;
			CreatureStack hoveredCreature = hoverTile.creature;
			if( hoveredCreature ) {
				CreatureDamageIndicator ind = hoveredCreature.indication.damageIndicator;
				if( ind.isRequired ) {
					ind.Activate( false );
				}
			}
		}

		hoverTile = newTile;

		if( hoverTile != null && !scene.disableHover ) {
			hoverTile.border = FieldTileBorder.Hover;
			CreatureStack hoveredCreature = hoverTile.creature;
			if( hoveredCreature ) {
				CreatureDamageIndicator ind = hoveredCreature.indication.damageIndicator;
				if( ind.isRequired ) {
					if( !ind.isSet ) {
						SetDamageHint( hoverTile );
					}
					ind.Activate( true );
				}
			}
		}
	}

	/// <summary>
	/// Undoes what Logic set up: waiting-state hooks, hover, indication, bars, damage bars and any
	/// perimeter object.
	/// </summary>
	private void FinishLogic() {
		_selectedStack = null;

		if( _firedWaitState ) {
			_currentAction.FinishWaitingState( this );
		}

		SetHover( null );

		scene.HideIndication();
		scene.HideBars();
		scene.ClearDamageBars();

		_showBars = false;

		if( _perimeter ) {
			UnityEngine.Object.Destroy( _perimeter );
			_perimeter = null;
		}
	}

	/// <summary>
	/// Checks run in priority order, and the first match returns. The exit prompt returns false so
	/// the loop keeps running while the prompt is open. Only true ends the input loop.
	/// </summary>
	private bool ProcessUI() {
		// Follows Alt presses and releases without reading the key state twice.
		if( _showBarsKey != ( Input.GetKey( KeyCode.LeftAlt ) || Input.GetKey( KeyCode.RightAlt ) ) ) {
			_showBarsKey = !_showBarsKey;
			RefreshBars();
		}

		if( scene.exitButton.fireAction ) {
			OnEscapeTap();
			return false;
		}

		if( scene.helpButton.fireAction ) {
			scene.playerAction = BattleScenePlayerAction.HintMode;
			return true;
		}

		if( scene.eyeButton.fireAction ) {
			// The eye toggle is saved under "EyeModeActive".
			scene.eyeButton.isSelected = _showBarsEye = !scene.eyeButton.isSelected;
			PlayerPrefs.SetInt( "EyeModeActive", _showBarsEye ? 1 : 0 );
			RefreshBars();
		}

		// S selects the special only while it is unselected, and the unselect check requires it
		// selected, so one S press can match only one branch.
		bool fireSpecial = scene.specialButton.fireSelect || (Input.GetKeyUp( KeyCode.S ) && scene.specialButton.IsEnabled && !scene.specialButton.isSelected);
		if( fireSpecial ) {
			return OnSpecialSelectTap();
		}

		bool fireSpecialUnselect = scene.specialButton.fireUnselect || ((Input.GetKeyUp( KeyCode.S ) || Input.GetKeyUp( KeyCode.Escape )) && scene.specialButton.IsEnabled && scene.specialButton.isSelected);
		if( fireSpecialUnselect ) {
			return OnSpecialSelectUntap();
		}

		// W queues Wait only for a stack not already waiting; the button itself has no such check.
		if( scene.waitButton.fireAction || (Input.GetKeyUp( KeyCode.W ) && !scene.currentStack.isWaiting ) ) {
			scene.playerAction = BattleScenePlayerAction.Wait;
			return true;
		}

		if( scene.defenseButton.fireAction || Input.GetKeyUp( KeyCode.Space ) ) {
			scene.playerAction = BattleScenePlayerAction.Defend;
			return true;
		}

		// Escape deselects rage only when special is not selected, because the special-unselect
		// check above consumes Escape first.
		if( scene.rageButton.fireAction || (Input.GetKeyUp( KeyCode.M ) && scene.rageButton.IsEnabled) || (Input.GetKeyUp( KeyCode.Escape ) && scene.rageButton.IsEnabled && IsRageSelected()) ) {
			return OnRageTap();
		}

		return false;
	}

	/// <summary>
	/// Tracks one retained touch at a time. A tap acts only if it ends on the tile where it began,
	/// so a drag across tiles does nothing. A touch that began on empty or hidden ground shows bars
	/// until it ends.
	/// </summary>
	private bool ProcessTouch() {
		if( touch != null ) {
			// Started or Lost cancel the tracked touch without acting, but still hide tap-driven
			// bars.
			if( touch.State == PPTouchState.Started || touch.State == PPTouchState.Lost ) {
				if( touchedTile == null || touchedTile.isHidden ) {
					_showBarsByTap = false;
					RefreshBars();
				}

				touch.Release();
				touch = null;
				touchedTile = null;
			} else if( touch.State == PPTouchState.Finished ) {
				bool exit = false;
				FieldTile finishedTile = scene.field.GetTileAtPosition( touch.Position );

				if( touchedTile == null || touchedTile.isHidden ) {
					_showBarsByTap = false;
					RefreshBars();
				} else if( touchedTile == finishedTile ) {
					TouchTile( ref exit, finishedTile );
				}

				touch.Release();
				touch = null;
				touchedTile = null;

				if( exit ) {
					return true;
				}
			}
		}

		if( touch == null ) {
			PPTouchLayer.TouchesCollection allTouches = scene.touchLayer.Touches;
			// Takes the newest touch still in Wait state; the rest stay unclaimed for later
			// frames.
			for( int i = allTouches.Count - 1; i >= 0; --i ) {
				PPTouchInfo current = allTouches[ i ];
				if( current.State != PPTouchState.Wait ) {
					continue;
				}

				FieldTile tile = scene.field.GetTileAtPosition( current.Position );
				touchedTile = tile;

				touch = current.Retain();

				if( !tile || tile.isHidden ) {
					_showBarsByTap = true;
					RefreshBars();
				}

				break;
			}
		}

		return false;
	}

	/// <summary>
	/// Combines the three sources and calls the scene only when the result changes, so repeated
	/// calls are cheap.
	/// </summary>
	private void RefreshBars() {
		bool show = _showBarsByTap || _showBarsKey || _showBarsEye;
		if( show == _showBars ) {
			return;
		}

		_showBars = show;
		if( show ) {
			scene.ShowBars();
		} else {
			scene.HideBars();
		}
	}

	/// <summary>
	/// Turns a tapped tile into a command using its map type. Move tiles give Move. Activate tiles
	/// are used directly within distance 1, or after a move when farther. Action tiles attack
	/// directly, or a melee unit walks first and stores the attack.
	/// </summary>
	private void TouchTile( ref bool exit, FieldTile tile ) {
		BattleTileType status = scene.map[ tile.tileX, tile.tileY ].type;
		if( _allowMovement ) {
			if( status == BattleTileType.Move || status == BattleTileType.MoveLast || status == BattleTileType.MoveActivate ) {
				scene.playerAction = BattleScenePlayerAction.Move;
				scene.targetTile = tile;
				exit = true;
			} else if( status == BattleTileType.Activate ) {
				IntVector2 moveIndex;
				// A negative distance is ignored. Beyond 1, moveIndex becomes the Move target only
				// if its map type is Move, and the Activate is stored for the next turn.
				int dist = scene.GetDistance( scene.currentStack.tile.index, tile.index, out moveIndex, false);
				if( dist > 1 ) {
					BattleTileType walkStatus = scene.map[ moveIndex.x, moveIndex.y ].type;
					if( walkStatus == BattleTileType.Move ) {
						scene.playerAction = BattleScenePlayerAction.Move;
						scene.targetTile = scene.field.GetTileAtIndex( moveIndex );

						_storedAction = BattleScenePlayerAction.Activate;
						_storedTarget = tile;
						exit = true;
					}
				} else if( dist >= 0 ) {
					scene.playerAction = BattleScenePlayerAction.Activate;
					scene.targetTile = tile;
					exit = true;
				}
			}
		}

		if( status == BattleTileType.Action ) {
			ActionBase action = scene.currentAction;
			if( action != null ) {
				action.UpdateState();
				if( action.IsAvailable() ) {
					if( action.CanTarget( tile ) ) {
						scene.playerAction = BattleScenePlayerAction.Action;
						scene.targetTile = tile;
						exit = true;
					} else {
						FieldTile moveTile;
						// Melee example: distance 3 with 4 action points moves to moveTile and
						// stores the attack on tile. Distance 4 with 4 points does nothing.
						int dist = action.GetDistanceToAct( tile, out moveTile );
						if( dist == 0 ) {
							scene.playerAction = BattleScenePlayerAction.Action;
							scene.targetTile = tile;
							exit = true;
						} else if( _meleeAction && dist < scene.currentStack.GetActionPoints() ) {
							scene.playerAction = BattleScenePlayerAction.Move;
							scene.targetTile = moveTile;

							_storedAction = BattleScenePlayerAction.Action;
							_storedTarget = tile;
							exit = true;
						}
					}
				}
			}
			// Every Action-type tap ends the input loop even if nothing was chosen. Logic then
			// loops again only if playerAction is None.
			exit = true;
		}
	}

	/// <summary>
	/// Hover is frozen while a touch is held. Started and Finished clear it; other states, except
	/// Hovering, move it to the tile under the pointer.
	/// </summary>
	private void ProcessHover() {
		if( touch != null ) {
			return;
		}
		PPTouchInfo current = scene.touchLayer.Hover;
		if( current != null && current.State != PPTouchState.Hovering ) {
			if( current.State == PPTouchState.Started || current.State == PPTouchState.Finished ) {
				SetHover( null );
			} else {
				FieldTile tile = scene.field.GetTileAtPosition( current.Position );
				SetHover( tile );
			}
		}
	}

	/// <summary>
	/// Accent priority is Self, then MoveLast, then Move, then Activate or MoveActivate as
	/// obstacles. Melee-only mode draws Move tiles as RangedMove and shows no obstacles.
	/// </summary>
	private void SetAccents() {
		for( int x = 0; x < scene.mapWidth; x++ ) {
			for( int y = 0; y < scene.mapHeight; y++ ) {
				FieldTile tile = scene.field.GetTileAtIndex( x, y );
				if( tile == null ) {
					continue;
				}

				tile.border = FieldTileBorder.None;

				if( scene.map[ x, y ].type == BattleTileType.Self ) {
					tile.accent = FieldTileAccent.Selected;
					continue;
				}
				if( (_allowMovement || _meleeAction) && scene.map[ x, y ].type == BattleTileType.MoveLast ) {
					tile.accent = FieldTileAccent.MoveLast;
					continue;
				}
				if( (_allowMovement || _meleeAction) && scene.map[ x, y ].type == BattleTileType.Move ) {
					tile.accent = _allowMovement ? FieldTileAccent.Move : FieldTileAccent.RangedMove;
					continue;
				}
				if( _allowMovement && (scene.map[ x, y ].type == BattleTileType.Activate || scene.map[ x, y ].type == BattleTileType.MoveActivate) ) {
					tile.accent = FieldTileAccent.Obstacle;
					continue;
				}
				tile.accent = FieldTileAccent.None;
			}
		}
	}

	/// <summary>
	/// Retypes target cells to Action so TouchTile reacts to them. Enemy targets get a damage
	/// indicator marked required but hidden until hover. Hint results get a MoveLast accent plus a
	/// hint flag. A targeting object may then adjust the accent.
	/// </summary>
	private void SetActionTargets() {
		if( scene.currentAction == null || !scene.currentAction.IsAvailable() ) {
			return;
		}

		ActionTargetType targetType = scene.currentAction.GetTargetType();

		for( int x = 0; x < scene.mapWidth; x++ ) {
			for( int y = 0; y < scene.mapHeight; y++ ) {
				FieldTile tile = scene.field.GetTileAtIndex( x, y );
				if( tile == null ) {
					continue;
				}

				FieldTileAccent newAccent = tile.accent;

				ActionTargetCheckInfo available = scene.currentAction.CheckTarget( tile );

				// MoveAndAction counts only for melee, matching the walk-then-strike branch in
				// TouchTile.
				if( available == ActionTargetCheckInfo.Action || available == ActionTargetCheckInfo.ActionHalf || (available == ActionTargetCheckInfo.MoveAndAction && _meleeAction) ) {
					switch( targetType ) {
						case ActionTargetType.Ally:
							newAccent = FieldTileAccent.Ally;
							scene.map[ x, y ].type = BattleTileType.Action;
							break;
						case ActionTargetType.Enemy:
							newAccent = available == ActionTargetCheckInfo.ActionHalf ? FieldTileAccent.EnemyHalf : FieldTileAccent.Enemy;
							scene.map[ x, y ].type = BattleTileType.Action;
							if( tile.creature && !tile.creature.isDead ) {
								tile.creature.indication.damageIndicator.MarkAsRequired();
								tile.creature.indication.damageIndicator.Activate( false );
							}
							break;
						case ActionTargetType.AnyCreature:
							newAccent = FieldTileAccent.Neutral;
							scene.map[ x, y ].type = BattleTileType.Action;
							break;
						case ActionTargetType.FreeTile:
						case ActionTargetType.AnyTile:
							newAccent = FieldTileAccent.TargetTile;
							scene.map[ x, y ].type = BattleTileType.Action;
							break;
					}
				} else if( available == ActionTargetCheckInfo.Hint ) {
					newAccent = FieldTileAccent.MoveLast;
					scene.map[ x, y ].hint = true;
				}

				ITargetedAction targetedAction = scene.currentAction as ITargetedAction;
				if( targetedAction != null ) {
					ActionTargetingBase targeting = targetedAction.GetTargeting();
					if( targeting != null ) {
						targeting.ModifyTileAccent( tile, available, ref newAccent );
					}
				}

				tile.accent = newAccent;
			}
		}
	}

	/// <summary>
	/// A breadth-first search over six hex directions records each tile's distance from center.
	/// Tiles at exactly range do not expand. Each of their sides facing an existing unmarked tile
	/// becomes a segment. Segments are linked into chains, then dots are placed every ~20 units
	/// along each chain.
	/// </summary>
	public void BuildPerimeter( IntVector2 center, int range ) {
		Field field = scene.field;

		if( _perimeterUtility == null ) {
			_perimeterUtility = new PerimeterSegment[ 20 ];
		}

		UtilityMap utilityMap = scene.AcquireUtilityMap();

		IntVector2 position = center;
		// The utility map is borrowed from the scene and returned below; marked means visited and
		// value holds the distance.
		utilityMap.map[ position.x, position.y ].marked = true;
		utilityMap.map[ position.x, position.y ].value = 0;
		utilityMap.queue.Enqueue( position );

		while( utilityMap.queue.Count > 0 ) {
			position = utilityMap.queue.Dequeue();

			if( utilityMap.map[ position.x, position.y ].value == range ) {
				int segmentsStart = _perimeterCount;
				int segmentsNum = 0;

				for( int dir = 0; dir < 6; ++dir ) {
					IntVector2 next = position + Utilities.Directions[ dir ];
					if( !field.GetTileAtIndex( next ) || utilityMap.map[ next.x, next.y ].marked ) {
						continue;
					}

					PerimeterSegment segment;
					segment.tile = position;
					segment.direction = dir;
					segment.prev = -1;
					segment.next = -1;

					if( _perimeterCount == _perimeterUtility.Length ) {
						Array.Resize( ref _perimeterUtility,  _perimeterUtility.Length + 10);
					}

					_perimeterUtility[ _perimeterCount ] = segment;
					_perimeterCount += 1;
					segmentsNum += 1;
				}

				if( segmentsNum == 0 ) {
					continue;
				}

				// Stores the first segment index plus one, so 0 means this tile has no segments.
				utilityMap.map[ position.x, position.y ].flags = (uint)( segmentsStart + 1 );

				if( segmentsNum > 1 ) {
					for( int i = 0; i < segmentsNum; ++i ) {
						int j = ( i + 1 ) % segmentsNum;
						PerimeterSegment prev = _perimeterUtility[ segmentsStart + i ];
						PerimeterSegment next = _perimeterUtility[ segmentsStart + j ];

						// Consecutive directions on the same tile join. Example: directions 1, 2,
						// 4 link 1→2 only; 4→1 fails because (4+1)%6 is 5.
						if( ( prev.direction + 1 ) % 6 == next.direction ) {
							prev.next = segmentsStart + j;
							_perimeterUtility[ segmentsStart + i ] = prev;

							next.prev = segmentsStart + i;
							_perimeterUtility[ segmentsStart + j ] = next;
						}
					}
				}

				for( int segmentIndex = segmentsStart; segmentIndex < _perimeterCount; ++segmentIndex ) {
					PerimeterSegment segment = _perimeterUtility[ segmentIndex ];
					// An unlinked start is joined to the neighbour toward direction-1. That
					// neighbour's segment with direction+1 is used, and only if that neighbour was
					// already processed (flags non-zero). The later tile of each pair does the
					// linking.
					if( segment.prev < 0 ) {
						int side = ( segment.direction + 6 - 1 ) % 6;
						IntVector2 neighbor = position + Utilities.Directions[ side ];

						if( field.GetTileAtIndex( neighbor ) && utilityMap.map[ neighbor.x, neighbor.y ].marked && utilityMap.map[ neighbor.x, neighbor.y ].flags != 0 ) {
							side = ( side + 3 - 1 ) % 6;

							int segmentIter = (int)( utilityMap.map[ neighbor.x, neighbor.y ].flags - 1 );

							// A tile's segments are stored contiguously from flags-1, so the scan
							// stops at the first entry for another tile.
							for( PerimeterSegment x; ( x = _perimeterUtility[ segmentIter ] ).tile == neighbor; ++segmentIter ) {
								if( x.direction == side ) {
									if( x.next < 0 ) {
										segment.prev = segmentIter;
										_perimeterUtility[ segmentIndex ] = segment;

										x.next = segmentIndex;
										_perimeterUtility[ segmentIter ] = x;
									} else {
										Debug.LogWarning( "algorithm bug" );
									}
									break;
								}
							}
						}
					}
					// Mirror of the above: the end links to the neighbour toward direction+1,
					// whose segment with direction-1 must have a free prev.
					if( segment.next < 0 ) {
						int side = ( segment.direction + 1 ) % 6;
						IntVector2 neighbor = position + Utilities.Directions[ side ];

						if( field.GetTileAtIndex( neighbor ) && utilityMap.map[ neighbor.x, neighbor.y ].marked && utilityMap.map[ neighbor.x, neighbor.y ].flags != 0 ) {
							side = ( side + 3 + 1 ) % 6;

							int segmentIter = (int)( utilityMap.map[ neighbor.x, neighbor.y ].flags - 1 );

							for( PerimeterSegment x; ( x = _perimeterUtility[ segmentIter ] ).tile == neighbor; ++segmentIter ) {
								if( x.direction == side ) {
									if( x.prev < 0 ) {
										segment.next = segmentIter;
										_perimeterUtility[ segmentIndex ] = segment;

										x.prev = segmentIndex;
										_perimeterUtility[ segmentIter ] = x;
									} else {
										Debug.LogWarning( "algorithm bug" );
									}
									break;
								}
							}
						}
					}
				}
			} else {
				for( int dir = 0; dir < 6; ++dir ) {
					IntVector2 next = position + Utilities.Directions[ dir ];
					if( !field.GetTileAtIndex( next ) || utilityMap.map[ next.x, next.y ].marked ) {
						continue;
					}

					utilityMap.map[ next.x, next.y ].marked = true;
					utilityMap.map[ next.x, next.y ].value = utilityMap.map[ position.x, position.y ].value + 1;
					utilityMap.queue.Enqueue( next );
				}
			}
		}
		scene.ReleaseUtilityMap( utilityMap );

		if (_perimeterCount == 0)
			return;

		_perimeter = new GameObject( "Perimeter" );
		Transform perimeterTransform = _perimeter.transform;
		perimeterTransform.parent = field.transform;
		perimeterTransform.localPosition = new Vector3( 0f, 0f, -0.1f );
		Vector3 basePosition = perimeterTransform.position;

		PPSpriteBundle tileBundle = field.tilePrototype.GetComponent<PPSprite>().spriteBundle;

		for( int head = 0; head < _perimeterCount; ++head ) {
			// Direction -1 marks segments already drawn, so each chain is drawn once, whichever
			// member is reached first.
			if( _perimeterUtility[ head ].direction < 0 ) {
				continue;
			}

			int segment = head;

			// Walks back to the chain start. In a closed loop, it stops at the segment whose prev
			// is head, and that segment becomes both start and tail.
			while( _perimeterUtility[ segment ].prev != -1 ) {
				if( _perimeterUtility[ segment ].prev == head ) {
					break;
				}

				segment = _perimeterUtility[ segment ].prev;
			}

			int tail = _perimeterUtility[ segment ].prev == head ? segment : -1;

			PerimeterSegment utility = _perimeterUtility[ segment ];
			float overallLength = field.GetBorderLength( utility.direction );
			while( utility.next != tail ) {
				utility = _perimeterUtility[ utility.next ];
				overallLength += field.GetBorderLength( utility.direction );
			}

			// Example: length 100 gives 5 dots 20 apart. An open chain adds a sixth so both ends
			// get a dot; a loop needs none, since its end meets its start.
			int tiles = Mathf.FloorToInt( overallLength / 20f );
			float step = overallLength / tiles;

			if( tail < 0 ) {
				++tiles;
			}

			utility = _perimeterUtility[ segment ];
			// utility is a struct copy, so it keeps the real direction after the array entry is
			// marked drawn.
			_perimeterUtility[ segment ].direction = -1;
			float length = field.GetBorderLength( utility.direction );
			float current = 0f;

			while( tiles > 0 ) {
				// Past the segment end, the leftover distance carries onto the next segment. On
				// the last segment it is clamped to the end, so the final dot sits exactly on the
				// endpoint.
				if( current > length ) {
					if( utility.next != tail ) {
						segment = utility.next;
						utility = _perimeterUtility[ segment ];
						_perimeterUtility[ segment ].direction = -1;
						current -= length;
						length = field.GetBorderLength( utility.direction );
						continue;
					} else {
						current = length;
					}
				}

				Vector2 from;
				Vector2 to;

				field.GetBorderLine( utility.direction, out from, out to );

				Vector3 dotPosition = Vector2.Lerp( from, to, current / length );
				dotPosition += field.GetPositionAtIndex( utility.tile.x, utility.tile.y );
				// Dots are positioned relative to the perimeter object, which sits at local z -0.1
				// under the field.
				dotPosition -= basePosition;
				dotPosition.z = 0f;

				GameObject tileGO = new GameObject( "Dot" );
				Transform tileT = tileGO.transform;
				tileT.parent = perimeterTransform;
				tileT.localPosition = dotPosition;
				PPSprite tile = tileGO.AddComponent<PPSprite>();
				tile.spriteBundle = tileBundle;
				tile.startSprite = "dot";
				tile.startColor = new Color( 1f, 0.4f, 0f );
				tile.opacity = 0.8f;

				current += step;
				--tiles;
			}
		}

		// Resets the count so the buffer is reused from the start by the next call.
		_perimeterCount = 0;
	}

	/// <summary>
	/// Example: a floored range of 4–7 becomes the indicator's min and max after value effects.
	/// Dead or empty tiles are skipped. Without damage, 0 and 0 are shown. With no owner, the count
	/// defaults to 1.
	/// </summary>
	private void SetDamageHint( FieldTile tile ) {
        CreatureStack stack = tile.creature;
        if( !stack || stack.isDead ) {
			return;
		}

		DamageInput input = scene.currentAction.GetDamageInput( tile );

		CreatureStack owner = scene.currentAction.owner;
		DamageData data = CreatureStack.CalculateDamageDataWithEffects( stack, owner, owner ? owner.count : 1, scene.currentAction, input );

		int tempMin = 0;
		int tempMax = 0;
		if( data.hasDamage ) {
            tempMin = CreatureStack.ProcessDamageValueEffects(Mathf.FloorToInt(data.minValue), stack, owner, scene.currentAction, false);
            tempMax = CreatureStack.ProcessDamageValueEffects(Mathf.FloorToInt(data.maxValue), stack, owner, scene.currentAction, false);
        }

        stack.indication.damageIndicator.SetDamage( tempMin, tempMax );
	}


	private bool _allowMovement;
	private bool _meleeAction;
	private bool _waitForRage;
	private AlertPopup _info;
	private PromptPopup _escape;

	private bool _finish;
	
	private FieldTile hoverTile;
	
	/// <summary>
	/// Second half of a move-then-act, replayed by Logic on the next entry after the move.
	/// </summary>
	private BattleScenePlayerAction _storedAction;
	private FieldTile _storedTarget;

	/// <summary>
	/// The touch retained by ProcessTouch and the tile under its start point; both are cleared when
	/// it is released.
	/// </summary>
	private PPTouchInfo touch;
	private FieldTile touchedTile;

	private bool _openPlayerSpecial;

	private bool _showBars;
	[NonSerialized]
	private bool _showBarsKey;
	/// <summary>
	/// Set while a touch that began off the visible tiles is held.
	/// </summary>
	private bool _showBarsByTap;
	private bool _showBarsEye;

	/// <summary>
	/// Segment buffer for BuildPerimeter: starts at 20 entries, grows by 10 and is reused across
	/// calls.
	/// </summary>
	private PerimeterSegment[] _perimeterUtility;
	private int _perimeterCount;
	private GameObject _perimeter;

	/// <summary>
	/// One tile side on the perimeter. The direction is 0–5, or -1 once drawn. prev and next are
	/// buffer indices, with -1 meaning unlinked.
	/// </summary>
	private struct PerimeterSegment {
		public IntVector2 tile;
		public int direction;
		public int prev;
		public int next;
	}

	private bool _firedWaitState;
	/// <summary>
	/// The action captured at entry, so FinishLogic closes the same action that StartWaitingState
	/// was called on.
	/// </summary>
	private ActionBase _currentAction;

	[NonSerialized]
	private bool _prevRightButton;
	[NonSerialized]
	private CreatureStack _selectedStack;
}
