/*
 * Shows and hides one UI panel and sequences its PanelElement children around it. The panel is
 * either a screen-space RectTransform faded through a CanvasGroup or a world-space object tinted
 * through a SpriteRenderer. Initialize runs once and caches the components, the starting position
 * that transitions return to, and the child list sorted by Delay. Show runs the panel's own
 * transition, or activates it instantly, and then animates the children in. Hide runs the same
 * steps in reverse, children first, so they leave before the panel goes. Interaction is blocked
 * during either transition, Show and ShowInstant turn it back on at the end, and ActiveInStates
 * tells a caller which UIState values the panel belongs to.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using DG.Tweening;
using Teltevel.Managers;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.UI
{
    /// <summary>
    /// Controller for UI panels that should be managed by UIManager
    /// </summary>
    public class PanelController : MonoBehaviour
    {
        [Header("Panel Type")]
        [SerializeField] private bool isWorldSpace = false;
        [SerializeField] private bool isPopup = false;
        
        [Header("Active In States")]
        [Tooltip("This panel will be shown when UIManager transitions to any of these states")]
        [SerializeField] private List<UIState> activeInStates = new List<UIState>();
        
        [Header("Panel Animation")]
        [Tooltip("If false, only child elements animate - panel shows/hides instantly")]
        [SerializeField] private bool animateSelf = false;
        [SerializeField] private UIAnimationType animationType = UIAnimationType.Slide;
        [SerializeField] private SlideDirection slideDirection = SlideDirection.Right;
        /// <summary>
        /// Any value above zero replaces both the caller's override and the global default; zero or
        /// the default -1 leaves the choice to them.
        /// </summary>
        [SerializeField] private float customDuration = -1f;
        
        [Header("Child Elements")]
        [Tooltip("Automatically animate child PanelElement components")]
        [SerializeField] private bool animateChildren = true;
        [Tooltip("If true, children animate one after another. If false, all at once.")]
        [SerializeField] private bool sequentialChildren = false;
        [Tooltip("Delay between sequential child animations")]
        [SerializeField] private float childStaggerDelay = 0.05f;
        
        // Component references (lazy initialized)
        private RectTransform rectTransform;
        /// <summary>
        /// Only set in screen space; in world space it stays null, so every interactable and
        /// blocksRaycasts toggle below is skipped.
        /// </summary>
        private CanvasGroup canvasGroup;
        private SpriteRenderer spriteRenderer;
        
        // Original positions for animations
        private Vector2 originalAnchoredPosition;
        /// <summary>
        /// Captured once in Initialize, so moving the panel later does not change where ShowInstant
        /// puts it back or the resting position handed to the transitions.
        /// </summary>
        private Vector3 originalWorldPosition;
        
        // Cached child elements
        private List<PanelElement> childElements = new List<PanelElement>();
        /// <summary>
        /// Makes Initialize run once, whichever comes first, Awake or an explicit call, so later
        /// calls cannot re-capture positions mid-animation.
        /// </summary>
        private bool isInitialized = false;
        
        public bool IsWorldSpace => isWorldSpace;
        public bool IsPopup => isPopup;
        /// <summary>
        /// Reflects the object's own active flag, not whether an inactive parent hides it.
        /// </summary>
        public bool IsActive => gameObject.activeSelf;
        public IReadOnlyList<UIState> ActiveInStates => activeInStates;
        
        private void Awake()
        {
            Initialize();
        }
        
        /// <summary>
        /// Manually initialize the panel (called by UIManager)
        /// </summary>
        public void Initialize()
        {
            if (isInitialized) return;
            
            // Setup references based on isWorldSpace
            if (isWorldSpace)
            {
                // World space - use SpriteRenderer
                spriteRenderer = GetComponent<SpriteRenderer>();
                if (spriteRenderer == null)
                {
                    // Falls back to a child's SpriteRenderer when the root has none; if neither
                    // exists it stays null and the alpha resets are skipped.
                    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                }
                originalWorldPosition = transform.position;
            }
            else
            {
                // Screen space - use RectTransform and CanvasGroup
                rectTransform = GetComponent<RectTransform>();
                canvasGroup = GetComponent<CanvasGroup>();
                
                if (canvasGroup == null)
                {
                    // Added at runtime when missing, so every initialized screen-space panel has a
                    // CanvasGroup to fade and to block input with.
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
                
                if (rectTransform != null)
                {
                    // Without a RectTransform this stays at Vector2.zero.
                    originalAnchoredPosition = rectTransform.anchoredPosition;
                }
            }
            
            // Collect child elements for animation
            CollectChildElements();
            
            isInitialized = true;
        }
        
        private void CollectChildElements()
        {
            childElements.Clear();
            
            // Get all PanelElement children (not self)
            var allChildren = GetComponentsInChildren<PanelElement>(true);
            // Includes inactive children (the true argument) and drops any PanelElement on the
            // panel's own GameObject. Sorting by Delay fixes the sequential order, e.g. delays
            // 0.2, 0, 0.1 become 0, 0.1, 0.2, and because OrderBy is stable, equal delays keep
            // hierarchy order.
            childElements = allChildren
                .Where(e => e.gameObject != gameObject) // Exclude self
                .OrderBy(e => e.Delay)
                .ToList();
        }
        
        /// <summary>
        /// Check if this panel should be active in the given UI state
        /// </summary>
        public bool ShouldBeActiveIn(UIState state)
        {
            // An empty list means the panel belongs to no state.
            return activeInStates.Contains(state);
        }
        
        /// <summary>
        /// Show the panel with animation
        /// </summary>
        public async UniTask Show(float? durationOverride = null)
        {
            // Covers a panel whose Awake has not run yet because its GameObject started inactive.
            if (!isInitialized)
            {
                Initialize();
            }
            
            // Disable interaction during animation
            if (canvasGroup != null)
            {
                // Blocked before anything moves so clicks cannot land mid-transition.
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
            
            // customDuration wins whenever it is positive, then the override, then the global
            // default. Example: customDuration -1 with override 0.5 gives 0.5, and customDuration
            // 0.8 gives 0.8 whatever the override.
            float duration = customDuration > 0 ? customDuration : (durationOverride ?? DEFAULT_UI_TRANSITION_DURATION);
            
            // Animate panel itself (if enabled)
            if (animateSelf)
            {
                if (isWorldSpace)
                {
                    await UIEffects.TransitionInWorld(transform, spriteRenderer, animationType, slideDirection, duration, originalWorldPosition);
                }
                else
                {
                    // Both branches pass the position captured in Initialize as the panel's
                    // resting place.
                    await UIEffects.TransitionIn(rectTransform, canvasGroup, animationType, slideDirection, duration, originalAnchoredPosition);
                }
            }
            else
            {
                // Panel shows instantly, only children animate
                ShowPanelInstant();
            }
            
            // Animate children
            if (animateChildren && childElements.Count > 0)
            {
                // Children start only after the panel's own transition has finished.
                await AnimateChildrenIn();
            }
            
            // Re-enable interaction
            if (canvasGroup != null)
            {
                // Reached only after every child animation has completed.
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
        }
        
        /// <summary>
        /// Hide the panel with animation
        /// </summary>
        public async UniTask Hide(float? durationOverride = null)
        {
            if (!isInitialized)
            {
                Initialize();
            }
            
            // A panel that is already inactive is left alone, so Hide neither animates it nor
            // touches its interaction flags.
            if (!gameObject.activeSelf)
                return;
            
            // Disable interaction during animation
            if (canvasGroup != null)
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
            
            float duration = customDuration > 0 ? customDuration : (durationOverride ?? DEFAULT_UI_TRANSITION_DURATION);
            
            // Animate children out first (reverse order)
            if (animateChildren && childElements.Count > 0)
            {
                // Children leave first, and the panel goes only after all of them have finished,
                // which reverses Show's order.
                await AnimateChildrenOut();
            }
            
            // Animate panel itself (if enabled)
            if (animateSelf)
            {
                if (isWorldSpace)
                {
                    await UIEffects.TransitionOutWorld(transform, spriteRenderer, animationType, slideDirection, duration, originalWorldPosition);
                }
                else
                {
                    await UIEffects.TransitionOut(rectTransform, canvasGroup, animationType, slideDirection, duration, originalAnchoredPosition);
                }
            }
            else
            {
                // Panel hides instantly, children already animated out
                HidePanelInstant();
            }
        }
        
        /// <summary>
        /// Instantly show panel (no animation)
        /// </summary>
        private void ShowPanelInstant()
        {
            gameObject.SetActive(true);
            
            if (isWorldSpace)
            {
                transform.position = originalWorldPosition;
                if (spriteRenderer != null)
                {
                    // Only alpha is forced to 1; the sprite's tint colour is kept.
                    spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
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
        }
        
        /// <summary>
        /// Instantly hide panel (no animation)
        /// </summary>
        private void HidePanelInstant()
        {
            // Only deactivates the panel; position, alpha and the children's state stay as they
            // are until ShowPanelInstant restores position and alpha on the next show.
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Animate all child elements in
        /// </summary>
        private async UniTask AnimateChildrenIn()
        {
            if (sequentialChildren)
            {
                // Sequential animation
                var tasks = new List<UniTask>();
                foreach (var element in childElements)
                {
                    // Each AnimateIn starts without being awaited and the loop then waits the
                    // stagger, so the animations overlap. With 0.05 s and four children they start
                    // at 0, 50, 100 and 150 ms, and WhenAll begins after one more 50 ms wait.
                    tasks.Add(element.AnimateIn());
                    // Seconds become whole milliseconds by truncation: 0.05 gives 50, and anything
                    // under 0.001 gives 0.
                    await UniTask.Delay((int)(childStaggerDelay * 1000));
                }
                await UniTask.WhenAll(tasks);
            }
            else
            {
                // All at once
                await UniTask.WhenAll(childElements.Select(e => e.AnimateIn()));
            }
        }
        
        /// <summary>
        /// Animate all child elements out
        /// </summary>
        private async UniTask AnimateChildrenOut()
        {
            if (sequentialChildren)
            {
                // Sequential animation (reverse order)
                var tasks = new List<UniTask>();
                // Walks the list backwards so the element with the largest Delay leaves first,
                // mirroring the entry order.
                for (int i = childElements.Count - 1; i >= 0; i--)
                {
                    tasks.Add(childElements[i].AnimateOut());
                    await UniTask.Delay((int)(childStaggerDelay * 1000));
                }
                await UniTask.WhenAll(tasks);
            }
            else
            {
                // All at once
                await UniTask.WhenAll(childElements.Select(e => e.AnimateOut()));
            }
        }
        
        /// <summary>
        /// Instantly show panel and all children (no animation)
        /// </summary>
        public void ShowInstant()
        {
            if (!isInitialized)
            {
                Initialize();
            }
            
            gameObject.SetActive(true);
            
            // Set panel visibility instantly
            if (isWorldSpace)
            {
                transform.position = originalWorldPosition;
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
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
            
            // Set all children visible instantly
            foreach (var element in childElements)
            {
                // Unlike Show, every child is forced visible whatever animateChildren is set to.
                element.ShowInstant();
            }
            
            // Enable interaction
            if (canvasGroup != null)
            {
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
        }
        
        /// <summary>
        /// Instantly hide panel and all children (no animation)
        /// </summary>
        public void HideInstant()
        {
            // Disable interaction immediately
            if (canvasGroup != null)
            {
                // HideInstant does not call Initialize; on a panel that was never initialized the
                // child list is empty and canvasGroup is null, so only the deactivation below has
                // any effect.
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
            
            // Hide all children instantly
            foreach (var element in childElements)
            {
                // Children are reset before the panel deactivates, whatever animateChildren is set
                // to.
                element.HideInstant();
            }
            
            // Hide panel instantly
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Refresh child elements list (call if children are added/removed dynamically)
        /// </summary>
        public void RefreshChildren()
        {
            // Repeats the full collection, so newly added elements are sorted by Delay together
            // with the rest.
            CollectChildElements();
        }
    }
}
