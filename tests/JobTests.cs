/*
 * Each test plays the example scene through the player's text commands and then checks screens,
 * audio, health, inventory, shop and log output. A test builds a fresh scene with Start, sometimes
 * with a number argument. It sets up preconditions directly through the managers' Instance
 * properties, then drives the scene with Do. To inspect an animation halfway, it uses
 * scene.Execute and steps Frames by hand, then RunUntilIdle to let everything finish. Tests that
 * search the log record its length before a turn and read only the text added after it.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Teltevel.Core;
using Teltevel.Data;
using Teltevel.Enemy.Types;
using Teltevel.Example;
using Teltevel.Managers;
using Teltevel.UI;
using UnityEngine;
using Xunit;

namespace Teltevel.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, played through the example's scene with the player's commands.
    /// </summary>
    public class JobTests : SceneTest
    {
        /// <summary>
        /// Active panel names in scene.Panels order, without TopBar, joined by ", ". The expected
        /// strings, such as "CombatPanel, InfoBar, BossStage", depend on that order.
        /// </summary>
        private static string Screens(GameScene scene) => string.Join(", ", scene.Panels.Where(p => p.gameObject.activeSelf && p.name != "TopBar").Select(p => p.name));

        /// <summary>
        /// Matches the game's HP text with one decimal, e.g. HP(94, 100) gives "94.0 / 100.0".
        /// </summary>
        private static string HP(float current, float max) => $"{current:F1} / {max:F1}";

        /// <summary>
        /// Leaves the current boss on 0.5 HP, so the damage of the next roll ends the fight. A 100
        /// HP boss takes 99.5 here.
        /// </summary>
        private static void WinTheFight(GameScene scene)
        {
            HealthManager.Instance.TakeDamage(CombatantType.Enemy, EnemyManager.Instance.CurrentEnemy.maxHP - 0.5f);
            Do(scene, "roll");
        }

        [Fact]
        public void Job01_Start_ShowsTheMenuWithAdventureMusic_SpawnsTheFirstBoss_RestoresTheSavedVolume()
        {
            // Saved before Start so the check can tell the scene loaded 0.3 rather than using its
            // own default. VolumeIcons[1] is the icon Job12 expects for 0.2, and 0.3 falls in the
            // same band.
            PlayerPrefs.SetFloat("SFXVolume", 0.3f);
            PlayerPrefs.Save();
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;

            var scene = Start();

            Assert.Equal("MenuPanel", Screens(scene));
            Assert.Equal("Adventure", scene.Music.clip.name);
            Assert.True(scene.Music.isPlaying);
            Assert.Equal(("Maestro", "No special ability"), (scene.InfoTitle.text, scene.InfoDescription.text));
            Assert.Equal("100.0 / 100.0", scene.EnemyHPText.text);
            Assert.Equal(0.3f, scene.VolumeSlider.value);
            Assert.Equal((0.3f, 0.3f), (scene.Effects.volume, scene.Music.volume));
            Assert.Same(scene.VolumeIcons[1], scene.VolumeIcon.sprite);
        }

        [Fact]
        public void Job02_Play_ResetsGoldInventoryHealthAndBosses_ThenShowsCombatWithBattleMusic()
        {
            var scene = Start();
            // Damage, gold, an extra item and a boss advance are applied and settled before
            // "play", so each assertion below proves that play reset that part.
            HealthManager.Instance.TakeDamage(CombatantType.Player, 30f);
            ShopManager.Instance.AddGold(40);
            InventoryManager.Instance.AddItem(scene.Items[8]);
            EnemyManager.Instance.SpawnNextEnemy();
            scene.RunUntilIdle();

            Do(scene, "play");

            Assert.Equal("CombatPanel, InfoBar, BossStage", Screens(scene));
            Assert.Equal("BattleTheme", scene.Music.clip.name);
            Assert.Equal("100.0 / 100.0", scene.PlayerHPText.text);
            Assert.Same(scene.Bosses[0], EnemyManager.Instance.CurrentEnemy);
            // The first three slots hold InitialItems in order and the fourth is empty, so the
            // extra Items[8] added above was dropped.
            Assert.Equal(scene.InitialItems, scene.InventorySlots.Take(3).Select(s => s.CurrentItem));
            Assert.True(scene.InventorySlots[3].IsEmpty);
            // Gold is read after the entry animation runs to its end. "100" shows the 40 added
            // before play is gone.
            ShopManager.Instance.StartGoldEntryAnimation();
            scene.RunUntilIdle();
            Assert.Equal("100", scene.GoldText.text);
        }

        [Fact]
        public void Job03_ATurn_DealsTheDiceProductsBothWays_PlaysTheSounds_AndIgnoresASecondRoll()
        {
            // For Start(1) the test expects fixed dice: a player product of 6 and an enemy product
            // of 25.
            var scene = Start(1);
            Do(scene, "play");

            // The roll is started without finishing it. The loop waits up to 600 frames for the
            // first sound, then sends a second roll while the turn is still running.
            scene.Execute("roll");
            for (int frame = 0; frame < 600 && scene.Effects.clip == null; frame++) Frames(1);
            Assert.Equal("HighRoll", scene.Effects.clip.name);
            scene.Execute("roll");
            scene.RunUntilIdle();

            int player = Face(scene.PlayerDice[0]) * Face(scene.PlayerDice[1]);
            int enemy = Face(scene.EnemyDice[0]) * Face(scene.EnemyDice[1]);
            Assert.Equal((6, 25), (player, enemy));
            // Only one turn's damage may show: the enemy has 100 - 6 = 94, giving "94.0 / 100.0"
            // and a bar of 0.94, and the player has 75, giving 0.75.
            Assert.Equal(HP(100 - player, 100), scene.EnemyHPText.text);
            Assert.Equal(HP(100 - enemy, 100), scene.PlayerHPText.text);
            Assert.Equal((100 - player) / 100f, scene.EnemyHPBar.fillAmount, 3);
            Assert.Equal((100 - enemy) / 100f, scene.PlayerHPBar.fillAmount, 3);
            Assert.Equal("TakeDamage", scene.Effects.clip.name);
            Assert.Equal(("0", "0"), (scene.PlayerDiceText.text, scene.EnemyDiceText.text));
            // Exactly one gimmick line in the log shows that the second roll did not start another
            // turn.
            Assert.Single(Log.ToString().Split('\n'), l => l.Contains("Maestro: No gimmick"));

            // The two hit stops overlap, the second starting one frame after the first. Once both
            // end, time must run at full speed again, not stay slowed.
            UIEffects.HitStop(50f).Forget();
            Frames(1);
            UIEffects.HitStop(50f).Forget();
            scene.RunUntilIdle();
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void Job04_EachBossRunsItsGimmickInATurn_TheClownsEnemyDamageIsASum()
        {
            var scene = Start(4);
            Do(scene, "play");
            // The player is fully healed and each boss is spawned in turn, so every turn starts at
            // 100 player HP and the log slice holds only that boss's turn.
            foreach (var boss in scene.Bosses)
            {
                HealthManager.Instance.FullHeal(CombatantType.Player);
                EnemyManager.Instance.SpawnEnemy(boss);
                scene.RunUntilIdle();
                int logged = Log.ToString().Length;
                Do(scene, "roll");
                string turn = Log.ToString().Substring(logged);
                Assert.Contains($"[Enemy Gimmick] {boss.enemyName}:", turn);
                if (boss.enemyBehavior is SmirkEnemy)
                {
                    // Smirk's lock is skipped when the player's product is at least 15.
                    Assert.True(Face(scene.PlayerDice[0]) * Face(scene.PlayerDice[1]) >= 15);
                    Assert.Contains(">= 15, no lock", turn);
                }
                if (boss.enemyBehavior is ClownEnemy)
                {
                    Assert.Contains("Changed damage to ADDITION!", turn);
                    // Clown's damage is the sum of the enemy dice: faces 3 and 5 leave "92.0 /
                    // 100.0", not the product 15.
                    int sum = Face(scene.EnemyDice[0]) + Face(scene.EnemyDice[1]);
                    Assert.Equal(HP(100 - sum, 100), scene.PlayerHPText.text);
                }
            }
        }

        [Fact]
        public void Job05_ActiveItemsAreUsedUpInSlotOrder_AndAnItemWithoutBehaviourTakesTheLegacyPath()
        {
            var scene = Start(2);
            Do(scene, "play");
            // An item with an effect type but no itemBehavior, used to reach the legacy effect
            // path.
            var legacy = ScriptableObject.CreateInstance<ItemData>();
            legacy.itemName = "Old Sword";
            legacy.effectType = ItemEffectType.IronSword;
            // Groups of three match the three active slots, which Job06 shows are full after three
            // uses. The last group may be shorter, so the loops use group.Length.
            foreach (var group in scene.Items.Append(legacy).Chunk(3))
            {
                HealthManager.Instance.FullHeal(CombatantType.Player);
                foreach (var slot in scene.InventorySlots) slot.Clear();
                foreach (var item in group) InventoryManager.Instance.AddItem(item);
                // Slots are used from 1 upward, and the active slots must hold the items in that
                // same order.
                for (int n = 1; n <= group.Length; n++) Do(scene, "slot " + n, "use");
                Assert.Equal(group, scene.ActiveSlots.Take(group.Length).Select(s => s.CurrentItem));

                int logged = Log.ToString().Length;
                Do(scene, "roll");
                string turn = Log.ToString().Substring(logged);
                // Each item with a behaviour must log exactly where expected: no -1 (missing line)
                // and ascending log positions, meaning they applied in slot order. The legacy item
                // logs differently, so it is left out here.
                var order = group.Where(i => i.itemBehavior != null).Select(i => turn.IndexOf($"[Item] {i.itemName}:")).ToList();
                Assert.DoesNotContain(-1, order);
                Assert.Equal(order.OrderBy(i => i), order);
                Assert.All(scene.ActiveSlots, s => Assert.True(s.IsEmpty));
            }
            // After all groups the maximum reads 125, not 100, so the raised maximum stays through
            // the FullHeal calls.
            Assert.EndsWith("/ 125.0", scene.PlayerHPText.text);
            Assert.Contains("Old Sword has no itemBehavior, using legacy system", Log.ToString());
            Assert.Contains("Iron Sword activated", Log.ToString());
        }

        [Fact]
        public void Job06_Inventory_ClickShowsTheItem_UseMovesIt_FullActiveSlotsWarn_EmptyClickDoesNothing_CloseHidesUse()
        {
            var scene = Start();
            Do(scene, "play");
            var use = scene.Buttons["Use"].gameObject;

            // The fourth slot starts empty, so clicking it shows no Use button.
            Do(scene, "slot 4");
            Assert.False(use.activeSelf);
            Do(scene, "slot 1");
            Assert.True(use.activeSelf);
            Assert.Equal("Iron Sword", scene.InfoTitle.text);
            Do(scene, "use");
            Assert.Same(scene.Items[0], scene.ActiveSlots[0].CurrentItem);
            Assert.True(scene.InventorySlots[0].IsEmpty);
            // After use the info bar shows the boss again and Use hides.
            Assert.Equal("Maestro", scene.InfoTitle.text);
            Assert.False(use.activeSelf);

            Do(scene, "slot 2");
            Do(scene, "close");
            Assert.False(use.activeSelf);

            // Together with slot 1's item, these fill all three active slots. The next added item
            // lands in the now-empty first inventory slot, and using it is refused and leaves it
            // there.
            Do(scene, "slot 2", "use", "slot 3", "use");
            InventoryManager.Instance.AddItem(scene.Items[5]);
            Do(scene, "slot 1", "use");
            Assert.Contains("Active Slots are Full!", Log.ToString());
            Assert.Same(scene.Items[5], scene.InventorySlots[0].CurrentItem);
            Assert.False(use.activeSelf);
        }

        [Fact]
        public void Job07_BossPhases_At75_50_25Percent_SwapTheSprite_ShakeIt_AndRaiseTheParticles()
        {
            var scene = Start();
            Do(scene, "play");
            var boss = scene.Bosses[0];
            // Each 25 damage from 100 crosses 75, 50 and 25 percent in turn, pairing with sprites
            // 1 to 3 and particle multipliers 1, 1.5 and 2.5. A base of 10 would give rates 10, 15
            // and 25.
            var expected = new[] { (boss.enemyPhase1Sprite, 1f), (boss.enemyPhase2Sprite, 1.5f), (boss.enemyPhase3Sprite, 2.5f) };
            foreach (var (sprite, multiplier) in expected)
            {
                HealthManager.Instance.TakeDamage(CombatantType.Enemy, 25f);
                Frames(3);
                // Three frames in, the boss is off its resting x because it is shaking. Once idle,
                // it is back at 0.
                Assert.NotEqual(0f, scene.Enemy.transform.position.x);
                scene.RunUntilIdle();
                Assert.Equal(0f, scene.Enemy.transform.position.x);
                Assert.Same(sprite, scene.Enemy.sprite);
                Assert.Equal(boss.baseParticleIntensity * multiplier, scene.Particles.emission.rateOverTime);
            }
        }

        [Fact]
        public void Job08_Victory_TheBossDies_ParticlesStop_TheVictoryScreenShows_AndTheGoldRewardIsAdded()
        {
            var scene = Start();
            Do(scene, "play");
            // 99.5 damage leaves 0.5 HP, so this roll kills the boss. The loop waits up to 600
            // frames for the death animation to shrink it to zero scale.
            HealthManager.Instance.TakeDamage(CombatantType.Enemy, 99.5f);
            scene.Execute("roll");
            for (int frame = 0; frame < 600 && scene.Enemy.transform.localScale != Vector3.zero; frame++) Frames(1);
            Assert.Equal(Vector3.zero, scene.Enemy.transform.localScale);
            Assert.Equal(0f, scene.Enemy.color.a);
            scene.RunUntilIdle();

            Assert.Equal("VictoryPanel", Screens(scene));
            Assert.False(scene.Particles.isPlaying);
            // Reward 50 on top of the starting 100 gives the 150 shown.
            Assert.Equal("Gold Won:+50", scene.GoldGainedText.text);
            Assert.Equal("150", scene.GoldText.text);
            Assert.Equal("GoldReceived", scene.Effects.clip.name);
        }

        [Fact]
        public void Job09_Shop_FillsTheSlots_SellsForGold_RefusesWithoutGold_AndWarnsWithAFullInventory()
        {
            var scene = Start();
            Do(scene, "play");
            WinTheFight(scene);
            Do(scene, "shop");

            Assert.Equal("InfoBar, ShopPanel", Screens(scene));
            Assert.All(scene.ShopSlots, s => Assert.Contains(s.CurrentItem, scene.Items));
            Assert.All(scene.ShopSlots, s => Assert.Equal(s.CurrentItem.price, s.CurrentPrice));
            // Entering the shop swaps the particle texture to ShopParticle.
            Assert.Equal("ShopParticle", scene.Particles.GetComponent<ParticleSystemRenderer>().material.GetTexture("_MainTex").name);
            Assert.Equal("150", scene.GoldText.text);

            var bought = scene.ShopSlots[0].CurrentItem;
            Do(scene, "shopslot 1");
            Assert.True(scene.Buttons["Buy"].gameObject.activeSelf);
            Assert.Equal(bought.itemName, scene.InfoTitle.text);
            Do(scene, "buy");
            Assert.Equal((150 - bought.price).ToString(), scene.GoldText.text);
            // The bought item lands in the fourth inventory slot, because the first three hold the
            // initial items.
            Assert.Same(bought, scene.InventorySlots[3].CurrentItem);
            Assert.True(scene.ShopSlots[0].IsEmpty);

            // A price of 999 is above the gold held. Six frames after the refused buy, the gold
            // text is tinted away from white. After the animation the gold, the slot and the item
            // are unchanged.
            scene.ShopSlots[1].Setup(scene.Items[8], 999);
            Do(scene, "shopslot 2");
            scene.Execute("buy");
            Frames(6);
            Assert.NotEqual(Color.white.g, scene.GoldText.color.g);
            scene.RunUntilIdle();
            Assert.Equal((150 - bought.price).ToString(), scene.GoldText.text);
            Assert.Same(scene.Items[8], scene.ShopSlots[1].CurrentItem);
            Assert.Contains("Not enough gold!", Log.ToString());

            // With these two added items the test expects the inventory to be full, so even a
            // 1-gold item is refused for lack of space.
            InventoryManager.Instance.AddItem(scene.Items[2]);
            InventoryManager.Instance.AddItem(scene.Items[3]);
            scene.ShopSlots[2].Setup(scene.Items[6], 1);
            Do(scene, "shopslot 3", "buy");
            Assert.Contains("Inventory Full!", Log.ToString());
        }

        [Fact]
        public void Job10_NextFight_HealsThePlayer_SpawnsTheNextBoss_AndWrapsAfterTheLast()
        {
            var scene = Start();
            Do(scene, "play");
            HealthManager.Instance.TakeDamage(CombatantType.Player, 30f);
            WinTheFight(scene);
            Do(scene, "shop", "exitshop");

            Assert.Equal("CombatPanel, InfoBar, BossStage", Screens(scene));
            Assert.Equal("100.0 / 100.0", scene.PlayerHPText.text);
            // Exiting the shop heals the player and spawns the second boss at its own 120 HP. The
            // dice are fully opaque again.
            Assert.Same(scene.Bosses[1], EnemyManager.Instance.CurrentEnemy);
            Assert.Equal("120.0 / 120.0", scene.EnemyHPText.text);
            Assert.Equal(1f, scene.PlayerDice[0].GetComponent<SpriteRenderer>().color.a);

            WinTheFight(scene);
            Do(scene, "return");
            Assert.Same(scene.Bosses[2], EnemyManager.Instance.CurrentEnemy);
            // Starting from the third boss, four more advances must land back on the first, so the
            // boss index wraps after the last boss.
            for (int i = 0; i < 4; i++) GameLoopManager.Instance.OnReturnToCombatClicked();
            scene.RunUntilIdle();
            Assert.Same(scene.Bosses[0], EnemyManager.Instance.CurrentEnemy);
        }

        [Fact]
        public void Job11_Defeat_ShowsTheLoseScreen_MenuGoesBack_PlayOrRestartStartsAFreshRun()
        {
            var scene = Start();
            Do(scene, "play");
            HealthManager.Instance.TakeDamage(CombatantType.Player, 99.5f);
            Do(scene, "roll");
            Assert.Equal("LosePanel", Screens(scene));

            Do(scene, "menu");
            Assert.Equal("MenuPanel", Screens(scene));
            // Back on the menu, the Play button's group must be fully opaque again.
            Assert.Equal(1f, scene.Buttons["Play"].GetComponent<CanvasGroup>().alpha);
            Do(scene, "play");
            Assert.Equal("100.0 / 100.0", scene.PlayerHPText.text);

            HealthManager.Instance.TakeDamage(CombatantType.Player, 99.5f);
            // Restart from the lose screen must also give a fresh run at full HP.
            Do(scene, "roll", "restart");
            Assert.Equal("CombatPanel, InfoBar, BossStage", Screens(scene));
            Assert.Equal("100.0 / 100.0", scene.PlayerHPText.text);
        }

        [Fact]
        public void Job12_Options_OpensOverTheScreen_TheSliderSetsVolumeIconAndSavesIt_BackCloses()
        {
            var scene = Start();
            Do(scene, "options");
            Assert.Equal("MenuPanel, OptionsPanel", Screens(scene));

            // Each pair maps a slider volume to the expected icon index, e.g. 0.5 sets both audio
            // sources to 0.5 and shows VolumeIcons[2].
            var levels = new[] { (0f, 0), (0.2f, 1), (0.5f, 2), (0.9f, 3) };
            foreach (var (volume, icon) in levels)
            {
                // InvariantCulture keeps the dot in the command, as in "volume 0.5", whatever the
                // machine's culture.
                Do(scene, $"volume {volume.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                Assert.Equal((volume, volume), (scene.Effects.volume, scene.Music.volume));
                Assert.Same(scene.VolumeIcons[icon], scene.VolumeIcon.sprite);
            }
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            // The last level set, 0.9, must be what is stored under "SFXVolume".
            Assert.Equal(0.9f, PlayerPrefs.GetFloat("SFXVolume"));

            Do(scene, "back");
            Assert.Equal("MenuPanel", Screens(scene));
        }

        [Fact]
        public void Job13_Exit_QuitsTheProgram()
        {
            var scene = Start();
            Do(scene, "exit");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void Job14_Screens_SlideAndFadeIn_OneTransitionAtATime_WhilePopupsStayOpen()
        {
            var scene = Start();
            var combat = (RectTransform)scene.Panels.Single(p => p.name == "CombatPanel").transform;

            scene.Execute("play");
            // The Shop transition and the options popup are requested while the play transition is
            // still running.
            UIManager.Instance.TransitionToState(UIState.Shop).Forget();
            scene.Execute("options");
            for (int frame = 0; frame < 600 && !combat.gameObject.activeSelf; frame++) Frames(1);
            Frames(3);
            // Three frames after the combat panel activates, it is still right of its place and
            // the boss is not yet opaque, so both slide and fade are in progress.
            Assert.True(combat.anchoredPosition.x > 0f);
            Assert.True(scene.Enemy.color.a < 1f);
            scene.RunUntilIdle();

            // The Shop request made during the transition was dropped. The options popup stays
            // open over combat.
            Assert.Equal(UIState.Combat, UIManager.Instance.CurrentState);
            Assert.Equal("CombatPanel, InfoBar, BossStage, OptionsPanel", Screens(scene));
            Assert.Equal(Vector2.zero, combat.anchoredPosition);
            Assert.Equal(1f, scene.Enemy.color.a);

            var roll = scene.Buttons["Roll"].transform;
            // The Roll button keeps rotating after the transition: its angle changes within ten
            // frames and the test expects it between -5 and 5.
            float angle = roll.rotation.eulerAngles.z;
            Frames(10);
            Assert.NotEqual(angle, roll.rotation.eulerAngles.z);
            Assert.InRange(roll.rotation.eulerAngles.z, -5f, 5f);
        }

        [Fact]
        public void Job15_Hover_PulsesAnInventoryOrShopSlotsIcon_AndLeavingEasesItBack()
        {
            var scene = Start();
            Do(scene, "play");
            Hover(scene, "slot 1", scene.InventorySlots[0].transform.GetChild(0));

            // The shop is entered directly, without winning a fight, so its slots can be hovered.
            GameLoopManager.Instance.HandleShopTransition().Forget();
            scene.RunUntilIdle();
            Hover(scene, "shopslot 1", scene.ShopSlots[0].transform.GetChild(0));
        }

        /// <summary>
        /// The icon is the slot's first child. Six frames after entering it is scaled above 1, and
        /// once the leave settles it is back to exactly one.
        /// </summary>
        private static void Hover(GameScene scene, string slot, Transform icon)
        {
            scene.Execute("enter " + slot);
            Frames(6);
            Assert.True(icon.localScale.x > 1f);
            Do(scene, "leave " + slot);
            Assert.Equal(Vector3.one, icon.localScale);
        }

        [Fact]
        public void Job16_MenuScroll_ScrollsTheMenuImageAtEachFixedStep()
        {
            var scene = Start();
            float start = scene.MenuBackground.uvRect.y;
            // Sixty frames are expected to move the menu image's uvRect y by 0.1, to three decimal
            // places.
            Frames(60);
            Assert.Equal(start + 0.1f, scene.MenuBackground.uvRect.y, 3);
        }
    }
}
