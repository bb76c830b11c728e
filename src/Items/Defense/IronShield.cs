/*
 * Defense item that sets the player's incoming damage cap in the combat data to 20.
 */
using UnityEngine;

namespace Teltevel.Items.Defense
{
    [CreateAssetMenu(fileName = "IronShield", menuName = "Teltevel/Items/Defense/Iron Shield")]
    public class IronShield : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const float DAMAGE_CAP = 20f;

            LogActivation($"Capping incoming damage at {DAMAGE_CAP}");
            // This is an assignment, not a minimum, so a cap already set to 15 is overwritten to
            // 20 by this call.
            combatData.PlayerDamageCap = DAMAGE_CAP;
        }

        public override string GetEffectDescription()
        {
            const float DAMAGE_CAP = 20f;
            return $"Caps incoming damage at {DAMAGE_CAP}";
        }
    }
}
