/*
 * Holds game-wide compile-time constants for dice, combat timing, health, enemy phases, item and
 * gimmick tuning, the shop and animation feedback. Because they are const, C# inlines each value
 * into the code that reads it at compile time, so changing one means rebuilding every assembly
 * that uses it. The shown enemy gimmicks import the class with using static and read the constants
 * by their bare names.
 */
namespace Teltevel.Core
{
    /// <summary>
    /// Centralized configuration for game constants
    /// </summary>
    public static class GameConfig
    {
        // Dice Configuration
        public const int MIN_DICE_VALUE = 1;
        /// <summary>
        /// With faces from 1 to this value, CombatData.CalculateBaseDamage gives player base damage
        /// from 1 to 36 (6*6) and enemy base damage from 2 to 12 when EnemyDamageIsAddition is set.
        /// </summary>
        public const int MAX_DICE_VALUE = 6;
        public const float DICE_ROLL_DURATION = 1.0f;
        public const float DICE_ANIMATION_FRAME_RATE = 0.05f;

        // Combat Configuration
        public const float COMBAT_UI_UPDATE_DELAY_MS = 300f;
        public const float COMBAT_CLEANUP_DELAY_MS = 100f;

        // Health Configuration
        public const float DEFAULT_PLAYER_MAX_HP = 100f;
        public const float DEFAULT_ENEMY_MAX_HP = 100f;
        public const float HP_BAR_ANIMATION_DURATION = 0.5f;

        // Enemy Phase Thresholds
        public const float ENEMY_PHASE_1_THRESHOLD = 0.75f; // 75% HP
        /// <summary>
        /// Phase thresholds are fractions of max HP that fall from 0.75 to 0.25, so with 100 max HP
        /// they sit at 75, 50 and 25 HP.
        /// </summary>
        public const float ENEMY_PHASE_2_THRESHOLD = 0.50f; // 50% HP
        public const float ENEMY_PHASE_3_THRESHOLD = 0.25f; // 25% HP

        // Item Effect Values
        public const int IRON_SWORD_BONUS = 2;
        public const float VAMPIRE_TOOTH_DAMAGE_THRESHOLD = 20f;
        public const float VAMPIRE_TOOTH_LIFESTEAL_PERCENT = 0.25f;
        public const int DOUBLE_SEAL_BONUS = 10;
        public const float BROKEN_MIRROR_DAMAGE_THRESHOLD = 30f;
        public const float BROKEN_MIRROR_REFLECTION_PERCENT = 0.5f;
        public const float IRON_SHIELD_DAMAGE_CAP = 20f;
        public const float SPARE_BELT_HP_MULTIPLIER = 1.25f;
        public const float TRICK_DIE_DAMAGE_MULTIPLIER = 2.0f;
        public const int SEVEN_CALAMITY_SUM_TARGET = 7;
        public const int SEVEN_CALAMITY_BONUS = 20;

        // Enemy Gimmick Values
        public const float SMIRK_DAMAGE_THRESHOLD = 15f;
        /// <summary>
        /// SmirkEnemy rolls against this only when PlayerDamage is below SMIRK_DAMAGE_THRESHOLD. On
        /// success it sets the higher player die to 1, or the second die on a tie.
        /// </summary>
        public const float SMIRK_LOCK_CHANCE = 0.5f;

        /// <summary>
        /// OniEnemy compares this with the HP fraction from HealthManager using a strict less-than.
        /// At exactly 0.5 it does not enrage, while at 40 of 100 HP (0.4) it rolls.
        /// </summary>
        public const float ONI_HP_THRESHOLD = 0.5f;
        /// <summary>
        /// OniEnemy enrages when Random.value is at most this, so about 60% of rolls below the HP
        /// threshold succeed.
        /// </summary>
        public const float ONI_RAGE_CHANCE = 0.6f;
        /// <summary>
        /// Added to both enemy dice without clamping, so a 6 and a 5 become 8 and 7, above
        /// MAX_DICE_VALUE.
        /// </summary>
        public const int ONI_DICE_BONUS = 2;

        public const float HOG_EAT_CHANCE = 0.3f;
        public const float FOX_SWAP_CHANCE = 0.25f;
        public const float CLOWN_ADDITION_CHANCE = 0.5f;

        // Shop Configuration
        public const int DEFAULT_INITIAL_GOLD = 100;
        public const int DEFAULT_SHOP_SIZE = 3;
        public const float SHOP_SLOT_ANIMATION_DELAY = 0.1f;
        public const float SHOP_BUY_BUTTON_SCALE = 1.1f;
        public const float SHOP_GOLD_PULSE_SCALE = 1.2f;
        public const float SHOP_ANIMATION_DURATION = 0.2f;
        public const float SHOP_SHAKE_STRENGTH = 10f;
        public const float SHOP_SHAKE_DURATION = 0.4f;
        public const float SHOP_FLASH_DURATION = 0.3f;

        // Animation Timings
        public const float DEFAULT_UI_TRANSITION_DURATION = 0.5f;
        public const float BOUNCE_IN_DURATION = 0.4f;
        public const float ENEMY_IDLE_FLOAT_STRENGTH = 0.3f;
        public const float ENEMY_IDLE_FLOAT_DURATION = 1.5f;

        // Enemy Animation
        public const float ENEMY_SPAWN_SHAKE_STRENGTH = 0.2f;
        public const float ENEMY_DEATH_SHAKE_DURATION = 0.4f;
        public const float ENEMY_DEATH_FADE_DURATION = 0.8f;

        // Combat Impact Feedback
        public const float ENEMY_HIT_SHAKE_STRENGTH = 0.5f;
        public const float ENEMY_HIT_SHAKE_DURATION = 0.4f;
        public const float ENEMY_HIT_FLASH_DURATION = 0.15f;
        public const float SCREEN_SHAKE_STRENGTH = 0.3f;
        public const float SCREEN_SHAKE_DURATION = 1.0f;
        public const float HIT_STOP_DURATION_MS = 50f;
        public const float ITEM_ACTIVATION_DELAY_MS = 300f;

        // Particle System Settings
        public const float PARTICLE_PHASE_1_MULT = 1.0f;
        public const float PARTICLE_PHASE_2_MULT = 1.5f;
        public const float PARTICLE_PHASE_3_MULT = 2.5f;
    }
}
