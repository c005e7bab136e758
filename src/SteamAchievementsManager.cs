/*
 * Reports achievements and leaderboard scores to Steam and can fetch the player's achievement
 * list. Start waits for a logged-on user and requests current stats. The matching stats callback
 * marks the manager initialized, raises onInitialized once and replays achievement reports queued
 * before then. Scores are kept per leaderboard name in LeaderboardData objects, which queue them
 * until their leaderboard is found and then upload them one at a time. Unlocks are stored once per
 * frame in LateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SteamAchievementsManager : GlobalSingletonBehaviour<SteamAchievementsManager>
{
    public Action onInitialized;

    private Queue<AchievementReport> _achievementReports;
    private Dictionary<string, LeaderboardData> _leaderboards;
    private bool _leaderboardsActivated;
    private CGameID _gameId;
    private Callback<UserStatsReceived_t> _userStatsReceivedCallback;
    /// <summary>
    /// An unlock sets this flag, and LateUpdate stores the stats once and clears it, so several
    /// unlocks in one frame cost one store.
    /// </summary>
    private bool _store;

    protected override void DoAwake()
    {
        if (SteamManager.current.isAvailable)
        {
            // _gameId stays default when Steam is unavailable; stats callbacks are matched against
            // it.
            _gameId = new CGameID(SteamUtils.GetAppID());
        }
    }

    IEnumerator Start()
    {
        // Without Steam, initialization completes at once, and activating with no Steam marks
        // every leaderboard unusable.
        if (!SteamManager.current.isAvailable)
        {
            isInitialized = true;
            if (onInitialized != null)
            {
                onInitialized();
                onInitialized = null;
            }
            ActivateLeaderboards();
            yield break;
        }

        // The loop retries each frame until the user is logged on and the stats request is
        // accepted; then the coroutine ends, and initialization finishes in OnUserStatsReceived.
        _userStatsReceivedCallback = new Callback<UserStatsReceived_t>(OnUserStatsReceived, false);
        for (; !isInitialized; )
        {
            if (SteamUser.BLoggedOn())
            {
                ActivateLeaderboards();
                if (SteamUserStats.RequestCurrentStats())
                {
                    yield break;
                }
            }
            yield return null;
        }
    }

    void LateUpdate()
    {
        if (_store)
        {
            // ReSharper disable once RedundantNameQualifier
            SteamUserStats.StoreStats();
            _store = false;
        }
    }

    public void ReportScore(string leaderboard, long value)
    {
        if (string.IsNullOrEmpty(leaderboard))
        {
            return;
        }
        LeaderboardData data;
        // Each name gets one LeaderboardData, created on its first report. If leaderboards are
        // already active it is activated now; otherwise ActivateLeaderboards does it later and the
        // scores wait in its queue.
        if (_leaderboards == null || !_leaderboards.TryGetValue(leaderboard, out data))
        {
            if (_leaderboards == null)
            {
                _leaderboards = new Dictionary<string, LeaderboardData>(1);
            }
            _leaderboards[leaderboard] = data = new LeaderboardData(leaderboard);
            if (_leaderboardsActivated)
            {
                var available = SteamManager.current.isAvailable && SteamUser.BLoggedOn();
                data.Activate(available);
            }
        }
        data.Report(value);
    }

    public void ReportAchievement(string achievement, float progress)
    {
        // progress is a fraction: 0.5 becomes 50, which unlocks nothing, while 1 becomes 100 and
        // unlocks the achievement.
        float percentage;
        if (progress <= 0f)
        {
            percentage = 0f;
        }
        else if (progress >= 100f)
        {
            percentage = 100f;
        }
        else
        {
            percentage = progress*100f;
        }

        // Before initialization, reports are queued in order and replayed by OnUserStatsReceived.
        if (!isInitialized)
        {
            if (_achievementReports == null)
            {
                _achievementReports = new Queue<AchievementReport>(1);
            }
            _achievementReports.Enqueue(new AchievementReport
            {
                Id = achievement,
                Value = percentage
            });
            return;
        }

        ReportAchievementInternal(achievement, percentage);
    }

    public bool RequestAchievements(SteamRequestAchievementsCallback callback)
    {
        if (callback == null)
        {
            return false;
        }
        if (!SteamManager.current.isAvailable || !SteamUser.BLoggedOn())
        {
            return false;
        }
        // ReSharper disable once RedundantNameQualifier
        var requested = SteamUserStats.RequestCurrentStats();
        // The helper registers its own stats callback and hands the result to callback when stats
        // for this game arrive.
        if (requested)
        {
            new UserStatsReceivedCallback(_gameId, callback);
        }

        return requested;
    }

    private void OnUserStatsReceived(UserStatsReceived_t data)
    {
        // Stats for other game ids are ignored and leave the callback registered.
        if ((ulong) _gameId != data.m_nGameID)
        {
            return;
        }

        if (_userStatsReceivedCallback != null)
        {
            _userStatsReceivedCallback.Unregister();
            _userStatsReceivedCallback = null;
        }

        // Initialization happens once even when the stats result is an error; queued achievements
        // are replayed only on a successful result.
        if (isInitialized)
        {
            return;
        }
        isInitialized = true;

        if (onInitialized != null)
        {
            onInitialized();
            onInitialized = null;
        }

        if (SteamManager.current.isAvailable && data.m_eResult == EResult.k_EResultOK)
        {
            if (_achievementReports != null)
            {
                while (_achievementReports.Count > 0)
                {
                    var report = _achievementReports.Dequeue();
                    ReportAchievementInternal(report.Id, report.Value);
                }
                _achievementReports = null;
            }
        }
    }

    private void ReportAchievementInternal(string id, float percentage)
    {
        if (percentage >= 100f)
        {
            // ReSharper disable once RedundantNameQualifier
            SteamUserStats.SetAchievement(id);
            _store = true;
        }
    }

    private void ActivateLeaderboards()
    {
        // Runs once. Availability is read once and passed to every leaderboard existing now; later
        // ones are activated by ReportScore.
        if (_leaderboardsActivated)
        {
            return;
        }
        _leaderboardsActivated = true;

        if (_leaderboards == null)
        {
            return;
        }
        var available = SteamManager.current.isAvailable && SteamUser.BLoggedOn();
        foreach (var pair in _leaderboards)
        {
            pair.Value.Activate(available);
        }
    }

    public static bool isAuthenticated { get { return SteamUser.BLoggedOn(); } }

    public bool isInitialized { get; private set; }

    public bool isAvailable {get { return SteamManager.current.isAvailable; }}

    /// <summary>
    /// Serves a single RequestAchievements call: it unregisters its Steam callback after the first
    /// matching result and then calls the game callback.
    /// </summary>
    private class UserStatsReceivedCallback
    {
        public readonly Callback<UserStatsReceived_t> steamCallback;
        public readonly SteamRequestAchievementsCallback gameCallback;
        public readonly CGameID gameId;

        public UserStatsReceivedCallback(CGameID gameId, SteamRequestAchievementsCallback callback)
        {
            this.steamCallback = new Callback<UserStatsReceived_t>(Handle, false);
            this.gameCallback = callback;
            this.gameId = gameId;
        }

        public void Handle(UserStatsReceived_t data)
        {
            if ((ulong) gameId != data.m_nGameID)
            {
                return;
            }

            // achievements stays null when Steam is unavailable or the result is an error, and
            // then the game callback receives null.
            SteamAchievementData[] achievements = null;
            if (SteamManager.current.isAvailable && data.m_eResult == EResult.k_EResultOK)
            {
                achievements = new SteamAchievementData[SteamUserStats.GetNumAchievements()];
                for (uint i = 0; i < achievements.Length; ++i)
                {
                    var achievement = new SteamAchievementData();
                    achievement.id = SteamUserStats.GetAchievementName(i);

                    float result;
                    bool complete;
                    if (!SteamUserStats.GetAchievement(achievement.id, out complete))
                    {
                        result = 0f;
                    }
                    else if (complete)
                    {
                        result = 100f;
                    }
                    else
                    {
                        SteamUserStats.GetAchievementAchievedPercent(achievement.id, out result);
                    }
                    // Progress is scaled to 0..1: a completed achievement gives 1, an unreadable
                    // one gives 0, and a reported 37.5 gives 0.375.
                    achievement.progress = result <= 0f ? 0f : result >= 100f ? 1f : result*0.01f;

                    achievements[i] = achievement;
                }
            }

            steamCallback.Unregister();
            gameCallback(achievements);
        }
    }

    /// <summary>
    /// Per-leaderboard state. Activation happens once. Missing Steam or a leaderboard that is not
    /// found makes it invalid, after which every score is dropped. Scores that arrive while the
    /// lookup or an upload is pending wait in _scores.
    /// </summary>
    private class LeaderboardData
    {
        private SteamLeaderboard_t _handle;
        private CallResult<LeaderboardFindResult_t> _callResult;
        private bool _invalid;
        private Queue<int> _scores;
        private bool _retried;
        private bool _activated;
        private CallResult<LeaderboardScoreUploaded_t> _scoreUploadCallResult;

        public LeaderboardData(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Activate(bool available)
        {
            if (_activated)
            {
                return;
            }
            _activated = true;

            if (!available)
            {
                _invalid = true;
                return;
            }
            _scoreUploadCallResult = new CallResult<LeaderboardScoreUploaded_t>(OnLeaderboardScoreUploaded);
            _callResult = new CallResult<LeaderboardFindResult_t>(OnLeaderboardFindResult);
            _callResult.Set(SteamUserStats.FindLeaderboard(Name));
        }

        public void Report(long score)
        {
            if (_invalid)
            {
                return;
            }

            // Order matters: before activation the upload call result is null, so !_activated must
            // be tested first. _callResult stays non-null while the lookup is pending.
            if (!_activated || _callResult != null || _scoreUploadCallResult.IsActive())
            {
                if (_scores == null)
                {
                    _scores = new Queue<int>(1);
                }
                // Scores are narrowed to int; a value out of int range keeps only its low 32 bits,
                // so 4294967301 becomes 5.
                _scores.Enqueue((int) score);
                return;
            }

            _scoreUploadCallResult.Set(SteamUserStats.UploadLeaderboardScore(_handle,
                ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int) score, null, 0));
        }

        private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t result, bool ioError)
        {
            // Cancelling makes IsActive false so the Report call below uploads instead of queuing
            // again; queued scores go out one per upload result, even after an I/O error.
            _scoreUploadCallResult.Cancel();
            if (_scores != null && _scores.Count > 0)
            {
                Report(_scores.Dequeue());
            }
        }

        private void OnLeaderboardFindResult(LeaderboardFindResult_t result, bool ioError)
        {
            _callResult.Cancel();
            _callResult = null;

            if (ioError)
            {
                // An I/O error triggers one new lookup; a second I/O error leaves no lookup
                // pending.
                if (!_retried)
                {
                    _retried = true;
                    _callResult = new CallResult<LeaderboardFindResult_t>(OnLeaderboardFindResult);
                    _callResult.Set(SteamUserStats.FindLeaderboard(Name));
                }
                return;
            }

            if (result.m_bLeaderboardFound == 0)
            {
                _invalid = true;
                // ReSharper disable once PossibleNullReferenceException
                _scores.Clear();
                _scores = null;
                return;
            }

            _handle = result.m_hSteamLeaderboard;
            // Only the first queued score is sent here; the rest follow one per upload result.
            if (_scores != null && _scores.Count > 0)
            {
                Report(_scores.Dequeue());
            }
        }
    }

    /// <summary>
    /// An achievement report held until initialization; Value is already a 0..100 percentage.
    /// </summary>
    private struct AchievementReport
    {
        public string Id;
        public float Value;
    }
}
