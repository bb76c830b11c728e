/*
 * Drives the enemy sprite and the camera with DOTween: an idle float, a spawn pop, a hit reaction,
 * a phase shake and a death sequence. Initialize must run first, because it stores the renderer
 * and the camera and captures the enemy's starting pose, which ResetRenderer and the idle float
 * use. idleAnimation holds the single looping float tween; AnimateHit and AnimateDeath stop it,
 * and AnimateHit restarts it after its shakes.
 */
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Teltevel.UI;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class EnemyAnimationManager : MonoBehaviour
    {
        public static EnemyAnimationManager Instance { get; private set; }

        [Header("References")] 
        [SerializeField] SpriteRenderer enemyRenderer;
        [SerializeField] Transform cameraTransform;

        private Tweener idleAnimation;
        private Vector3 originalEnemyPosition;
        private Vector3 originalEnemyScale;
        private Quaternion originalEnemyRotation;
        /// <summary>
        /// The pose is captured only on the first Initialize, so later calls with a different
        /// renderer keep the first renderer's position, scale and rotation.
        /// </summary>
        private bool hasCapturedState = false;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }

            Destroy(gameObject);
        }

        public void Initialize(SpriteRenderer renderer, Transform mainCamera)
        {
            enemyRenderer = renderer;
            cameraTransform = mainCamera;
            
            // Capture initial states once
            if (!hasCapturedState)
            {
                originalEnemyPosition = enemyRenderer.transform.position;
                originalEnemyScale = enemyRenderer.transform.localScale;
                originalEnemyRotation = enemyRenderer.transform.rotation;
                hasCapturedState = true;
            }
        }

        public void StartIdleAnimation()
        {
            if (enemyRenderer == null) return;

            // Killing any previous loop first keeps at most one float tween running.
            StopIdleAnimation();
            // Floats between the current Y and the captured Y plus the strength, looping without
            // end (-1).
            idleAnimation = enemyRenderer.transform
                .DOMoveY(originalEnemyPosition.y + ENEMY_IDLE_FLOAT_STRENGTH, ENEMY_IDLE_FLOAT_DURATION)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        public async UniTask PlaySpawnAnimation()
        {
            if (enemyRenderer == null) return;

            // Instantly reset to original position/rotation
            ResetRenderer();
            
            // Spawn Effect: Always starts from zero
            enemyRenderer.transform.localScale = Vector3.zero;
            // Keeps the RGB values and only zeroes alpha, so the fade brings back the same tint.
            enemyRenderer.color = new Color(enemyRenderer.color.r, enemyRenderer.color.g, enemyRenderer.color.b, 0f);

            // OutBack overshoots the original scale before settling; the scale takes 0.6s and the
            // fade 0.4s, so the await lasts 0.6s.
            var scaleTask = enemyRenderer.transform
                .DOScale(originalEnemyScale, 0.6f)
                .SetEase(Ease.OutBack)
                .ToUniTask();

            var fadeTask = enemyRenderer
                .DOFade(1f, 0.4f)
                .ToUniTask();

            await UniTask.WhenAll(scaleTask, fadeTask);
        }

        public void StopIdleAnimation()
        {
            if (idleAnimation != null)
            {
                // Kill stops the tween where it is, leaving the sprite mid-float until something
                // moves it.
                idleAnimation.Kill();
                idleAnimation = null;
            }
        }

        public async UniTask AnimateHit(float damage = 0f)
        {
            if (enemyRenderer == null) return;

            // 1. Visual Flash (Fire & Forget)
            UIEffects.FlashColorWorld(enemyRenderer, Color.red, ENEMY_HIT_FLASH_DURATION).Forget();

            // 2. Hit Stop, then Local Shake
            StopIdleAnimation();
            // The red flash starts before the hit stop and keeps running, while the shake waits
            // until the hit stop ends.
            await UIEffects.HitStop(HIT_STOP_DURATION_MS);
            var reactTask = enemyRenderer.transform
                .DOShakePosition(ENEMY_HIT_SHAKE_DURATION, ENEMY_HIT_SHAKE_STRENGTH, 15, 90, false, true)
                .ToUniTask();

            // 3. Global Shake
            // Dynamic Amplitude based on Damage
            var cameraTask = UniTask.CompletedTask;

            if (cameraTransform != null)
            {
                // Base 0.3 scaled by (1 + Damage / 50)
                // 20 dmg = 0.42, 40 dmg = 0.54
                float multiplier = 1.0f + (damage / 50.0f);
                float finalAmp = SCREEN_SHAKE_STRENGTH * multiplier;

                // Without a camera, cameraTask stays completed, so the WhenAll below waits only on
                // the enemy shake.
                cameraTask = cameraTransform
                    .DOShakePosition(SCREEN_SHAKE_DURATION, finalAmp, 10, 90, false, true)
                    .ToUniTask();
            }

            await UniTask.WhenAll(reactTask, cameraTask);
            // The float resumes from wherever the shake left the sprite.
            StartIdleAnimation();
        }

        public void AnimatePhaseChange(int phase)
        {
            if (enemyRenderer == null) return;
            // Phase 0 gives 0.3 and phase 4 gives 0.5; the shake is not awaited and runs alongside
            // any idle float.
            float intensity = 0.3f + (phase * 0.05f);
            enemyRenderer.transform.DOShakePosition(0.4f, intensity, 15, 90, false, true);
        }

        public async UniTask AnimateDeath()
        {
            StopIdleAnimation();

            if (enemyRenderer != null)
            {
                // The shake finishes before the fade, shrink and spin begin together.
                await enemyRenderer.transform
                    .DOShakePosition(ENEMY_DEATH_SHAKE_DURATION, 0.5f, 20, 90, false, true)
                    .ToUniTask();

                var fadeTask = enemyRenderer.DOFade(0f, ENEMY_DEATH_FADE_DURATION).ToUniTask();
                
                var scaleTask = enemyRenderer.transform
                    .DOScale(0f, 0.8f)
                    .SetEase(Ease.InBack)
                    .ToUniTask();

                var spinTask = enemyRenderer.transform
                    .DORotate(new Vector3(0, 0, 720f), 0.8f, RotateMode.LocalAxisAdd)
                    .SetEase(Ease.InBack)
                    .ToUniTask();

                // Leaves the sprite at scale zero and alpha zero; PlaySpawnAnimation restores the
                // pose through ResetRenderer.
                await UniTask.WhenAll(fadeTask, scaleTask, spinTask);
            }
        }

        private void ResetRenderer()
        {
            if (enemyRenderer == null) return;

            // Reset to original values
            enemyRenderer.color = Color.white;
            enemyRenderer.transform.rotation = originalEnemyRotation;
            enemyRenderer.transform.localScale = originalEnemyScale; 
            enemyRenderer.transform.position = originalEnemyPosition;
        }
    }
}
