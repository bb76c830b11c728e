namespace Teltevel.Core
{
    /// <summary>
    /// Encapsulates all data needed for a combat calculation and allows for state modifications by Gimmicks/Items.
    /// </summary>
    public class CombatData
    {
        // Dice Rolls (Modifiable by Gimmicks)
        public int PlayerDice1;
        public int PlayerDice2;
        public int EnemyDice1;
        public int EnemyDice2;

        // Damage Calculation (Modifiable by Items)
        public float PlayerDamage;
        public float EnemyDamage;
        public float PlayerDamageBonus;
        public float EnemyDamageBonus;
        public bool EnemyDamageIsAddition;
        public float PlayerDamageMultiplier = 1.0f;
        public float EnemyDamageMultiplier = 1.0f;
        /// <summary>
        /// CalculateBaseDamage does not apply this cap; any code that does must treat -1 as no cap.
        /// </summary>
        public float PlayerDamageCap = -1f; // -1 means no cap

        // Special Effect Flags
        public bool PlayerLifestealActive;
        public bool PlayerReflectionActive;
        public bool PlayerRerollAvailable;

        /// <summary>
        /// Damage starts at zero and the multipliers at 1 until CalculateBaseDamage runs.
        /// </summary>
        public CombatData(int p1, int p2, int e1, int e2)
        {
            PlayerDice1 = p1;
            PlayerDice2 = p2;
            EnemyDice1 = e1;
            EnemyDice2 = e2;
        }

        /// <summary>
        /// Order is dice product, then multiplier, then flat bonus: dice 3 and 4 with a 2x
        /// multiplier and +10 bonus gives 3*4*2+10 = 34.
        /// </summary>
        public void CalculateBaseDamage()
        {
            // Addition mode affects only the enemy; player damage is always the product of the
            // dice.
            if (EnemyDamageIsAddition)
            {
                PlayerDamage = PlayerDice1 * PlayerDice2;
                EnemyDamage = EnemyDice1 + EnemyDice2;
            }
            else
            {
                PlayerDamage = PlayerDice1 * PlayerDice2;
                EnemyDamage = EnemyDice1 * EnemyDice2;
            }

            // Apply multipliers and flat bonuses
            PlayerDamage = (PlayerDamage * PlayerDamageMultiplier) + PlayerDamageBonus;
            EnemyDamage = (EnemyDamage * EnemyDamageMultiplier) + EnemyDamageBonus;
        }
    }
}
