/*
 * Defines a ScriptableObject asset, made from the Teltevel/Item Data menu, for a purchasable item:
 * its icon, name, description and price. The effect is given both by a BaseItem behavior reference
 * and by a separate ItemEffectType enum field.
 */
using UnityEngine;
using Teltevel.Items;
using Teltevel.Core;

namespace Teltevel.Data
{
    [CreateAssetMenu(fileName = "NewItem", menuName = "Teltevel/Item Data")]
    public class ItemData : ScriptableObject
    {
        [Header("Visual")]
        public Sprite itemIcon;

        [Header("Behavior")]
        [Tooltip("Reference to the item's behavior implementation (new system)")]
        public BaseItem itemBehavior;

        [Header("Item Info")]
        [Tooltip("Legacy field - will be deprecated. Use itemBehavior instead.")]
        public ItemEffectType effectType;

        public string itemName;
        [TextArea]
        public string itemDescription;
        public int price = 50;
    }
}
