/*
 * Applies an item to a combat round's CombatData. An item with a behavior object delegates to it;
 * otherwise a switch on its effect type changes dice values, damage bonus or multiplier, sets
 * flags for other combat code to read, or permanently scales the player's max HP. Applying the
 * same item more than once stacks additive bonuses and multipliers.
 */
using UnityEngine;
using Teltevel.Data;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public static class ItemEffectProcessor
    {
        public static void ProcessEffect(ItemData data, CombatData combatData)
        {
            if (data == null) { Debug.LogWarning("<color=cyan>[ItemEffectProcessor]</color> Null ItemData provided"); return; }
            // A behavior takes precedence over effectType, which is then ignored.
            if (data.itemBehavior != null) { data.itemBehavior.ApplyEffect(combatData); return; }
            
            Debug.LogWarning($"<color=cyan>[ItemEffectProcessor]</color> {data.itemName} has no itemBehavior, using legacy system");
            ProcessEffectLegacy(data, combatData);
        }

        private static void ProcessEffectLegacy(ItemData data, CombatData combatData)
        {
            // Local bonuses for the legacy Double Seal and Seven Calamity effects; applying either
            // twice adds its bonus twice.
            const float DOUBLE_BONUS = 10f, SUM7_BONUS = 20f;
            switch (data.effectType)
            {
                case ItemEffectType.IronSword:
                    Debug.Log("<color=cyan>[Item]</color> Iron Sword activated: Adding bonus to smallest die.");
                    // Raises the smaller die; a tie goes to die 1, e.g. dice 3 and 5 give die 1
                    // the bonus, while 4 and 4 also give it to die 1.
                    if (combatData.PlayerDice1 <= combatData.PlayerDice2) combatData.PlayerDice1 += IRON_SWORD_BONUS;
                    else combatData.PlayerDice2 += IRON_SWORD_BONUS;
                    break;
                case ItemEffectType.VampireTooth:
                    Debug.Log("<color=cyan>[Item]</color> Vampire Tooth activated: Lifesteal enabled.");
                    // Only sets a flag; the lifesteal itself is left to whatever reads CombatData.
                    combatData.PlayerLifestealActive = true;
                    break;
                case ItemEffectType.DoubleSeal:
                    Debug.Log("<color=cyan>[Item]</color> Double Seal activated: Checking for doubles...");
                    // Additive bonus, only when both dice show the same value.
                    if (combatData.PlayerDice1 == combatData.PlayerDice2) { Debug.Log($"Doubles detected! +{DOUBLE_BONUS} Damage Bonus added."); combatData.PlayerDamageBonus += DOUBLE_BONUS; }
                    break;
                case ItemEffectType.BrokenMirror:
                    Debug.Log("<color=cyan>[Item]</color> Broken Mirror activated: Reflection enabled.");
                    combatData.PlayerReflectionActive = true;
                    break;
                case ItemEffectType.IronShield:
                    Debug.Log($"<color=cyan>[Item]</color> Iron Shield activated: Capping incoming damage at 20.");
                    // Replaces any cap already set rather than keeping the lower one.
                    combatData.PlayerDamageCap = IRON_SHIELD_DAMAGE_CAP;
                    break;
                case ItemEffectType.SpareBelt:
                    Debug.Log($"<color=cyan>[Item]</color> Spare Belt activated: Permanently increasing Max HP.");
                    // Changes HealthManager directly, so it lasts past this round until
                    // ResetHealths restores the base max.
                    HealthManager.Instance.UpdateMaxHP(CombatantType.Player, SPARE_BELT_HP_MULTIPLIER);
                    break;
                case ItemEffectType.TrickDie:
                    Debug.Log("<color=cyan>[Item]</color> Trick Die activated: Checking for doubles...");
                    // Multiplier stacks by product, e.g. two Trick Dice on doubles multiply by the
                    // constant twice.
                    if (combatData.PlayerDice1 == combatData.PlayerDice2) { Debug.Log($"Doubles detected! Damage Multiplier x2 applied."); combatData.PlayerDamageMultiplier *= TRICK_DIE_DAMAGE_MULTIPLIER; }
                    break;
                case ItemEffectType.SevenCalamity:
                    Debug.Log("<color=cyan>[Item]</color> Seven Calamity activated: Checking for sum of 7...");
                    // Compares the exact sum of the two dice, after any earlier item has changed
                    // them.
                    if (combatData.PlayerDice1 + combatData.PlayerDice2 == SEVEN_CALAMITY_SUM_TARGET) { Debug.Log($"Sum is 7! +{SUM7_BONUS} Damage Bonus added."); combatData.PlayerDamageBonus += SUM7_BONUS; }
                    break;
                case ItemEffectType.AgainAndAgain:
                    Debug.Log("<color=cyan>[Item]</color> Again and Again activated: Reroll enabled if damage is lower than enemy.");
                    combatData.PlayerRerollAvailable = true;
                    break;
                default: Debug.LogWarning($"<color=cyan>[ItemEffectProcessor]</color> Unknown effect type: {data.effectType}"); break;
            }
        }
    }
}
