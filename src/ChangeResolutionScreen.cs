using UnityEngine;

public class ChangeResolutionScreen
{
	/// <summary>
	/// Applies the resolution saved in PlayerPrefs; without one the screen is left as it is.
	/// </summary>
	public static void ConfigureResolution()
	{
		var width = PlayerPrefs.GetInt("ScreenWidth");
		var height = PlayerPrefs.GetInt("ScreenHeight");
		if (width > 0 && height > 0)
			Screen.SetResolution(width, height, PlayerPrefs.GetInt("ScreenFullscreen") != 0);
	}
}
