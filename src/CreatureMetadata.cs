using UnityEngine;

/// <summary>
/// A creature's data asset, kept in Resources under "Creatures/id".
/// </summary>
public class CreatureMetadata : ScriptableObject
{
	public int leadership;
	public float coolness;
	public int health;
	public int minDamage;
	public int maxDamage;
	// Action points a turn: one for each step.
	public int speed;

	public static CreatureMetadata Find(string id)
	{
		return (CreatureMetadata)Resources.Load("Creatures/" + id);
	}
}
