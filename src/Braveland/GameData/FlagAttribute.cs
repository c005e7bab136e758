/*
 * Empty Unity PropertyAttribute with no members; it carries meaning only through its type.
 */
namespace Braveland.GameData
{
	public class FlagAttribute : UnityEngine.PropertyAttribute
	{
	}
}
