/*
 * Attack item that raises the lower of the player's two dice by 2.
 */
using UnityEngine;

namespace Teltevel.Items.Attack
{
    [CreateAssetMenu(fileName = "IronSword", menuName = "Teltevel/Items/Attack/Iron Sword")]
    public class IronSword : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const int DICE_BONUS = 2;

            LogActivation($"Adding +{DICE_BONUS} to the smallest die");

            // On a tie the first die gets the bonus, so 3 and 3 become 5 and 3, while 6 and 2
            // become 6 and 4.
            if (combatData.PlayerDice1 <= combatData.PlayerDice2)
                combatData.PlayerDice1 += DICE_BONUS;
            else
                combatData.PlayerDice2 += DICE_BONUS;
        }

        public override string GetEffectDescription()
        {
            const int DICE_BONUS = 2;
            return $"Adds +{DICE_BONUS} to your smallest die";
        }
    }
}
