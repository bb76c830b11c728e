/*
 * Animates two-die rolls for either side and returns the final values. RollSequence flips random
 * faces on the dice sprites for rollDuration, then draws a fresh final pair and multiplies the two
 * into a total. If that total reaches the threshold, it starts the pulse and camera-zoom effects
 * and plays a sound; it then counts the result text up to the total and raises OnDiceRolled. The
 * result texts also act as state: AnimateTextToValue reads the current text as its starting
 * number, so UpdateResultText and ResetDiceTexts count from whatever is shown.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Teltevel.Core;
using TMPro;
using Cysharp.Threading.Tasks;
using UnityEngine;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class DiceManager : MonoBehaviour
    {
        public static DiceManager Instance { get; private set; }

        [Header("References")]
        [SerializeField] List<GameObject> playerDiceObjects;
        [SerializeField] TMP_Text playerDiceText;

        [SerializeField] List<GameObject> enemyDiceObjects;
        [SerializeField] TMP_Text enemyDiceText;

        /// <summary>
        /// A face value maps to sprite index value minus one, so the list needs at least
        /// MAX_DICE_VALUE entries.
        /// </summary>
        [SerializeField] List<Sprite> diceSprites; // Index 0 = 1, Index 1 = 2...
        
        [Header("Settings")]
        [SerializeField] float rollDuration = DICE_ROLL_DURATION;
        /// <summary>
        /// Seconds per face flip; it is turned into milliseconds for the delay and also added to
        /// the roll's elapsed time.
        /// </summary>
        [SerializeField] float animationFrameRate = DICE_ANIMATION_FRAME_RATE;

        [Header("Pulse Effects")]
        [SerializeField] float highRollTrashold = 16f; 
        [SerializeField] float highRollScaleMultiplier = 1.5f; // Scale up by 50%
        [SerializeField] float perfectRollScaleMultiplier = 1.75f; // Scale up by 75%
        [SerializeField] float effectDuration = 0.4f; // Duration for one pulse cycle

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }

            Destroy(gameObject);
        }

        public async UniTask<(int val1, int val2)> RollDice(CombatantType side)
        {
            // Only CombatantType.Player picks the player objects; any other value uses the
            // enemy's.
            var diceObjects = side == CombatantType.Player ? playerDiceObjects : enemyDiceObjects;
            var resultText = side == CombatantType.Player ? playerDiceText : enemyDiceText;

            return await RollSequence(diceObjects, resultText, side);
        }

        private async UniTask<(int val1, int val2)> RollSequence(List<GameObject> diceObjects, TMP_Text resultText, CombatantType side)
        {
            // Setting the text to "0" makes the later count-up start from zero instead of the last
            // shown total.
            if (resultText != null) resultText.text = "0";

            List<SpriteRenderer> renderers = new();
            foreach (var obj in diceObjects)
            {
                // Only the first two renderers are used later, so each list needs at least two
                // objects.
                renderers.Add(obj.GetComponent<SpriteRenderer>());
            }

            float elapsed = 0f;
            int result1 = 1;
            int result2 = 1;

            // Time is counted in fixed steps, not measured; with a rollDuration of 1 and a frame
            // rate of 0.25, the loop runs four flips.
            while (elapsed < rollDuration)
            {
                // Range with int arguments excludes its maximum, so the +1 makes MAX_DICE_VALUE a
                // possible result.
                result1 = UnityEngine.Random.Range(MIN_DICE_VALUE, MAX_DICE_VALUE + 1);
                result2 = UnityEngine.Random.Range(MIN_DICE_VALUE, MAX_DICE_VALUE + 1);

                if (renderers[0] != null) renderers[0].sprite = diceSprites[result1 - 1];
                if (renderers[1] != null) renderers[1].sprite = diceSprites[result2 - 1];

                await UniTask.Delay((int)(animationFrameRate * 1000));
                elapsed += animationFrameRate;
            }

            // The final pair is drawn fresh rather than taken from the last flip, and the sprites
            // are updated to match it.
            result1 = UnityEngine.Random.Range(MIN_DICE_VALUE, MAX_DICE_VALUE + 1);
            result2 = UnityEngine.Random.Range(MIN_DICE_VALUE, MAX_DICE_VALUE + 1);
            
            if (renderers[0] != null) renderers[0].sprite = diceSprites[result1 - 1];
            if (renderers[1] != null) renderers[1].sprite = diceSprites[result2 - 1];

            int total = result1 * result2;

            if (total >= highRollTrashold)
            {
                // The effects run alongside the text count-up rather than before it.
                ApplyHighRollEffects(diceObjects, result1, result2).Forget();
                AudioManager.Instance.PlaySound(4);
            }

            if (resultText != null)
            {
                await AnimateTextToValue(resultText, total);
            }

            // Raised after the count-up finishes and before the values are returned to the caller.
            GameEvents.OnDiceRolled?.Invoke(side, result1, result2);
            return (result1, result2);
        }

        // --- Visual Effects ---

        private async UniTaskVoid ApplyHighRollEffects(List<GameObject> diceObjects, int r1, int r2)
        {
            List<UniTask> effectTasks = new();
            // Perfect needs both dice at MAX_DICE_VALUE; it raises the scale from ×1.5 to ×1.75
            // with the defaults, adds a spin and doubles the zoom.
            bool isPerfect = r1 == MAX_DICE_VALUE && r2 == MAX_DICE_VALUE;
            float scaleMultiplier = isPerfect ? perfectRollScaleMultiplier : highRollScaleMultiplier;

            // 1. Dice Pop (Scale)
            foreach (var die in diceObjects)
            {
                if (die == null) continue;

                // Scale Tweening
                Vector3 targetScale = die.transform.localScale * scaleMultiplier;
                // Two Yoyo loops scale out and back, so each pulse takes twice effectDuration and
                // ends at the starting scale.
                effectTasks.Add(die.transform
                    .DOScale(targetScale, effectDuration)
                    .SetEase(Ease.InOutSine) 
                    .SetLoops(2, LoopType.Yoyo) 
                    .ToUniTask());

                // 2. Perfect Roll Special: Synchronized Spin (Rotate)
                if (isPerfect)
                {
                    // Rotate 360 degrees over the full pulse (out and back)
                    effectTasks.Add(die.transform
                        .DORotate(new Vector3(0, 0, 360f), effectDuration * 2f, RotateMode.LocalAxisAdd)
                        .SetEase(Ease.InOutSine)
                        .ToUniTask());
                }
            }

            // 3. Background Field of View Flash (Zoom Punch)
            Camera mainCam = Camera.main;
            if (mainCam != null)
            {
                float zoomOffset = isPerfect ? 3f : 1.5f;
                
                // A smaller field of view zooms in; the Yoyo brings it back to the starting value.
                effectTasks.Add(mainCam.DOFieldOfView(mainCam.fieldOfView - zoomOffset, effectDuration)
                    .SetEase(Ease.InOutSine)
                    .SetLoops(2, LoopType.Yoyo)
                    .ToUniTask());
            }

            // Waits for every pulse, but the caller does not await this method.
            await UniTask.WhenAll(effectTasks);
        }

        public async UniTask ResetDiceTexts()
        {
            // Both texts count down to zero at the same time.
            var taskPlayer = AnimateTextToValue(playerDiceText, 0);
            var taskEnemy = AnimateTextToValue(enemyDiceText, 0);
            
            await UniTask.WhenAll(taskPlayer, taskEnemy);
        }

        public async UniTask UpdateResultText(CombatantType side, int newValue)
        {
            var text = side == CombatantType.Player ? playerDiceText : enemyDiceText;
            await AnimateTextToValue(text, newValue);
        }

        private async UniTask AnimateTextToValue(TMP_Text text, int targetValue)
        {
            if (text == null) return;

            // Text that does not parse as an integer counts as zero.
            if (!int.TryParse(text.text, out int startValue))
            {
                startValue = 0;
            }

            if (startValue == targetValue) return;

            float elapsed = 0f;
            float duration = 0.3f;

            // Runs over 0.3 seconds of frame time; from 0 to 20, about 0.15 seconds in, the text
            // shows 10, and Lerp clamps overshoot at the target.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                int current = Mathf.RoundToInt(Mathf.Lerp(startValue, targetValue, elapsed / duration));
                text.text = current.ToString();
                await UniTask.Yield();
            }

            // Writes the exact target in case the last frame stopped just short of it.
            text.text = targetValue.ToString();
        }
    }
}
