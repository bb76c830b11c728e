/*
 * Plays single turns in the example scene against the first boss and checks the outcome through
 * the HP texts, die faces, panels and boss sprite. Turn starts a seeded game, enters play, takes
 * player HP, puts the chosen items into active slots and then rolls, so each seed's dice are known
 * in advance.
 */
using System.Linq;
using Teltevel.Core;
using Teltevel.Example;
using Teltevel.Managers;
using Xunit;

namespace Teltevel.Tests
{
    /// <summary>
    /// The turn's rules that the jobs rest on, played in the scene against the first boss. Each
    /// seed's first roll is named where it is used (P player dice, E enemy dice).
    /// </summary>
    public class TurnRuleTests : SceneTest
    {
        /// <summary>
        /// Items are placed into the active slots in the order given and before the roll, so their
        /// effects apply to that turn's dice.
        /// </summary>
        private GameScene Turn(int seed, float playerHPLost, params int[] activeItems)
        {
            var scene = Start(seed);
            Do(scene, "play");
            HealthManager.Instance.TakeDamage(CombatantType.Player, playerHPLost);
            for (int i = 0; i < activeItems.Length; i++) scene.ActiveSlots[i].AnimateGrow(scene.Items[activeItems[i]]);
            Do(scene, "roll");
            return scene;
        }

        private static (string player, string enemy) HP(GameScene scene) => (scene.PlayerHPText.text, scene.EnemyHPText.text);

        /// <summary>
        /// Indices into scene.Items.
        /// </summary>
        private const int BrokenMirror = 3, IronShield = 4, VampireTooth = 1, AgainAndAgain = 8;

        [Fact]
        public void IronShieldCapsAt20_BrokenMirrorReflectsHalfFrom30_AndACapBelow30TurnsReflectionOff()
        {
            // Seed 5: P 3x1, E 6x6 = 36. Seed 1: P 1x6, E 5x5 = 25.
            Assert.Equal(("80.0 / 100.0", "97.0 / 100.0"), HP(Turn(5, 0f, IronShield)));
            // Seed 5 with the shield: the player takes 20 instead of 36 and the enemy takes 3.
            // With the mirror: the player takes all 36 and the enemy takes 3 + 18 = 21. With both:
            // the capped 20 is below 30, so nothing is reflected. Seed 1: 25 is below 30, so only
            // the player's 6 lands.
            Assert.Equal(("64.0 / 100.0", "79.0 / 100.0"), HP(Turn(5, 0f, BrokenMirror)));
            Assert.Equal(("80.0 / 100.0", "97.0 / 100.0"), HP(Turn(5, 0f, IronShield, BrokenMirror)));
            Assert.Equal(("75.0 / 100.0", "94.0 / 100.0"), HP(Turn(1, 0f, BrokenMirror)));
        }

        [Fact]
        public void VampireToothHealsAQuarterFrom20Damage_NotBelow()
        {
            // Seed 8: P 5x4 = 20, E 1x2. Seed 3: P 4x4 = 16, E 4x1.
            Assert.Equal(("53.0 / 100.0", "80.0 / 100.0"), HP(Turn(8, 50f, VampireTooth)));
            // Seed 8: 50 - 2 + 5 (a quarter of 20) = 53. Seed 3: 16 is under 20, so there is no
            // heal: 50 - 4 = 46.
            Assert.Equal(("46.0 / 100.0", "84.0 / 100.0"), HP(Turn(3, 50f, VampireTooth)));
        }

        [Fact]
        public void AgainAndAgainRerollsOnlyWhenThePlayerIsBehind()
        {
            // Seed 1: P 1x6 = 6 behind E 25. Seed 6: P 6x6 = 36 ahead of E 18.
            var behind = Turn(1, 0f, AgainAndAgain);
            // After the reroll the dice differ from 1 and 6, and the enemy loses the product of
            // the new faces.
            int p1 = Face(behind.PlayerDice[0]), p2 = Face(behind.PlayerDice[1]);
            Assert.NotEqual((1, 6), (p1, p2));
            Assert.Equal($"{100 - p1 * p2:F1} / 100.0", behind.EnemyHPText.text);

            var ahead = Turn(6, 0f, AgainAndAgain);
            Assert.Equal((6, 6), (Face(ahead.PlayerDice[0]), Face(ahead.PlayerDice[1])));
            // When the player is ahead, the 6 and 6 stay and the enemy loses 36.
            Assert.Equal("64.0 / 100.0", ahead.EnemyHPText.text);
        }

        [Fact]
        public void WhenBothSidesFallOnOneTurn_ThePlayerLoses()
        {
            var scene = Start();
            Do(scene, "play");
            // Both sides keep 0.5 HP, so any damage in the roll downs both.
            HealthManager.Instance.TakeDamage(CombatantType.Player, 99.5f);
            HealthManager.Instance.TakeDamage(CombatantType.Enemy, 99.5f);
            Do(scene, "roll");

            Assert.False(HealthManager.Instance.IsEnemyAlive());
            Assert.True(scene.Panels.Single(p => p.name == "LosePanel").gameObject.activeSelf);
            Assert.False(scene.Panels.Single(p => p.name == "VictoryPanel").gameObject.activeSelf);
            // No gold is shown after a loss.
            Assert.Equal("", scene.GoldGainedText.text);
        }

        [Fact]
        public void BossPhasesOnlyGoUp_HealingNeverTurnsTheSpriteBack()
        {
            var scene = Start();
            Do(scene, "play");
            var boss = scene.Bosses[0];
            HealthManager.Instance.TakeDamage(CombatantType.Enemy, 60f);
            HealthManager.Instance.Heal(CombatantType.Enemy, 50f);
            HealthManager.Instance.TakeDamage(CombatantType.Enemy, 15f);
            // 60 damage leaves 40, the heal brings it to 90 and 15 more leaves 75; frames then run
            // before the sprite and particles are read.
            scene.RunUntilIdle();

            Assert.Same(boss.enemyPhase2Sprite, scene.Enemy.sprite);
            // The phase reached at 40 HP stays even though HP ends at 75, with particles still at
            // 1.5 times the base rate.
            Assert.Equal(boss.baseParticleIntensity * 1.5f, scene.Particles.emission.rateOverTime);
        }
    }
}
