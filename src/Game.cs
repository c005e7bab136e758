/*
 * Global game constants, trial state with a change event, and a hook that forwards purchase button
 * taps to subscribers.
 */
using UnityEngine;
using JsonValue = LitJson.JValue;

// Game

public static class Game
{
	public const string Version = "1.0.16.4";
	public const string ManifestUrlWindows = "http://www.studio.example/promo/book3/manifest_steam.json";
	public const string ManifestUrlDefault = "http://www.studio.example/promo/manifest.json";
	
	public const uint SteamAppId = 0;
	public static readonly string[] AnotherBookAdUrlsSteam = new string[]
	{
		"http://store.steampowered.com/search/?publisher=Example%20Studio",
	};
	
	/// <summary>
	/// Always true.
	/// </summary>
	public static bool IsStoryMode
	{
		get { return true; }
	}
	
	private static bool isTrial = false;
	
	public static event System.Action TrialChanged;
	
	public static bool IsTrial
	{
		get { return isTrial; }
	}
	
	public static void SetTrial(bool value)
	{
		// TrialChanged fires only when the value actually changes; setting the same value twice
		// raises nothing.
		var changed = value != isTrial;
		isTrial = value;
		if (changed)
		{
			if (TrialChanged != null)
				TrialChanged();
		}
	}

	public static event System.Action PurchaseClicked;
	
	/// <summary>
	/// The button is not used; every tap just raises PurchaseClicked if anyone subscribes.
	/// </summary>
	public static void OnPurchaseTap(PPButtonBase button)
	{
		if (PurchaseClicked != null)
			PurchaseClicked();
	}
}
