using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Teltevel.Data;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Teltevel.UI;
using Teltevel.Core;
using static Teltevel.Core.GameConfig;

namespace Teltevel.Managers
{
    /// <summary>
    /// Singleton holding the player's gold and the shop slots; currentGold is the real balance,
    /// visualGold only what the counter shows while it tweens.
    /// </summary>
    public class ShopManager : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private int initialGold = DEFAULT_INITIAL_GOLD;
        [SerializeField] private List<ItemData> itemsAvailable;

        [Header("UI References")]
        [SerializeField] private RectTransform shopPanel;

        [SerializeField] private List<ShopSlot> shopSlots;
        [SerializeField] private TMP_Text goldText;
        [SerializeField] private TMP_Text GoldGained;

        [SerializeField] private Button buyButton;

        public static ShopManager Instance { get; private set; }

        private int currentGold;
        private int visualGold;
        private ShopSlot selectedSlot; // Тот слот, на который кликнули последним

        // Твин золота, чтобы можно было переключаться быстро
        private Tween goldTween;

        /// <summary>
        /// A second instance destroys its GameObject, but the rest of Awake still runs on it before
        /// destruction takes effect.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }

            // visualGold stays 0 here, so the counter reads 0 until StartGoldEntryAnimation, AddGold
            // or a purchase tweens it up.
            currentGold = initialGold;
            UpdateGoldUI();

            // 2. Настройка кнопки "Купить"
            if (buyButton != null)
            {
                buyButton.onClick.AddListener(OnBuyButtonClicked);
                // Изначально кнопка скрыта
                buyButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Remembers the last clicked slot for the Buy button and pushes its name and description
        /// to the info bar.
        /// </summary>
        public void SelectSlot(ShopSlot slot)
        {
            selectedSlot = slot;

            // 1. Логика самой кнопки (появление с анимацией)
            if (buyButton != null)
            {
                buyButton.gameObject.SetActive(true);
                // Выдавливание кнопки (до 1.1)
                buyButton.transform.DOScale(SHOP_BUY_BUTTON_SCALE, SHOP_ANIMATION_DURATION).SetEase(Ease.OutQuad);
            }

            // 2. ПОКАЗ В INFO BAR
            // ShopManager знает, что на полке лежит ItemData.
            // Он берет оттуда name и description и кидает в CombatUI через ивент.
            if (slot.CurrentItem != null)
            {
                // Отправляем данные
                GameEvents.OnInfoUpdate?.Invoke(slot.CurrentItem.itemName, slot.CurrentItem.itemDescription);
            }

            // This log reads slot.CurrentItem.itemName even though the check above treats
            // CurrentItem as possibly null.
            Debug.Log($"<color=green>[Shop]</color> Selected {slot.CurrentItem.itemName} for purchase.");
        }

        /// <summary>
        /// The balance changes at once, and the counter counts up to it as after a purchase.
        /// </summary>
        public void AddGold(int amount)
        {
            currentGold += amount;
            AnimateGold(currentGold).Forget();

            // GoldGained is used without a null check here, unlike in ResetShop.
            GoldGained.text = "Gold Won:+" + amount.ToString();

            AudioManager.Instance.PlaySound(SFXType.GoldReceived);

            // Pulse up to 1.2 over 0.2s, then back to 1 over 0.2s, so about 0.4s in total.
            GoldGained.transform.DOScale(SHOP_GOLD_PULSE_SCALE, SHOP_ANIMATION_DURATION).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                GoldGained.transform.DOScale(1f, SHOP_ANIMATION_DURATION).SetEase(Ease.InQuad);
            });

            if (goldText != null)
            {
                goldText.transform.DOScale(SHOP_GOLD_PULSE_SCALE, SHOP_ANIMATION_DURATION).SetEase(Ease.OutQuad)
                        .OnComplete(() => goldText.transform.DOScale(1.0f, SHOP_ANIMATION_DURATION).SetEase(Ease.InQuad));
            }

