/*
 * Holds settings not tied to a save slot, currently an unlock flag, under the fixed key "System".
 * The static Current instance is loaded lazily through SaveManager, and Write stores it
 * immediately rather than queuing it.
 */
using LitJson;
using JsonValue = LitJson.JValue;
using JsonObject = LitJson.JObject;
using JsonArray = LitJson.JArray;

namespace Braveland.GameData
{
	
	// SystemData
	
	public class SystemData : IPersistentData
	{
		public bool IsUnlocked;
		/// <summary>
		/// Not written by ToElementary or read by FromElementary, so it lasts only for the session.
		/// </summary>
		public bool IsTemporaryUnlocked;

		private static SystemData _current;
		
		public SystemData()
		{
		}
		
		/// <summary>
		/// Loaded from storage on first access.
		/// </summary>
		public static SystemData Current
		{
			get { return (_current ?? (_current = Load())); }
		}
		
		public string DataId
		{
			get { return "System"; }
		}
		
		/// <summary>
		/// Not slotted, so the key is "System" for every slot, stored as "System.dat".
		/// </summary>
		public bool HasSlot
		{
			get { return false; }
		}
		
		public bool IsLocal
		{
			get { return false; }
		}
		
		public JsonValue ToElementary()
		{
			var data = new JsonObject();
			data.Add("unlocked", IsUnlocked);
			return data;
		}
		
		public void FromElementary(JsonValue data)
		{
			// Replaces IsUnlocked with the stored "unlocked" value.
			IsUnlocked = data.Bool("unlocked");
		}
		
		/// <summary>
		/// Uses the direct SaveManager.Save overload, so the write happens now even when
		/// storeEnabled is false.
		/// </summary>
		public void Write()
		{
			SaveManager.current.Save(DataId, ToElementary());
		}
		
		private static SystemData Load()
		{
			var data = new SystemData();
			SaveManager.current.Load(data);
			return data;
		}

	}
}
