/*
 * Routes UI button presses and combat outcomes into state changes: each handler prepares the
 * managers it needs and then asks UIManager to switch state. Button methods start the async
 * handlers without awaiting them, while HandleVictory and HandleLose are awaitable for callers
 * elsewhere. A full reset clears shop, inventory and health before spawning the first enemy,
 * whereas moving to the next fight only heals the player and spawns the next enemy.
 */
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Teltevel.Core;
using Teltevel.UI;

namespace Teltevel.Managers
{
    public class GameLoopManager : MonoBehaviour
    {
        public static GameLoopManager Instance { get; private set; }

        [Header("Popup References")]
        [SerializeField] private PanelController optionsPanel;

        private void Awake()
        {
            if (Instance == null) Instance = this;
            else { Destroy(gameObject); return; }
        }

        /// <summary>
        /// Relies on EnemyManager.Instance having been set in its Awake, which Unity runs before
        /// any Start.
        /// </summary>
        private void Start() => EnemyManager.Instance.SpawnFirstEnemy();

        /// <summary>
        /// Both the victory and shop buttons lead to the same shop transition.
        /// </summary>
        public void OnVictoryButtonClicked() => HandleShopTransition().Forget();
        public void OnMenuButtonClicked() => HandleMenuTransition().Forget();
        public void OnReturnToCombatClicked() => HandleNextCombat().Forget();
        public void OnShopButtonClicked() => HandleShopTransition().Forget();
        public void OnPlayButtonClicked() => HandlePlayTransition().Forget();
        public void OnOptionsButtonClicked() => HandleOptionsTransition().Forget();

        public void ExitGame()
        {
            Debug.Log("<color=red>[GameLoop]</color> Exiting application...");
            Application.Quit();
        }

        public async UniTask HandleVictory()
        {
            await UIManager.Instance.TransitionToState(UIState.Victory);
            // Gold comes from the enemy still held as CurrentEnemy, which is the defeated one
            // because the next enemy is only spawned in HandleNextCombat.
            if (EnemyManager.Instance.CurrentEnemy != null) ShopManager.Instance.AddGold(EnemyManager.Instance.CurrentEnemy.goldReward);
        }

        public async UniTask HandleLose() => await UIManager.Instance.TransitionToState(UIState.Lose);

        public async UniTask HandlePlayTransition()
        {
            FullReset();
            await UIManager.Instance.TransitionToState(UIState.Combat);
        }

        public async UniTask HandleRestart()
        {
            FullReset();
            await UIManager.Instance.TransitionToState(UIState.Combat);
        }

        /// <summary>
        /// The first enemy is spawned after ResetHealths so InitializeEnemyHealth overwrites enemy
        /// HP with that enemy's own max.
        /// </summary>
        private void FullReset()
        {
            ShopManager.Instance.ResetShop();
            InventoryManager.Instance.ResetInventory();
            HealthManager.Instance.ResetHealths();
            EnemyManager.Instance.SpawnFirstEnemy();
        }

        public async UniTask HandleOptionsTransition()
        {
            if (optionsPanel != null) await UIManager.Instance.ShowPopup(optionsPanel);
        }

        public async UniTask HandleShopTransition()
        {
            // The shop is refreshed and its particles started before the transition so both are in
            // place when the shop shows; the gold animation waits until the transition completes.
            ShopManager.Instance.RefreshShop();
            ParticleManager.Instance.HandleShopOpened();
            await UIManager.Instance.TransitionToState(UIState.Shop);
            ShopManager.Instance.StartGoldEntryAnimation();
        }

        public async UniTask HandleMenuTransition() => await UIManager.Instance.TransitionToState(UIState.Menu);
        public async UniTask HandleNextCombat()
        {
            // Only the player is healed; the enemy's HP is set by the spawn that follows.
            HealthManager.Instance.FullHeal(CombatantType.Player);
            EnemyManager.Instance.SpawnNextEnemy();
            await UIManager.Instance.TransitionToState(UIState.Combat);
        }
    }
}
