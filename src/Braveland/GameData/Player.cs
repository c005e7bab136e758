using LitJson;
using JsonValue = LitJson.JValue;
using JsonObject = LitJson.JObject;

namespace Braveland.GameData
{
	public class Player
	{
		/// <summary>
		/// 0 until the game starts; a player at level 0 has nothing to save.
		/// </summary>
		public int Level;

		public virtual JsonValue ToElementary()
		{
			if (Level == 0)
				return null;
			var data = new JsonObject(1);
			data.Add("level", Level);
			return data;
		}

		public virtual void FromElementary(JsonValue data)
		{
			// Null, as for a slot with no file, gives the defaults.
			Level = data.Int("level");
		}
	}
}
