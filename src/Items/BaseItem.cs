using UnityEngine;
using Teltevel.Core;
using Teltevel.Data;

namespace Teltevel.Items
{
    /// <summary>
    /// Base class for all item effects
    /// Create new items by inheriting from this class and implementing ApplyEffect
    /// </summary>
    public abstract class BaseItem : ScriptableObject, IItemEffect
    {
        /// <summary>
        /// Optional; LogActivation falls back to the class name when it is null.
        /// </summary>
        [Header("Item Reference")]
        [SerializeField] protected ItemData itemData;

        /// <summary>
        /// Apply the item's effect to the combat data
        /// Implement this in derived classes
        /// </summary>
        public abstract void ApplyEffect(CombatData combatData);

        /// <summary>
        /// Get a description of what this item does
        /// Implement this in derived classes
        /// </summary>
        public abstract string GetEffectDescription();

        /// <summary>
        /// Get the related item data
        /// </summary>
        public ItemData ItemData
        {
            get => itemData;
            set => itemData = value;
        }

        /// <summary>
        /// Helper method to log item activation
        /// </summary>
        protected void LogActivation(string message)
        {
            // Prefixes the log with the item's name, or with the concrete class name if no
            // ItemData is set.
            Debug.Log($"<color=cyan>[Item]</color> {itemData?.itemName ?? GetType().Name}: {message}");
        }
    }
}
