/*
 * Checks the game's rules without a scene: CombatData's damage formula, each item's ApplyEffect,
 * ItemEffectProcessor's choice between an item's behavior and its effect type, and each enemy's
 * gimmick. Items run on fresh combat data through Apply. Gimmicks run through Gimmick, which
 * reseeds Random so the chance roll is fixed. Tests that touch HP first rebuild the HealthManager
 * singleton with LoadHealthManager. Log messages are read from the console that the SceneTest base
 * captures.
 */
using Teltevel.Core;
using Teltevel.Data;
using Teltevel.Enemy;
using Teltevel.Enemy.Types;
using Teltevel.Items;
using Teltevel.Items.Attack;
using Teltevel.Items.Defense;
using Teltevel.Items.Luck;
using Teltevel.Managers;
using UnityEngine;
using Xunit;

namespace Teltevel.Tests
{
    /// <summary>
    /// The rules that need no scene: damage, each item, the effect processor and each gimmick.
    /// </summary>
    public class RuleTests : SceneTest
    {
        // First Random.value after InitState: 0.176 passes every gimmick's chance, 0.975 none.
        private const int ChanceSucceeds = 13;
        private const int ChanceFails = 7;

        /// <summary>
        /// Unload drops whatever an earlier test left, both components are added before Load, and
        /// Instance is read only after Load, so each caller gets a new health manager at full HP.
        /// </summary>
        private static HealthManager LoadHealthManager()
        {
            EngineHost.Unload();
            new GameObject("HealthManager").AddComponent<HealthManager>();
            new GameObject("AudioManager").AddComponent<AudioManager>();
            EngineHost.Load();
            return HealthManager.Instance;
        }

        /// <summary>
        /// Runs one item on combat data whose player dice are p1 and p2 and whose enemy dice are
        /// both 1, and returns that data so a test can read the flags, bonuses or dice the item
        /// changed.
        /// </summary>
        private static CombatData Apply<T>(int p1, int p2) where T : BaseItem
        {
            var data = new CombatData(p1, p2, 1, 1);
            ScriptableObject.CreateInstance<T>().ApplyEffect(data);
            return data;
        }

        private static CombatData Gimmick<T>(int seed, CombatData data) where T : BaseEnemy
        {
            // Seeding right before the gimmick makes its first Random.value the one named at
            // ChanceSucceeds, so the seed decides whether the chance holds.
            UnityEngine.Random.InitState(seed);
            ScriptableObject.CreateInstance<T>().ExecuteGimmick(data);
            return data;
        }

        [Fact]
        public void CalculateBaseDamage_MultipliesDice_AddsForTheEnemyUnderAddition_AppliesMultiplierBeforeBonus()
        {
            var data = new CombatData(3, 4, 5, 6);
            data.CalculateBaseDamage();
            // Base damage is the dice product: 3 x 4 = 12 for the player, 5 x 6 = 30 for the
            // enemy.
            Assert.Equal(12f, data.PlayerDamage);
            Assert.Equal(30f, data.EnemyDamage);

            data.EnemyDamageIsAddition = true;
            // Under addition the enemy's dice are summed, 5 + 6 = 11, while the player's stay
            // multiplied.
            data.CalculateBaseDamage();
            Assert.Equal(12f, data.PlayerDamage);
            Assert.Equal(11f, data.EnemyDamage);

            data.PlayerDamageMultiplier = 2f;
            data.PlayerDamageBonus = 10f;
            data.EnemyDamageMultiplier = 3f;
            data.EnemyDamageBonus = 1f;
            // The multiplier comes first, then the bonus: player 12 x 2 + 10 = 34, enemy 11 x 3 +
            // 1 = 34.
            data.CalculateBaseDamage();
            Assert.Equal(34f, data.PlayerDamage);
            Assert.Equal(34f, data.EnemyDamage);
        }

        [Fact]
        public void AttackItems_IronSwordRaisesTheSmallerDie_VampireToothTurnsOnLifesteal_DoubleSealRewardsDoubles()
        {
            // In both cases the smaller die ends at 5; on the (3, 3) tie it is the first die that
            // changes.
            var sword = Apply<IronSword>(5, 3);
            Assert.Equal((5, 5), (sword.PlayerDice1, sword.PlayerDice2));
            sword = Apply<IronSword>(3, 3);
            Assert.Equal((5, 3), (sword.PlayerDice1, sword.PlayerDice2));

            Assert.True(Apply<VampireTooth>(1, 2).PlayerLifestealActive);

            // The 10-point bonus comes only when both player dice match.
            Assert.Equal(10f, Apply<DoubleSeal>(4, 4).PlayerDamageBonus);
            Assert.Equal(0f, Apply<DoubleSeal>(4, 5).PlayerDamageBonus);
        }

