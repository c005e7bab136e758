/// <summary>
/// Carries a set of achievements, each an id with its progress, to a callback.
/// </summary>
public delegate void SteamRequestAchievementsCallback(SteamAchievementData[] achievements);

public class SteamAchievementData
{
    public string id;
    // 0 to 1.
    public float progress;
}
