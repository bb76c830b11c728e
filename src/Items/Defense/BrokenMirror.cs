/*
 * Defense item that turns on the player's reflection flag in the combat data. The 30-damage
 * threshold and 50% share appear only in its log and description text.
 */
using UnityEngine;

namespace Teltevel.Items.Defense
{
    [CreateAssetMenu(fileName = "BrokenMirror", menuName = "Teltevel/Items/Defense/Broken Mirror")]
    public class BrokenMirror : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const float TRIGGER_DAMAGE = 30f;

            LogActivation($"Reflection enabled for opponent damage {TRIGGER_DAMAGE}+");
            // Set unconditionally on each call; this method checks no damage value.
            combatData.PlayerReflectionActive = true;
        }

        public override string GetEffectDescription()
        {
            const float REFLECTION_PERCENT = 0.5f;
            const float TRIGGER_DAMAGE = 30f;
            return $"Reflects {REFLECTION_PERCENT * 100}% of {TRIGGER_DAMAGE}+ damage";
        }
    }
}
