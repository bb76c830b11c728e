using Teltevel.Core;

namespace Teltevel.Enemy
{
    /// <summary>
    /// Interface for all enemy gimmick implementations (Strategy Pattern)
    /// Each enemy has a unique gimmick that triggers during combat
    /// </summary>
    public interface IEnemyGimmick
    {
        /// <summary>
        /// Execute the enemy gimmick effect on the combat data
        /// </summary>
        /// <param name="combatData">The combat data to modify based on the gimmick</param>
        void ExecuteGimmick(CombatData combatData);

        /// <summary>
        /// Get a human-readable description of what this gimmick does
        /// </summary>
        /// <returns>Description string</returns>
        string GetGimmickDescription();
    }
}
