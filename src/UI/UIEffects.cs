/*
 * Runs show, hide and feedback animations for Canvas panels and world-space objects, mostly as
 * DOTween tweens awaited through UniTask. The four Transition methods choose a case by
 * UIAnimationType. They activate the object before an entry animation and deactivate it only after
 * an exit animation finishes, and the fade, slide and popup helpers below do the motion. Exits
 * leave alpha or scale at 0, and the entry paths set them again, so an in call after an out call
 * starts clean. HitStop keeps the time scale in one static field between calls. Most tweens run on
 * scaled time, while Shake runs on unscaled time.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Teltevel.UI
{
    /// <summary>
    /// Static utility class providing reusable UI animation effects.
    /// Supports both UI (Canvas) and World Space animations.
    /// </summary>
    public static class UIEffects
    {
        #region Panel Transitions

        /// <summary>
        /// Animates a panel opening based on Animation Type.
        /// </summary>
        public static async UniTask TransitionIn(
            RectTransform panel,
            CanvasGroup canvasGroup,
            UIAnimationType type,
            SlideDirection direction,
            float duration,
            Vector2? originalPosition = null)
        {
            // A null panel ends the call at once; a null canvasGroup is allowed and only skips
            // alpha work.
            if (panel == null) return;

            // A type with no case here leaves the panel untouched.
            switch (type)
            {
                // Alpha and scale are set too, because Popup and Fade exits leave them at 0.
                case UIAnimationType.Instant:
                    panel.gameObject.SetActive(true);
                    if (canvasGroup != null) canvasGroup.alpha = 1f;
                    panel.localScale = Vector3.one;
                    if (originalPosition.HasValue) panel.anchoredPosition = originalPosition.Value;
                    break;

                // Position is put back first so the panel fades in at its resting place; FadeIn
                // forces alpha to 0, so the fade always runs 0 to 1.
                case UIAnimationType.Fade:
                    panel.gameObject.SetActive(true);
                    if (originalPosition.HasValue) panel.anchoredPosition = originalPosition.Value;
                    await FadeIn(canvasGroup, duration);
                    break;

                // Position is not set here: SlideIn uses originalPosition as its end point and
                // places the panel off screen itself.
                case UIAnimationType.Slide:
                    panel.gameObject.SetActive(true);
                    await SlideIn(panel, direction, duration, originalPosition);
                    break;

                // ShowPopup resets scale to 0 and grows it to 1 around the position set just
                // above.
                case UIAnimationType.Popup:
                    panel.gameObject.SetActive(true);
                    if (originalPosition.HasValue) panel.anchoredPosition = originalPosition.Value;
                    await ShowPopup(panel, canvasGroup, duration);
                    break;
            }
        }

        /// <summary>
        /// Animates a panel closing based on Animation Type.
        /// </summary>
        public static async UniTask TransitionOut(
            RectTransform panel,
            CanvasGroup canvasGroup,
            UIAnimationType type,
            SlideDirection direction,
            float duration,
            Vector2? originalPosition = null)
        {
            if (panel == null) return;

            switch (type)
            {
                // No animation: hides at once and puts the position back for the next entry.
                case UIAnimationType.Instant:
                    panel.gameObject.SetActive(false);
                    if (originalPosition.HasValue) panel.anchoredPosition = originalPosition.Value;
                    break;

                // SetActive(false) follows the await so the panel stays visible while it fades;
                // the alpha of 0 it leaves is reset by every entry case except Slide.
                case UIAnimationType.Fade:
                    await FadeOut(canvasGroup, duration);
                    panel.gameObject.SetActive(false);
                    if (originalPosition.HasValue) panel.anchoredPosition = originalPosition.Value;
                    break;

                // SlideOut already moves the panel back to originalPosition after it leaves, so no
                // restore follows here.
                case UIAnimationType.Slide:
                    await SlideOut(panel, direction, duration, originalPosition);
                    panel.gameObject.SetActive(false);
                    break;

                // Leaves scale at 0, and alpha at 0 with a canvas group; ShowPopup and the Instant
                // entry set both back.
                case UIAnimationType.Popup:
                    await HidePopup(panel, canvasGroup, duration);
                    panel.gameObject.SetActive(false);
                    if (originalPosition.HasValue) panel.anchoredPosition = originalPosition.Value;
                    break;
            }
        }

        #endregion

        #region World Space Transitions

        /// <summary>
        /// Same cases and order as TransitionIn, but it moves Transform.position and fades the
        /// SpriteRenderer's alpha.
        /// </summary>
        public static async UniTask TransitionInWorld(
            Transform target,
            SpriteRenderer spriteRenderer,
            UIAnimationType type,
            SlideDirection direction,
            float duration,
            Vector3? originalPosition = null)
        {
            if (target == null) return;

            switch (type)
            {
                case UIAnimationType.Instant:
                    target.gameObject.SetActive(true);
                    // Only alpha changes; the sprite's current red, green and blue are kept.
                    if (spriteRenderer != null) spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
                    target.localScale = Vector3.one;
                    if (originalPosition.HasValue) target.position = originalPosition.Value;
                    break;

                case UIAnimationType.Fade:
                    target.gameObject.SetActive(true);
                    if (originalPosition.HasValue) target.position = originalPosition.Value;
                    await FadeInWorld(spriteRenderer, duration);
                    break;

                case UIAnimationType.Slide:
                    target.gameObject.SetActive(true);
                    // SlideInWorld uses originalPosition as its end point and starts 10 world
                    // units away from it.
                    await SlideInWorld(target, direction, duration, originalPosition);
                    break;

                case UIAnimationType.Popup:
                    target.gameObject.SetActive(true);
                    if (originalPosition.HasValue) target.position = originalPosition.Value;
                    await ShowPopupWorld(target, spriteRenderer, duration);
                    break;
            }
        }

        /// <summary>
        /// Same cases as TransitionOut; each animated case deactivates only after its tween
        /// completes.
        /// </summary>
        public static async UniTask TransitionOutWorld(
            Transform target,
            SpriteRenderer spriteRenderer,
            UIAnimationType type,
            SlideDirection direction,
            float duration,
            Vector3? originalPosition = null)
        {
            if (target == null) return;

            switch (type)
            {
                case UIAnimationType.Instant:
                    target.gameObject.SetActive(false);
                    if (originalPosition.HasValue) target.position = originalPosition.Value;
                    break;

                case UIAnimationType.Fade:
                    await FadeOutWorld(spriteRenderer, duration);
                    target.gameObject.SetActive(false);
                    if (originalPosition.HasValue) target.position = originalPosition.Value;
                    break;

                case UIAnimationType.Slide:
                    // SlideOutWorld returns the object to originalPosition itself before it is
                    // hidden.
                    await SlideOutWorld(target, direction, duration, originalPosition);
                    target.gameObject.SetActive(false);
                    break;

                case UIAnimationType.Popup:
                    await HidePopupWorld(target, spriteRenderer, duration);
                    target.gameObject.SetActive(false);
                    if (originalPosition.HasValue) target.position = originalPosition.Value;
                    break;
            }
        }

        #endregion

        #region Scale Animations

        public static void Pulse(Transform target, float strength = 1.1f, float duration = 0.3f)
        {
            if (target == null) return;
            // Scales to strength and back once. Two yoyo loops mean the whole pulse lasts 2 ×
            // duration, which is 0.6 s with the defaults. The pulse starts from 1, so the target
            // returns to 1 even when an earlier pulse is still running.
            target.localScale = Vector3.one;
            target.DOScale(strength, duration)
                .SetEase(Ease.OutQuad)
                .SetLoops(2, LoopType.Yoyo);
        }

        public static void Shake(Transform target, Vector3 strength, float duration = 0.3f)
        {
            if (target == null) return;
            // Vibrato 10, randomness 90, no snapping, fading out; SetUpdate(true) runs it on
            // unscaled time, so it still plays while HitStop holds Time.timeScale at 0.
            target.DOShakePosition(duration, strength, 10, 90, false, true)
                .SetUpdate(true);
        }

        public static void Shake(Transform target, float strength = 10f, float duration = 0.3f)
        {
            Shake(target, Vector3.one * strength, duration);
        }

        public static async UniTask BounceIn(Transform target, float delay = 0f, float duration = 0.5f)
        {
            if (target == null) return;

            // The delay runs on scaled time and truncates to whole milliseconds: 0.25 s waits 250
            // ms.
            if (delay > 0f)
                await UniTask.Delay((int)(delay * 1000));

            // Scale starts at 0 whatever it was, so OutBack overshoots past 1 and settles back.
            target.localScale = Vector3.zero;
            await target.DOScale(1f, duration)
                .SetEase(Ease.OutBack)
                .ToUniTask();
        }

        public static async UniTask BounceOut(Transform target, float duration = 0.3f)
        {
            if (target == null) return;

            // Duration splits 30/70: with 0.3 s it grows to 1.2 over 0.09 s, then shrinks to 0
            // over 0.21 s and stays there.
            await target.DOScale(1.2f, duration * 0.3f)
                .SetEase(Ease.OutQuad)
                .ToUniTask();
            await target.DOScale(0f, duration * 0.7f)
                .SetEase(Ease.InBack)
                .ToUniTask();
        }

        #endregion

        #region Position Animations

        /// <summary>
        /// Moves along a quadratic Bezier curve whose control point is the start–end midpoint
        /// raised by arcHeight on world Y.
        /// </summary>
        public static async UniTask FlyTo(Transform target, Vector3 endPosition, float duration = 0.5f, float arcHeight = 50f)
        {
            if (target == null) return;

            Vector3 startPos = target.position;
            // At t = 0.5 the position is (start + 2·mid + end) / 4, so arcHeight 50 gives a peak
            // 25 units above the straight line.
            Vector3 midPoint = (startPos + endPosition) / 2f + Vector3.up * arcHeight;

            // Advances by Time.deltaTime each frame, so the flight stops while the time scale is
            // 0; a duration of 0 or less skips the loop and jumps to the end.
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // On the last frame t can pass 1; Vector3.Lerp clamps it, and the assignment after
                // the loop pins the exact end.
                float t = elapsed / duration;
                Vector3 firstLerp = Vector3.Lerp(startPos, midPoint, t);
                Vector3 secondLerp = Vector3.Lerp(midPoint, endPosition, t);
                target.position = Vector3.Lerp(firstLerp, secondLerp, t);
                await UniTask.Yield();
            }

            target.position = endPosition;
        }

        #endregion

        #region Color Animations

        public static async UniTask FlashColor(Graphic graphic, Color flashColor, float duration = 0.3f)
        {
            if (graphic == null) return;

            // The colour to return to is read at call time; each tween takes half of duration,
            // 0.15 s out and 0.15 s back by default.
            Color originalColor = graphic.color;
            await graphic.DOColor(flashColor, duration * 0.5f).ToUniTask();
            await graphic.DOColor(originalColor, duration * 0.5f).ToUniTask();
        }

        public static async UniTask FlashColorWorld(SpriteRenderer renderer, Color flashColor, float duration = 0.3f)
        {
            if (renderer == null) return;

            Color originalColor = renderer.color;
            // Swaps the colour at once, holds it for half of duration (150 ms by default) on
            // scaled time, then restores the colour read at the start.
            renderer.color = flashColor;
            await UniTask.Delay((int)(duration * 0.5f * 1000));
            renderer.color = originalColor;
        }

        #endregion

        #region Combat Feedback

        /// <summary>
        /// Starts at 1, so HitStop entered while Time.timeScale is already 0, with nothing saved
        /// before, resumes time at 1.
        /// </summary>
        private static float hitStopTimeScale = 1f;

        /// <summary>
        /// Sets Time.timeScale to 0 for durationMs milliseconds, then puts back the running value
        /// read on entry. Zero or negative durations return at once without touching the time
        /// scale. A call that overlaps another keeps the value that the first one read, so time
        /// runs again when they finish.
        /// </summary>
        public static async UniTask HitStop(float durationMs)
        {
            // durationMs truncates to whole milliseconds below: 16.9 waits 16 ms, and a value
            // under 1 still zeroes the scale and waits 0 ms.
            if (durationMs <= 0) return;

            // With timeScale 0.5 the first call stores 0.5 and sets 0; an overlapping call sees 0,
            // keeps 0.5, and both restore 0.5.
            if (Time.timeScale > 0f) hitStopTimeScale = Time.timeScale;
            Time.timeScale = 0f;
            // Use unscaled delay to ensure the game actually resumes
            await UniTask.Delay((int)durationMs, ignoreTimeScale: true);
            Time.timeScale = hitStopTimeScale;
        }

        #endregion

        #region UI Fade

        public static async UniTask FadeIn(CanvasGroup canvasGroup, float duration = 0.3f)
        {
            if (canvasGroup == null) return;
            // Forcing alpha to 0 first makes the fade cover the full 0 to 1 range, even on a group
            // that is already visible.
            canvasGroup.alpha = 0f;
            await canvasGroup.DOFade(1f, duration)
                .ToUniTask();
        }

        public static async UniTask FadeOut(CanvasGroup canvasGroup, float duration = 0.3f)
        {
            if (canvasGroup == null) return;
            // Fades from the current alpha, so a half-visible group takes the full duration to
            // reach 0.
            await canvasGroup.DOFade(0f, duration)
                .ToUniTask();
        }
        #endregion

        #region UI Slide

        public static async UniTask SlideIn(RectTransform panel, SlideDirection direction, float duration = 0.5f, Vector2? targetPosition = null)
        {
            if (panel == null) return;

            // The end point is read before the panel moves off screen; read afterwards, the slide
            // would end where it started.
            Vector2 endPos = targetPosition ?? panel.anchoredPosition;
            // The off-screen point keeps the current y or x, so it must also be computed before
            // the move.
            Vector2 startPos = GetOffscreenPosition(panel, direction);

            panel.anchoredPosition = startPos;
            await panel.DOAnchorPos(endPos, duration).SetEase(Ease.OutCubic).ToUniTask();
        }

        public static async UniTask SlideOut(RectTransform panel, SlideDirection direction, float duration = 0.3f, Vector2? originalPosition = null)
        {
            if (panel == null) return;

            // With the panel at (200, 50), Right on a 1920-wide canvas ends at (1920, 50).
            Vector2 endPos = GetOffscreenPosition(panel, direction);
            await panel.DOAnchorPos(endPos, duration).SetEase(Ease.InCubic).ToUniTask();

            // Putting the panel back lets the next SlideIn, which reads its end point from the
            // current position, land correctly.
            if (originalPosition.HasValue)
                panel.anchoredPosition = originalPosition.Value;
        }

        /// <summary>
        /// Gives a fixed anchored position one canvas width or height from the anchor, not an
        /// offset from the panel: Left on a 1920 by 1080 canvas gives x = -1920 with y unchanged.
        /// </summary>
        private static Vector2 GetOffscreenPosition(RectTransform panel, SlideDirection direction)
        {
            Canvas parentCanvas = panel.GetComponentInParent<Canvas>();
            RectTransform canvasRect = parentCanvas != null ? parentCanvas.GetComponent<RectTransform>() : null;
            // Without a parent Canvas, the screen size in pixels is used.
            float canvasWidth = canvasRect != null ? canvasRect.rect.width : Screen.width;
            float canvasHeight = canvasRect != null ? canvasRect.rect.height : Screen.height;

            // Any other direction returns the current position, so the tween does not move and
            // only waits out its duration.
            return direction switch
            {
                SlideDirection.Left => new Vector2(-canvasWidth, panel.anchoredPosition.y),
                SlideDirection.Right => new Vector2(canvasWidth, panel.anchoredPosition.y),
                SlideDirection.Up => new Vector2(panel.anchoredPosition.x, canvasHeight),
                SlideDirection.Down => new Vector2(panel.anchoredPosition.x, -canvasHeight),
                _ => panel.anchoredPosition
            };
        }
        #endregion
        #region UI Popup

        public static async UniTask ShowPopup(RectTransform panel, CanvasGroup canvasGroup = null, float duration = 0.3f)
        {
            if (panel == null) return;

            panel.localScale = Vector3.zero;
            if (canvasGroup != null) canvasGroup.alpha = 0f;

            // Both tweens start at once and WhenAll waits for both; without a canvas group,
            // CompletedTask makes only the scale count.
            UniTask scaleTask = panel.DOScale(1f, duration).SetEase(Ease.OutBack).ToUniTask();
            UniTask fadeTask = canvasGroup != null
                ? canvasGroup.DOFade(1f, duration).ToUniTask()
                : UniTask.CompletedTask;

            await UniTask.WhenAll(scaleTask, fadeTask);
        }

        public static async UniTask HidePopup(RectTransform panel, CanvasGroup canvasGroup = null, float duration = 0.2f)
        {
            if (panel == null) return;

            // InBack first dips away from 0 before shrinking; the panel ends at scale 0, and at
            // alpha 0 with a canvas group.
            UniTask scaleTask = panel.DOScale(0f, duration).SetEase(Ease.InBack).ToUniTask();
            UniTask fadeTask = canvasGroup != null
                ? canvasGroup.DOFade(0f, duration).ToUniTask()
                : UniTask.CompletedTask;

            await UniTask.WhenAll(scaleTask, fadeTask);
        }
        #endregion

        #region World Space Fade
        public static async UniTask FadeInWorld(SpriteRenderer spriteRenderer, float duration = 0.3f)
        {
            if (spriteRenderer == null) return;
            // Only alpha is reset to 0; the tween then raises it to 1.
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0f);
            await spriteRenderer.DOFade(1f, duration).ToUniTask();
        }

        public static async UniTask FadeOutWorld(SpriteRenderer spriteRenderer, float duration = 0.3f)
        {
            if (spriteRenderer == null) return;
            // Tweens from the current alpha to 0 without resetting it first.
            await spriteRenderer.DOFade(0f, duration).ToUniTask();
        }
        #endregion

        #region World Space Slide
        public static async UniTask SlideInWorld(Transform target, SlideDirection direction, float duration = 0.5f, Vector3? targetPosition = null)
        {
            if (target == null) return;
            // The end point is read before the move, and the start lies 10 units from it: end (2,
            // 0, 0) sliding Left starts at (-8, 0, 0).
            Vector3 endPos = targetPosition ?? target.position;
            Vector3 startPos = endPos + GetOffscreenOffsetWorld(direction);
            target.position = startPos;
            await target.DOMove(endPos, duration).SetEase(Ease.OutCubic).ToUniTask();
        }

        public static async UniTask SlideOutWorld(Transform target, SlideDirection direction, float duration = 0.3f, Vector3? originalPosition = null)
        {
            if (target == null) return;
            // Measured from originalPosition when given, otherwise from the current position: (2,
            // 0, 0) sliding Up moves to (2, 10, 0).
            Vector3 endPos = (originalPosition ?? target.position) + GetOffscreenOffsetWorld(direction);
            await target.DOMove(endPos, duration).SetEase(Ease.InCubic).ToUniTask();

            if (originalPosition.HasValue)
                target.position = originalPosition.Value;
        }

        private static Vector3 GetOffscreenOffsetWorld(SlideDirection direction)
        {
            // A fixed world distance that does not depend on camera or screen size.
            float offset = 10f; // Naive off-screen distance
            return direction switch
            {
                SlideDirection.Left => Vector3.left * offset,
                SlideDirection.Right => Vector3.right * offset,
                SlideDirection.Up => Vector3.up * offset,
                SlideDirection.Down => Vector3.down * offset,
                _ => Vector3.zero
            };
        }
        #endregion

        #region World Space Popup
        public static async UniTask ShowPopupWorld(Transform target, SpriteRenderer spriteRenderer = null, float duration = 0.3f)
        {
            if (target == null) return;

            // Scale and alpha both start at 0, so the object grows and fades in from nothing while
            // the two tweens run together.
            target.localScale = Vector3.zero;
            if (spriteRenderer != null) spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0f);

            UniTask scaleTask = target.DOScale(1f, duration).SetEase(Ease.OutBack).ToUniTask();
            UniTask fadeTask = spriteRenderer != null
                ? spriteRenderer.DOFade(1f, duration).ToUniTask()
                : UniTask.CompletedTask;

            await UniTask.WhenAll(scaleTask, fadeTask);
        }

        public static async UniTask HidePopupWorld(Transform target, SpriteRenderer spriteRenderer = null, float duration = 0.2f)
        {
            if (target == null) return;

            // Ends at scale 0, and at alpha 0 with a renderer; ShowPopupWorld and the Instant
            // entry set both back.
            UniTask scaleTask = target.DOScale(0f, duration).SetEase(Ease.InBack).ToUniTask();
            UniTask fadeTask = spriteRenderer != null
                ? spriteRenderer.DOFade(0f, duration).ToUniTask()
                : UniTask.CompletedTask;

            await UniTask.WhenAll(scaleTask, fadeTask);
        }
        #endregion
    }
}
