/*
 * Runs the enemy side of combat: it walks a serialized list of enemy data, spawns each enemy by
 * resetting its sprite, animations and health, and swaps the sprite as health falls through phase
 * thresholds. Spawning feeds HealthManager and raises OnEnemySpawned; phase changes come back from
 * HealthManager through OnHealthChanged and go out again as OnPhaseChanged. Boss info is pushed to
 * the info panel on spawn and whenever OnRequestBossInfo is raised.
 */
using UnityEngine;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Teltevel.Data;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class EnemyManager : MonoBehaviour
    {
        public static EnemyManager Instance { get; private set; }

        [Header("References")]
        [SerializeField] private SpriteRenderer enemyRenderer;
        [SerializeField] private Transform mainCamera;

        public EnemyData CurrentEnemy { get; private set; }

        [Header("Enemy Queue")]
        [SerializeField] private List<EnemyData> enemyList;
        /// <summary>
        /// Position in enemyList of the enemy now shown; SpawnNextEnemy advances it with
        /// wrap-around.
        /// </summary>
        private int currentEnemyIndex = 0;
        /// <summary>
        /// Highest phase reached by the current enemy; it only rises until SpawnEnemy sets it back
        /// to 0, so healing above a threshold never reverts the sprite.
        /// </summary>
        private int lastTriggeredPhase = 0;

        private void Awake()
        {
            if (Instance == null) Instance = this;
            else Destroy(gameObject);
            GameEvents.OnHealthChanged += HandleHealthChanged;
            GameEvents.OnRequestBossInfo += ShowBossInfo;
        }

        private void OnDestroy()
        {
            GameEvents.OnHealthChanged -= HandleHealthChanged;
            GameEvents.OnRequestBossInfo -= ShowBossInfo;
        }

        private void ShowBossInfo()
        {
            if (CurrentEnemy != null) GameEvents.OnInfoUpdate?.Invoke(CurrentEnemy.enemyName, CurrentEnemy.description);
        }

        /// <summary>
        /// Player health events are ignored. The deepest phase is tested first, so one large hit
        /// can go straight from phase 0 to 3 and only phase 3's sprite and event fire; phases 1 and
        /// 2 are then skipped because lastTriggeredPhase is already above them.
        /// </summary>
        private void HandleHealthChanged(CombatantType side, float currentHP, float maxHP)
        {
            if (side != CombatantType.Enemy || CurrentEnemy == null) return;
            // Ratio of current to max, e.g. 30 of 120 HP gives 0.25.
            float percentage = currentHP / maxHP;
            if (percentage <= ENEMY_PHASE_3_THRESHOLD && lastTriggeredPhase < 3) { lastTriggeredPhase = 3; UpdateSprite(3); }
            else if (percentage <= ENEMY_PHASE_2_THRESHOLD && lastTriggeredPhase < 2) { lastTriggeredPhase = 2; UpdateSprite(2); }
            else if (percentage <= ENEMY_PHASE_1_THRESHOLD && lastTriggeredPhase < 1) { lastTriggeredPhase = 1; UpdateSprite(1); }
        }

        private void UpdateSprite(int phase)
        {
            // A phase whose sprite is unset yields null, and then neither the animation nor
            // OnPhaseChanged runs, though lastTriggeredPhase has already moved on.
            Sprite nextSprite = phase switch { 1 => CurrentEnemy.enemyPhase1Sprite, 2 => CurrentEnemy.enemyPhase2Sprite, 3 => CurrentEnemy.enemyPhase3Sprite, _ => null };
            if (nextSprite != null && enemyRenderer != null)
            {
                enemyRenderer.sprite = nextSprite;
                EnemyAnimationManager.Instance.AnimatePhaseChange(phase);
                GameEvents.OnPhaseChanged?.Invoke(phase);
            }
        }

        /// <summary>
        /// With an empty or unassigned list nothing spawns and CurrentEnemy keeps its previous
        /// value.
        /// </summary>
        public void SpawnFirstEnemy()
        {
            currentEnemyIndex = 0;
            if (enemyList != null && enemyList.Count > 0) SpawnEnemy(enemyList[currentEnemyIndex]);
        }

        public void SpawnNextEnemy()
        {
            if (enemyList == null || enemyList.Count == 0) return;
            // Wraps to the start, e.g. with 3 enemies index 2 becomes (2 + 1) % 3 = 0, so the
            // queue loops forever.
            currentEnemyIndex = (currentEnemyIndex + 1) % enemyList.Count;
            SpawnEnemy(enemyList[currentEnemyIndex]);
        }

        /// <summary>
        /// data must be non-null, as its fields are read unguarded. Phase tracking is reset before
        /// health is set so the new enemy starts from its base sprite.
        /// </summary>
        public void SpawnEnemy(EnemyData data)
        {
            CurrentEnemy = data;
            lastTriggeredPhase = 0;

            if (enemyRenderer != null)
            {
                enemyRenderer.sprite = data.enemySprite;
                // Scale and color are forced back each spawn, undoing whatever the previous
                // enemy's death animation left behind.
                enemyRenderer.transform.localScale = Vector3.one * 10f;
                enemyRenderer.color = Color.white;
                EnemyAnimationManager.Instance.Initialize(enemyRenderer, mainCamera);
                // Not awaited, so idle animation starts right away alongside the spawn animation.
                EnemyAnimationManager.Instance.PlaySpawnAnimation().Forget();
                EnemyAnimationManager.Instance.StartIdleAnimation();
            }

            // Sets enemy max and current HP to the new enemy's value without raising
            // OnHealthChanged, so no phase check runs at spawn.
            HealthManager.Instance.InitializeEnemyHealth(data.maxHP);
            ShowBossInfo();
            GameEvents.OnEnemySpawned?.Invoke(data);
            Debug.Log($"<color=red>[Enemy]</color> Spawned: {data.enemyName}");
        }

        public async UniTask AnimateEnemyDeath() => await EnemyAnimationManager.Instance.AnimateDeath();

        public async UniTask ExecuteGimmicks(CombatData combatData)
        {
            if (CurrentEnemy == null) { Debug.LogWarning("<color=red>[EnemyManager]</color> No current enemy for gimmick execution"); return; }
            if (CurrentEnemy.enemyBehavior != null)
            {
                CurrentEnemy.enemyBehavior.ExecuteGimmick(combatData);
                // The 200 ms pause happens only when the enemy has a behavior; otherwise the
                // method returns at once.
                await UniTask.Delay(200);
            }
        }
    }
}
