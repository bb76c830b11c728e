namespace Teltevel.Core
{
    /// <summary>
    /// Defines the combatant types for event parameters
    /// </summary>
    public enum CombatantType
    {
        /// <summary>
        /// The first parameter of several GameEvents actions says whose dice, health or death the
        /// event is about.
        /// </summary>
        Player,
        Enemy
    }
}