            // --- ВЫЗОВ СОБЫТИЯ ДЛЯ РЕЛИКВИЙ ---
            // Как только золото обновилось, предметы спрашивают: "Соседи, какое я состояние?"
            GameEvents.OnGoldChanged?.Invoke(currentGold);
        }

        // --- ПОКУПКА НАЖАТИЕМ НА ИКОНКУ ---
        public async UniTask<bool> TryPurchase(ShopSlot slot)
        {
            // 1. ПРОВЕРКА: Достаточно ли золота?
            if (currentGold >= slot.CurrentPrice)
            {
                // Достаем данные до очистки слота
                ItemData purchasedItem = slot.CurrentItem;
                // The item and price are read before ClearWithAnimation, because the slot no
                // longer holds them afterwards.
                int price = slot.CurrentPrice;

                // 2. СПИСАНИЕ ЗОЛОТА
                currentGold -= price;
                // The balance is already reduced when the tween starts, so a second purchase
                // during the 0.2s animation is checked against the new value.
                AnimateGold(currentGold).Forget(); 

                // 3. ДОБАВЛЕНИЕ В ИНВЕНТАРЬ
                InventoryManager.Instance.AddItem(purchasedItem);

                // The call returns only after the slot's clear animation, so callers can keep the
                // button busy until then.
                await slot.ClearWithAnimation();

                Debug.Log($"<color=green>[Shop]</color> Purchased {purchasedItem.itemName} for {price}");
                return true;
            }
            else
            {
                // On failure the gold is left untouched; only the shake and red flash play.
                Debug.LogWarning("Not enough gold!");

                // Визуализация ошибки (дрожь, вспышка красным)
                if (goldText != null)
                {
                    UIEffects.Shake(goldText.transform, SHOP_SHAKE_STRENGTH, SHOP_SHAKE_DURATION);
                    // Only the flash is awaited; the 0.4s shake may still be running when false
                    // comes back.
                    await UIEffects.FlashColor(goldText, Color.red, SHOP_FLASH_DURATION);
                }
                return false;
            }
        }
        // --- МЕТОДЫ УПРАВЛЕНИЯ ---

        // ЛОГИКА ОБНОВЛЕНИЯ
        public void RefreshShop()
        {
            // With an empty pool the slots keep their current items instead of being cleared.
            if (itemsAvailable == null || itemsAvailable.Count == 0) return;

            // 1. ПОДГОТОВКА ДАННЫХ
            List<ItemData> randomItems = new List<ItemData>();
            // Picks one item per slot with replacement, so the same item can fill several slots.
            for (int i = 0; i < shopSlots.Count; i++)
            {
                // The int overload of Random.Range excludes the max, giving an index from 0 to
                // Count-1.
                int randomIndex = Random.Range(0, itemsAvailable.Count);
                randomItems.Add(itemsAvailable[randomIndex]);
            }

            // 2. ЗАПУСК АНИМАЦИИ
            PopulateMarketWithAnimation(randomItems).Forget();
        }

        /// <summary>
        /// Slots beyond the list length are cleared. With 3 items and 5 slots, slots 3 and 4 end up
        /// empty.
        /// </summary>
        private async UniTask PopulateMarketWithAnimation(List<ItemData> itemsToSell)
        {
            List<UniTask> tasks = new List<UniTask>();

            for (int i = 0; i < shopSlots.Count; i++)
            {
                if (i < itemsToSell.Count)
                {
                    ItemData item = itemsToSell[i];
                    // The price comes from the item's own price field, not from the shop.
                    shopSlots[i].Setup(item, item.price);

                    // Анимация появления слота из воздуха (Bounce)
                    tasks.Add(UIEffects.BounceIn(shopSlots[i].transform, 0f, BOUNCE_IN_DURATION));
                }
                else
                {
                    shopSlots[i].ClearSlot();
                }
            }

            // All bounce-ins run in parallel; the method finishes when the slowest one does.
            if (tasks.Count > 0) await UniTask.WhenAll(tasks);
        }

        public void PopulateMarket(List<ItemData> itemsToSell)
        {
            PopulateMarketWithAnimation(itemsToSell).Forget();
        }

        // Хук для кнопки "Далее" / "Выход" в магазине
        public void OnExitShopClicked()
        {
            Debug.Log("<color=green>[Shop]</color> Exit button clicked, returning to combat");

            // Переход в следующий бой
            GameLoopManager.Instance.HandleNextCombat().Forget();
        }

        // Сброс магазина
        public void ResetShop()
        {
            // Resets the real balance only; visualGold keeps its old value, so the counter shows
            // it until the next gold tween.
            currentGold = initialGold;
            selectedSlot = null;
            UpdateGoldUI();

            if (buyButton != null)
            {
                buyButton.gameObject.SetActive(false);
                buyButton.transform.localScale = Vector3.one;
            }

            // Очищаем текст при сбросе
            if (GoldGained != null) GoldGained.text = "";
        }

        // Обработчик клика по кнопке "BUY" (внизу экрана)
        private async void OnBuyButtonClicked()
        {
            // The button can still be clicked after the selection was cleared by a purchase, so
            // this guard is needed.
            if (selectedSlot == null) return;

            // 1. Визуал кнопки нажатия (сжатие)
            var btnImage = buyButton != null ? buyButton.GetComponentInChildren<Image>() : null; // Тот самый скрытый Image
            // GetComponentInChildren also checks the button's own GameObject, so this may be the
            // button's own Image.
            if (btnImage != null)
            {
                btnImage.gameObject.SetActive(true);
                btnImage.transform.DOScale(0f, 0.1f).SetEase(Ease.InQuad);
            }

            // 2. Попытка покупки
            // Ждем результат TryPurchase (она сама ждет анимации вылета предмета из слота)
            bool success = await TryPurchase(selectedSlot);

            // selectedSlot stays set on failure, so the player can retry after earning gold.
            if (success)
            {
                // Если купили: деактивируем кнопку и забываем выбор
                selectedSlot = null;

                if (btnImage != null)
                {
                    btnImage.transform.localScale = Vector3.one;
                    btnImage.gameObject.SetActive(false);
                }
                if (buyButton != null) buyButton.gameObject.SetActive(false);
            }
            else
            {
                // Restores the image shrunk at click time.
                if (btnImage != null) btnImage.transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad);
            }
        }

        // Обновление отображения золота
        private void UpdateGoldUI()
        {
            if (goldText != null)
            {
                // Shows visualGold so the text follows the tween instead of jumping.
                goldText.text = visualGold.ToString(); // Используем visualGold, а не currentGold
            }
        }

        /// <summary>
        /// Killing the previous tween lets the next one start from whatever visualGold has reached,
        /// so rapid purchases never fight over the text.
        /// </summary>
        private async UniTaskVoid AnimateGold(int targetValue)
        {
            // Если предыдущая анимация еще есть, убиваем её, чтобы не было конфликта
            if (goldTween != null) goldTween.Kill();

            goldTween = DOTween.To(() => visualGold, x =>
            {
                visualGold = x;
                UpdateGoldUI(); // Обновляем текст в каждом кадре твина
            }, targetValue, SHOP_ANIMATION_DURATION).SetEase(Ease.OutQuad);

            await goldTween.AsyncWaitForCompletion();
        }

        /// <summary>
        /// Snaps the counter to 0, then counts up to the real balance over 0.2s.
        /// </summary>
        public void StartGoldEntryAnimation()
        {
            // В начале игры или при старте магазина: начинаем с 0
            visualGold = 0;
            UpdateGoldUI();

            // Анимируем до currentGold
            AnimateGold(currentGold).Forget();
        }
    }
}
