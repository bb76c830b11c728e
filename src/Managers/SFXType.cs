namespace Teltevel.Managers
{
    /// <summary>
    /// Sound effects, each an index into AudioManager's clip array. Index 4 is the high-roll clip
    /// that DiceManager plays by number, and MusicType holds 3 and 5.
    /// </summary>
    public enum SFXType
    {
        TakeDamage = 0,
        Death = 1,
        GoldReceived = 2
    }
}
