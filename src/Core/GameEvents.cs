using System;
using Teltevel.Data;

namespace Teltevel.Core
{
    /// <summary>
    /// Static delegates that live for the whole session; a listener that does not unsubscribe is
    /// still called after it is destroyed.
    /// </summary>
    public static class GameEvents
    {
        // Combat Events
        public static Action OnCombatStarted;
        public static Action OnCombatEnded;
        /// <summary>
        /// Carries ints, so dice changed later by gimmicks are not reflected in an event already
        /// raised.
        /// </summary>
        public static Action<CombatantType, int, int> OnDiceRolled; // owner, d1, d2
        public static Action<CombatantType, float, float> OnHealthChanged; // owner, current, max
        public static Action<CombatantType> OnDeath; // owner

        // State/Phase Events
        public static Action<EnemyData> OnEnemySpawned;
        public static Action<int> OnPhaseChanged;

        // Economy/Shop Events
        public static Action<int> OnGoldChanged;

        // UI/Feedback Events
        public static Action<string, string> OnInfoUpdate; // title, body
        public static Action OnRequestBossInfo;

        // Inventory Events
        public static Action OnShopOpened;
        public static Action OnShopClosed;
        /// <summary>
        /// Items are identified by a Guid rather than an ItemData, so two copies of the same asset
        /// can be told apart.
        /// </summary>
        public static Action<Guid> OnItemUsed;
        public static Action OnInventoryUpdated;
    }
}
