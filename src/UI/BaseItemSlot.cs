using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System;
using Teltevel.Data;

namespace Teltevel.UI
{
    /// <summary>
    /// Base class for item slot components (Equipment and Inventory)
    /// Contains shared logic for both equipping and inventory management
    /// </summary>
    public abstract class BaseItemSlot : MonoBehaviour
    {
        /// <summary>
        /// Subclasses animate itemImage.transform directly, so this reference is shared between the
        /// visual update and every animation helper.
        /// </summary>
        [Header("Base References")]
        [SerializeField] protected Image itemImage;
        
        public ItemData CurrentItem { get; protected set; }
        /// <summary>
        /// A slot is empty exactly when CurrentItem is null; UpdateVisual and the slot click and
        /// hover handlers all key off this.
        /// </summary>
        public bool IsEmpty => CurrentItem == null;
        
        /// <summary>
        /// Update the visual representation of the current item
        /// </summary>
        protected virtual void UpdateVisual()
        {
            if (itemImage != null)
            {
                // Clearing the sprite and disabling the Image together keeps an empty slot from
                // drawing a blank white rectangle.
                itemImage.sprite = IsEmpty ? null : CurrentItem.itemIcon;
                itemImage.enabled = !IsEmpty;
            }
        }
        
        /// <summary>
        /// Clear the slot (remove item)
        /// </summary>
        public virtual void Clear()
        {
            CurrentItem = null;
            UpdateVisual();
        }
        
        /// <summary>
        /// Set the item in this slot
        /// </summary>
        public virtual void SetItem(ItemData data)
        {
            CurrentItem = data;
            UpdateVisual();
        }
        
        #region Animation Helpers
        
        /// <summary>
        /// Animate scale from current to target
        /// </summary>
        protected async UniTask AnimateScale(Transform target, Vector3 targetScale, float duration, Ease ease = Ease.OutBack)
        {
            if (target != null)
            {
                // Awaiting the tween's task means callers resume only after the tween finishes, so
                // follow-up steps see the final scale.
                await target.DOScale(targetScale, duration)
                    .SetEase(ease)
                    .ToUniTask();
            }
        }
        
        /// <summary>
        /// Animate fade from one alpha to another
        /// </summary>
        protected async UniTask AnimateFade(CanvasGroup canvasGroup, float targetAlpha, float duration)
        {
            if (canvasGroup != null)
            {
                await canvasGroup.DOFade(targetAlpha, duration)
                    .ToUniTask();
            }
        }
        
        /// <summary>
        /// Create a scale pulse animation (loop)
        /// </summary>
        protected void AnimatePulse(Transform target, float strength = 1.1f, float duration = 0.3f)
        {
            if (target != null)
            {
                // Yoyo with 2 loops goes out to strength and back, so at 1.1 it ends where the
                // tween started, not at 1.1.
                target.DOScale(strength, duration)
                    .SetEase(Ease.OutQuad)
                    .SetLoops(2, LoopType.Yoyo);
            }
        }
        
        /// <summary>
        /// Create a bounce animation
        /// </summary>
        protected async UniTask AnimateBounce(Transform target, float strength = 1.2f, float duration = 0.2f)
        {
            if (target != null)
            {
                // Scale up
                await target.DOScale(strength, duration)
                    .SetEase(Ease.OutQuad)
                    .ToUniTask();
                
                // Scale back
                await target.DOScale(1f, duration)
                    .SetEase(Ease.InQuad)
                    .ToUniTask();
            }
        }
        
        /// <summary>
        /// Shake animation
        /// </summary>
        protected void AnimateShake(Transform target, float strength = 10f, float duration = 0.3f)
        {
            if (target != null)
            {
                // Vibrato 10 and randomness 90 are fixed here; the final true brings the transform
                // back to its start position when the shake ends.
                target.DOShakePosition(duration, strength, 10, 90f, false, true);
            }
        }
        
        #endregion
    }
}
