/*
 * Luck item that adds a flat 20 to the player's damage bonus when the two dice sum to exactly 7.
 */
using UnityEngine;

namespace Teltevel.Items.Luck
{
    [CreateAssetMenu(fileName = "SevenCalamity", menuName = "Teltevel/Items/Luck/Seven Calamity")]
    public class SevenCalamity : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const int MAGIC_NUMBER = 7;
            const int BONUS_DAMAGE = 20;

            LogActivation($"Checking for sum of {MAGIC_NUMBER}...");

            // Uses the dice as they are at call time, so earlier changes count. 3 and 4 give +20,
            // but after a +2 on the 3 they sum to 9 and give nothing.
            if (combatData.PlayerDice1 + combatData.PlayerDice2 == MAGIC_NUMBER)
            {
                LogActivation($"Sum is {MAGIC_NUMBER}! Adding +{BONUS_DAMAGE} damage");
                combatData.PlayerDamageBonus += BONUS_DAMAGE;
            }
        }

        public override string GetEffectDescription()
        {
            const int MAGIC_NUMBER = 7;
            const int BONUS_DAMAGE = 20;
            return $"+{BONUS_DAMAGE} damage when dice sum equals {MAGIC_NUMBER}";
        }
    }
}
