namespace Teltevel.Data
{
    /// <summary>
    /// Defines enemy gimmick types available in the game
    /// </summary>
    public enum EnemyGimmickType
    {
        /// <summary>
        /// Maestro is the only entry listed without a gimmick.
        /// </summary>
        Maestro,    // No gimmick
        Smirk,      // Locks player's higher die if damage < 15 (50% chance)
        Oni,        // +2 to both dice if enemy HP < 50% (60% chance)
        Hog,        // Eats player's max die if equal to the other (30% chance)
        Fox,        // Swaps dice if player's dice are sequential (25% chance)
        /// <summary>
        /// CLOWN_ADDITION_CHANCE in GameConfig pairs with CombatData.EnemyDamageIsAddition.
        /// </summary>
        Clown
    }
}
