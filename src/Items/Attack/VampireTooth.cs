/*
 * Attack item that turns on the player's lifesteal flag in the combat data. The 20-damage
 * threshold and 25% rate appear only in its log and description text.
 */
using UnityEngine;

using Teltevel.Data;

namespace Teltevel.Items.Attack
{
    [CreateAssetMenu(fileName = "VampireTooth", menuName = "Teltevel/Items/Attack/Vampire Tooth")]
    public class VampireTooth : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const float TRIGGER_DAMAGE = 20f;

            LogActivation($"Lifesteal enabled for damage {TRIGGER_DAMAGE}+");
            // Set on every call; no damage value is checked in this method.
            combatData.PlayerLifestealActive = true;
        }

        public override string GetEffectDescription()
        {
            const float LIFESTEAL = 0.25f;
            const float TRIGGER_DAMAGE = 20f;
            return $"{LIFESTEAL * 100}% lifesteal on {TRIGGER_DAMAGE}+ damage";
        }
    }
}
