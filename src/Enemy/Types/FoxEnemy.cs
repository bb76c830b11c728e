/*
 * Enemy gimmick asset that, on a 25% roll per call, exchanges the player's two dice values in the
 * shared combat data and logs either outcome.
 */
using UnityEngine;
using Teltevel.Data;

namespace Teltevel.Enemy.Types
{
    [CreateAssetMenu(fileName = "FoxEnemy", menuName = "Teltevel/Enemies/Fox")]
    public class FoxEnemy : BaseEnemy
    {
        [Header("Fox Gimmick Settings")]
        [SerializeField] private const float SWAP_CHANCE = 0.25f; // 25% (Пока что сделал процентнаж при первоначальной настройке в игре)

        public override void ExecuteGimmick(Core.CombatData combatData)
        {
            // 25% шанс
            float roll = Random.value;
            // The comparison is inclusive, so a roll of exactly 0.25 still swaps and 0.26 does
            // not.
            if (roll <= SWAP_CHANCE)
            {
                (combatData.PlayerDice2, combatData.PlayerDice1) = (combatData.PlayerDice1, combatData.PlayerDice2);
                LogGimmick($"Swapped your dice! ({roll:F2} <= {SWAP_CHANCE})");
            }
            else
            {
                LogGimmick($"Swap failed ({roll:F2} > {SWAP_CHANCE})");
            }
        }

        public override string GetGimmickDescription()
        {
            return $"{SWAP_CHANCE * 100}% chance to swap your dice values";
        }
    }
}
