/*
 * Luck item that doubles the player's damage multiplier when both dice match.
 */
using UnityEngine;

namespace Teltevel.Items.Luck
{
    [CreateAssetMenu(fileName = "TrickDie", menuName = "Teltevel/Items/Luck/Trick Die")]
    public class TrickDie : BaseItem
    {
        public override void ApplyEffect(Core.CombatData combatData)
        {
            const float MULTIPLIER = 2f;

            LogActivation("Checking for doubles...");

            if (combatData.PlayerDice1 == combatData.PlayerDice2)
            {
                LogActivation($"Doubles detected! Damage Multiplier x{MULTIPLIER} applied");
                // Multiplies rather than assigns, so effects stack: a multiplier of 1.5 becomes 3,
                // and a second call on the same doubles makes it 6.
                combatData.PlayerDamageMultiplier *= MULTIPLIER;
            }
        }

        public override string GetEffectDescription()
        {
            const float MULTIPLIER = 2f;
            return $"x{MULTIPLIER} damage when rolling doubles";
        }
    }
}
