/*
 * Plays entry, exit and looping idle tweens on one GameObject with DOTween, and awaits them
 * through UniTask. Initialize runs once and caches the resting scale, rotation and position. A
 * SpriteRenderer switches every animation to world-space Transform and sprite-colour tweens
 * instead of RectTransform, CanvasGroup and Image. AnimateIn waits the entry delay, activates the
 * object, plays the chosen entry and then starts the idle loop unless ManualIdleControl is set.
 * AnimateOut stops the idle loop, plays the exit, deactivates the object and restores the cached
 * state, so each cycle starts from the same resting values.
 */
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine.UI;

namespace Teltevel.UI
{
    /// <summary>
    /// Individual animatable element within a panel.
    /// Supports UI (CanvasGroup, RectTransform) and world-space (SpriteRenderer, Transform).
    /// </summary>
    public class PanelElement : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// AnimateIn reads these settings. entryDelay is waited out before the object is even
        /// activated.
        /// </summary>
        [Header("Entry Animation")]
        [SerializeField] private UIAnimationType entryAnimation = UIAnimationType.Fade;
        [SerializeField] private SlideDirection entryDirection = SlideDirection.Up;
        [SerializeField] private float entryDuration = 0.3f;
        [SerializeField] private Ease entryEase = Ease.OutBack;
        [SerializeField] private float entryDelay = 0f;

        /// <summary>
        /// AnimateOut reads these settings. exitDirection is where the element ends up, so the
        /// default Down moves it 500 UI units or 5 world units below its resting spot.
        /// </summary>
        [Header("Exit Animation")]
        [SerializeField] private UIAnimationType exitAnimation = UIAnimationType.Fade;
        [SerializeField] private SlideDirection exitDirection = SlideDirection.Down;
        [SerializeField] private float exitDuration = 0.3f;
        [SerializeField] private Ease exitEase = Ease.InBack;

        /// <summary>
        /// Only the Popup animations use these. Entry scales uniformly from scaleFrom to scaleTo,
        /// and exit scales back to scaleFrom. With the default of 0 the element grows out of
        /// nothing and shrinks back to nothing.
        /// </summary>
        [Header("Scale Animation")]
        [SerializeField] private float scaleFrom;
        [SerializeField] private float scaleTo = 1f;

        /// <summary>
        /// idleSpeed sets each half cycle to 1/idleSpeed seconds. idleIntensity multiplies every
        /// idle amplitude, so a value of 2 doubles the float distance, the sway angle and the pulse
        /// size.
        /// </summary>
        [Header("Idle Animation")]
        [SerializeField] private IdleAnimationType idleAnimation = IdleAnimationType.None;
        [SerializeField] private float idleSpeed = 1f;
        [SerializeField] private float idleIntensity = 1f;

        #endregion

        #region Layout Control

        /// <summary>
        /// When true, this element won't auto-start idle animation (controlled by layout).
        /// </summary>
        public bool ManualIdleControl { get; set; } = false;

        #endregion

        #region Private Fields

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private SpriteRenderer spriteRenderer;
        private Image image;

        /// <summary>
        /// Initialize captures this resting state once. Every entry, exit, idle loop and reset
        /// measures from these values, so moving the object later from elsewhere does not change
        /// where the animations return it.
        /// </summary>
        private Vector2 originalAnchoredPosition;
        private Vector3 originalWorldPosition;
        private Vector3 originalScale;
        private Quaternion originalRotation;

        private bool isInitialized = false;
        /// <summary>
        /// This flag is set when a SpriteRenderer is present. It routes each animation through
        /// Transform and sprite colour instead of RectTransform and CanvasGroup.
        /// </summary>
        private bool isWorldSpace = false;

        /// <summary>
        /// Holds the single running idle loop, which is one tween or, for Breathe, a Sequence, so
        /// it can be killed as a unit.
        /// </summary>
        private Tween idleTween;
        private bool isAnimating = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Whether the element is currently animating.
        /// </summary>
        public bool IsAnimating => isAnimating;

        /// <summary>
        /// Gets the entry delay for this element.
        /// </summary>
        public float Delay => entryDelay;

