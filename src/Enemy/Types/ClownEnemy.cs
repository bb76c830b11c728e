/*
 * Enemy gimmick asset that rolls once per call and, on success, switches the enemy's damage rule
 * in the shared combat data from multiplying its two dice to adding them. Either way it logs the
 * roll.
 */
using UnityEngine;
using Teltevel.Data;

namespace Teltevel.Enemy.Types
{
    [CreateAssetMenu(fileName = "ClownEnemy", menuName = "Teltevel/Enemies/Clown")]
    public class ClownEnemy : BaseEnemy
    {
        [Header("Clown Gimmick Settings")]
        [SerializeField] private const float ADDITION_CHANCE = 0.5f;

        public override void ExecuteGimmick(Core.CombatData combatData)
        {
            float roll = Random.value;

            // 50% шанс (при первоначальной настройке в игре)
            if (roll <= ADDITION_CHANCE)
            {
                combatData.EnemyDamageIsAddition = true;

                LogGimmick($"Changed damage to ADDITION! ({roll:F2} <= {ADDITION_CHANCE})");
            }
            else
            {
                LogGimmick($"Damage stays MULTIPLICATION ({roll:F2} > {ADDITION_CHANCE})");
            }
        }

        public override string GetGimmickDescription()
        {
            return $"{ADDITION_CHANCE * 100}% chance to change damage from D1 × D2 to D1 + D2";
        }
    }
}
