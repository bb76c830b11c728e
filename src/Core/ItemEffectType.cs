namespace Teltevel.Core
{
    /// <summary>
    /// Defines all item effect types available in the game
    /// </summary>
    public enum ItemEffectType
    {
        /// <summary>
        /// The order of these entries matters if the enum is stored as an integer in assets; add
        /// new types only at the end.
        /// </summary>
        IronSword,        // +2 to one die
        VampireTooth,     // 25% lifesteal when damage >= 20
        DoubleSeal,       // +10 damage if both dice are sixes
        BrokenMirror,     // Reflect 50% damage taken if damage >= 30
        IronShield,       // Max 20 damage taken per turn
        SpareBelt,        // +25% max HP
        TrickDie,         // Increases damage by 100% if it's a 6
        /// <summary>
        /// The enemy case counts against 24-x rather than 7.
        /// </summary>
        SevenCalamity,    // +20 if sum is 7 (Player) or 24-x (Enemy)
        AgainAndAgain,    // Reroll dice once per battle
    }
}