        /// <summary>
        /// Gets the total entry animation duration.
        /// </summary>
        public float Duration => entryDuration;

        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// Awake only runs once the object is first active, so the public methods also call
        /// Initialize themselves. The isInitialized flag stops the capture from repeating.
        /// </summary>
        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes component references and stores original state.
        /// </summary>
        public void Initialize()
        {
            // Repeat calls return here, so the resting values come only from the first call and
            // are never overwritten by a mid-animation state.
            if (isInitialized) return;

            originalScale = transform.localScale;
            originalRotation = transform.localRotation;

            // Detect world-space vs UI
            spriteRenderer = GetComponent<SpriteRenderer>();
            // The presence of a SpriteRenderer decides the mode. In world space no RectTransform,
            // Image or CanvasGroup is fetched, so those fields stay null and every UI branch is
            // skipped.
            isWorldSpace = spriteRenderer != null;

            if (isWorldSpace)
            {
                originalWorldPosition = transform.position;
            }
            else
            {
                rectTransform = GetComponent<RectTransform>();
                image = GetComponent<Image>();
                canvasGroup = GetComponent<CanvasGroup>();

                // Add CanvasGroup if needed for fade
                if (canvasGroup == null && (entryAnimation == UIAnimationType.Fade ||
                    entryAnimation == UIAnimationType.Popup ||
                    exitAnimation == UIAnimationType.Fade ||
                    exitAnimation == UIAnimationType.Popup))
                {
                    // A CanvasGroup is added whenever either animation fades or pops up. In the UI
                    // path this makes the Popup methods take their combined scale-and-fade branch.
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }

                if (rectTransform != null)
                {
                    // Without a RectTransform, the UI slide, float and breathe position tweens are
                    // skipped, leaving only scale or fade.
                    originalAnchoredPosition = rectTransform.anchoredPosition;
                }
            }

            isInitialized = true;
        }

        #endregion

        #region Public Methods - Animation

        /// <summary>
        /// Animates the element into view.
        /// </summary>
        public async UniTask AnimateIn()
        {
            if (!isInitialized) Initialize();

            // isAnimating stays true during the entry delay as well as during the tween.
            isAnimating = true;

            if (entryDelay > 0)
            {
                // Seconds are converted to whole milliseconds, so 0.25 becomes 250. During the
                // wait the object keeps its current active state, so a hidden element stays hidden
                // until its turn.
                await UniTask.Delay((int)(entryDelay * 1000));
            }

            // The object is activated before the tween. Each entry method then sets its own start
            // values, such as alpha 0, an offset position or scaleFrom.
            gameObject.SetActive(true);

            // An entry type not listed here leaves the element active in whatever state it had,
            // with no tween.
            switch (entryAnimation)
            {
                case UIAnimationType.Instant:
                    // ShowInstant already starts the idle loop. The later StartIdleAnimation call
                    // replaces that loop rather than adding a second one, because it stops the old
                    // loop first.
                    ShowInstant();
                    break;
                case UIAnimationType.Fade:
                    await AnimateFadeIn();
                    break;
                case UIAnimationType.Slide:
                    await AnimateSlideIn();
                    break;
                case UIAnimationType.Popup:
                    await AnimatePopupIn();
                    break;
            }

            isAnimating = false;

            // Start idle animation if not manually controlled
            if (!ManualIdleControl)
            {
                // This runs only after the entry tween finishes, so idle motion never competes
                // with the entry for position or scale.
                StartIdleAnimation();
            }
        }

        /// <summary>
        /// Animates the element out of view.
        /// </summary>
        public async UniTask AnimateOut()
        {
            if (!isInitialized) Initialize();
            // An inactive element is already hidden, so the method returns at once and isAnimating
            // is left untouched.
            if (!gameObject.activeSelf) return;

            isAnimating = true;

            // Stop idle animation before exit
            StopIdleAnimation();

            // The idle loop was stopped first because float, sway, pulse and breathe tween the
            // same position, rotation and scale that the exit tweens use.
            switch (exitAnimation)
            {
                case UIAnimationType.Instant:
                    HideInstant();
                    break;
                case UIAnimationType.Fade:
                    await AnimateFadeOut();
                    break;
                case UIAnimationType.Slide:
                    await AnimateSlideOut();
                    break;
                case UIAnimationType.Popup:
                    await AnimatePopupOut();
                    break;
            }

            // The element is deactivated first and then its scale, rotation, position and alpha are
            // restored. That way the next entry, which reads positions saved during Initialize,
            // starts from the stored resting state and not from where the exit left it.
            gameObject.SetActive(false);
            ResetToOriginal();
            isAnimating = false;
        }

        /// <summary>
        /// Kills all running tweens on this element.
        /// </summary>
        public void KillAnimations()
        {
            // Each DOKill stops the tweens targeting that component without finishing them, so
            // nothing is reset. The element stays wherever the tweens left it.
            transform.DOKill();
            if (rectTransform != null) rectTransform.DOKill();
            if (canvasGroup != null) canvasGroup.DOKill();
            if (spriteRenderer != null) spriteRenderer.DOKill();
            if (image != null) image.DOKill();
            StopIdleAnimation();
            isAnimating = false;
        }

