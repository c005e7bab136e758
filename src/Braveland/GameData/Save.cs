/*
 * Aggregates one save game (player, progress, free-form variables and world map state) and moves
 * it to and from LitJson values. A lazily created static Current instance is registered with
 * SaveManager as a slotted record and loaded from the active slot. Later Store calls only queue
 * it, and SaveManager writes it at the end of the frame. Storage keys are derived from the current
 * product id, so different products keep separate save files. PeekSaveAtSlot builds a detached
 * local copy for reading another slot without touching Current.
 */
#define UNITY_STANDALONE

using System;
using LitJson;
using JsonObject = LitJson.JObject;
using JsonValue = LitJson.JValue;
using JsonReader = LitJson.JsonReader;
using JsonWriter = LitJson.JsonWriter;
using JsonType = LitJson.JsonType;
using UnityEngine;

namespace Braveland.GameData
{
	// Save
	
	public class Save : IPersistentData
	{
		/// <summary>
		/// Product 0 uses this id as is; other products append their id, so product 2 gives
		/// "Save2".
		/// </summary>
		public const string BaseId = "Save";
		public const int SlotCount = 3;
		
		/// <summary>
		/// Caches the static Id together with the product id it was built for, so Id is rebuilt
		/// only when the product changes.
		/// </summary>
		private static string _currentId;
		private static int _currentProductId;
		private static Save _current;
		
		private int _productId;
		private bool _isLocal;
		
		private Player _player;
		private Progress _progress;
		private Variables _variables = new Variables();
		private WorldMap _worldMap = new WorldMap();
		
		/// <summary>
		/// `local` marks a copy that SaveManager.Save and Load ignore; the slot and star counts are
		/// passed to the player only.
		/// </summary>
		public Save(bool local, int slotCount, int maxStars)
		{
			_productId = ProductsManager.CurrentProductId;
			_isLocal = local;
			
			// Whatever the product id, the player and progress end up as the Book3 types; the null
			// check below covers ids without a case.
			switch (_productId)
			{
				default:
					break;
				case 2:
					_player = new Book3.GameData.Player(slotCount, maxStars);
					_progress = new Book3.GameData.Progress();
					break;
			}
			
			if (_player == null)
			{
				_player = new Book3.GameData.Player(slotCount, maxStars);
				_progress = new Book3.GameData.Progress();
			}
		}		
		
		public static string Id
		{
			get
			{
				// Rebuilds when nothing is cached yet or when ProductsManager now reports a
				// different product than the cached id was built for.
				if (_currentId == null || _currentProductId != ProductsManager.CurrentProductId)
				{
					_currentProductId = ProductsManager.CurrentProductId;
					
					if (_currentProductId != 0)
						_currentId = BaseId + _currentProductId;
					else
						_currentId = BaseId;
				}
				return _currentId;
			}
		}

		public static Save Current
		{
			// The first access creates and loads the save; after Reload it is loaded again on the
			// next access.
			get { return (_current ?? (_current = Load())); }
		}
		
		public bool IsLocal
		{
			get { return _isLocal; }
		}
		
		public string DataId
		{
			// Uses the product id captured in the constructor, so an instance keeps its key even
			// if the current product later changes.
			get { return (_productId == 0) ? BaseId : (BaseId + _productId); }
		}
		
		public bool HasSlot
		{
			get { return true; }
		}
				
		public Player Player
		{
			get { return _player; }
		}

		public Progress Progress
		{
			get { return _progress; }
		}

		public Variables Variables
		{
			get { return _variables; }
		}

		public WorldMap WorldMap
		{
			get { return _worldMap; }
		}
		
		public static void Reload()
		{
			_current = null;
		}
		
		/// <summary>
		/// Reads slot `slot` directly, for example "1-Save2" for product 2, and returns null when
		/// nothing is stored there.
		/// </summary>
		public static Save PeekSaveAtSlot(int slot)
		{
			var data = SaveManager.current.Load(SaveManager.MakeSlotName(Id, slot));
			if (data == null)
				return null;
			// A local instance, so calling Store on it or passing it to SaveManager.Load does
			// nothing.
			var save = new Save(true, 0, 0);
			save.FromElementary(data);
			return save;
		}
			
		// Serialization
		
		public JsonValue ToElementary()
		{
			// Stays null until a section contributes a value; if every section returns null the
			// whole result is null, which SteamStorage.Write treats as deleting the file.
			JsonObject data = null;
			AddElementary(ref data, "player", _player.ToElementary());
			AddElementary(ref data, "progress", _progress.ToElementary());
			AddElementary(ref data, "variables", _variables.ToElementary());
			AddElementary(ref data, "worldMap", _worldMap.ToElementary());
			return data;
		}
		
		public void FromElementary(JsonValue data)
		{
			_player.FromElementary(data.Value("player"));
			_progress.FromElementary(data.Value("progress"));
			_variables.FromElementary(data.Value("variables"));
			_worldMap.FromElementary(data.Value("worldMap"));
		}
		
		// SaveData
		
		public void Store()
		{
			SaveManager.current.Save(this);
		}
		
		// Helpers
		
		private void AddElementary(ref JsonObject d, string key, JsonValue value)
		{
			// Skips null sections so that they are absent from the object rather than stored as
			// JSON null.
			if (value == null)
				return;
			
			// Capacity 4 matches the four sections written by ToElementary.
			if (d == null)
				d = new JsonObject(4);
			d[key] = value;
		}
		
		private static Save Load()
		{
			var s = new Save(false, 0, 0);
			// Registering first lets SaveManager.ReloadSlotData refresh this instance whenever
			// currentSlot changes.
			SaveManager.current.AddSlot(s);
			SaveManager.current.Load(s);
			return s;
		}
	}
}
