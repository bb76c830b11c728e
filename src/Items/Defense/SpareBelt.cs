/*
 * Defense item that, unlike the others, writes nothing to the combat data. It asks the health
 * manager to scale the player's maximum HP by 1.25.
 */
using UnityEngine;
using Teltevel.Managers;
using Teltevel.Core;

namespace Teltevel.Items.Defense
{
    [CreateAssetMenu(fileName = "SpareBelt", menuName = "Teltevel/Items/Defense/Spare Belt")]
    public class SpareBelt : BaseItem
    {
        public override void ApplyEffect(CombatData combatData)
        {
            const float HP_MULTIPLIER = 1.25f;

            LogActivation($"Permanently increasing Max HP by {(HP_MULTIPLIER - 1) * 100}%");
            // HealthManager.Instance is dereferenced directly, so it must exist when this runs.
            // The text shows (1.25 − 1) × 100 = 25%.
            HealthManager.Instance.UpdateMaxHP(CombatantType.Player, HP_MULTIPLIER);
        }

        public override string GetEffectDescription()
        {
            const float HP_MULTIPLIER = 1.25f;
            return $"Permanently increases Max HP by {(HP_MULTIPLIER - 1) * 100}%";
        }
    }
}
