/*
 * Runs one combat turn per roll-button press as an async sequence over a single CombatData. Both
 * sides roll at once, enemy gimmicks and active items adjust the data, and damage is recomputed. A
 * single reroll may replace losing player dice, then the cap and reflection are applied, the
 * result texts animate, health changes land and the texts reset. A final death check starts the
 * loss or victory flow. isCombatBusy gates presses for the length of the turn, and OnCombatStarted
 * and OnCombatEnded are raised through GameEvents.
 */
using UnityEngine;
using Teltevel.Core;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class CombatManager : MonoBehaviour
    {
        public static CombatManager Instance { get; private set; }

        /// <summary>
        /// True from the start of ExecuteTurnSequence to its last line; presses made while it is
        /// set are ignored.
        /// </summary>
        private bool isCombatBusy;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }

            Destroy(gameObject);
        }

        public void OnRollButtonPressed()
        {
            if (isCombatBusy) return;
            // Forget lets the button handler return at once while the turn runs over many frames.
            ExecuteTurnSequence().Forget();
        }

        private async UniTaskVoid ExecuteTurnSequence()
        {
            isCombatBusy = true;
            // Raised on every turn, while OnCombatEnded is raised only when a turn ends with a
            // death, so the two events are not paired one to one.
            GameEvents.OnCombatStarted?.Invoke();

            // 1. Dice Rolling
            var combatData = await RollDicesAsync();

            // 2. Trigger Enemy & Item Effects
            // Smirk reads PlayerDamage, so the rolled dice's damage is worked out before gimmicks.
            combatData.CalculateBaseDamage();
            await EnemyManager.Instance.ExecuteGimmicks(combatData);
            // Gimmicks and items run before the damage is calculated again, so they change dice and
            // flags on the combat data rather than the final damage.
            await InventoryManager.Instance.ExecuteActiveItems(combatData);

            // 3. Calculate Base Damage
            combatData.CalculateBaseDamage();

            // 4. Reroll Logic
            await HandleRerollLogic(combatData);

            // 5. Apply Modifiers (Reflection/Caps)
            float reflectedDamage = ApplyCombatModifiers(combatData);

            // 6. UI Updates
            await UpdateCombatUI(combatData);

            // 7. Resolve Damage & Effects
            await ApplyDamageAndEffects(combatData, reflectedDamage);

            // 8. State Cleanup
            await CleanupTurn();

            // 9. Check Game Over
            CheckGameOver();

            // Cleared right after CheckGameOver starts the win or loss flow without awaiting it,
            // so the flag covers only the turn itself.
            isCombatBusy = false;
        }

        // --- Helper Methods ---

        private async UniTask<CombatData> RollDicesAsync()
        {
            // Both dice animations run at the same time, and the tuple deconstructs the two
            // results of WhenAll.
            var (playerRoll, enemyRoll) = await UniTask.WhenAll(
                DiceManager.Instance.RollDice(CombatantType.Player),
                DiceManager.Instance.RollDice(CombatantType.Enemy)
            );

            // The constructor takes the player's two dice, then the enemy's two.
            return new CombatData(playerRoll.val1, playerRoll.val2, enemyRoll.val1, enemyRoll.val2);
        }

        private async UniTask HandleRerollLogic(CombatData combatData)
        {
            // A reroll happens only while the charge remains and the player is strictly behind;
            // for example, 12 against 12 keeps the roll.
            if (!combatData.PlayerRerollAvailable || combatData.PlayerDamage >= combatData.EnemyDamage)
                return;

            // The charge is spent before the roll, and the new dice replace the old ones even when
            // they are worse.
            combatData.PlayerRerollAvailable = false; // Consume charge
            var reroll = await DiceManager.Instance.RollDice(CombatantType.Player);
            
            combatData.PlayerDice1 = reroll.val1;
            combatData.PlayerDice2 = reroll.val2;
            // Only the base damage is recomputed for the new dice; gimmicks and items are not run
            // again.
            combatData.CalculateBaseDamage();
        }

        private float ApplyCombatModifiers(CombatData combatData)
        {
            // 1. Damage Cap
            if (combatData.PlayerDamageCap > 0 && combatData.EnemyDamage > combatData.PlayerDamageCap)
            {
                combatData.EnemyDamage = combatData.PlayerDamageCap;
            }

            // 2. Damage Reflection
            float reflectedPortion = 0f;
            // Runs after the cap, so the threshold and the percentage use the capped enemy damage.
            if (combatData.PlayerReflectionActive && combatData.EnemyDamage >= BROKEN_MIRROR_DAMAGE_THRESHOLD)
            {
                // The reflected portion does not lower the damage the player takes; it is added to
                // the damage dealt to the enemy.
                reflectedPortion = combatData.EnemyDamage * BROKEN_MIRROR_REFLECTION_PERCENT;
            }

            return reflectedPortion;
        }

        private async UniTask UpdateCombatUI(CombatData combatData)
        {
            // Updates happen in parallel (visual only)
            await UniTask.WhenAll(
                DiceManager.Instance.UpdateResultText(CombatantType.Player, (int)combatData.PlayerDamage),
                DiceManager.Instance.UpdateResultText(CombatantType.Enemy, (int)combatData.EnemyDamage)
            );

            await UniTask.Delay((int)COMBAT_UI_UPDATE_DELAY_MS); // "Punch" moment to let numbers land
        }

        private async UniTask ApplyDamageAndEffects(CombatData combatData, float reflectedDamage)
        {
            // 1. Player Damage plus Reflected Damage
            float totalToEnemy = combatData.PlayerDamage + reflectedDamage;
            // With zero total, neither the enemy damage nor the hit animation is triggered.
            if (totalToEnemy > 0)
            {
                HealthManager.Instance.TakeDamage(CombatantType.Enemy, totalToEnemy);
                // Pass damage to animation system
                EnemyAnimationManager.Instance.AnimateHit(totalToEnemy).Forget();
            }

            // 2. Standard Damage
            HealthManager.Instance.TakeDamage(CombatantType.Player, combatData.EnemyDamage);

            // 3. Lifesteal
            if (combatData.PlayerLifestealActive && combatData.PlayerDamage >= VAMPIRE_TOOTH_DAMAGE_THRESHOLD)
            {
                float healAmount = combatData.PlayerDamage * VAMPIRE_TOOTH_LIFESTEAL_PERCENT;
                HealthManager.Instance.Heal(CombatantType.Player, healAmount);
            }
        }

        private async UniTask CleanupTurn()
        {
            await DiceManager.Instance.ResetDiceTexts();
            await UniTask.Delay((int)COMBAT_CLEANUP_DELAY_MS);
        }

        private void CheckGameOver()
        {
            bool isPlayerDead = !HealthManager.Instance.IsPlayerAlive();
            bool isEnemyDead = !HealthManager.Instance.IsEnemyAlive();

            // If both sides die in the same turn, the player branch runs first, so it counts as a
            // loss.
            if (isPlayerDead || isEnemyDead)
            {
                if (isPlayerDead)
                {
                    Debug.Log("Oyuncu Kaybetti!");
                    GameLoopManager.Instance.HandleLose().Forget();
                }
                else
                {
                    Debug.Log("Düşman Yenildi!");
                    HandleVictoryFlow().Forget();
                }

                // Raised right after the win or loss flow is started, before its animations
                // finish.
                GameEvents.OnCombatEnded?.Invoke();
            }
        }

        private async UniTaskVoid HandleVictoryFlow()
        {
            // The death animation finishes before the victory handling begins.
            await EnemyManager.Instance.AnimateEnemyDeath();
            await GameLoopManager.Instance.HandleVictory();
        }
    }
}
