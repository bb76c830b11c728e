/*
 * Defines a ScriptableObject asset, made from the Teltevel/Enemy Data menu, holding an enemy's
 * display text, phase sprites, maximum HP, gold reward and particle settings. It also holds a
 * BaseEnemy reference whose ExecuteGimmick modifies CombatData during combat.
 */
using UnityEngine;
using Teltevel.Enemy;

namespace Teltevel.Data
{
    [CreateAssetMenu(fileName = "NewEnemy", menuName = "Teltevel/Enemy Data")]
    public class EnemyData : ScriptableObject
    {
        public string enemyName;
        public string description;
        public Sprite enemySprite;

        [Header("Behavior")]
        public BaseEnemy enemyBehavior;

        public Sprite enemyPhase1Sprite;
        public Sprite enemyPhase2Sprite;
        public Sprite enemyPhase3Sprite;
        public float maxHP = 100f;
        public int goldReward = 50;

        [Header("Particles")]
        public Color bossParticleColor = Color.white;
        public float baseParticleIntensity = 10f;
        public float baseParticleSpeed = 1f;
    }
}
