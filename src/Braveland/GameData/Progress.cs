using LitJson;
using JsonValue = LitJson.JValue;
using JsonObject = LitJson.JObject;

namespace Braveland.GameData
{
	public class Progress
	{
		/// <summary>
		/// Kept as loaded, so it is written back unchanged; null until loaded.
		/// </summary>
		private JsonObject _data;

		public virtual JsonValue ToElementary()
		{
			return _data;
		}

		public virtual void FromElementary(JsonValue data)
		{
			_data = data.Object();
		}
	}
}
