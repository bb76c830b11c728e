using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Teltevel.Data;
using Teltevel.Managers;

namespace Teltevel.UI
{
    /// <summary>
    /// Inventory slot component
    /// Handles item storage, clicking, and visual feedback
    /// </summary>
    public class InventorySlot : BaseItemSlot, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Inventory References")]
        [SerializeField] private Button slotButton;
        
        public int SlotIndex { get; private set; }

        /// <summary>
        /// Setup slot with index and click listener
        /// </summary>
        public void Setup(int index)
        {
            SlotIndex = index;
            
            // Setup may run more than once on a reused slot, so old listeners are removed to avoid
            // firing OnSlotClicked several times per click.
            slotButton.onClick.RemoveAllListeners();
            slotButton.onClick.AddListener(OnSlotClicked);
            
            // Reset image scale in case it was animated down
            if (itemImage != null)
            {
                // A slot reused after AnimateShrink or an interrupted hover tween could otherwise
                // keep a zero or enlarged scale.
                itemImage.transform.localScale = Vector3.one;
            }
            
            UpdateVisual();
        }

        /// <summary>
        /// Override SetItem to reset scale (in case shrink animation was interrupted)
        /// </summary>
        public override void SetItem(ItemData data)
        {
            base.SetItem(data);
            
            // Ensure scale is reset
            if (itemImage != null)
            {
                // A shrink tween cut short would leave the new item drawn at a partial scale.
                itemImage.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Animate the shrink effect before removing item
        /// </summary>
        public async UniTask AnimateShrink()
        {
            if (itemImage != null && !IsEmpty)
            {
                // InBack overshoots slightly upward before collapsing to zero over 0.3 seconds.
                await AnimateScale(itemImage.transform, Vector3.zero, 0.3f, Ease.InBack);
            }
            
            // Clear the slot
            Clear();
            
            // Reset scale for next item
            if (itemImage != null)
            {
                // Clear disables the image, so restoring scale here is invisible now but prepares
                // the slot for its next SetItem.
                itemImage.transform.localScale = Vector3.one;
            }
        }

        private void OnSlotClicked()
        {
            // Clicks on empty slots never reach the manager, so the manager only sees slots
            // holding an item.
            if (IsEmpty) return;
            
            InventoryManager.Instance.OnSlotClicked(this);
        }

        /// <summary>
        /// Hover effect - scale up slightly
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsEmpty && itemImage != null)
            {
                // The pulse returns to the starting scale on its own, so it does not need
                // OnPointerExit to undo it.
                AnimatePulse(itemImage.transform, 1.1f, 0.2f);
            }
        }

        /// <summary>
        /// Reset hover effect
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (itemImage != null)
            {
                // Runs even on empty slots, so any scale left by an earlier tween is eased back to
                // 1.
                itemImage.transform.DOScale(1f, 0.2f).SetEase(Ease.OutQuad);
            }
        }
    }
}
