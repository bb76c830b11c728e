/*
 * Drives one particle system as ambience: enemy spawns restart it with the boss's color and combat
 * sprite, phase changes scale its emission rate and speed, enemy death stops emission, and opening
 * the shop swaps to the shop sprite. The boss data from the last spawn is kept and every rate and
 * speed value is derived from it. Work arrives through GameEvents subscriptions made in Awake, and
 * the shop handler is also public for direct calls.
 */
using UnityEngine;
using Teltevel.Data;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class ParticleManager : MonoBehaviour
    {
        public static ParticleManager Instance { get; private set; }

        [Header("References")]
        [SerializeField] private ParticleSystem mainParticleSystem;

        [Header("Global Particle Sprites")]
        [SerializeField] private Sprite combatParticleSprite;
        [SerializeField] private Sprite shopParticleSprite;

        private EnemyData currentBossData;

        private void Awake()
        {
            if (Instance == null) Instance = this;
            else Destroy(gameObject);
            GameEvents.OnEnemySpawned += InitializeParticles;
            GameEvents.OnPhaseChanged += UpdatePhase;
            GameEvents.OnDeath += HandleDeath;
            GameEvents.OnShopOpened += HandleShopOpened;
        }

        private void OnDestroy()
        {
            GameEvents.OnEnemySpawned -= InitializeParticles;
            GameEvents.OnPhaseChanged -= UpdatePhase;
            GameEvents.OnDeath -= HandleDeath;
            GameEvents.OnShopOpened -= HandleShopOpened;
        }

        /// <summary>
        /// Stats use multiplier 1 of the last boss; before any spawn they are left unchanged, as
        /// UpdateParticleStats returns early, but the sprite still swaps and play starts.
        /// </summary>
        public void HandleShopOpened()
        {
            if (mainParticleSystem == null) return;
            SetParticleSprite(shopParticleSprite);
            UpdateParticleStats(1f);
            mainParticleSystem.Play();
        }

        private async void InitializeParticles(EnemyData data)
        {
            // Stored before the null check so later phase updates have boss data.
            currentBossData = data;
            if (mainParticleSystem == null) return;
            // Clears live particles so none from the previous enemy or shop linger.
            mainParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            SetParticleSprite(combatParticleSprite);
            var main = mainParticleSystem.main;
            main.startColor = data.bossParticleColor;
            UpdateParticleStats(1f);
            // Play is delayed one frame after the settings change; the object is checked again
            // since it may be destroyed during the wait.
            await Cysharp.Threading.Tasks.UniTask.Yield();
            if (mainParticleSystem != null) mainParticleSystem.Play(true);
        }

        private void SetParticleSprite(Sprite sprite)
        {
            if (sprite == null || mainParticleSystem == null) return;
            var textureSheetModule = mainParticleSystem.textureSheetAnimation;
            // With a texture sheet enabled the sprite goes into its first slot; otherwise the
            // renderer material's main texture is set from the sprite's texture.
            if (textureSheetModule.enabled)
            {
                textureSheetModule.SetSprite(0, sprite);
            }
            else
            {
                var renderer = mainParticleSystem.GetComponent<ParticleSystemRenderer>();
                if (renderer != null && renderer.material != null)
                {
                    renderer.material.SetTexture("_MainTex", sprite.texture);
                }
            }
        }

        private void UpdatePhase(int phase)
        {
            if (currentBossData == null || mainParticleSystem == null) return;
            // Any phase outside 1 to 3 resets to base values with multiplier 1.
            float multiplier = phase switch { 1 => PARTICLE_PHASE_1_MULT, 2 => PARTICLE_PHASE_2_MULT, 3 => PARTICLE_PHASE_3_MULT, _ => 1f };
            UpdateParticleStats(multiplier);
        }

        private void UpdateParticleStats(float multiplier)
        {
            if (currentBossData == null || mainParticleSystem == null) return;
            var emission = mainParticleSystem.emission;
            // Rate and speed scale by the same factor, e.g. base intensity 10 with multiplier 2
            // gives 20 per second.
            emission.rateOverTime = currentBossData.baseParticleIntensity * multiplier;
            var main = mainParticleSystem.main;
            main.simulationSpeed = currentBossData.baseParticleSpeed * multiplier;
        }

        private void HandleDeath(CombatantType side)
        {
            if (side == CombatantType.Enemy && mainParticleSystem != null)
            {
                // Stops new emission only, so particles already alive play out; player death
                // leaves the system running.
                mainParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
