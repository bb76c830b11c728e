/*
 * Implements the Oni gimmick as a BaseEnemy ScriptableObject. It reads the enemy's HP fraction
 * from the HealthManager singleton, and only below ONI_HP_THRESHOLD does it roll against
 * ONI_RAGE_CHANCE. A successful roll adds ONI_DICE_BONUS to both enemy dice in the shared
 * CombatData, and each branch reports its outcome through LogGimmick.
 */
using UnityEngine;
using Teltevel.Core;
using Teltevel.Managers;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Enemy.Types
{
    /// <summary>
    /// Oni enemy - enrages gaining +2 on both dice when below 50% HP
    /// 60% chance to enrage when HP < 50%
    /// </summary>
    [CreateAssetMenu(fileName = "OniEnemy", menuName = "Teltevel/Enemies/Oni")]
    public class OniEnemy : BaseEnemy
    {
        public override void ExecuteGimmick(CombatData combatData)
        {
            // Check enemy HP from HealthManager (authoritative source)
            float enemyHPPercent = HealthManager.Instance.GetEnemyHPPercentage();

            if (enemyHPPercent >= ONI_HP_THRESHOLD)
            {
                LogGimmick($"HP {enemyHPPercent * 100:F0}% >= {ONI_HP_THRESHOLD * 100}%, not enraged");
                return;
            }

            float randomValue = Random.value;
            // Random.value lies between 0 and 1 inclusive, so a roll of 0.42 enrages and a roll of
            // 0.75 does not.
            if (randomValue <= ONI_RAGE_CHANCE)
            {
                //Enrage! Boost both dice
                combatData.EnemyDice1 += ONI_DICE_BONUS;
                combatData.EnemyDice2 += ONI_DICE_BONUS;
                LogGimmick($"RAGE! +{ONI_DICE_BONUS} to both dice ({randomValue:F2} <= {ONI_RAGE_CHANCE})");
            }
            else
            {
                LogGimmick($"Rage failed ({randomValue:F2} > {ONI_RAGE_CHANCE})");
            }
        }

        public override string GetGimmickDescription()
        {
            return $"When HP < {ONI_HP_THRESHOLD * 100}%: {ONI_RAGE_CHANCE * 100}% chance to add +{ONI_DICE_BONUS} to both dice";
        }
    }
}
