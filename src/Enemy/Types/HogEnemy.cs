/*
 * Enemy gimmick asset that rolls once per call against a 30% chance and logs whether it attempts
 * to eat an item. The call leaves the combat data unchanged.
 */
using UnityEngine;
using Teltevel.Data;
using Teltevel.Managers;

namespace Teltevel.Enemy.Types
{
    [CreateAssetMenu(fileName = "HogEnemy", menuName = "Teltevel/Enemies/Hog")]
    public class HogEnemy : BaseEnemy
    {
        [Header("Hog Gimmick Settings")]
        [SerializeField] private const float EAT_CHANCE = 0.3f; // 30% (Пока что сделал процентнаж при первоначальной настройке в игре)

        public override void ExecuteGimmick(Core.CombatData combatData)
        {
            // 30% шанс попытки съесть предмет
            float roll = Random.value;
            // Random.value includes both ends, so a roll of exactly 0.3 counts as success. For
            // example, 0.12 logs an attempt and 0.74 logs a failure.
            if (roll <= EAT_CHANCE)
            {
                LogGimmick($"Attempting to eat an item! ({roll:F2} <= {EAT_CHANCE})");
            }
            else
            {
                LogGimmick($"Failed to eat item ({roll:F2} > {EAT_CHANCE})");
            }
        }

        public override string GetGimmickDescription()
        {
            return $"{EAT_CHANCE * 100}% chance to eat (remove) one of your active items";
        }
    }
}
