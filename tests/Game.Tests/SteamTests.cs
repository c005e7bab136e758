/*
 * Checks the client wrapper and the achievements manager against the settings kept in SteamHost.
 * It covers language mapping, callbacks delivered about once a second, failed or restart-required
 * start-ups that request a quit, achievements reported before stats arrive, and leaderboard scores
 * uploaded one at a time. Each test changes SteamHost before first reading a manager's current
 * instance, which is when the manager starts.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamTests : TestBase
{
    [Fact]
    public void StartUpMapsTheLanguageAndPumpsCallbacksAboutEverySecond()
    {
        var manager = SteamManager.current;
        Assert.True(manager.isAvailable);
        // Both Chinese names map to Chinese, and a name not in the map gives Unknown.
        var expected = new Dictionary<string, SystemLanguage>
        {
            { "german", SystemLanguage.German }, { "koreana", SystemLanguage.Korean },
            { "schinese", SystemLanguage.Chinese }, { "tchinese", SystemLanguage.Chinese },
            { "klingon", SystemLanguage.Unknown },
        };
        foreach (var pair in expected)
        {
            // The locale is read again after each change, so it follows the current client
            // language.
            SteamHost.language = pair.Key;
            Assert.Equal(pair.Value, manager.currentLocale);
        }

        var received = 0;
        new Callback<UserStatsReceived_t>(data => received++);
        SteamUserStats.RequestCurrentStats();
        // Nine frames of 0.1 s deliver nothing.
        Step(9, 0.1f);
        Assert.Equal(0, received);
        // The tenth frame, one second in, delivers the callback.
        Step(1, 0.1f);
        Assert.Equal(1, received);

        // Destroying the manager's object logs the user off.
        Object.Destroy(manager.gameObject);
        Assert.False(SteamUser.BLoggedOn());
    }

    [Fact]
    public void FailedStartLogsAndQuits()
    {
        // A failed start leaves the manager unavailable, asks the engine to quit and reports an
        // Unknown locale.
        SteamHost.running = false;
        var manager = SteamManager.current;
        Assert.False(manager.isAvailable);
        Assert.True(Engine.quitRequested);
        Assert.Equal(SystemLanguage.Unknown, manager.currentLocale);

        // After a direct Init, destroying this unavailable manager leaves the user logged on.
        SteamHost.running = true;
        SteamAPI.Init();
        Object.Destroy(manager.gameObject);
        Assert.True(SteamUser.BLoggedOn());
    }

    [Fact]
    public void StartedOutsideTheClientQuitsForARestartWithoutInit()
    {
        // When a restart is required, the manager asks to quit without logging on.
        SteamHost.restartRequired = true;
        Assert.False(SteamManager.current.isAvailable);
        Assert.True(Engine.quitRequested);
        Assert.False(SteamUser.BLoggedOn());
    }

    [Fact]
    public void AchievementsReportedBeforeStatsAreSentWhenTheyArriveAndStoredOncePerFrame()
    {
        // Only progress of 1 unlocks an achievement, so after stats arrive First is set, Second at
        // 0.5 is not, and one store is made.
        SteamHost.achievements.AddRange(new[] { "First", "Second", "Third" });
        SteamHost.achievementPercent["Third"] = 50f;
        var manager = SteamAchievementsManager.current;
        manager.ReportAchievement("First", 1f);
        manager.ReportAchievement("Second", 0.5f);
        Step(60);
        Assert.True(manager.isInitialized);
        Assert.Equal(new[] { "First" }, SteamHost.achieved);
        Assert.Equal(1, SteamHost.storeCount);

        // Two reports in one frame add a single store, and progress 2 also unlocks.
        manager.ReportAchievement("Second", 1f);
        manager.ReportAchievement("Third", 2f);
        Step();
        Assert.Equal(2, SteamHost.storeCount);

        // Third is no longer achieved, so its progress comes from the 50 percent set for it,
        // reported as 0.5.
        SteamHost.achieved.Remove("Third");
        SteamAchievementData[] answer = null;
        Assert.True(manager.RequestAchievements(achievements => answer = achievements));
        Step(60);
        Assert.Equal(new[] { "First", "Second", "Third" }, System.Array.ConvertAll(answer, a => a.id));
        Assert.Equal(new[] { 1f, 1f, 0.5f }, System.Array.ConvertAll(answer, a => a.progress));

        // When logged off, the request is refused at once and returns false.
        SteamHost.loggedOn = false;
        Assert.False(manager.RequestAchievements(achievements => { }));
    }

    [Fact]
    public void ScoresAreUploadedOneAtATimeKeepingTheBestAndDroppedForAMissingBoard()
    {
        // Only the Survival board exists.
        SteamHost.leaderboards["Survival"] = 0;
        var manager = SteamAchievementsManager.current;
        Step();
        manager.ReportScore("Survival", 10);
        manager.ReportScore("Survival", 30);
        manager.ReportScore("Survival", 20);
        manager.ReportScore("Arena", 5);
        // The first 60 frames see one upload.
        Step(60);
        Assert.Equal(1, SteamHost.uploadCount);
        // Three uploads in all: Arena has no board and is dropped, and the board keeps the best
        // score, 30.
        Step(180);
        Assert.Equal(3, SteamHost.uploadCount);
        Assert.Equal(30, SteamHost.leaderboards["Survival"]);
        Assert.False(SteamHost.leaderboards.ContainsKey("Arena"));
    }

    [Fact]
    public void WithoutClientInitialisationCompletesAtOnceAndScoresAreDropped()
    {
        // Without the client, onInitialized is called within the first frame and no score is ever
        // uploaded.
        SteamHost.running = false;
        SteamHost.leaderboards["Survival"] = 0;
        var manager = SteamAchievementsManager.current;
        var initialized = false;
        manager.onInitialized = () => initialized = true;
        Step();
        Assert.True(initialized);
        manager.ReportScore("Survival", 10);
        Step(120);
        Assert.Equal(0, SteamHost.uploadCount);
    }
}
