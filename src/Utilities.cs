using UnityEngine;

public static class Utilities
{
	private const int MaxWaitFrames = 10;

	/// <summary>
	/// The six hex neighbours of an axial index in turning order: Directions[d + 3] is
	/// -Directions[d].
	/// </summary>
	public static readonly IntVector2[] Directions = new IntVector2[]
	{
		new IntVector2(1, 0), new IntVector2(0, 1), new IntVector2(-1, 1),
		new IntVector2(-1, 0), new IntVector2(0, -1), new IntVector2(1, -1),
	};

	/// <summary>
	/// True while frames run slower than 30 per second after a hitch, for at most MaxWaitFrames
	/// frames.
	/// </summary>
	public static bool WaitFps(ref int counter)
	{
		return ++counter <= MaxWaitFrames && Time.deltaTime > 1f / 30f;
	}
}
