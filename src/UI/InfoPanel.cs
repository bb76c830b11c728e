/*
 * Shows a title and description sent through the GameEvents.OnInfoUpdate event, subscribing in
 * Awake and unsubscribing in OnDestroy so a destroyed panel is never called.
 */
using UnityEngine;
using Teltevel.Core;
using TMPro;

namespace Teltevel.UI
{
    public class InfoPanel : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI descriptionText;

        private void Awake()
        {
            // Subscribe to the event
            GameEvents.OnInfoUpdate += UpdateInfo;
        }

        private void OnDestroy()
        {
            // Unsubscribe from the event
            GameEvents.OnInfoUpdate -= UpdateInfo;
        }

        private void UpdateInfo(string title, string description)
        {
            // Each text reference is optional; a missing one skips only that field, and the log
            // still records the title.
            if(titleText != null) titleText.text = title;
            if(descriptionText != null) descriptionText.text = description;

            Debug.Log($"<color=cyan>[InfoPanel]</color> Updated: {title}");
        }
    }
}
