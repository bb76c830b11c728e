using System.Collections.Generic;
using UnityEngine;
using Teltevel.Core;
using Teltevel.Data;
using Teltevel.Enemy;
using Teltevel.Enemy.Types;
using Teltevel.Items;
using Teltevel.Items.Attack;
using Teltevel.Items.Defense;
using Teltevel.Items.Luck;

namespace Teltevel.Example
{
    /// <summary>
    /// The game's assets as their asset files would hold them: six bosses and nine items. Art and
    /// sound are blank named placeholders.
    /// </summary>
    public static class GameData
    {
        public static Sprite Blank(string name)
        {
            var texture = new Texture2D(1, 1) { name = name };
            return Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        }

        public static AudioClip Sound(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        public static List<EnemyData> Bosses() => new List<EnemyData>
        {
            Boss<MaestroEnemy>("Maestro", 100f, 50, new Color(1f, 0.84f, 0f)),
            Boss<SmirkEnemy>("Smirk", 120f, 60, new Color(0.2f, 0.8f, 0.2f)),
            Boss<OniEnemy>("Oni", 150f, 75, new Color(1f, 0.1f, 0.1f)),
            Boss<HogEnemy>("Hog", 160f, 80, new Color(0.6f, 0.4f, 0.2f)),
            Boss<FoxEnemy>("Fox", 180f, 90, new Color(1f, 0.5f, 0f)),
            Boss<ClownEnemy>("Clown", 200f, 100, new Color(0.8f, 0.2f, 0.8f)),
        };

        public static List<ItemData> Items() => new List<ItemData>
        {
            Item<IronSword>("Iron Sword", ItemEffectType.IronSword, 40),
            Item<VampireTooth>("Vampire Tooth", ItemEffectType.VampireTooth, 60),
            Item<DoubleSeal>("Double Seal", ItemEffectType.DoubleSeal, 50),
            Item<BrokenMirror>("Broken Mirror", ItemEffectType.BrokenMirror, 60),
            Item<IronShield>("Iron Shield", ItemEffectType.IronShield, 50),
            Item<SpareBelt>("Spare Belt", ItemEffectType.SpareBelt, 70),
            Item<TrickDie>("Trick Die", ItemEffectType.TrickDie, 50),
            Item<SevenCalamity>("Seven Calamity", ItemEffectType.SevenCalamity, 40),
            Item<AgainAndAgain>("Again and Again", ItemEffectType.AgainAndAgain, 80),
        };

        private static EnemyData Boss<T>(string name, float maxHP, int goldReward, Color particleColor) where T : BaseEnemy
        {
            var data = ScriptableObject.CreateInstance<EnemyData>();
            var behavior = ScriptableObject.CreateInstance<T>();
            behavior.EnemyData = data;
            data.name = data.enemyName = name;
            data.description = behavior.GetGimmickDescription();
            data.enemyBehavior = behavior;
            data.maxHP = maxHP;
            data.goldReward = goldReward;
            data.enemySprite = Blank(name);
            data.enemyPhase1Sprite = Blank(name + " Phase1");
            data.enemyPhase2Sprite = Blank(name + " Phase2");
            data.enemyPhase3Sprite = Blank(name + " Phase3");
            data.bossParticleColor = particleColor;
            return data;
        }

        private static ItemData Item<T>(string name, ItemEffectType effectType, int price) where T : BaseItem
        {
            var data = ScriptableObject.CreateInstance<ItemData>();
            var behavior = ScriptableObject.CreateInstance<T>();
            behavior.ItemData = data;
            data.name = data.itemName = name;
            data.itemDescription = behavior.GetEffectDescription();
            data.itemBehavior = behavior;
            data.effectType = effectType;
            data.price = price;
            data.itemIcon = Blank(name + " Icon");
            return data;
        }
    }
}