        [Fact]
        public void DefenseItems_BrokenMirrorReflects_IronShieldCapsAt20_SpareBeltRaisesMaxHPKeepingThePercentage()
        {
            Assert.True(Apply<BrokenMirror>(1, 2).PlayerReflectionActive);
            Assert.Equal(20f, Apply<IronShield>(1, 2).PlayerDamageCap);

            // Player HP starts at 100, so losing 40 leaves 60 percent, and the belt keeps that
            // percentage.
            var health = LoadHealthManager();
            health.TakeDamage(CombatantType.Player, 40f);
            Apply<SpareBelt>(1, 2);
            Assert.Equal(0.6f, health.GetPlayerHPPercentage(), 3);
            // Keeping 60 percent means max HP went to 125 with 75 left, so losing 74 leaves 1 HP,
            // 1 / 125 of the maximum, and the player still alive.
            health.TakeDamage(CombatantType.Player, 74f);
            Assert.True(health.IsPlayerAlive());
            Assert.Equal(1f / 125f, health.GetPlayerHPPercentage(), 3);
        }

        [Fact]
        public void LuckItems_TrickDieDoublesOnDoubles_SevenCalamityRewardsASumOf7_AgainAndAgainAllowsAReroll()
        {
            // The doubling needs a double; 6 and 5 leave the multiplier at 1.
            Assert.Equal(2f, Apply<TrickDie>(6, 6).PlayerDamageMultiplier);
            Assert.Equal(1f, Apply<TrickDie>(6, 5).PlayerDamageMultiplier);

            Assert.Equal(20f, Apply<SevenCalamity>(3, 4).PlayerDamageBonus);
            Assert.Equal(0f, Apply<SevenCalamity>(3, 5).PlayerDamageBonus);

            Assert.True(Apply<AgainAndAgain>(1, 2).PlayerRerollAvailable);
        }

        [Fact]
        public void ItemEffectProcessor_PrefersItemBehavior_FallsBackToEffectType_IgnoresNullData()
        {
            var item = ScriptableObject.CreateInstance<ItemData>();
            item.itemBehavior = ScriptableObject.CreateInstance<IronShield>();
            item.effectType = ItemEffectType.DoubleSeal;
            var data = new CombatData(4, 4, 1, 1);
            // The dice 4 and 4 would earn DoubleSeal's bonus, yet the bonus stays 0 and the
            // shield's cap is set, so itemBehavior wins over effectType.
            ItemEffectProcessor.ProcessEffect(item, data);
            Assert.Equal(20f, data.PlayerDamageCap);
            Assert.Equal(0f, data.PlayerDamageBonus);

            var health = LoadHealthManager();
            item.itemBehavior = null;
            // Each effect type comes with dice that trigger it and a check that its effect landed.
            // SpareBelt's check hits a full-HP player for 100, which leaves them alive only if the
            // belt raised max HP above 100.
            var legacy = new (ItemEffectType type, int d1, int d2, System.Func<CombatData, bool> applied)[]
            {
                (ItemEffectType.IronSword, 5, 3, d => d.PlayerDice2 == 5),
                (ItemEffectType.VampireTooth, 1, 2, d => d.PlayerLifestealActive),
                (ItemEffectType.DoubleSeal, 4, 4, d => d.PlayerDamageBonus == 10f),
                (ItemEffectType.BrokenMirror, 1, 2, d => d.PlayerReflectionActive),
                (ItemEffectType.IronShield, 1, 2, d => d.PlayerDamageCap == 20f),
                (ItemEffectType.SpareBelt, 1, 2, d => { health.TakeDamage(CombatantType.Player, 100f); return health.IsPlayerAlive(); }),
                (ItemEffectType.TrickDie, 6, 6, d => d.PlayerDamageMultiplier == 2f),
                (ItemEffectType.SevenCalamity, 3, 4, d => d.PlayerDamageBonus == 20f),
                (ItemEffectType.AgainAndAgain, 1, 2, d => d.PlayerRerollAvailable),
            };
            foreach (var (type, d1, d2, applied) in legacy)
            {
                item.effectType = type;
                data = new CombatData(d1, d2, 1, 1);
                ItemEffectProcessor.ProcessEffect(item, data);
                // The type name labels the assertion so a failure shows which effect type broke.
                Assert.True(applied(data), type.ToString());
            }
            Assert.Contains("has no itemBehavior, using legacy system", Log.ToString());

            // A null item only logs; the data left from the last loop pass is passed in and no
            // exception is expected.
            ItemEffectProcessor.ProcessEffect(null, data);
            Assert.Contains("Null ItemData provided", Log.ToString());
        }

