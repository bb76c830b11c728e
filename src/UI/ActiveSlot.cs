/*
 * A UI slot that shows the sprite its image starts with whenever the slot is empty. AnimateGrow
 * sets the item, then scales the image up from zero. AnimateConsume pulses and shrinks the image,
 * clears the slot, then resets the scale so that a later grow or display starts from normal size.
 */
using UnityEngine;
using DG.Tweening;
using Teltevel.Data;
using Cysharp.Threading.Tasks;

namespace Teltevel.UI
{
    public class ActiveSlot : BaseItemSlot
    {
        /// <summary>
        /// Captured in Awake. If the image had no sprite at start, Clear hides the image instead of
        /// showing a placeholder.
        /// </summary>
        private Sprite emptySlotSprite;

        private void Awake()
        {
            // 保存初始的空槽位图标
            if (itemImage != null)
            {
                emptySlotSprite = itemImage.sprite;
            }
        }

        public override void Clear()
        {
            CurrentItem = null;

            if (itemImage != null)
            {
                // 恢复空槽位图标（而不是隐藏）
                if (emptySlotSprite != null)
                {
                    itemImage.sprite = emptySlotSprite;
                    itemImage.enabled = true;
                }
                else
                {
                    itemImage.enabled = false;
                    itemImage.sprite = null;
                }
            }
        }

        /// <summary>
        /// 动画放置物品（从链条槽升级而来）
        /// </summary>
        public async UniTask AnimateGrow(ItemData data)
        {
            CurrentItem = data;

            if (itemImage != null)
            {
                itemImage.sprite = data.itemIcon;
                itemImage.enabled = true;

                // 恢复不透明度并从0缩放到1
                Color originalColor = itemImage.color;
                // Only alpha is forced to 1; the existing RGB tint is kept.
                itemImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1f);

                // Starting at zero lets the OutBack tween grow the image to full size, briefly
                // overshooting.
                itemImage.transform.localScale = Vector3.zero;

                // 缩放动画
                await AnimateScale(itemImage.transform, Vector3.one, 0.3f, Ease.OutBack);
            }
        }

        /// <summary>
        /// 动画消耗物品
        /// </summary>
        public async UniTask AnimateConsume()
        {
            // An empty slot skips the animation but is still cleared and rescaled below.
            if (itemImage != null && !IsEmpty)
            {
                // 先放大再缩小
                await AnimateScale(itemImage.transform, Vector3.one * 1.2f, 0.2f, Ease.OutQuad);
                await AnimateScale(itemImage.transform, Vector3.zero, 0.3f, Ease.InBack);
            }
            Clear();

            // 将图片恢复到正常大小
            if (itemImage != null)
            {
                // Clear does not touch scale, so without this reset the image would stay at zero
                // size after the shrink.
                itemImage.transform.localScale = Vector3.one;
            }
        }
    }
}
