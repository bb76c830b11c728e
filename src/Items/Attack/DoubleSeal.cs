/*
 * Attack item that adds a flat 10 to the player's damage bonus when both dice show the same value.
 */
using UnityEngine;

namespace Teltevel.Items.Attack
{
    [CreateAssetMenu(fileName = "DoubleSeal", menuName = "Teltevel/Items/Attack/Double Seal")]
    public class DoubleSeal : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const int BONUS_DAMAGE = 10;

            LogActivation("Checking for doubles...");

            // Reads the dice as they stand at call time, so 4 and 4 add 10 while 4 and 5 add
            // nothing. The bonus is added to, not assigned, so it stacks with other bonuses.
            if (combatData.PlayerDice1 == combatData.PlayerDice2)
            {
                LogActivation($"Doubles detected! Adding +{BONUS_DAMAGE} damage");
                combatData.PlayerDamageBonus += BONUS_DAMAGE;
            }
        }

        public override string GetEffectDescription()
        {
            const int BONUS_DAMAGE = 10;
            return $"+{BONUS_DAMAGE} damage when rolling doubles";
        }
    }
}