        [Fact]
        public void MaestroHogFoxClown_EachChanceGoesBothWays()
        {
            // With the chance holding, all four dice still come back unchanged.
            var maestro = Gimmick<MaestroEnemy>(ChanceSucceeds, new CombatData(2, 3, 4, 5));
            Assert.Equal((2, 3, 4, 5), (maestro.PlayerDice1, maestro.PlayerDice2, maestro.EnemyDice1, maestro.EnemyDice2));

            var hog = Gimmick<HogEnemy>(ChanceSucceeds, new CombatData(2, 3, 4, 5));
            // With the chance holding, the hog tries to eat an item and the player's dice are left
            // as they were.
            Assert.Contains("Attempting to eat an item!", Log.ToString());
            Assert.Equal((2, 3), (hog.PlayerDice1, hog.PlayerDice2));
            Gimmick<HogEnemy>(ChanceFails, new CombatData(2, 3, 4, 5));
            Assert.Contains("Failed to eat item", Log.ToString());

            var fox = Gimmick<FoxEnemy>(ChanceSucceeds, new CombatData(2, 3, 4, 5));
            // A held chance swaps the two player dice; a failed one keeps their order.
            Assert.Equal((3, 2), (fox.PlayerDice1, fox.PlayerDice2));
            fox = Gimmick<FoxEnemy>(ChanceFails, new CombatData(2, 3, 4, 5));
            Assert.Equal((2, 3), (fox.PlayerDice1, fox.PlayerDice2));

            Assert.True(Gimmick<ClownEnemy>(ChanceSucceeds, new CombatData(2, 3, 4, 5)).EnemyDamageIsAddition);
            Assert.False(Gimmick<ClownEnemy>(ChanceFails, new CombatData(2, 3, 4, 5)).EnemyDamageIsAddition);
        }

        [Fact]
        public void Smirk_LocksTheHigherDieOnlyBelow15Damage_TheSecondOnATie()
        {
            var high = new CombatData(5, 3, 1, 1) { PlayerDamage = 15f };
            // At 15 damage the lock does not apply, even with the chance holding.
            Assert.Equal((5, 3), (Gimmick<SmirkEnemy>(ChanceSucceeds, high).PlayerDice1, high.PlayerDice2));

            var locked = new CombatData(5, 2, 1, 1) { PlayerDamage = 10f };
            // Below 15 the higher die, 5, is set to 1. On the 3 and 3 tie it is the second die
            // that becomes 1, and a failed chance leaves the dice alone.
            Assert.Equal((1, 2), (Gimmick<SmirkEnemy>(ChanceSucceeds, locked).PlayerDice1, locked.PlayerDice2));
            var tie = new CombatData(3, 3, 1, 1) { PlayerDamage = 9f };
            Assert.Equal((3, 1), (Gimmick<SmirkEnemy>(ChanceSucceeds, tie).PlayerDice1, tie.PlayerDice2));
            var failed = new CombatData(5, 2, 1, 1) { PlayerDamage = 10f };
            Assert.Equal((5, 2), (Gimmick<SmirkEnemy>(ChanceFails, failed).PlayerDice1, failed.PlayerDice2));
        }

        [Fact]
        public void Oni_RagesOnlyBelowHalfHP_WhenTheChanceHolds()
        {
            var health = LoadHealthManager();
            // Enemy HP 100 minus 50 is exactly half, which is not below half, so the dice stay 4
            // and 5.
            health.InitializeEnemyHealth(100f);
            health.TakeDamage(CombatantType.Enemy, 50f);
            var calm = Gimmick<OniEnemy>(ChanceSucceeds, new CombatData(1, 1, 4, 5));
            Assert.Equal((4, 5), (calm.EnemyDice1, calm.EnemyDice2));

            health.TakeDamage(CombatantType.Enemy, 1f);
            // At 49 HP the held chance raises each enemy die by 2, turning 4 and 5 into 6 and 7; a
            // failed chance leaves them.
            var rage = Gimmick<OniEnemy>(ChanceSucceeds, new CombatData(1, 1, 4, 5));
            Assert.Equal((6, 7), (rage.EnemyDice1, rage.EnemyDice2));
            var failed = Gimmick<OniEnemy>(ChanceFails, new CombatData(1, 1, 4, 5));
            Assert.Equal((4, 5), (failed.EnemyDice1, failed.EnemyDice2));
        }
    }
}
