using UnityEngine;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Linq;
using Teltevel.UI;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    /// <summary>
    /// Singleton that switches non-popup panels between UIState values, with at most one transition
    /// running at a time, and picks the music for each state.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        public static UIManager Instance { get; private set; }

        // --- НАСТРОЙКИ ---
        [SerializeField] private UIState initialState;

        [Header("Settings")]
        [SerializeField] private float defaultTransitionDuration = DEFAULT_UI_TRANSITION_DURATION;
        [SerializeField] private bool animateInitialState = true;

        [Header("Debug")]
        [SerializeField] private bool logTransitions = true;

        // --- РАНТАЙМ ДАННЫЕ ---

        private bool isTransitioning;

        // Все найденные панели
        private List<PanelController> allPanels = new List<PanelController>();

        // Список панелей, которые СЕЙЧАС видны (Source of Truth для UI)
        private HashSet<PanelController> activePanels = new HashSet<PanelController>();

        public UIState CurrentState { get; private set; }

        private void Awake()
        {
            // Unlike ShopManager, a duplicate is destroyed here and the assignment below still
            // runs on it.
            if (Instance == null) Instance = this;
            else Destroy(gameObject);

            // [ВАЖНО] НЕ устанавливаем CurrentState в Hub здесь, 
            // иначе Start() подумает, что мы "уже в Hub" и не анимирует его.
            CurrentState = initialState;
        }

        /// <summary>
        /// Panels are collected in Start, not Awake, so panels set up in their own Awake are found.
        /// </summary>
        private void Start()
        {
            // 1. Находим все панели на сцене автоматически
            CollectAllPanels();

            // 2. Устанавливаем начальное состояние
            SetInitialState().Forget();
        }

        // --- ИНИЦИАЛИЗАЦИЯ ---

        private void CollectAllPanels()
        {
            // Ищем даже выключенные объекты
            allPanels = FindObjectsByType<PanelController>(FindObjectsInactive.Include, FindObjectsSortMode.None).ToList();

            // Panels created after this call are not known until RefreshPanels runs.
            if (logTransitions)
                Debug.Log($"<color=cyan>[UIManager]</color> Found {allPanels.Count} panels");
        }

        /// <summary>
        /// Every panel is hidden first, so states set in the editor cannot leak into the start
        /// screen.
        /// </summary>
        private async UniTask SetInitialState()
        {
            // Transitions wait out the initial panels, which are not in activePanels until shown.
            isTransitioning = true;
            // 1. Сначала мгновенно прячем всё, чтобы сбросить состояние
            foreach (var panel in allPanels)
            {
                panel.HideInstant();
            }

            // 2. Получаем список панелей для начального состояния, которые НЕ попапы
            var panelsToInit = allPanels.Where(p => !p.IsPopup && p.ShouldBeActiveIn(CurrentState)).ToList();

            // Both branches record shown panels in activePanels; later transitions rely on that
            // set.
            if (animateInitialState)
            {
                // 3. Анимированное появление
                if (panelsToInit.Count > 0)
                {
                    // Показываем панели параллельно
                    await UniTask.WhenAll(panelsToInit.Select(p => ShowPanelInternal(p, defaultTransitionDuration)));
                }
            }
            else
            {
                // Мгновенное появление (если нужно без анимации)
                foreach (var panel in panelsToInit)
                {
                    panel.ShowInstant();
                    activePanels.Add(panel);
                }
            }
            isTransitioning = false;

            // Музыка
            PlayMusicForState(CurrentState);
        }


        // --- ПЕРЕКЛЮЧЕНИЕ СОСТОЯНИЙ ---

        public async UniTask TransitionToState(UIState newState, float? customDuration = null)
        {
            // 1. ГЛАВНАЯ ЗАЩИТА: Если он уже переключается, любой вызов кнопок игнорируется
            if (isTransitioning)
            {
                // The call is dropped, not queued, so a state requested during a transition is
                // lost.
                return;
            }

            // 2. Если мы уже в этом состоянии — ничего не делаем
            if (newState == CurrentState)
            {
                // Returning here keeps the current panels and music untouched.
                return;
            }

            // Ставим замок
            isTransitioning = true;

            // Hiding and showing each take this duration, so a transition lasts about twice as
            // long, e.g. 1s at the default 0.5.
            float duration = customDuration ?? defaultTransitionDuration;

            if (logTransitions)
            {
                Debug.Log($"<color=cyan>[UIManager]</color> {CurrentState} -> {newState}");
            }

            // --- РАБОТАЕМ ТОЛЬКО С АКТИВНЫМИ ---

            // Кого ДОЛЖНО быть в новом состоянии (только Active)
            var targetPanels = allPanels
                .Where(p => !p.IsPopup && p.ShouldBeActiveIn(newState))
                .ToList();

            // Кого нужно ПРЯТАТЬ:
            // Берем ИМЕННО ТЕХ, кто сейчас реально видим (в списке activePanels).
            // Это исключает проблему, когда попап "не виден", но состояние его ждет.
            var toHide = activePanels
                .Where(p => p != null && !p.IsPopup && !targetPanels.Contains(p))
                .ToList();

            // Кого нужно ПОКАЗАТЬ: Тех из цели, кто еще не видим
            var toShow = targetPanels
                .Where(p => p != null && !activePanels.Contains(p))
                .ToList();

            // Only non-popup panels are in these lists; open popups survive a state change.
            if (logTransitions)
            {
                foreach (var p in toHide) Debug.Log($"  - Hiding: {p.name}");
                foreach (var p in toShow) Debug.Log($"  + Showing: {p.name}");
            }

            // Скрываем
            if (toHide.Count > 0)
            {
                // Every hide finishes before any show starts, so outgoing and incoming panels
                // never overlap.
                await UniTask.WhenAll(toHide.Select(p => HidePanelInternal(p, duration)));
            }

            // Показываем
            if (toShow.Count > 0)
            {
                await UniTask.WhenAll(toShow.Select(p => ShowPanelInternal(p, duration)));
            }

            // 3. Фиксируем новое состояние
            CurrentState = newState;

            // 4. Снимаем замок
            isTransitioning = false;

            // CurrentState is updated only after the animations, so during a transition it still
            // holds the old state.
            PlayMusicForState(newState);
        }

        // --- УПРАВЛЕНИЕ ПОПАПАМИ ---

        public async UniTask ShowPopup(PanelController panel, float? duration = null)
        {
            // Popups skip the transition lock and state checks, so they can open during a
            // transition.
            if (panel == null) return;

            // Просто выполняем анимацию. HashSet сам обработает дубликаты.
            await ShowPanelInternal(panel, duration ?? defaultTransitionDuration);
        }

        public async UniTask HidePopup(PanelController panel, float? duration = null)
        {
            if (panel == null) return;

            await HidePanelInternal(panel, duration ?? defaultTransitionDuration);
        }

        // Обертки
        public async UniTask ShowPanel(PanelController panel, float? duration = null) => await ShowPopup(panel, duration);
        /// <summary>
        /// ShowPanel and HidePanel do exactly the same as the popup methods, for any panel.
        /// </summary>
        public async UniTask HidePanel(PanelController panel, float? duration = null) => await HidePopup(panel, duration);

        // --- ПРИВАТНЫЙ МЕТОД ПОКАЗА ---
        private async UniTask ShowPanelInternal(PanelController panel, float duration)
        {
            // The panel is added to activePanels only after its animation completes, so
            // IsPanelActive is false while it is fading in.
            await panel.Show(duration);
            activePanels.Add(panel);
        }

        // --- ПРИВАТНЫЙ МЕТОД СКРЫТИЯ ---
        private async UniTask HidePanelInternal(PanelController panel, float duration)
        {
            await panel.Hide(duration);
            // Likewise, the panel stays in activePanels until its hide animation ends.
            activePanels.Remove(panel);
        }

        // --- УТИЛИТЫ ---


        public PanelController GetPopup(string panelName)
        {
            // Matches on the GameObject name and popups only; returns null when nothing matches.
            return allPanels.FirstOrDefault(p => p.IsPopup && p.name == panelName);
        }

        public bool IsPanelActive(PanelController panel)
        {
            return activePanels.Contains(panel);
        }

        public IReadOnlyCollection<PanelController> GetActivePanels()
        {
            // Returns the live set, so its contents change as panels are shown and hidden.
            return activePanels;
        }

        // Обновление списка панелей
        public void RefreshPanels()
        {
            CollectAllPanels();
        }

        // --- МУЗЫКА ---
        private void PlayMusicForState(UIState state)
        {
            // Skips the music quietly if there is no AudioManager, such as when a scene is tested
            // alone.
            if (AudioManager.Instance == null) return;

            if (state == UIState.Combat)
                AudioManager.Instance.PlayMusic(MusicType.BattleTheme);
            else
                AudioManager.Instance.PlayMusic(MusicType.Adventure);
        }
    }
}
