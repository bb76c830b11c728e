/*
 * Manages the player's item slots and the separate active-item slots that take effect in combat.
 * Items start from a serialized list; picking a slot selects it and reveals a use button, and
 * using it animates the item from the inventory slot into the first free active slot. During
 * combat ExecuteActiveItems goes through the active slots in order, applies each item to the
 * shared CombatData, refreshes the damage shown, and pauses between items.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Teltevel.Data;
using Teltevel.Core;
using Teltevel.UI;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class InventoryManager : MonoBehaviour
    {
        public static InventoryManager Instance { get; private set; }

        [Header("Inventory Settings")]
        [SerializeField] private List<ItemData> initialInventoryItems;

        [Header("Inventory UI")]
        [SerializeField] private List<InventorySlot> slots;
        [SerializeField] private Button useButton;

        [Header("Active Items UI")]
        [SerializeField] private List<ActiveSlot> activeSlots;

        [Header("Active Items Settings")]
        [SerializeField] private int activationDelayMs = (int)ITEM_ACTIVATION_DELAY_MS;

        /// <summary>
        /// Slot picked last; the use button acts on it. Null when nothing is chosen.
        /// </summary>
        private InventorySlot selectedSlot;

        private void Awake()
        {
            if (Instance == null) Instance = this;
            else Destroy(gameObject);
            // Slots receive their indices before items are placed in them, and the use button
            // stays hidden until a slot is clicked.
            InitializeSlots();
            PopulateInitialInventory();
            if (useButton != null)
            {
                useButton.gameObject.SetActive(false);
                useButton.onClick.AddListener(OnUseButtonClicked);
            }
        }

        private void PopulateInitialInventory()
        {
            if (initialInventoryItems == null) return;
            // Extra items beyond the slot count are dropped, e.g. 5 items and 4 slots fill only
            // the first 4; null entries leave their slot as it is.
            int count = Mathf.Min(initialInventoryItems.Count, slots.Count);
            for (int i = 0; i < count; i++) if (initialInventoryItems[i] != null) slots[i].SetItem(initialInventoryItems[i]);
        }

        private void InitializeSlots()
        {
            for (int i = 0; i < slots.Count; i++) slots[i].Setup(i);
        }

        public void AddItem(ItemData data)
        {
            // Takes the first empty slot in list order; with none free the item is discarded after
            // a warning.
            var emptySlot = slots.Find(s => s.IsEmpty);
            if (emptySlot != null) emptySlot.SetItem(data);
            else Debug.LogWarning("Inventory Full!");
        }

        public void OnSlotClicked(InventorySlot slot)
        {
            selectedSlot = slot;
            // The button appears even for an empty slot, but info text is only sent for a filled
            // one.
            if (useButton != null) useButton.gameObject.SetActive(true);
            if (!slot.IsEmpty) GameEvents.OnInfoUpdate?.Invoke(slot.CurrentItem.itemName, slot.CurrentItem.itemDescription);
        }

        private void OnUseButtonClicked()
        {
            if (selectedSlot == null || selectedSlot.IsEmpty) return;
            // Item taken before any await so the animation still gets it if the slot changes.
            var currentItemData = selectedSlot.CurrentItem;
            var targetSlot = GetEmptyActiveSlot();
            if (targetSlot != null)
            {
                // Switches the info panel back to the current boss through EnemyManager's handler.
                GameEvents.OnRequestBossInfo?.Invoke();
                ExecuteTransfer(selectedSlot, targetSlot, currentItemData).Forget();
            }
            else
            {
                Debug.LogWarning("Active Slots are Full!");
                if (useButton != null) useButton.gameObject.SetActive(false);
            }
        }

        private async UniTaskVoid ExecuteTransfer(InventorySlot fromSlot, ActiveSlot toSlot, ItemData data)
        {
            // Hidden first so the button cannot start a second transfer while the animations run.
            if (useButton != null) useButton.gameObject.SetActive(false);
            await fromSlot.AnimateShrink();
            await toSlot.AnimateGrow(data);
            // Cleared only after both animations have finished, and only if no other slot was
            // clicked meanwhile.
            if (selectedSlot == fromSlot) selectedSlot = null;
        }

        public void ResetInventory()
        {
            foreach (var s in slots) s.Clear();
            PopulateInitialInventory();
            ResetActiveItems();
            selectedSlot = null;
            if (useButton != null) useButton.gameObject.SetActive(false);
        }

        public void CloseMenu()
        {
            if (useButton != null) useButton.gameObject.SetActive(false);
            selectedSlot = null;
        }

        public ActiveSlot GetEmptyActiveSlot() => activeSlots?.Find(s => s.IsEmpty);

        /// <summary>
        /// Slots run one at a time in list order, each awaited fully, so later items see the combat
        /// values earlier items changed.
        /// </summary>
        public async UniTask ExecuteActiveItems(CombatData combatData)
        {
            if (activeSlots == null) return;
            for (int i = 0; i < activeSlots.Count; i++)
            {
                if (!activeSlots[i].IsEmpty)
                {
                    var data = activeSlots[i].CurrentItem;
                    await activeSlots[i].AnimateConsume();
                    ItemEffectProcessor.ProcessEffect(data, combatData);
                    // Called after every effect, before PlayerDamage is read for the player's
                    // result text.
                    combatData.CalculateBaseDamage();
                    await DiceManager.Instance.UpdateResultText(CombatantType.Player, (int)combatData.PlayerDamage);
                    await UniTask.Delay(activationDelayMs);
                }
            }
        }

        public void ResetActiveItems()
        {
            if (activeSlots == null) return;
            foreach (var s in activeSlots) s.Clear();
        }
    }
}
