using UnityEngine;
using Teltevel.Core;
using Teltevel.Data;

namespace Teltevel.Enemy
{
    /// <summary>
    /// Base class for all enemy gimmicks
    /// Create new enemies by inheriting from this class and implementing ExecuteGimmick
    /// </summary>
    public abstract class BaseEnemy : ScriptableObject, IEnemyGimmick
    {
        /// <summary>
        /// Optional; LogGimmick uses the class name when it is null.
        /// </summary>
        [Header("Enemy Reference")]
        [SerializeField] protected EnemyData enemyData;

        /// <summary>
        /// Execute the enemy's gimmick effect
        /// Implement this in derived classes
        /// </summary>
        public abstract void ExecuteGimmick(CombatData combatData);

        /// <summary>
        /// Get a description of what this enemy does
        /// </summary>
        public abstract string GetGimmickDescription();

        /// <summary>
        /// Get the related enemy data
        /// </summary>
        public EnemyData EnemyData
        {
            get => enemyData;
            set => enemyData = value;
        }

        /// <summary>
        /// Helper method to log gimmick activation
        /// </summary>
        protected void LogGimmick(string message)
        {
            // Tags the log with the enemy's name, or with the class name if no EnemyData is set.
            Debug.Log($"<color=red>[Enemy Gimmick]</color> {enemyData?.enemyName ?? GetType().Name}: {message}");
        }
    }
}
