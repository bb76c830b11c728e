/*
 * Shows a shop item's icon, price and name, and hands clicks to ShopManager for selection. Setup
 * fills the slot and makes it visible. ClearWithAnimation shrinks and fades the icon before wiping
 * the data, and ClearSlot runs it without waiting. Pointer enter and exit pulse the icon and tween
 * it back to normal scale.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Teltevel.Data;
using Teltevel.Managers;

namespace Teltevel.UI
{
    public class ShopSlot : BaseItemSlot, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Shop References")]
        [SerializeField] private TMP_Text priceText;
        [SerializeField] private TMP_Text itemName;
        [SerializeField] private Button selectButton;
        [SerializeField] private CanvasGroup contentGroup;

        public int CurrentPrice { get; private set; }

        private void Awake()
        {
            if (selectButton != null)
                selectButton.onClick.AddListener(OnSlotClicked);

            // When no group is assigned, a CanvasGroup on the icon or one of its parents is used,
            // so Setup can restore the content's alpha.
            if (contentGroup == null && itemImage != null)
                contentGroup = itemImage.GetComponentInParent<CanvasGroup>();
        }

        public void Setup(ItemData item, int price)
        {
            CurrentItem = item;
            CurrentPrice = price;

            if (itemImage != null)
            {
                itemImage.sprite = item.itemIcon;
                itemImage.enabled = true;
                // Ensure alpha is 1
                var cg = itemImage.GetComponent<CanvasGroup>();
                // ClearWithAnimation fades this group to zero, so without this reset a reused slot
                // would show an invisible icon.
                if (cg != null) cg.alpha = 1f;
            }

            if (priceText != null)
                priceText.text = price.ToString();

            if (itemName != null)
                itemName.text = item.itemName;

            if (contentGroup != null)
                contentGroup.alpha = 1f;

            gameObject.SetActive(true);
        }

        private void OnSlotClicked()
        {
            // After a clear, CurrentItem is null, so empty slots ignore clicks.
            if (CurrentItem == null) return;
            ShopManager.Instance.SelectSlot(this);
        }

        public async UniTask ClearWithAnimation()
        {
            // ANIMATE the image itself (shrink and fade)
            if (itemImage != null && !IsEmpty)
            {
                var cg = itemImage.GetComponent<CanvasGroup>();
                // A CanvasGroup is added if missing so the fade has a target. It stays on the
                // icon, which is why Setup resets its alpha.
                if (cg == null) cg = itemImage.gameObject.AddComponent<CanvasGroup>();

                var shrink = AnimateScale(itemImage.transform, Vector3.zero, 0.3f, Ease.InBack);
                var fade = AnimateFade(cg, 0, 0.3f);

                // The item and price are cleared only after both 0.3-second tweens finish.
                await UniTask.WhenAll(shrink, fade);
            }

            CurrentItem = null;
            CurrentPrice = 0;

            if (itemImage != null)
            {
                itemImage.enabled = false;
                itemImage.transform.localScale = Vector3.one; // Reset for next time
            }

            if (priceText != null)
                priceText.text = "";

            if (itemName != null)
                itemName.text = "";
        }
        
        public void ClearSlot()
        {
            // Because the task is not awaited, CurrentItem and CurrentPrice still hold their old
            // values until the animation ends.
            ClearWithAnimation().Forget();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsEmpty && itemImage != null)
                AnimatePulse(itemImage.transform, 1.15f, 0.25f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (itemImage != null)
                itemImage.transform.DOScale(1f, 0.2f).SetEase(Ease.OutQuad);
        }
    }
}
