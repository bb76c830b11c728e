/*
 * Lists the UI animation styles: instant, fade, slide or popup.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Teltevel.Core;

namespace Teltevel.UI
{
    public enum UIAnimationType { Instant, Fade, Slide, Popup }
}
