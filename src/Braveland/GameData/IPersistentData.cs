using JsonValue = LitJson.JValue;

namespace Braveland.GameData
{
	/// <summary>
	/// Data that SaveManager reads and writes under DataId, per slot when HasSlot; local data is
	/// never written.
	/// </summary>
	public interface IPersistentData
	{
		string DataId { get; }
		bool HasSlot { get; }
		bool IsLocal { get; }
		JsonValue ToElementary();
		void FromElementary(JsonValue data);
	}
}
