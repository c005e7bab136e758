/*
 * Keeps world map state as nested JSON under "nodes", keyed by node id, and adds objects along
 * each path as needed. It is serialised whole as one section of Save.
 */
using UnityEngine;
using LitJson;
using PPTech;
using JsonValue = LitJson.JValue;
using JsonObject = LitJson.JObject;
using JsonArray = LitJson.JArray;

namespace Braveland.GameData
{
	
	public class WorldMap
	{
	
		private JsonObject _data;
	
		public JsonObject data
		{
			get { return _data ?? (_data = new JsonObject()); }
		}
		
		/// <summary>
		/// Appends `data` to nodes/&lt;node&gt;/events/&lt;nodeEvent&gt;/notifications; empty ids
		/// are only logged and are still used as keys.
		/// </summary>
		public void NotifyEvent(string node, string nodeEvent, JsonValue data)
		{
			if (string.IsNullOrEmpty(node))
				Debug.Log("Finish battle: node is empty");
			if (string.IsNullOrEmpty(nodeEvent))
				Debug.Log("Finish battle: node event is empty");
			
			_data.EnsureObject("nodes").EnsureObject(node).EnsureObject("events").EnsureObject(nodeEvent).EnsureArray("notifications").Add(data);
		}
		
		public void SetEnabled(string node, bool value)
		{
			if (string.IsNullOrEmpty(node))
				return;
			// Stored at nodes/<node>/enabled; an empty node id is ignored.
			_data.EnsureObject("nodes").EnsureObject(node)["enabled"] = value;
		}
		
		public void SetScriptEnabled(string node, string script, bool value)
		{
			if (string.IsNullOrEmpty(node))
				return;
			// Stored at nodes/<node>/scripts/<script>/enabled.
			_data.EnsureObject("nodes").EnsureObject(node).EnsureObject("scripts").EnsureObject(script)["enabled"] = value;
		}
		
		public JsonValue ToElementary()
		{
			return _data;
		}
		
		/// <summary>
		/// A non-object value resets the map to an empty object.
		/// </summary>
		public void FromElementary(JsonValue data)
		{
			_data = data.Object() ?? new JsonObject();
		}
		
	}
	
}
