/*
 * Holds the current and max HP of both player and enemy, keeps their bars and text in step, and
 * raises OnHealthChanged and OnDeath after changes so enemy phases, particles and game flow can
 * react. Damage and healing are clamped to zero and max, and max HP can be scaled at runtime. The
 * player's max HP set in the Inspector is kept aside in Awake so any runtime scaling is undone by
 * ResetHealths.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    public class HealthManager : MonoBehaviour
    {
        public static HealthManager Instance { get; private set; }

        [Header("UI References")]
        [SerializeField] private Image playerHPBar;
        [SerializeField] private Image enemyHPBar;
        [SerializeField] private TextMeshProUGUI playerHPText;
        [SerializeField] private TextMeshProUGUI enemyHPText;

        [Header("Settings")]
        [SerializeField] private float maxPlayerHP = DEFAULT_PLAYER_MAX_HP;
        [SerializeField] private float maxEnemyHP = DEFAULT_ENEMY_MAX_HP;

        private float currentPlayerHP;
        private float currentEnemyHP;
        /// <summary>
        /// Inspector player max captured once in Awake; ResetHealths restores maxPlayerHP from it.
        /// </summary>
        private float baseMaxPlayerHP;

        private void Awake()
        {
            if (Instance == null) Instance = this;
            else Destroy(gameObject);
            // Must run before ResetHealths, which reads it.
            baseMaxPlayerHP = maxPlayerHP;
            ResetHealths();
        }

        public void InitializeEnemyHealth(float maxHP)
        {
            maxEnemyHP = maxHP;
            currentEnemyHP = maxHP;
            // Zero duration makes the bar jump to full rather than tween.
            UpdateUI(CombatantType.Enemy, 0f);
        }

        /// <summary>
        /// Enemy HP is refilled to the stored enemy max, which is whatever the last
        /// InitializeEnemyHealth or UpdateMaxHP left.
        /// </summary>
        public void ResetHealths()
        {
            maxPlayerHP = baseMaxPlayerHP;
            currentPlayerHP = maxPlayerHP;
            currentEnemyHP = maxEnemyHP;
            UpdateUI(CombatantType.Player, 0f);
            UpdateUI(CombatantType.Enemy, 0f);
        }

        public void TakeDamage(CombatantType side, float amount)
        {
            if (side == CombatantType.Player)
            {
                // Clamped at zero, e.g. 5 HP taking 8 damage becomes 0 and then raises OnDeath.
                currentPlayerHP = Mathf.Max(0, currentPlayerHP - amount);
                UpdateUI(CombatantType.Player);
                // Raised before OnDeath so listeners see the 0 HP value first. Any later damage at
                // 0 HP raises OnDeath again, as the test is <= 0.
                GameEvents.OnHealthChanged?.Invoke(CombatantType.Player, currentPlayerHP, maxPlayerHP);
                if (currentPlayerHP <= 0) GameEvents.OnDeath?.Invoke(CombatantType.Player);
            }
            else
            {
                currentEnemyHP = Mathf.Max(0, currentEnemyHP - amount);
                UpdateUI(CombatantType.Enemy);
                GameEvents.OnHealthChanged?.Invoke(CombatantType.Enemy, currentEnemyHP, maxEnemyHP);
                // The enemy side picks exactly one sound: death on reaching 0, hit otherwise. The
                // player side plays none here.
                if (currentEnemyHP <= 0)
                {
                    AudioManager.Instance.PlaySound(SFXType.Death);
                    GameEvents.OnDeath?.Invoke(CombatantType.Enemy);
                }
                else
                {
                    AudioManager.Instance.PlaySound(SFXType.TakeDamage);
                }
            }
        }

        public void Heal(CombatantType side, float amount)
        {
            if (side == CombatantType.Player)
            {
                // Clamped at max, e.g. 45 of 50 healed by 10 stays at 50.
                currentPlayerHP = Mathf.Min(maxPlayerHP, currentPlayerHP + amount);
                UpdateUI(CombatantType.Player);
                GameEvents.OnHealthChanged?.Invoke(CombatantType.Player, currentPlayerHP, maxPlayerHP);
            }
            else
            {
                currentEnemyHP = Mathf.Min(maxEnemyHP, currentEnemyHP + amount);
                UpdateUI(CombatantType.Enemy);
                GameEvents.OnHealthChanged?.Invoke(CombatantType.Enemy, currentEnemyHP, maxEnemyHP);
            }
        }

        public void FullHeal(CombatantType side)
        {
            if (side == CombatantType.Player) currentPlayerHP = maxPlayerHP;
            else currentEnemyHP = maxEnemyHP;
            UpdateUI(side);
            // One event carries the values of whichever side was healed.
            GameEvents.OnHealthChanged?.Invoke(side, side == CombatantType.Player ? currentPlayerHP : currentEnemyHP, side == CombatantType.Player ? maxPlayerHP : maxEnemyHP);
        }

        /// <summary>
        /// Scales current and max together so the fill ratio holds, e.g. 40/50 times 1.5 gives
        /// 60/75, still 80%. No OnHealthChanged is raised here.
        /// </summary>
        public void UpdateMaxHP(CombatantType side, float multiplier)
        {
            if (side == CombatantType.Player)
            {
                maxPlayerHP *= multiplier;
                currentPlayerHP *= multiplier;
                UpdateUI(CombatantType.Player);
            }
            else
            {
                maxEnemyHP *= multiplier;
                currentEnemyHP *= multiplier;
                UpdateUI(CombatantType.Enemy);
            }
        }

        /// <summary>
        /// Bars tween toward current/max with an ease-out over duration, while text updates at once
        /// with one decimal, e.g. "37.5 / 50.0".
        /// </summary>
        private void UpdateUI(CombatantType side, float duration = HP_BAR_ANIMATION_DURATION)
        {
            if (side == CombatantType.Player)
            {
                if (playerHPBar != null) playerHPBar.DOFillAmount(currentPlayerHP / maxPlayerHP, duration).SetEase(Ease.OutQuad);
                if (playerHPText != null) playerHPText.text = $"{currentPlayerHP:F1} / {maxPlayerHP:F1}";
            }
            else
            {
                if (enemyHPBar != null) enemyHPBar.DOFillAmount(currentEnemyHP / maxEnemyHP, duration).SetEase(Ease.OutQuad);
                if (enemyHPText != null) enemyHPText.text = $"{currentEnemyHP:F1} / {maxEnemyHP:F1}";
            }
        }

        public float GetPlayerHPPercentage() => currentPlayerHP / maxPlayerHP;
        public float GetEnemyHPPercentage() => currentEnemyHP / maxEnemyHP;
        public bool IsPlayerAlive() => currentPlayerHP > 0;
        public bool IsEnemyAlive() => currentEnemyHP > 0;
    }
}
