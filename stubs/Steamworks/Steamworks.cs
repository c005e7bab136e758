// Stand-in for the Steamworks platform client (Steamworks.NET's shapes): the client can't run
// here. State lives in this process, callbacks and call results are queued and delivered by
// SteamAPI.RunCallbacks, and cloud files are kept in a folder on disk. SteamHost holds the host's
// settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Steamworks
{
	/// <summary>
	/// Host side: what the client reports, and what it has recorded.
	/// </summary>
	public static class SteamHost
	{
		public static bool running;
		public static bool loggedOn;
		public static bool restartRequired;
		public static string language;
		public static uint appId;
		public static string cloudFolder;
		public static List<string> achievements = new List<string>();
		public static Dictionary<string, float> achievementPercent = new Dictionary<string, float>();
		public static HashSet<string> achieved = new HashSet<string>();
		public static Dictionary<string, int> leaderboards = new Dictionary<string, int>();
		public static int storeCount;
		public static int uploadCount;
		internal static bool initialized;
		internal static ulong nextCall;
		internal static List<Action> pending = new List<Action>();
		internal static List<object> registered = new List<object>();

		static SteamHost()
		{
			Reset();
		}

		public static void Reset()
		{
			running = true;
			loggedOn = true;
			restartRequired = false;
			language = "english";
			appId = 0;
			cloudFolder = Path.Combine(Path.GetTempPath(), "steam-cloud");
			achievements.Clear();
			achievementPercent.Clear();
			achieved.Clear();
			leaderboards.Clear();
			storeCount = 0;
			uploadCount = 0;
			initialized = false;
			pending.Clear();
			registered.Clear();
		}

		internal static SteamAPICall_t Queue<T>(T result)
		{
			var call = new SteamAPICall_t(++nextCall);
			pending.Add(() => CallResult<T>.Complete(call, result));
			return call;
		}
	}

	public struct AppId_t
	{
		public readonly uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	public struct CGameID
	{
		private readonly ulong m_GameID;

		public CGameID(AppId_t nAppID)
		{
			m_GameID = nAppID.m_AppId;
		}

		public static explicit operator ulong(CGameID that)
		{
			return that.m_GameID;
		}
	}

	public struct SteamAPICall_t
	{
		public readonly ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}
	}

	public struct SteamLeaderboard_t
	{
		public string name;
	}

	public enum EResult
	{
		k_EResultOK = 1,
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoreUploaded_t
	{
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		/// <summary>
		/// True when the game was started outside the client: SteamHost.restartRequired.
		/// </summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			// The app id is ignored; in Steamworks a true result also has the client relaunch the
			// game, which nothing here does.
			return SteamHost.restartRequired;
		}

		public static bool Init()
		{
			// Steamworks connects to a running client here; this stub only copies
			// SteamHost.running.
			SteamHost.initialized = SteamHost.running;
			return SteamHost.initialized;
		}

		public static void Shutdown()
		{
			SteamHost.initialized = false;
		}

		/// <summary>
		/// Delivers what was queued before the call.
		/// </summary>
		public static void RunCallbacks()
		{
			var pending = SteamHost.pending.ToArray();
			SteamHost.pending.Clear();
			foreach (var deliver in pending)
				deliver();
		}
	}

	public static class SteamClient
	{
		public static SteamAPIWarningMessageHook_t hook;

		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
			// The stub only stores the hook; Steamworks passes the client's warning messages to
			// it.
			hook = pFunction;
		}
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage()
		{
			return SteamHost.language;
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t(SteamHost.appId);
		}
	}

	public static class SteamUser
	{
		public static bool BLoggedOn()
		{
			return SteamHost.initialized && SteamHost.loggedOn;
		}
	}

	public static class SteamUserStats
	{
		/// <summary>
		/// Queues the stats of this app for the next RunCallbacks.
		/// </summary>
		public static bool RequestCurrentStats()
		{
			if (!SteamUser.BLoggedOn())
				return false;
			var data = new UserStatsReceived_t
			{
				m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID()),
				m_eResult = EResult.k_EResultOK
			};
			SteamHost.pending.Add(() => Callback<UserStatsReceived_t>.Dispatch(data));
			return true;
		}

		public static bool StoreStats()
		{
			if (!SteamHost.initialized)
				return false;
			SteamHost.storeCount++;
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			// Steamworks fails this until the stats asked for by RequestCurrentStats have arrived,
			// and keeps the change unsaved until StoreStats; here it needs only Init and records
			// the achievement at once.
			if (!SteamHost.initialized || !SteamHost.achievements.Contains(pchName))
				return false;
			SteamHost.achieved.Add(pchName);
			return true;
		}

		public static uint GetNumAchievements()
		{
			return (uint)SteamHost.achievements.Count;
		}

		public static string GetAchievementName(uint iAchievement)
		{
			return SteamHost.achievements[(int)iAchievement];
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = SteamHost.achieved.Contains(pchName);
			return SteamHost.achievements.Contains(pchName);
		}

		public static bool GetAchievementAchievedPercent(string pchName, out float pflPercent)
		{
			// Steamworks answers only after RequestGlobalAchievementPercentages has completed;
			// here the host's table is read directly.
			return SteamHost.achievementPercent.TryGetValue(pchName, out pflPercent);
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			return SteamHost.Queue(new LeaderboardFindResult_t
			{
				m_hSteamLeaderboard = new SteamLeaderboard_t { name = pchLeaderboardName },
				m_bLeaderboardFound = (byte)(SteamHost.leaderboards.ContainsKey(pchLeaderboardName) ? 1 : 0)
			});
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard,
			ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails,
			int cScoreDetailsCount)
		{
			SteamHost.uploadCount++;
			int best;
			// The upload method and details are ignored, so every upload keeps the best score, and
			// a board that FindLeaderboard reported as not found is created by its first upload.
			if (!SteamHost.leaderboards.TryGetValue(hSteamLeaderboard.name, out best) || nScore > best)
				SteamHost.leaderboards[hSteamLeaderboard.name] = nScore;
			return SteamHost.Queue(new LeaderboardScoreUploaded_t());
		}
	}

	/// <summary>
	/// Files of the cloud folder, SteamHost.cloudFolder. With no client initialised, every call
	/// fails.
	/// </summary>
	public static class SteamRemoteStorage
	{
		private static string PathOf(string file)
		{
			return Path.Combine(SteamHost.cloudFolder, file);
		}

		public static bool FileExists(string pchFile)
		{
			return SteamHost.initialized && File.Exists(PathOf(pchFile));
		}

		public static bool FileDelete(string pchFile)
		{
			if (!FileExists(pchFile))
				return false;
			File.Delete(PathOf(pchFile));
			return true;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			if (!SteamHost.initialized)
				return false;
			Directory.CreateDirectory(SteamHost.cloudFolder);
			using (var stream = File.Create(PathOf(pchFile)))
				stream.Write(pvData, 0, cubData);
			return true;
		}

		public static int GetFileSize(string pchFile)
		{
			return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!FileExists(pchFile))
				return 0;
			using (var stream = File.OpenRead(PathOf(pchFile)))
				return stream.Read(pvData, 0, cubDataToRead);
		}
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate func;

		public Callback(DispatchDelegate func, bool bGameServer = false)
		{
			this.func = func;
			SteamHost.registered.Add(this);
		}

		public void Unregister()
		{
			SteamHost.registered.Remove(this);
		}

		internal static void Dispatch(T param)
		{
			foreach (var callback in SteamHost.registered.ToArray())
			{
				if (callback is Callback<T>)
					((Callback<T>)callback).func(param);
			}
		}
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate func;
		private SteamAPICall_t call;

		public CallResult(APIDispatchDelegate func = null)
		{
			this.func = func;
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				this.func = func;
			call = hAPICall;
			if (!IsActive())
				SteamHost.registered.Add(this);
		}

		public bool IsActive()
		{
			return SteamHost.registered.Contains(this);
		}

		public void Cancel()
		{
			SteamHost.registered.Remove(this);
		}

		internal static void Complete(SteamAPICall_t hAPICall, T result)
		{
			foreach (var item in SteamHost.registered.ToArray())
			{
				var callResult = item as CallResult<T>;
				if (callResult != null && callResult.call.m_SteamAPICall == hAPICall.m_SteamAPICall)
				{
					callResult.Cancel();
					// bIOFailure is always false here, whereas Steamworks sets it when the call
					// failed.
					callResult.func(result, false);
				}
			}
		}
	}
}
