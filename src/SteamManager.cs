/*
 * Starts the Steam API for the game and quits the application when Steam asks for a relaunch, when
 * its native library cannot be loaded, or when initialization fails. isAvailable records a
 * successful start and gates the locale lookup, the periodic callback pump in Update and the
 * shutdown in DoDestroy. Steam language names are mapped to Unity SystemLanguage values through a
 * case-insensitive table built once in the static constructor.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class SteamManager : GlobalSingletonBehaviour<SteamManager>
{
    /// <summary>
    /// Seconds of accumulated frame time between RunCallbacks calls; at 60 frames per second that
    /// is about one call every 57 frames.
    /// </summary>
    private const float UpdateDelta = 0.95f;

    private static readonly Dictionary<string, SystemLanguage> Languages;
    private float _delta;

    static SteamManager()
    {
        // Keys are Steam language names, matched ignoring case; tchinese and schinese both give
        // Chinese, and brazilian and portuguese both give Portuguese.
        Languages = new Dictionary<string, SystemLanguage>(24, System.StringComparer.OrdinalIgnoreCase);
        Languages.Add("english", SystemLanguage.English);
        Languages.Add("russian", SystemLanguage.Russian);
        Languages.Add("german", SystemLanguage.German);
        Languages.Add("french", SystemLanguage.French);
        Languages.Add("italian", SystemLanguage.Italian);
        Languages.Add("spanish", SystemLanguage.Spanish);
        Languages.Add("japanese", SystemLanguage.Japanese);
        Languages.Add("tchinese", SystemLanguage.Chinese);
        Languages.Add("schinese", SystemLanguage.Chinese);
        Languages.Add("brazilian", SystemLanguage.Portuguese);
        Languages.Add("bulgarian", SystemLanguage.Bulgarian);
        Languages.Add("czech", SystemLanguage.Czech);
        Languages.Add("danish", SystemLanguage.Danish);
        Languages.Add("dutch", SystemLanguage.Dutch);
        Languages.Add("finnish", SystemLanguage.Finnish);
        Languages.Add("hungarian", SystemLanguage.Hugarian);
        Languages.Add("koreana", SystemLanguage.Korean);
        Languages.Add("norwegian", SystemLanguage.Norwegian);
        Languages.Add("polish", SystemLanguage.Polish);
        Languages.Add("portuguese", SystemLanguage.Portuguese);
        Languages.Add("romanian", SystemLanguage.Romanian);
        Languages.Add("swedish", SystemLanguage.Swedish);
        Languages.Add("thai", SystemLanguage.Thai);
        Languages.Add("turkish", SystemLanguage.Turkish);
    }

    public bool isAvailable { get; private set; }

    public SystemLanguage currentLocale
    {
        get
        {
            // Unknown when Steam is not running, or when its language is empty or not in the
            // table.
            if (!isAvailable)
            {
                return SystemLanguage.Unknown;
            }
            // ReSharper disable once RedundantNameQualifier
            var language = SteamApps.GetCurrentGameLanguage();
            SystemLanguage result;
            if (string.IsNullOrEmpty(language) || !Languages.TryGetValue(language, out result))
            {
                return SystemLanguage.Unknown;
            }
            return result;
        }
    }

    protected override void DoAwake()
    {
        try
        {
            // ReSharper disable once RedundantNameQualifier
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(391490)))
            {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        {
            Debug.LogError("[Steamworks] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
            Application.Quit();
            return;
        }
        
        isAvailable = SteamAPI.Init();
        if (!isAvailable)
        {
            Debug.LogError("[Steamworks] SteamAPI_Init() failed", this);
            Application.Quit();
            return;
        }
        
        // Routes Steam warning text to the Unity log.
        SteamClient.SetWarningMessageHook(SteamApiDebugTextHook);
    }

    protected override void DoDestroy()
    {
        if (isAvailable)
        {
            SteamAPI.Shutdown();
            isAvailable = false;
        }
    }

    private static void SteamApiDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }

    private void Update()
    {
        if (!isAvailable)
        {
            return;
        }

        _delta += Time.deltaTime;
        if (_delta >= UpdateDelta)
        {
            // Reset to zero instead of reduced, so time beyond the threshold is dropped. Steam
            // callbacks, including those SteamAchievementsManager waits on, are delivered from
            // this call.
            _delta = 0;
            
            SteamAPI.RunCallbacks();
        }
    }
}