        #endregion

        #region Private Methods - Entry Animations

        private async UniTask AnimateFadeIn()
        {
            // The fade target is chosen in this order: the sprite in world space, then the
            // CanvasGroup, then the Image. If none exists, the method completes at once with no
            // change.
            if (isWorldSpace && spriteRenderer != null)
            {
                // Alpha is forced to 0 first so the fade always starts from invisible, whatever
                // alpha the element had. The RGB tint is kept.
                spriteRenderer.color = new Color(
                    spriteRenderer.color.r,
                    spriteRenderer.color.g,
                    spriteRenderer.color.b,
                    0f
                );
                await spriteRenderer.DOFade(1f, entryDuration).SetEase(entryEase).ToUniTask();
            }
            else if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
                await canvasGroup.DOFade(1f, entryDuration).SetEase(entryEase).ToUniTask();
            }
            else if (image != null)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
                await image.DOFade(1f, entryDuration).SetEase(entryEase).ToUniTask();
            }
        }

        /// <summary>
        /// The element is placed at its resting position plus the offset and then tweened back
        /// home. An Up entry therefore starts 500 UI units, or 5 world units, above and slides down
        /// into place.
        /// </summary>
        private async UniTask AnimateSlideIn()
        {
            if (isWorldSpace)
            {
                Vector3 slideOffset = GetSlideOffset(entryDirection);
                transform.position = originalWorldPosition + slideOffset;
                await transform.DOMove(originalWorldPosition, entryDuration).SetEase(entryEase).ToUniTask();
            }
            else if (rectTransform != null)
            {
                Vector2 slideOffset = GetSlideOffsetUI(entryDirection);
                rectTransform.anchoredPosition = originalAnchoredPosition + slideOffset;
                await rectTransform.DOAnchorPos(originalAnchoredPosition, entryDuration).SetEase(entryEase).ToUniTask();
            }
        }

        private async UniTask AnimatePopupIn()
        {
            // The popup uses the uniform values scaleFrom and scaleTo, for example 0 to 1, rather
            // than originalScale. After an exit, ResetToOriginal puts originalScale back.
            transform.localScale = Vector3.one * scaleFrom;

            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
                // The scale tween uses entryEase, while the fade gets DOTween's default ease. Both
                // last entryDuration, and WhenAll waits until both complete.
                var scaleTask = transform
                    .DOScale(scaleTo, entryDuration)
                    .SetEase(entryEase)
                    .ToUniTask();
                var fadeTask = canvasGroup
                    .DOFade(1f, entryDuration)
                    .ToUniTask();
                await UniTask.WhenAll(scaleTask, fadeTask);
            }
            else if (spriteRenderer != null)
            {
                spriteRenderer.color = new Color(
                    spriteRenderer.color.r,
                    spriteRenderer.color.g,
                    spriteRenderer.color.b,
                    0f
                );
                var scaleTask = transform
                    .DOScale(scaleTo, entryDuration)
                    .SetEase(entryEase)
                    .ToUniTask();
                var fadeTask = spriteRenderer
                    .DOFade(1f, entryDuration)
                    .ToUniTask();
                await UniTask.WhenAll(scaleTask, fadeTask);
            }
            else
            {
                await transform
                    .DOScale(scaleTo, entryDuration)
                    .SetEase(entryEase)
                    .ToUniTask();
            }
        }

        #endregion

        #region Private Methods - Exit Animations

        /// <summary>
        /// Only the alpha is tweened down. After AnimateOut deactivates the object, ResetToOriginal
        /// restores the CanvasGroup or sprite alpha to 1.
        /// </summary>
        private async UniTask AnimateFadeOut()
        {
            if (isWorldSpace && spriteRenderer != null)
            {
                await spriteRenderer.DOFade(0f, exitDuration).SetEase(exitEase).ToUniTask();
            }
            else if (canvasGroup != null)
            {
                await canvasGroup.DOFade(0f, exitDuration).SetEase(exitEase).ToUniTask();
            }
            else if (image != null)
            {
                await image.DOFade(0f, exitDuration).SetEase(exitEase).ToUniTask();
            }
        }

        /// <summary>
        /// The exit moves from wherever the element currently is toward its resting position plus
        /// the offset. ResetToOriginal puts it back after deactivation.
        /// </summary>
        private async UniTask AnimateSlideOut()
        {
            if (isWorldSpace)
            {
                Vector3 slideOffset = GetSlideOffset(exitDirection);
                await transform
                    .DOMove(originalWorldPosition + slideOffset, exitDuration)
                    .SetEase(exitEase)
                    .ToUniTask();
            }
            else if (rectTransform != null)
            {
                Vector2 slideOffset = GetSlideOffsetUI(exitDirection);
                await rectTransform
                    .DOAnchorPos(originalAnchoredPosition + slideOffset, exitDuration)
                    .SetEase(exitEase)
                    .ToUniTask();
            }
        }

        /// <summary>
        /// This mirrors AnimatePopupIn. The scale shrinks to scaleFrom with exitEase while alpha
        /// fades to 0 on the default ease, both over exitDuration.
        /// </summary>
        private async UniTask AnimatePopupOut()
        {
            if (canvasGroup != null)
            {
                var scaleTask = transform
                    .DOScale(scaleFrom, exitDuration)
                    .SetEase(exitEase)
                    .ToUniTask();
                var fadeTask = canvasGroup
                    .DOFade(0f, exitDuration)
                    .ToUniTask();
                await UniTask.WhenAll(scaleTask, fadeTask);
            }
            else if (spriteRenderer != null)
            {
                var scaleTask = transform
                    .DOScale(scaleFrom, exitDuration)
                    .SetEase(exitEase)
                    .ToUniTask();
                var fadeTask = spriteRenderer
                    .DOFade(0f, exitDuration)
                    .ToUniTask();
                await UniTask.WhenAll(scaleTask, fadeTask);
            }
            else
            {
                await transform
                    .DOScale(scaleFrom, exitDuration)
                    .SetEase(exitEase)
                    .ToUniTask();
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// World offsets are 5 units. An unlisted direction gives zero, so the slide plays in place
        /// and only the duration passes.
        /// </summary>
        private Vector3 GetSlideOffset(SlideDirection direction)
        {
            float distance = 5f; // World space distance

            return direction switch
            {
                SlideDirection.Left => Vector3.left * distance,
                SlideDirection.Right => Vector3.right * distance,
                SlideDirection.Up => Vector3.up * distance,
                SlideDirection.Down => Vector3.down * distance,
                _ => Vector3.zero
            };
        }

        /// <summary>
        /// This uses the same mapping as GetSlideOffset, but in anchoredPosition units of 500, so
        /// Left gives (-500, 0).
        /// </summary>
        private Vector2 GetSlideOffsetUI(SlideDirection direction)
        {
            float distance = 500f; // UI distance

            return direction switch
            {
                SlideDirection.Left => Vector2.left * distance,
                SlideDirection.Right => Vector2.right * distance,
                SlideDirection.Up => Vector2.up * distance,
                SlideDirection.Down => Vector2.down * distance,
                _ => Vector2.zero
            };
        }

        /// <summary>
        /// Shows the element instantly without animation.
        /// </summary>
        public void ShowInstant()
        {
            // Initialize runs before SetActive, so an object shown for the first time captures its
            // resting state before anything is moved.
            if (!isInitialized) Initialize();

            gameObject.SetActive(true);
            // Scale, position and alpha, which the entry animations set, are snapped to their
            // resting values. Rotation is not touched.
            transform.localScale = originalScale;

            if (isWorldSpace)
            {
                transform.position = originalWorldPosition;
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = new Color(
                        spriteRenderer.color.r,
                        spriteRenderer.color.g,
                        spriteRenderer.color.b,
                        1f
                    );
                }
            }
            else
            {
                if (rectTransform != null)
                {
                    rectTransform.anchoredPosition = originalAnchoredPosition;
                }
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }

            StartIdleAnimation();
        }

        /// <summary>
        /// Hides the element instantly without animation.
        /// </summary>
        public void HideInstant()
        {
            // Nothing is reset here. After an Instant exit, AnimateOut still calls
            // ResetToOriginal, but a direct call leaves position, scale and alpha as they were.
            StopIdleAnimation();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only AnimateOut calls this, after deactivation, so the restore is not seen. It undoes
        /// slide offsets, popup scale, sway rotation and sprite or CanvasGroup alpha.
        /// </summary>
        private void ResetToOriginal()
        {
            transform.localScale = originalScale;
            transform.localRotation = originalRotation;

            if (isWorldSpace)
            {
                transform.position = originalWorldPosition;
                if (spriteRenderer != null) spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
            }
            else if (rectTransform != null)
            {
                rectTransform.anchoredPosition = originalAnchoredPosition;
            }
            if (canvasGroup != null) canvasGroup.alpha = 1f;
        }

        #endregion

        #region Idle Animations

        /// <summary>
        /// Starts the idle animation loop.
        /// </summary>
        private void StartIdleAnimation()
        {
            // Stopping first means two calls in a row, as when ShowInstant is followed by
            // AnimateIn, replace the loop instead of running two tweens on one property.
            StopIdleAnimation();

            if (idleAnimation == IdleAnimationType.None) return;

            // idleSpeed is clamped to at least 0.1, so halfCycle is at most 10 seconds. An
            // idleSpeed of 2 gives 0.5 s each way, which is a full cycle of 1 s.
            float halfCycle = 1f / Mathf.Max(0.1f, idleSpeed);

            switch (idleAnimation)
            {
                case IdleAnimationType.Float:
                    StartFloatAnimation(halfCycle);
                    break;
                case IdleAnimationType.Sway:
                    StartSwayAnimation(halfCycle);
                    break;
                case IdleAnimationType.Pulse:
                    StartPulseAnimation(halfCycle);
                    break;
                case IdleAnimationType.Breathe:
                    StartBreatheAnimation(halfCycle);
                    break;
            }
        }

        /// <summary>
        /// Stops the idle animation.
        /// </summary>
        private void StopIdleAnimation()
        {
            // IsActive skips a tween that was already killed or finished elsewhere, for example by
            // transform.DOKill in KillAnimations.
            if (idleTween != null && idleTween.IsActive())
            {
                idleTween.Kill();
                idleTween = null;
            }
        }

        private void StartFloatAnimation(float halfCycle)
        {
            // At intensity 1 a UI element rises 10 units above its resting y. World space scales
            // this by 0.1, so the element rises 1 unit. Yoyo brings it back every half cycle.
            float offset = 10f * idleIntensity;

            if (isWorldSpace)
            {
                idleTween = transform
                    .DOMoveY(originalWorldPosition.y + offset * 0.1f, halfCycle)
                    .SetEase(Ease.InOutSine)
                    .SetLoops(-1, LoopType.Yoyo);
            }
            else if (rectTransform != null)
            {
                idleTween = rectTransform
                    .DOAnchorPosY(originalAnchoredPosition.y + offset, halfCycle)
                    .SetEase(Ease.InOutSine)
                    .SetLoops(-1, LoopType.Yoyo);
            }
        }

        private void StartSwayAnimation(float halfCycle)
        {
            float angle = 5f * idleIntensity;

            // From sets the start at -angle, so at intensity 1 the element swings from -5 to +5
            // degrees on Z and back. X and Y rotation are held at 0 while it runs, and
            // ResetToOriginal restores the saved rotation.
            idleTween = transform
                .DOLocalRotate(new Vector3(0, 0, angle), halfCycle)
                .From(new Vector3(0, 0, -angle))
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        private void StartPulseAnimation(float halfCycle)
        {
            float pulseScale = 0.05f * idleIntensity;

            // The scale goes from its current value up to originalScale times 1.05 at intensity 1,
            // then back.
            idleTween = transform
                .DOScale(originalScale * (1f + pulseScale), halfCycle)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        private void StartBreatheAnimation(float halfCycle)
        {
            // At intensity 1 the element grows 3% while rising 5 UI units, or 0.5 world units.
            // Join starts the position tween at the same moment as the scale tween.
            float breatheScale = 0.03f * idleIntensity;
            float breatheOffset = 5f * idleIntensity;

            Vector3 targetScale = originalScale * (1f + breatheScale);

            var sequence = DOTween.Sequence();

            if (isWorldSpace)
            {
                sequence.Append(transform.DOScale(targetScale, halfCycle).SetEase(Ease.InOutSine));
                sequence.Join(transform.DOMoveY(originalWorldPosition.y + breatheOffset * 0.1f, halfCycle).SetEase(Ease.InOutSine));
            }
            else if (rectTransform != null)
            {
                sequence.Append(transform.DOScale(targetScale, halfCycle).SetEase(Ease.InOutSine));
                sequence.Join(rectTransform.DOAnchorPosY(originalAnchoredPosition.y + breatheOffset, halfCycle).SetEase(Ease.InOutSine));
            }
            else
            {
                sequence.Append(transform.DOScale(targetScale, halfCycle).SetEase(Ease.InOutSine));
            }

            // The whole sequence yoyos, so the scale and the lift reverse together, each half
            // taking halfCycle seconds.
            sequence.SetLoops(-1, LoopType.Yoyo);
            idleTween = sequence;
        }

        #endregion

        /// <summary>
        /// Deactivating the object, through AnimateOut, HideInstant or anything else, ends the idle
        /// loop so it does not keep tweening while hidden.
        /// </summary>
        private void OnDisable()
        {
            StopIdleAnimation();
        }
    }
}
