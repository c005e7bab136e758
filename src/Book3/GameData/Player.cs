/*
 * Adds a slot count and star maximum, fixed at construction; saving still writes only Level.
 */
namespace Book3.GameData
{
	public class Player : Braveland.GameData.Player
	{
		public readonly int SlotCount;
		public readonly int MaxStars;

		public Player(int slotCount, int maxStars)
		{
			SlotCount = slotCount;
			MaxStars = maxStars;
		}
	}
}
