using Teltevel.Core;

namespace Teltevel.Items
{
    /// <summary>
    /// Interface for all item effect implementations (Strategy Pattern)
    /// Each item type implements this interface to define its unique behavior
    /// </summary>
    public interface IItemEffect
    {
        /// <summary>
        /// Apply the item's effect to the combat data
        /// </summary>
        /// <param name="combatData">The combat data to modify (damage, dice, etc.)</param>
        void ApplyEffect(CombatData combatData);

        /// <summary>
        /// Get a human-readable description of the effect
        /// </summary>
        /// <returns>Description string</returns>
        string GetEffectDescription();
    }
}
