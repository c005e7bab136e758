namespace Braveland.GameData
{
	/// <summary>
	/// One point of the army's extra factor over leadership.
	/// </summary>
	public struct DifficultyExtraInfo
	{
		public int leadership;
		public float extra;
	}
}
