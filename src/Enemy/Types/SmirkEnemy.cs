using UnityEngine;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Enemy.Types
{
    /// <summary>
    /// Smirk (Snake) enemy - locks player die if player deals low damage
    /// 50% chance to lock the higher die if damage < 15
    /// </summary>
    [CreateAssetMenu(fileName = "SmirkEnemy", menuName = "Teltevel/Enemies/Smirk")]
    public class SmirkEnemy : BaseEnemy
    {
        /// <summary>
        /// Reads PlayerDamage, so it must run after that value has been calculated for the turn or
        /// it sees a stale value.
        /// </summary>
        public override void ExecuteGimmick(CombatData combatData)
        {
            // Damage of exactly 15 does not allow a lock.
            if (combatData.PlayerDamage >= SMIRK_DAMAGE_THRESHOLD)
            {
                LogGimmick($"Player damage {combatData.PlayerDamage} >= {SMIRK_DAMAGE_THRESHOLD}, no lock");
                return;
            }

            float randomValue = Random.value;
            // On a tie the second die is set to 1; e.g. 3 and 3 becomes 3 and 1.
            if (randomValue <= SMIRK_LOCK_CHANCE)
            {
                // Lock the player's higher die (or the second die if equal)
                if (combatData.PlayerDice1 > combatData.PlayerDice2)
                    combatData.PlayerDice1 = 1; // Lock higher die to 1
                else
                    combatData.PlayerDice2 = 1;

                // The die changes after damage was read, so PlayerDamage reflects the old dice
                // until it is calculated again.
                LogGimmick($"Locked a die! ({randomValue:F2} <= {SMIRK_LOCK_CHANCE})");
            }
            else
            {
                LogGimmick($"Lock failed ({randomValue:F2} > {SMIRK_LOCK_CHANCE})");
            }
        }

        public override string GetGimmickDescription()
        {
            return $"{SMIRK_LOCK_CHANCE * 100}% chance to lock your die if damage < {SMIRK_DAMAGE_THRESHOLD}";
        }
    }
}
