/*
 * Free-form key–value storage in the save, kept as a LitJson object created on first use.
 */
using LitJson;
using JsonValue = LitJson.JValue;
using JsonObject = LitJson.JObject;

namespace Braveland.GameData
{
	public class Variables
	{
		public JsonObject Data
		{
			get { return _data ?? (_data = new JsonObject()); }
		}

		/// <summary>
		/// Null until Data is accessed or loaded, in which case Save omits the section.
		/// </summary>
		public JsonValue ToElementary()
		{
			return _data;
		}

		/// <summary>
		/// Anything that is not an object becomes an empty object.
		/// </summary>
		public void FromElementary(JsonValue data)
		{
			_data = data.Object() ?? new JsonObject();
		}
		
		private JsonObject _data;
	}
}
