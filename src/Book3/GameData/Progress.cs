/*
 * Uses the base progress unchanged, so loaded data is saved back as it came.
 */
namespace Book3.GameData
{
	public class Progress : Braveland.GameData.Progress
	{
		public Progress()
		{
		}
	}
}
