using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex {
	/// <summary>
	/// fireAction is true in the frame of a tap.
	/// </summary>
	public class BattleButton : PPButtonBase {
		public bool IsEnabled = true;
		public bool isSelected;
		public bool fireAction;

		protected override void OnTap() {
			fireAction = IsEnabled;
		}

		private void LateUpdate() {
			fireAction = false;
		}
	}

	/// <summary>
	/// Offers the current stack's special action: a tap selects it, or unselects it when selected.
	/// </summary>
	public class BattleSpecialButton : PPButtonBase {
		public ActionBase action;
		public bool isSelected;
		public bool fireSelect;
		public bool fireUnselect;

		public bool IsEnabled {
			get { return action != null; }
		}

		protected override void OnTap() {
			fireSelect = IsEnabled && !isSelected;
			fireUnselect = IsEnabled && isSelected;
		}

		private void LateUpdate() {
			fireSelect = false;
			fireUnselect = false;
		}
	}

	/// <summary>
	/// A side of the battle, with its rage spells and the panel that offers them: a tap on an
	/// available spell's button chooses it, the close button closes the panel.
	/// </summary>
	public class BattlePlayer : MonoBehaviour {
		public List<Spell> spells = new List<Spell>();
		public List<PPButtonBase> spellButtons = new List<PPButtonBase>();
		public PPButtonBase closeButton;

		private WaitingForPlayerActionState _state;

		private void Start() {
			for( int i = 0; i < spells.Count; ++i ) {
				Spell spell = spells[ i ];
				spell.player = this;
				spellButtons[ i ].onTap += button => {
					if( _state != null && spell.IsAvailable() ) {
						Close().OnPlayerSpellSelect( spell );
					}
				};
			}
			closeButton.onTap += button => {
				if( _state != null ) {
					Close().OnPlayerSpecialClose();
				}
			};
		}

		/// <summary>
		/// Opens the panel; the state takes no other input until it closes.
		/// </summary>
		public IEnumerator ProcessSpecialButton( WaitingForPlayerActionState state ) {
			_state = state;
			state.Wait();
			yield break;
		}

		private WaitingForPlayerActionState Close() {
			WaitingForPlayerActionState state = _state;
			_state = null;
			return state;
		}
	}

	/// <summary>
	/// Expected choices in order. At the end of the player's input a choice that doesn't match
	/// the next expected one is cleared, so that the player chooses again. A null target matches
	/// any.
	/// </summary>
	public class BattleTutorial {
		public List<BattleScenePlayerAction> actions = new List<BattleScenePlayerAction>();
		public List<FieldTile> targets = new List<FieldTile>();

		private int _step;

		public bool ProcessPhase( BattleScene scene, BattleTutorialPhase phase ) {
			if( phase == BattleTutorialPhase.SelectEnd && _step < actions.Count ) {
				if( scene.playerAction == actions[ _step ] && ( targets[ _step ] == null || targets[ _step ] == scene.targetTile ) ) {
					++_step;
				} else {
					scene.playerAction = BattleScenePlayerAction.None;
					scene.targetTile = null;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// A message that closes when its button is tapped.
	/// </summary>
	public class AlertPopup : MonoBehaviour {
		public string message;
		public PPButtonBase okButton;

		public static AlertPopup Create( float depth, string message ) {
			AlertPopup popup = Create<AlertPopup>( depth );
			popup.message = message;
			popup.okButton = AddButton( popup, "Ok", 0f );
			popup.okButton.onTap += button => Destroy( popup.gameObject );
			return popup;
		}

		/// <summary>
		/// Made inactive, for the caller to show.
		/// </summary>
		internal static T Create<T>( float depth ) where T : MonoBehaviour {
			GameObject popup = new GameObject( typeof( T ).Name );
			popup.SetActive( false );
			popup.transform.localPosition = new Vector3( 0f, 0f, -depth );
			return popup.AddComponent<T>();
		}

		internal static PPButtonBase AddButton( MonoBehaviour popup, string name, float x ) {
			GameObject button = new GameObject( name );
			button.transform.parent = popup.transform;
			button.transform.localPosition = new Vector3( x, -60f, 0f );
			return button.AddComponent<PPButtonBase>();
		}
	}

	/// <summary>
	/// A question with yes and no buttons; the answer is currentEvent, and the popup closes at the
	/// end of the frame it was given in.
	/// </summary>
	public class PromptPopup : MonoBehaviour {
		public string message;
		public string currentEvent;
		public PPButtonBase yesButton;
		public PPButtonBase noButton;

		public static PromptPopup Create( float depth, string message ) {
			PromptPopup popup = AlertPopup.Create<PromptPopup>( depth );
			popup.message = message;
			popup.yesButton = AlertPopup.AddButton( popup, "Yes", -80f );
			popup.yesButton.onTap += button => popup.currentEvent = "yes";
			popup.noButton = AlertPopup.AddButton( popup, "No", 80f );
			popup.noButton.onTap += button => popup.currentEvent = "no";
			return popup;
		}

		private void LateUpdate() {
			if( currentEvent != null ) {
				Destroy( gameObject );
			}
		}
	}

	/// <summary>
	/// A creature's full information; it closes when its button is tapped.
	/// </summary>
	public class UnitInfoFullPopup : MonoBehaviour {
		public CreatureMetadata metadata;
		public PPButtonBase closeButton;

		public static UnitInfoFullPopup Create( float depth, CreatureMetadata metadata ) {
			UnitInfoFullPopup popup = AlertPopup.Create<UnitInfoFullPopup>( depth );
			popup.metadata = metadata;
			popup.closeButton = AlertPopup.AddButton( popup, "Close", 0f );
			popup.closeButton.onTap += button => Destroy( popup.gameObject );
			return popup;
		}
	}
}
