/*
 * Luck item that only marks a reroll as available in the combat data. The comparison with the
 * enemy's damage is not made here.
 */
using UnityEngine;

namespace Teltevel.Items.Luck
{
    [CreateAssetMenu(fileName = "AgainAndAgain", menuName = "Teltevel/Items/Luck/Again and Again")]
    public class AgainAndAgain : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            LogActivation($"Reroll enabled if damage is lower than enemy");
            // Set on every call, whatever the dice show.
            combatData.PlayerRerollAvailable = true;
        }

        public override string GetEffectDescription()
        {
            return $"Reroll your dice if your damage is lower than enemy's";
        }
    }
}
