namespace Teltevel.Managers
{
    /// <summary>
    /// Music tracks, each an index into AudioManager's clip array, the one the effects use too.
    /// </summary>
    public enum MusicType
    {
        Adventure = 3,
        BattleTheme = 5
    }
}
