/*
 * Scrolls a RawImage's texture vertically by shifting its UV rectangle each physics step.
 */
using UnityEngine;
using UnityEngine.UI;
using Teltevel.Core;

namespace Teltevel.UI
{
    public class MenuScroll : MonoBehaviour
    {
        [SerializeField] private RawImage rawImage;
        [SerializeField] private float scrollSpeed = 0.1f;
        
        private void FixedUpdate()
        {
            if (rawImage == null)
                return;

            Rect rect = rawImage.uvRect;
            // At 0.1 the texture moves one full height every ten seconds.
            rect.y += (scrollSpeed * Time.fixedDeltaTime);
            rawImage.uvRect = rect;
        }

        
    }
}
