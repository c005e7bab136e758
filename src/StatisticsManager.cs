/// <summary>
/// Pairs Activate with Deactivate over the application's life: Activate runs from DoAwake and
/// whenever the application resumes, and Deactivate runs from DoDestroy and whenever it pauses. The
/// public Log methods take event details such as difficulty, dungeon index, wave, rank, score,
/// banner names and versions.
/// </summary>
public sealed class StatisticsManager : GlobalSingletonBehaviour<StatisticsManager>
{
    protected override void DoAwake()
    {
        Activate();
    }

    protected override void DoDestroy()
    {
        Deactivate();
    }

    /// <summary>
    /// Unity passes true when the application goes to the background and false when it returns, so
    /// each pause is matched by one resume.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }
    }

    private void Activate()
    {
        
    }

    private void Deactivate()
    {
        
    }

    public void LogBanner(string id)
    {
        
    }

    public void LogNewGame(int difficulty)
    {
        
    }

    public void LogCrossPromoTap()
    {
        
    }

    public void LogBannerShow(int version, string banner)
    {
        
    }

    public void LogBannerOpen(int version, string banner)
    {
        
    }

    public void LogAnotherBookAd(int maxLevel, int mode)
    {
        
    }

    public void LogDungeonEnter(int difficulty, int index)
    {
        
    }

    public void LogDungeonWin(int difficulty, int index)
    {
        
    }

    public void LogLevel(string name, int difficulty)
    {
        
    }

    public void LogSurvivalWave(int wave, int score)
    {
        
    }

    public void LogSurvivalFinish(int rank, int score)
    {
        
    }

    public void LogSurvivalStart()
    {
        
    }

    public void LogSurvivalOpen()
    {
        
    }
}
